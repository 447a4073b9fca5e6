/*
 * Puts a small HTTP proxy on the loopback address. It answers 200 "ok" only when the request
 * carries Basic credentials for user:pass, and 407 otherwise. WebClientProxy reaches that proxy
 * through http_proxy, first with the login set and then with an empty password. The old http_proxy
 * value and the login are put back afterwards.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using InsMan.Cmn;
using Xunit;

namespace InsMan.Tests
{
    public class ProxyTests
    {
        /// <summary>
        /// プロキシ認証：ログイン済み（Proxy.IsValid）なら WebClientProxy がその資格情報でプロキシを通り、
        /// パスワードが無ければ資格情報を付けずに 407 で断られる
        /// </summary>
        [Fact]
        public void 認証付きプロキシを通る()
        {
            // 127.0.0.1 のプロキシ役：Basic 認証の user:pass だけを通す
            var listener = new TcpListener(IPAddress.Loopback, 0);
            // Port 0 makes the OS choose a free port, which is read back for http_proxy.
            listener.Start();
            // Base64 of "user:pass" after "Basic ", which is the exact header line the fake proxy
            // accepts.
            var expected = "Proxy-Authorization: Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes("user:pass"));
            Task.Run(() =>
            {
                try
                {
                    // Serves one connection at a time until listener.Stop makes AcceptTcpClient
                    // throw. That exception is caught and ends the task.
                    while (true)
                        using (var client = listener.AcceptTcpClient())
                        {
                            var stream = client.GetStream();
                            var reader = new StreamReader(stream);
                            var authorized = false;
                            // Reads header lines up to the blank line that ends them. Any line
                            // equal to the expected header authorizes the request.
                            for (var line = reader.ReadLine(); !string.IsNullOrEmpty(line); line = reader.ReadLine())
                                authorized |= line == expected;
                            var response = Encoding.ASCII.GetBytes(authorized
                                ? "HTTP/1.1 200 OK\r\nContent-Length: 2\r\nConnection: close\r\n\r\nok"
                                : "HTTP/1.1 407 Proxy Authentication Required\r\nProxy-Authenticate: Basic realm=\"proxy\"\r\nContent-Length: 0\r\nConnection: close\r\n\r\n");
                            stream.Write(response, 0, response.Length);
                        }
                }
                catch (Exception) { }
            });
            var oldProxy = Environment.GetEnvironmentVariable("http_proxy");
            // Points http_proxy at the listener, so the target host is never contacted directly.
            Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port);
            try
            {
                Proxy.UserName = "user";
                Proxy.Password = "pass";
                Assert.True(Proxy.IsValid());
                using (var web = new WebClientProxy())
                    Assert.Equal("ok", web.DownloadString("http://proxy-target.example/"));

                // An empty password makes the login invalid, so no credentials are sent and the
                // proxy answers 407.
                Proxy.Password = string.Empty;
                Assert.False(Proxy.IsValid());
                using (var web = new WebClientProxy())
                {
                    var ex = Assert.Throws<WebException>(() => web.DownloadString("http://proxy-target.example/"));
                    // The 407 comes back as a WebException whose response carries the status code.
                    Assert.Equal(407, (int)((HttpWebResponse)ex.Response).StatusCode);
                }
            }
            finally
            {
                // Runs even when an assertion fails, so other tests see the old proxy setting and
                // no login.
                Environment.SetEnvironmentVariable("http_proxy", oldProxy);
                Proxy.UserName = Proxy.Password = string.Empty;
                listener.Stop();
            }
        }
    }
}
