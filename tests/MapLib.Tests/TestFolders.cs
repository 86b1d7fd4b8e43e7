using System;
using System.IO;
using MapLib.Files;
using Xunit;

// The library keeps its folders and switches in static fields, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MapLib.Tests
{
    /// <summary>
    /// A fresh temporary folder for one test, with MapFile's three folders and Sky.Map.MapFile
    /// pointed inside it before anything reads them.
    /// </summary>
    public sealed class TestFolders : IDisposable
    {
        public readonly string Root;

        public TestFolders()
        {
            Root = Path.Combine(Path.GetTempPath(), "maplib-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Root);
            MapFile.MapFilePath = Path.Combine(Root, "files");
            MapFile.DownLoadPath = Path.Combine(Root, "download");
            MapFile.MapCachePath = Path.Combine(Root, "cache");
            global::Sky.Map.MapFile = Path.Combine(Root, "sky");
        }

        public string PathOf(string name)
        {
            return Path.Combine(Root, name);
        }

        public void Dispose()
        {
            try { Directory.Delete(Root, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
        }
    }
}
