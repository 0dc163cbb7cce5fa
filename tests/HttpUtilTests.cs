using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using FMRadio.Core;
using Xunit;

namespace Tests
{
    public class HttpUtilTests
    {
        private const string Image = "http://localhost:8642/albums/Albums/Album_1/AlbumImage.png?download";
        private const string Missing = "http://localhost:8642/albums/Albums/none.png?download";
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "http-tests");

        public HttpUtilTests()
        {
            TestServer.Start();
            Directory.CreateDirectory(_dir);
        }

        [Fact]
        public void GetsTheBodyOrEmptyOnFailure()
        {
            Assert.StartsWith("<ArrayOfSource>", HttpUtil.HttpGet("http://localhost:8642/radio/getsource"));
            Assert.Equal("", HttpUtil.HttpGet(Missing));
            Assert.Equal("", HttpUtil.HttpGet(null));
        }

        [Fact]
        public async Task PostsXmlWithTheHeaders()
        {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://localhost:8643/");
            listener.Start();
            Task<string> received = Task.Run(() =>
            {
                HttpListenerContext context = listener.GetContext();
                string seen = context.Request.ContentType + "|" + context.Request.Headers["X-Id"] + "|" + new StreamReader(context.Request.InputStream).ReadToEnd();
                byte[] reply = Encoding.UTF8.GetBytes("<ok/>");
                context.Response.OutputStream.Write(reply, 0, reply.Length);
                context.Response.Close();
                return seen;
            });

            string result = HttpUtil.HttpPost("http://localhost:8643/post", "<item/>", new Dictionary<string, string> { { "X-Id", "42" } });

            Assert.Equal("<ok/>", result);
            Assert.Equal("text/xml; charset=UTF-8|42|<item/>", await received);
            listener.Close();
        }

        [Fact]
        public void DownloadsAFileOnlyWhenTheDownloadSucceeds()
        {
            string file = Path.Combine(_dir, "sub", "image.png");
            Assert.True(HttpUtil.HttpDownload(Image, file));
            Assert.Equal(File.ReadAllBytes(Path.Combine(TestServer.DataDir, "albums", "Albums", "Album_1", "AlbumImage.png")), File.ReadAllBytes(file));
            Assert.False(HttpUtil.HttpDownload(Missing, Path.Combine(_dir, "missing.png")));
            Assert.False(File.Exists(Path.Combine(_dir, "missing.png")));

            string async = Path.Combine(_dir, "async.png");
            File.Delete(async);
            Assert.True(Download(Image, async));
            Assert.True(File.Exists(async));

            File.WriteAllText(async, "kept");
            Assert.False(Download(Missing, async));
            Assert.Equal("kept", File.ReadAllText(async));

            // The target cannot be replaced: the callback hears of it, and the process goes on.
            string taken = Path.Combine(_dir, "taken.png");
            Directory.CreateDirectory(taken);
            Assert.False(Download(Image, taken));
        }

        [Fact]
        public void ClosesTheFileWhenTheDownloadBreaksOff()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Task.Run(() =>
            {
                using (Socket client = listener.AcceptSocket())
                {
                    new NetworkStream(client).ReadByte();
                    client.Send(Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: 100000\r\n\r\n" + new string('x', 5000)));
                }
            });
            string file = Path.Combine(_dir, "broken.png");

            Assert.False(HttpUtil.HttpDownload("http://localhost:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/broken", file));

            listener.Stop();
            Assert.DoesNotContain(file, Directory.GetFiles("/proc/self/fd").Select(LinkTarget));
        }

        [DllImport("libc")]
        private static extern int readlink(string path, byte[] buffer, int size);

        private static string LinkTarget(string link)
        {
            byte[] buffer = new byte[4096];
            return Encoding.UTF8.GetString(buffer, 0, System.Math.Max(0, readlink(link, buffer, buffer.Length)));
        }

        private static bool Download(string url, string file)
        {
            TaskCompletionSource<bool> done = new TaskCompletionSource<bool>();
            HttpUtil.AsyncHttpDownload(url, file, success => done.SetResult(success));
            Assert.True(done.Task.Wait(5000));
            return done.Task.Result;
        }
    }
}
