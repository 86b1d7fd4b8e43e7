// Stand-in for the outside ImageQuantization library, which no package registry serves. It is a
// small octree colour reduction written for MapLib's GTileSpliter, with only the two members that
// it calls: the constructor and Quantize.
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace ImageQuantization
{
    /// <summary>
    /// Reduces an image to at most maxColors colours, keeping maxColorBits bits of each channel,
    /// and gives an 8bpp indexed Bitmap of the same size.
    /// </summary>
    public class OctreeQuantizer
    {
        private class Node
        {
            public Node[] Children = new Node[8];
            public bool IsLeaf;
            public int PixelCount;
            public long Red;
            public long Green;
            public long Blue;
            public int PaletteIndex;
        }

        private readonly int maxColors;
        private readonly int maxColorBits;
        private Node root;
        private int leafCount;
        private List<Node>[] reducible;

        public OctreeQuantizer(int maxColors, int maxColorBits)
        {
            // Counts out of range are clamped here, to 1..256 colours and 1..8 bits; the public
            // ImageQuantization OctreeQuantizer instead throws ArgumentOutOfRangeException for
            // more than 255 colours or for bits outside 1..8.
            this.maxColors = maxColors < 1 ? 1 : (maxColors > 256 ? 256 : maxColors);
            this.maxColorBits = maxColorBits < 1 ? 1 : (maxColorBits > 8 ? 8 : maxColorBits);
        }

        public Bitmap Quantize(Image source)
        {
            int width = source.Width;
            int height = source.Height;
            int[] argb = ReadPixels(source, width, height);

            root = new Node();
            leafCount = 0;
            reducible = new List<Node>[maxColorBits];
            for (int i = 0; i < maxColorBits; i++)
            {
                reducible[i] = new List<Node>();
            }
            foreach (int c in argb)
            {
                AddColor(c);
                while (leafCount > maxColors)
                {
                    Reduce();
                }
            }

            Bitmap result = new Bitmap(width, height, PixelFormat.Format8bppIndexed);
            ColorPalette palette = result.Palette;
            int index = 0;
            BuildPalette(root, palette.Entries, ref index);
            result.Palette = palette;

            BitmapData data = result.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format8bppIndexed);
            byte[] row = new byte[data.Stride];
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    row[x] = (byte)FindIndex(argb[y * width + x]);
                }
                Marshal.Copy(row, 0, data.Scan0 + y * data.Stride, data.Stride);
            }
            result.UnlockBits(data);
            return result;
        }

        private static int[] ReadPixels(Image source, int width, int height)
        {
            using (Bitmap copy = new Bitmap(width, height, PixelFormat.Format32bppArgb))
            {
                using (Graphics g = Graphics.FromImage(copy))
                {
                    g.DrawImage(source, new Rectangle(0, 0, width, height), 0, 0, width, height, GraphicsUnit.Pixel);
                }
                BitmapData data = copy.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
                int[] pixels = new int[width * height];
                for (int y = 0; y < height; y++)
                {
                    Marshal.Copy(data.Scan0 + y * data.Stride, pixels, y * width, width);
                }
                copy.UnlockBits(data);
                return pixels;
            }
        }

        /// <summary>
        /// Child slot at a level: one bit of each channel, taken from the most significant down.
        /// </summary>
        private static int ChildIndex(int argb, int level)
        {
            int shift = 7 - level;
            return (((argb >> (16 + shift)) & 1) << 2) | (((argb >> (8 + shift)) & 1) << 1) | ((argb >> shift) & 1);
        }

        private void AddColor(int argb)
        {
            Node node = root;
            for (int level = 0; !node.IsLeaf; level++)
            {
                if (level == maxColorBits)
                {
                    node.IsLeaf = true;
                    leafCount++;
                    break;
                }
                int i = ChildIndex(argb, level);
                if (node.Children[i] == null)
                {
                    node.Children[i] = new Node();
                    if (level + 1 < maxColorBits)
                    {
                        reducible[level + 1].Add(node.Children[i]);
                    }
                }
                node = node.Children[i];
            }
            node.PixelCount++;
            node.Red += (argb >> 16) & 0xFF;
            node.Green += (argb >> 8) & 0xFF;
            node.Blue += argb & 0xFF;
        }

        /// <summary>
        /// Folds the children of the deepest reducible node into it, so it becomes one leaf.
        /// </summary>
        private void Reduce()
        {
            int level = maxColorBits - 1;
            while (level > 0 && reducible[level].Count == 0)
            {
                level--;
            }
            Node node = level == 0 ? root : reducible[level][reducible[level].Count - 1];
            if (level > 0)
            {
                reducible[level].RemoveAt(reducible[level].Count - 1);
            }
            int removed = 0;
            for (int i = 0; i < 8; i++)
            {
                Node child = node.Children[i];
                if (child == null)
                {
                    continue;
                }
                Fold(child, node);
                if (child.IsLeaf)
                {
                    removed++;
                }
                node.Children[i] = null;
            }
            if (!node.IsLeaf)
            {
                node.IsLeaf = true;
                leafCount++;
            }
            leafCount -= removed;
        }

        /// <summary>
        /// Adds the counts of a reduced child into its parent; a child is a leaf once its own
        /// children were reduced, so only its sums are taken.
        /// </summary>
        private static void Fold(Node child, Node parent)
        {
            parent.PixelCount += child.PixelCount;
            parent.Red += child.Red;
            parent.Green += child.Green;
            parent.Blue += child.Blue;
        }

        private static void BuildPalette(Node node, Color[] entries, ref int index)
        {
            if (node.IsLeaf)
            {
                node.PaletteIndex = index;
                int n = node.PixelCount == 0 ? 1 : node.PixelCount;
                // Alpha is ignored: every palette entry is opaque. The public library instead maps
                // fully transparent pixels to an extra transparent palette entry.
                entries[index++] = Color.FromArgb((int)(node.Red / n), (int)(node.Green / n), (int)(node.Blue / n));
                return;
            }
            foreach (Node child in node.Children)
            {
                if (child != null)
                {
                    BuildPalette(child, entries, ref index);
                }
            }
        }

        private int FindIndex(int argb)
        {
            Node node = root;
            for (int level = 0; !node.IsLeaf; level++)
            {
                node = node.Children[ChildIndex(argb, level)];
            }
            return node.PaletteIndex;
        }
    }
}
