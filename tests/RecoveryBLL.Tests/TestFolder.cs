using System;
using System.IO;
using RecoveryBLL.Utility;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RecoveryBLL.Tests
{
    /// <summary>
    /// A temporary folder for one test, whose Export folder is the export root of the run.
    /// </summary>
    public sealed class TestFolder : IDisposable
    {
        public string Root { get; }
        public string Export { get; }

        public TestFolder()
        {
            Root = Path.Combine(Path.GetTempPath(), "RecoveryBLL.Tests", Guid.NewGuid().ToString("N"));
            Export = Path.Combine(Root, "Export");
            Directory.CreateDirectory(Export);
            RecoveryCaches.CreateInstence().ExportRootPath = Export;
        }

        /// <summary>
        /// Writes a file below Root and gives its path.
        /// </summary>
        public string File(string relativePath, string text = "data")
        {
            string path = Path.Combine(Root, relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            System.IO.File.WriteAllText(path, text);
            return path;
        }

        public string[] Exported(string kind, string pattern = "*")
        {
            string folder = Path.Combine(Export, kind);
            return Directory.Exists(folder) ? Directory.GetFiles(folder, pattern) : new string[0];
        }

        public void Dispose()
        {
            try
            {
                Directory.Delete(Root, true);
            }
            catch (Exception)
            {
            }
        }
    }
}
