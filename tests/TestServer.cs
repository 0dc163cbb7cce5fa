using System.IO;
using Stubs;

namespace Tests
{
    /// <summary>
    /// Starts the stand-in server once, in-process, on the port that App.config names, over a copy
    /// of the sample data in stubs/data.
    /// </summary>
    internal static class TestServer
    {
        private static readonly object Gate = new object();
        private static Server _server;

        /// <summary>
        /// A fresh copy of stubs/data, which the tests may change.
        /// </summary>
        public static readonly string DataDir = Path.Combine(Path.GetTempPath(), "stand-in-data");

        public static void Start()
        {
            lock (Gate)
            {
                if (_server == null)
                {
                    string source = Path.GetDirectoryName(typeof(TestServer).Assembly.Location);
                    while (!Directory.Exists(Path.Combine(source, "stubs", "data")))
                    {
                        source = Path.GetDirectoryName(source);
                    }
                    source = Path.Combine(source, "stubs", "data");
                    if (Directory.Exists(DataDir))
                    {
                        Directory.Delete(DataDir, true);
                    }
                    foreach (string file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
                    {
                        string copy = DataDir + file.Substring(source.Length);
                        Directory.CreateDirectory(Path.GetDirectoryName(copy));
                        File.Copy(file, copy);
                    }
                    _server = new Server(8642, DataDir);
                    _server.Start();
                }
            }
        }
    }
}
