using System.IO;
using Stubs;

namespace Tests
{
    /// <summary>
    /// Starts the stand-in server once, in-process, on the port that App.config names, over the
    /// sample data in stubs/data.
    /// </summary>
    internal static class TestServer
    {
        private static readonly object Gate = new object();
        private static Server _server;

        public static string DataDir
        {
            get
            {
                string dir = Path.GetDirectoryName(typeof(TestServer).Assembly.Location);
                while (!Directory.Exists(Path.Combine(dir, "stubs", "data")))
                {
                    dir = Path.GetDirectoryName(dir);
                }
                return Path.Combine(dir, "stubs", "data");
            }
        }

        public static void Start()
        {
            lock (Gate)
            {
                if (_server == null)
                {
                    _server = new Server(8642, DataDir);
                    _server.Start();
                }
            }
        }
    }
}
