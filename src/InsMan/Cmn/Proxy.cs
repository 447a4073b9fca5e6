/*
 * Tests whether a fixed server address can be reached, going through the system proxy when one
 * applies and asking the user for proxy credentials when the proxy answers 407. Check sends a
 * light request with AccessCheckClient. On a 407 it builds a prompt from the Proxy-Authenticate
 * header, shows the login window and retries with the entered credentials. Credentials are kept in
 * the static UserName and Password, which the login window reads and updates, so they last for the
 * whole process. WebClientProxy reads the same statics and attaches them to each request once both
 * are non-empty.
 */
using System;
using System.Net;
using System.Text.RegularExpressions;
using System.Windows;

namespace InsMan.Cmn
{
    public static class Proxy
    {
        /// <summary>
        /// プロキシユーザ名（ログイン後有効）
        /// </summary>
        public static string UserName { get; set; } = string.Empty;

        /// <summary>
        /// プロキシパスワード（ログイン後有効）
        /// </summary>
        public static string Password { get; set; } = string.Empty;

        /// <summary>
        /// アクセス可能チェック用URL
        /// </summary>
        public static string NetCheckUrl { get; } = "https://auth.example/WebLicense/WebLicense/CheckSqlServerRunning";

        /// <summary>
        /// プロキシ認証が有効か
        /// </summary>
        /// <returns></returns>
        public static bool IsValid()
        {
            // Both values must be non-empty, so a user name with an empty password counts as not
            // set and WebClientProxy sends no credentials.
            return !string.IsNullOrEmpty(UserName) && !string.IsNullOrEmpty(Password);
        }

