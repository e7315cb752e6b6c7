/*
 * Update-check tests: a loopback HttpListener answers one request per test, and each listener gets
 * a new port, which is also written to the shared static basurl.
 */
using System.Net;
using System.Text;
using System.Threading.Tasks;
using InstallVs;
using Xunit;

namespace InstallVs.Tests
{
    /// <summary>
    /// 更新检查：本机HttpListener代替更新服务器。同一类的测试依次运行，共用basurl
    /// </summary>
    public class UpdateTests
    {
        /// <summary>
        /// Post-incremented on every use, so the first Serve gets 18760, the next 18761, and no
        /// port is reused.
        /// </summary>
        private static int port = 18760;

        /// <summary>
        /// 在新端口上回答一次请求，返回请求的路径
        /// </summary>
        private static Task<string> Serve(string body)
        {
            InstallControl.basurl = "http://127.0.0.1:" + port++ + "/";
            var listener = new HttpListener();
            listener.Prefixes.Add(InstallControl.basurl);
            listener.Start();
            // The listener is started before Serve returns, so a request made right after finds
            // it; GetContext then waits for it on a pool thread.
            return Task.Run(() =>
            {
                HttpListenerContext context = listener.GetContext();
                byte[] bytes = Encoding.UTF8.GetBytes(body);
                context.Response.ContentLength64 = bytes.Length;
                context.Response.KeepAlive = false;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
                listener.Stop();
                return context.Request.Url.AbsolutePath;
            });
        }

        [Fact]
        public async Task GetUpdate_ReadsVersionAndHas()
        {
            Task<string> path = Serve("{\"Version\":\"2.1.0\",\"Has\":\"true\"}");

            UpdateResponse reply = Utils.GetUpdate();

            // GetUpdate asks for basurl plus public/updateversionhas, so basurl must end with '/'.
            Assert.Equal("/public/updateversionhas", await path);
            Assert.Equal("2.1.0", reply.Version);
            Assert.Equal("true", reply.Has);
        }

        [Fact]
        public async Task GetUpdate_NullOnEmptyBodyOrNoServer()
        {
            Task<string> path = Serve("");
            Assert.Null(Utils.GetUpdate());
            await path;

            // Nothing listens on this new port, so the failed connection must give null rather
            // than throw.
            InstallControl.basurl = "http://127.0.0.1:" + port++ + "/";
            Assert.Null(Utils.GetUpdate());
        }

        [Fact]
        public async Task GetUrl_ParsesJObject()
        {
            Task<string> path = Serve("{\"Version\":\"2.1.0\"}");

            Assert.Equal("2.1.0", (string)Utils.Get(InstallControl.basurl + "x")["Version"]);
            await path;
        }
    }
}
