/*
 * Passes a list of install products as one JSON line over a named pipe to another process. Both
 * sending methods create the server end and wait for a client; the receiver connects as the client
 * and reads to the end of the stream. That end comes only when the sender disposes its writer
 * after the single line, so each exchange carries exactly one list. All three methods use the same
 * pipe name, so sender and receiver must agree on it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using InsMan.Cmn;

namespace InsMan.Cmn
{
    /// <summary>
    /// ダウンロードしたファイルを解凍してインストールするためのパイプ処理
    /// </summary>
    public static class Pipe
    {
        // パイプ名
        private const string pipeName = "obronor_pipe";

        /// <summary>
        /// インストール情報送信(単純な送りっぱなし)
        /// </summary>
        public static void PostUpdateInfo(
            List<InstallProduct> updateInfoList
        )
        {
            // This sender waits for a client with no timeout, so it blocks until the receiver
            // connects.
            using (NamedPipeServerStream pipeServer = new NamedPipeServerStream(pipeName, PipeDirection.Out))
            {
                // 受信クラスが受信するまで待つ
                pipeServer.WaitForConnection();

                // インストール製品情報をパイプ応答
                string json = Json.InstallProductListToStirng(updateInfoList);
                // Disposing the writer also closes the pipe, which ends the client's ReadToEnd.
                using (StreamWriter sw = new StreamWriter(pipeServer))
                {
                    sw.AutoFlush = true;
                    sw.WriteLine(json);
                }
            }
        }

        /// <summary>
        /// インストール情報送信
        /// </summary>
        /// <param name="updateInfoList"></param>
        /// <returns></returns>
        public static bool PostUpdateInfoTaskAsync(
            List<InstallProduct> updateInfoList
        )
        {
            using (NamedPipeServerStream pipeServer = new NamedPipeServerStream(pipeName, PipeDirection.InOut, 1, PipeTransmissionMode.Message, PipeOptions.Asynchronous))
            {
                // 受信クラスが受信するまで待つ
                var asyncResult = pipeServer.BeginWaitForConnection(null, null);
                // Polls the connection state five times with one-second sleeps. If no client
                // connects within about five seconds, it returns false and disposes the server
                // with the wait still pending.
                for (var i = 0; i < 5; i++)
                {
                    if (asyncResult.IsCompleted)
                    {
                        pipeServer.EndWaitForConnection(asyncResult);
                        // インストール製品情報をパイプ応答
                        using (StreamWriter sw = new StreamWriter(pipeServer))
                        {
                            sw.AutoFlush = true;
                            string json = Json.InstallProductListToStirng(updateInfoList);
                            sw.WriteLine(json);
                        }
                        return true;
                    }
                    Thread.Sleep(1000);
                }
            }
            return false;
        }

        /// <summary>
        /// インストール情報受信
        /// </summary>
        /// <param name="updateInfoList">アップデート情報の取得先</param>
        public static bool ReceiveUpdateInfo(out List<InstallProduct> updateInfoList)
        {
            // 失敗返しなので初期化
            updateInfoList = null;

            using (NamedPipeClientStream pipeClient = new NamedPipeClientStream(".", pipeName, PipeDirection.In))
            {
                try
                {
                    // The timeout is in milliseconds: 5000 ms. Any connect exception is treated as
                    // failure.
                    pipeClient.Connect(5 * 1000);
                }
                catch (Exception)
                {
                    // タイムアウト
                    return false;
                }

                if (!pipeClient.IsConnected) return false;

                using (StreamReader sr = new StreamReader(pipeClient))
                {
                    // インストール製品情報をパイプから受信
                    string json = sr.ReadToEnd();
                    // An unparsable payload that yields null makes the method return false.
                    updateInfoList = Json.ToInstallProductList(json);
                }

                return updateInfoList != null;
            }
        }        
    }
}