        /// <summary>
        /// サーバーに接続可能か確認する
        /// </summary>
        /// <returns></returns>
        public static bool Check()
        {
            // ネットまわりがおかしいとなる
            if (!System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable())
            {
                // With no network interface up, no request is made and the check fails at once
                // without any message.
                return false;
            }

            Uri uri = new Uri(NetCheckUrl);

            try
            {
                AccessCheckClient cli = new AccessCheckClient();
                // GetProxy returns the target URI itself when the system settings bypass the proxy
                // for it, so equality with uri means a direct connection.
                Uri proxyUri = WebRequest.GetSystemWebProxy().GetProxy(uri);

                if (proxyUri != uri)
                {
                    // Passing false for bypassOnLocal sends even local addresses through this
                    // proxy.
                    cli.Proxy = new WebProxy(proxyUri, false);
                }
                else
                {
                    // Null forces a direct connection instead of letting WebClient use its default
                    // proxy.
                    cli.Proxy = null;
                }
                // The response body is thrown away; only whether the call throws matters, and with
                // the default Method this is a HEAD request.
                cli.DownloadString(uri);
            }
            catch (WebException webEx)
            {
                // プロキシ認証必須
                if (webEx.Status == WebExceptionStatus.ProtocolError)
                {
                    HttpWebResponse res = (webEx.Response as HttpWebResponse);
                    // Only a 407 leads to the login prompt; any other protocol error, and
                    // non-protocol failures such as timeouts, fall through to false with no
                    // message.
                    if (res.StatusCode == HttpStatusCode.ProxyAuthenticationRequired)
                    {
                        var loginFormMessage = AuthMessage(res);
                        if (AuthenticateProxy(uri, loginFormMessage))
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
            catch (Exception e)
            {
                // 他エラーはメッセージを出す
                MessageBox.Show(e.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// プロキシ認証のメッセージを生成
        /// </summary>
        /// <param name="response"></param>
        /// <returns></returns>
        private static string AuthMessage(System.Net.HttpWebResponse response)
        {
            var authHeader = response.Headers[HttpResponseHeader.ProxyAuthenticate];
            // Lowercasing happens before the match, so the realm shown to the user is lowercase
            // too: Basic realm="Corp" yields corp.
            authHeader = authHeader.ToLower();
            var m = Regex.Match(authHeader, "basic realm=\\\"(?<area>.+)\\\"");
            // When the header carries no basic realm, the whole lowercased header is shown
            // instead.
            if (m != null)
            {
                var g = m.Groups["area"];
                if (g.Success)
                {
                    authHeader = g.Value;
                }
            }
            var uri = response.ResponseUri.AbsoluteUri;
            return $"サーバーではユーザー名とパスワードが必要です。\nサーバーからのメッセージ：{authHeader}";
        }

        /// <summary>
        /// プロキシ認証専用ウィンドウ表示
        /// ユーザー情報が登録されていればOk押下し、なければキャンセルする
        /// </summary>
        /// <param name="loginFormMessage"></param>
        /// <returns></returns>
        private static bool ShowLoginWindow(
            string loginFormMessage
        )
        {
            var wnd = new InsMan.Window.ProxyLoginWindow();
            wnd.Message = loginFormMessage;
            wnd.UserName = UserName;
            wnd.UserPass = Password;
            // ShowDialog blocks until the window closes; a null or false result means cancel, and
            // the stored credentials stay unchanged.
            bool? rt = wnd.ShowDialog();
            if (!rt.HasValue)
            {
                return false;
            }
            else if (!rt.Value)
            {
                return false;
            }
            // Only on OK are the entered values saved to the statics, where WebClientProxy also
            // picks them up.
            UserName = wnd.UserName;
            Password = wnd.UserPass;
            return true;
        }

        /// <summary>
        /// プロキシ認証
        /// </summary>
        /// <param name="requestUri"></param>
        /// <param name="loginFormMessage"></param>
        private static bool AuthenticateProxy(Uri requestUri, string loginFormMessage)
        {
            // プロキシ認証待ち画面
            bool rt = ShowLoginWindow(loginFormMessage);
            if (!rt)
            {
                return false;
            }
            // A new client is built for the retry, and credentials are attached only when a proxy
            // is actually in the path.
            AccessCheckClient cli = new AccessCheckClient();
            Uri proxyUri = WebRequest.GetSystemWebProxy().GetProxy(requestUri);
            if (proxyUri != requestUri)
            {
                cli.Proxy = new WebProxy(proxyUri, false);
                cli.Proxy.Credentials = new NetworkCredential(UserName, Password);
            }
            else
            {
                cli.Proxy = null;
            }
            try
            {
                cli.DownloadString(requestUri);
                // Reaching here means the credentials were accepted, so Check reports the server
                // reachable.
                return true;
            }
            catch (Exception)
            {
                // 認証に失敗しても Check の呼び出し元へ例外を出さず、接続できないとして返す
                return false;
            }
        }
    }

    /// <summary>
    /// WebClient that picks the system proxy for each request address and, once Proxy.IsValid is
    /// true, sends the stored proxy credentials with it.
    /// </summary>
    public class WebClientProxy : WebClient
    {
        protected override System.Net.WebRequest GetWebRequest(Uri address)
        {
            System.Net.WebRequest request = base.GetWebRequest(address);
            Uri proxyUri = WebRequest.GetSystemWebProxy().GetProxy(address);

            if (proxyUri != address)
            {
                request.Proxy = new WebProxy(proxyUri, false);
                if (Cmn.Proxy.IsValid())
                {
                    request.Proxy.Credentials = new NetworkCredential(Cmn.Proxy.UserName, Cmn.Proxy.Password);
                }
            }
            else
            {
                request.Proxy = null;
            }

            return request;
        }
    }

    /// <summary>
    /// WebClient whose requests use the verb in Method, HEAD unless changed, so a reachability
    /// check need not fetch a body.
    /// </summary>
    public class AccessCheckClient : WebClient
    {
        public string Method { get; set; } = "HEAD";

        protected override System.Net.WebRequest GetWebRequest(Uri address)
        {
            System.Net.WebRequest request = base.GetWebRequest(address);
            // A null or empty Method keeps the verb WebClient chose, such as GET for
            // DownloadString.
            if (!string.IsNullOrEmpty(Method))
            {
                request.Method = Method;
            }

            return request;
        }
    }
}
