/*
 * Tests whether the server is reachable by downloading the connectivity-check URL through the
 * proxy-aware client, logging the start and any failure as install steps. Any exception yields
 * false.
 */
using System;
using System.Text;
using System.Net.NetworkInformation;
using System.Net;
using InsMan.Cmn;

namespace InsMan.Cmn
{
    /// <summary>
    /// ネットワーク
    /// </summary>
    public static class NetWork
    {
        /// <summary>
        /// Webliサーバーにアクセス可能か
        /// </summary>
        /// <returns></returns>
        public static bool CheckWebliServer()
        {
            try
            {
                Log.InstallStep($"ネット接続の確認開始");

                using (WebClientProxy client = new WebClientProxy())
                {
                    client.Encoding = Encoding.UTF8;
                    client.Headers[HttpRequestHeader.ContentType] = "application/json";
                    // The response body is discarded; only whether the request completes matters.
                    client.DownloadString(Cmn.Proxy.NetCheckUrl);
                }
                return true;
            }
            catch (Exception e)
            {
                Log.InstallStep($"ネット接続の確認失敗：{e.Message}", true);
                return false;
            }
        }
    }
}
