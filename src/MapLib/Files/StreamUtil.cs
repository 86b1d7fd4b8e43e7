/*
 * Copies a stream's remaining bytes into a byte array by reading 8192-byte chunks until the input
 * reports no more data.
 */
using System.IO;

namespace MapLib.Files
{
    public static class StreamUtil
    {
        private const int BufferSize = 8192;
        public static void CopyTo(Stream input, Stream output)
        {
            byte[] buffer = new byte[BufferSize];
            int bytesRead;
            // A read of 0 marks the end; a shorter read writes only the bytes it got.
            while ((bytesRead = input.Read(buffer, 0, buffer.Length)) > 0)
            {
                output.Write(buffer, 0, bytesRead);
            }
        }
        public static byte[] ReadFully(Stream input)
        {
            MemoryStream ms = new MemoryStream();
            CopyTo(input, ms);
            return ms.ToArray();
        }
    }
}
