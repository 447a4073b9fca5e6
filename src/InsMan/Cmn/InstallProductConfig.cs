/*
 * Posts JSON requests to the update server through WebClientProxy. One request sends the installed
 * product list to the Update endpoint, synchronously or asynchronously, and returns the raw
 * response string. The other sends a product id to the TreeInfo endpoint and converts the reply
 * into an InstallProduct. Each request builds its own client and relays that client's upload
 * progress through OnUploadProgressChanged. Update requests let exceptions reach the caller, while
 * the tree fetch logs the failure and returns null.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using System.Windows;

namespace InsMan.Cmn
{
    /// <summary>
    /// インストール製品構成および切替コンフィグを提供するクラス
    /// </summary>
    public class InstallProductConfig
    {
        #region イベント設定

        /// <summary>
        /// インストール製品情報DL進捗通知イベント
        /// </summary>
        public event DownloadProgressChangedHandler OnDownloadProgressChanged
            = delegate { };

        /// <summary>
        /// 進捗通知ハンドラ
        /// </summary>
        /// <param name="sender">呼出元オブジェクト</param>
        /// <param name="e">進捗情報</param>
        public delegate void DownloadProgressChangedHandler(object sender, DownloadProgressChangedEventArgs e);

        /// <summary>
        /// アップロード情報UL進捗通知イベント
        /// </summary>
        public event UploadProgressChangedHandler OnUploadProgressChanged
            = delegate { };

        /// <summary>
        /// 進捗通知ハンドラ
        /// </summary>
        /// <param name="sender">呼出元オブジェクト</param>
        /// <param name="e">進捗情報</param>
        public delegate void UploadProgressChangedHandler(object sender, UploadProgressChangedEventArgs e);

        #endregion

        #region ユーティリティメソッド

        /// <summary>
        /// A fresh client is built for every call, so headers and progress handlers never build up
        /// across requests. The sync and async update calls share this setup through the out
        /// parameters.
        /// </summary>
        private void MakeUpdateConfigWebClient(out WebClientProxy wc, out Uri url, out string postData, System.Collections.Generic.List<InstallProduct> productList)
        {
            url = new Uri(Config.ServerApi(WebAPI.Update));
            wc = new WebClientProxy();
            // WebClient.Encoding controls how UploadString encodes the JSON body and decodes the
            // response, so both sides use UTF-8.
            wc.Encoding = System.Text.Encoding.UTF8;
            wc.Headers[HttpRequestHeader.ContentType] = "application/json";
            // Progress is relayed with the client as sender, so subscribers receive it for
            // whichever request is running.
            wc.UploadProgressChanged += delegate (Object sencer, UploadProgressChangedEventArgs e)
            {
                OnUploadProgressChanged(sencer, e);
            };
            postData = Json.MakeUpdateConfigPostData(productList);
        }

        #endregion

        #region WebClient

        /// <summary>
        /// サーバから情報を取得する
        /// </summary>
        /// <param name="productList">更新処理で使用するproductlistを渡す</param>
        /// <returns>サーバからの応答文字列</returns>
        public string DonwloadUpdateConfig(System.Collections.Generic.List<InstallProduct> productList)
        {
            WebClientProxy wc;
            Uri url;
            string postData;
            MakeUpdateConfigWebClient(out wc, out url, out postData, productList);
            // This call blocks the calling thread until the server replies. Network or HTTP errors
            // are not caught here and reach the caller.
            return wc.UploadString(url, "POST", postData);
        }

        /// <summary>
        /// サーバから情報を取得する
        /// </summary>
        /// <param name="productList">更新処理で使用するproductlistを渡す</param>
        /// <returns>サーバからの応答文字列</returns>
        public async Task<string> DonwloadUpdateConfigTaskAsync(System.Collections.Generic.List<InstallProduct> productList)
        {
            WebClientProxy wc;
            Uri url;
            string postData;
            MakeUpdateConfigWebClient(out wc, out url, out postData, productList);
            // This is the same request without blocking. Faults surface when the returned task is
            // awaited.
            return await wc.UploadStringTaskAsync(url, "POST", postData);
        }

        /// <summary>
        /// サーバから情報を取得する
        /// </summary>
        /// <param name="productId">IDで取得したいproductを流す</param>
        /// <returns>取得したInstallProductが入る</returns>
        public async Task<InstallProduct> DownloadInstallConfigTaskAsync(int productId)
        {
            var path = new Uri(Config.ServerApi(WebAPI.TreeInfo));

            var wc = new WebClientProxy();
            wc.Encoding = System.Text.Encoding.UTF8;
            wc.Headers[HttpRequestHeader.ContentType] = "application/json";
            wc.UploadProgressChanged += delegate (Object sencer, UploadProgressChangedEventArgs e)
            {
                OnUploadProgressChanged(sencer, e);
            };

            var postData = Json.MakeDownloadConfigPostData(productId);
            // Both a failed request and a failed conversion of the reply are caught, so callers
            // must treat null as "no tree available".
            try
            {
                return Json.ToInstallProduct(await wc.UploadStringTaskAsync(path, "POST", postData));
            }
            catch (Exception ex)
            {
                // The log entry combines the endpoint URL with the exception message.
                Log.InstallStep(path + "のアクセス失敗：" + ex.Message, true);
                return null;
            }
        }

        /// <summary>
        /// InstallProductのidを再割り当て処理
        /// </summary>
        private void ModifyProductId(ref System.Collections.Generic.List<InstallProduct> data, int productId)
        {
            // Stamps productId on every node at every depth. For example, a root with two children
            // that each have one child gives five nodes set to the same id. Nodes whose children
            // list is null end the recursion. The recursive call does not replace the list, so
            // writing it back stores the same reference.
            foreach (var n in data)
            {
                n.productId = productId;
                if (n.children != null)
                {
                    var children = n.children;
                    ModifyProductId(ref children, productId);
                    n.children = children;
                }
            };
        }
        #endregion
    }
}
