/*
 * Keeps one shared static LogData record for the logged-in user and this machine, and turns each
 * install event into a log record. InitUserInfo must succeed first: it fills the identity fields,
 * creates a session key and resolves the log API address. Each event method overwrites the
 * event-specific fields of the shared record and calls Post. Post clones the record, writes it as
 * a comma-separated line to the local install log, and queues a JSON POST on the worker thread.
 * Messages flagged as errors are also kept in a list until cleared, and WaitPostEnd blocks until
 * the queue drains.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using InsMan.Cmn;

namespace InsMan.Cmn
{
    /// <summary>
    /// ログ出力
    /// </summary>
    public static class Log
    {
        #region 変数
        /// <summary>
        /// 端末のユーザー情報
        /// </summary>
        private static LogData data = new LogData();

        /// <summary>
        /// ログAPI
        /// </summary>
        private static Uri logApi = null;

        /// <summary>
        /// 非同期送信用のThreadクラス
        /// </summary>
        private static WorkerThread thread = new WorkerThread();

        /// <summary>
        /// エラー記録用
        /// </summary>
        private static List<String> errorList = new List<string>();
        #endregion

        #region 公開メソッド
        /// <summary>
        /// 管理画面上の端末のユーザー情報を指定
        /// </summary>
        /// <param name="id">ユーザーID</param>
        /// <param name="pass">ユーザーパスワード</param>
        /// <param name="name">ユーザー表示名</param>
        /// <param name="logtype">ログタイプ</param>
        /// <returns></returns>
        public static Boolean InitUserInfo(String id, String pass, String name, LogType logtype)
        {
            // 管理画面上のユーザー情報を設定             
            data.Id = id;
            data.Pass = pass;
            // MakeLogString joins fields with commas, so commas in user-supplied text become "|"
            // to keep the column count fixed; for example "A,B" is stored as "A|B". name must not
            // be null because Replace is called on it.
            data.Name = name.Replace(",", "|");
            data.EnvName = Environment.UserName.Replace(",", "|");
            data.EnvDomain = Environment.UserDomainName.Replace(",", "|");
            data.Type = logtype;
            // A new GUID on every initialisation starts a new session key, which is sent with
            // every later record and returned by UniqKey.
            data.UniqKey = Guid.NewGuid().ToString();

            // ログAPI取得
            logApi = new Uri(Config.ServerApi(WebAPI.Log));
            // This overload always reports success; only the parameterless overload can return
            // false.
            return true;
        }

        /// <summary>
        /// 管理画面上のユーザー情報を指定
        /// <param name="logtype">ログタイプ</param>
        /// </summary>
        /// <returns></returns>
        public static bool InitUserInfo(LogType logtype)
        {
            // ユーザー情報取得
            string id;
            string pass;
            string name;
            // Fills id, pass and name from the stored login, which the checks below validate.
            WebLi.LoadLoginUserInfo(out id, out pass, out name);

            // ユーザー情報エラー
            if (string.IsNullOrEmpty(id))
            {
                // If any value is empty, nothing is set and the shared record keeps its previous
                // identity, if there was one.
                return false;
            }
            if (string.IsNullOrEmpty(pass))
            {
                return false;
            }
            if (string.IsNullOrEmpty(name))
            {
                return false;
            }

            // Delegates with the loaded values, so the same comma replacement and session key
            // generation apply.
            return InitUserInfo(id, pass, name, logtype);
        }

        /// <summary>
        /// タスクが消えるまで待機
        /// </summary>
        public static async System.Threading.Tasks.Task WaitPostEndTaskAsync()
        {
            // Runs the blocking poll on a pool thread, so an awaiting caller does not block its
            // own thread for up to ten minutes.
            await Task.Run(() => WaitPostEnd());
        }

        /// <summary>
        /// タスクが消えるまで待機
        /// </summary>
        public static void WaitPostEnd()
        {
            // i counts elapsed one-second sleeps.
            int i = 0;
            // インストール状態を送り終わるまでは待つ
            while (thread.JobExists())
            {
                i++;
                System.Threading.Thread.Sleep(1000);
                // The wait gives up once i exceeds 600, about ten minutes, even if jobs are still
                // queued.
                if (600 < i) break;
            }
        }

        /// <summary>
        /// ログタイプ
        /// </summary>
        /// <param name="logtype">ログタイプ</param>
        public static void ModifyLogType(LogType logtype)
        {
            // Only records posted after this call carry the new type, because already queued jobs
            // hold their own clones.
            data.Type = logtype;
        }
        #endregion

        #region ログ生成用データ作成
        /// <summary>
        /// ログ生成用データ作成
        /// </summary>
        private static string MakeLogString(LogData data)
        {
            if (data == null)
            {
                return string.Empty;
            }

            // There are 16 fields in a fixed order, starting with a local timestamp. The password
            // is never written: it becomes "****" when set and stays empty otherwise. The line
            // ends with a newline.
            return
                $"{DateTime.Now.ToString("yyyyMMddHHmmss")},{data.Id},{(string.IsNullOrEmpty(data.Pass) ? string.Empty : "****")},{data.Name},{data.EnvName},{data.EnvDomain},{data.Type},{data.Event},{data.ProductShape},{data.DataShape},{data.Ver},{data.UniqKey},{data.TotalTime},{data.Step},{data.Error},{data.AntiProduct}{Environment.NewLine}"
                ;
        }
        #endregion

        #region ログ送信
        /// <summary>
        /// ログ送信
        /// </summary>
        /// <param name="logData">ログ</param>
        private static void Post(LogData logData)
        {
            // ログ情報を複製して別スレッドで送信する
            LogData _data = logData.Clone();

            // Post works on a clone because callers keep mutating the shared record right after it
            // returns. The local line is written synchronously, so the log file keeps call order
            // even when sending lags.
            InstallLog.WriteInstallStep(MakeLogString(_data));

            // 送信処理を待たせとく
            thread.Add(new Action(() =>
            {
                // ユーザーが登録されていない場合
                if (string.IsNullOrEmpty(_data.Id)) return;
                // The client is reached only when Id is set, which requires a successful
                // InitUserInfo. Before that, queued jobs return without any network access,
                // although the local line at 152 has still been written.
                using (WebClientProxy client = new WebClientProxy {Encoding = Encoding.UTF8})
                {
                    client.Headers[System.Net.HttpRequestHeader.ContentType] = "application/json";
                    try
                    {
                        // Exceptions from serialisation or upload are swallowed, so a failed send
                        // never interrupts the install.
                        string json = Json.MakeLogPostData(_data);
                        client.UploadString(logApi, "POST", json);
                    }
                    catch (Exception) // ログ送信失敗はインストールの状態に関わらないため、握りつぶす
                    {
                        // 握りつぶし
                    }
                }
            }));
        }
        #endregion
        #region ダウンロード処理ログ送信
        /// <summary>
        /// ダウンロード開始ログ
        /// </summary>
        /// <param name="productShape">製品区分</param>
        /// <param name="dataShape">データ区分</param>
        /// <param name="ver">データのバージョン</param>
        public static void DownloadStart(ProductShape productShape, DataShape dataShape, string ver)
        {
            // Each event method resets TotalTime, Error and Step so values from the previous event
            // do not carry over. Type and AntiProduct are left as they are.
            data.ProductShape = productShape;
            data.DataShape = dataShape;
            data.Event = LogEvent.DL_ST;
            data.Ver = ver;
            data.TotalTime = string.Empty;
            data.Error = string.Empty;
            data.Step = string.Empty;
            Post(data);
        }

        /// <summary>
        /// ダウンロード終了ログ
        /// </summary>
        /// <param name="productShape">製品区分</param>
        /// <param name="dataShape">データ区分</param>
        /// <param name="ver">データのバージョン</param>
        /// <param name="time">総実行時間</param>
        public static void DownloadEnd(ProductShape productShape, DataShape dataShape, string ver, string time)
        {
            // The end events carry the caller's elapsed-time string unchanged in TotalTime.
            data.ProductShape = productShape;
            data.DataShape = dataShape;
            data.Event = LogEvent.DL_EN;
            data.Ver = ver;
            data.TotalTime = time;
            data.Error = string.Empty;
            data.Step = string.Empty;
            Post(data);
        }
        #endregion
        #region 解凍処理ログ送信
        /// <summary>
        /// 解凍開始ログ
        /// </summary>
        /// <param name="productShape">製品区分</param>
        /// <param name="dataShape">データ区分</param>
        /// <param name="ver">データのバージョン</param>
        public static void ExtractStart(ProductShape productShape, DataShape dataShape, string ver)
        {
            // Uses the same field reset as the download events, with the extract event codes.
            data.ProductShape = productShape;
            data.DataShape = dataShape;
            data.Event = LogEvent.EX_ST;
            data.Ver = ver;
            data.TotalTime = string.Empty;
            data.Error = string.Empty;
            data.Step = string.Empty;
            Post(data);
        }

        /// <summary>
        /// 解凍終了ログ
        /// </summary>
        /// <param name="productShape">製品区分</param>
        /// <param name="dataShape">データ区分</param>
        /// <param name="ver">データのバージョン</param>
        /// <param name="time">総実行時間</param>
        public static void ExtractEnd(ProductShape productShape, DataShape dataShape, string ver, string time)
        {
            data.ProductShape = productShape;
            data.DataShape = dataShape;
            data.Event = LogEvent.EX_EN;
            data.Ver = ver;
            data.TotalTime = time;
            data.Error = string.Empty;
            data.Step = string.Empty;
            Post(data);
        }
        #endregion
        #region インストール処理ログ送信
        /// <summary>
        /// インストール開始ログ
        /// </summary>
        public static void InstallStart()
        {
            // Install start and end describe the whole run, so the product and data shapes are
            // reset to Non.
            data.ProductShape = ProductShape.Non;
            data.DataShape = DataShape.Non;
            data.Event = LogEvent.ALL_ST;
            data.Ver = string.Empty;
            data.TotalTime = string.Empty;
            data.Error = string.Empty;
            data.Step = string.Empty;
            Post(data);
        }

        /// <summary>
        /// インストール終了ログ
        /// </summary>
        /// <param name="time">総経過時間</param>
        public static void InstallEnd(string time)
        {
            data.ProductShape = ProductShape.Non;
            data.DataShape = DataShape.Non;
            data.Event = LogEvent.ALL_EN;
            data.Ver = string.Empty;
            data.TotalTime = time;
            data.Error = string.Empty;
            data.Step = string.Empty;
            Post(data);
        }
        #endregion
        #region AD1コピー処理開始/終了ログ送信
        /// <summary>
        ///AD1のSettingコピー開始ログ
        /// </summary>
        public static void AD1SettingCopyStart()
        {
            // The setting and data copy events also clear the shapes and version left over from
            // earlier download or extract records.
            data.ProductShape = ProductShape.Non;
            data.DataShape = DataShape.Non;
            data.Event = LogEvent.AD_SETTING_ST;
            data.Ver = string.Empty;
            data.TotalTime = string.Empty;
            data.Error = string.Empty;
            data.Step = string.Empty;
            Post(data);
        }

        /// <summary>
        /// AD1のSettingコピー終了ログ
        /// </summary>
        public static void AD1SettingCopyEnd()
        {
            data.ProductShape = ProductShape.Non;
            data.DataShape = DataShape.Non;
            data.Event = LogEvent.AD_SETTING_EN;
            data.Ver = string.Empty;
            data.TotalTime = string.Empty;
            data.Error = string.Empty;
            data.Step = string.Empty;
            Post(data);
        }

        /// <summary>
        /// AD1の物件コピー開始ログ
        /// </summary>
        public static void AD1BukkenCopyStart()
        {
            data.ProductShape = ProductShape.Non;
            data.DataShape = DataShape.Non;
            data.Event = LogEvent.AD_BUKEN_ST;
            data.Ver = string.Empty;
            data.TotalTime = string.Empty;
            data.Error = string.Empty;
            data.Step = string.Empty;
            Post(data);
        }

        /// <summary>
        /// AD1の物件コピー終了ログ
        /// </summary>
        public static void AD1BukkenCopyEnd()
        {
            data.ProductShape = ProductShape.Non;
            data.DataShape = DataShape.Non;
            data.Event = LogEvent.AD_BUKEN_EN;
            data.Ver = string.Empty;
            data.TotalTime = string.Empty;
            data.Error = string.Empty;
            data.Step = string.Empty;
            Post(data);
        }

        /// <summary>
        /// AD1の物件コピー開始ログ
        /// </summary>
        public static void AD1BukkenSkipCopyStart()
        {
            // Unlike the other copy events, these skip events set Type. That value stays on the
            // shared record for every later event until ModifyLogType or InitUserInfo changes it.
            data.ProductShape = ProductShape.Non;
            data.DataShape = DataShape.Non;
            data.Event = LogEvent.AD_BUKENSKIP_ST;
            data.Type = LogType.Install; // バックアップではないので、インストールにする
            data.Ver = string.Empty;
            data.TotalTime = string.Empty;
            data.Error = string.Empty;
            data.Step = string.Empty;
            Post(data);
        }

        /// <summary>
        /// AD1の物件コピー終了ログ
        /// </summary>
        public static void AD1BukkenSkipCopyEnd()
        {
            data.ProductShape = ProductShape.Non;
            data.DataShape = DataShape.Non;
            data.Event = LogEvent.AD_BUKENSKIP_EN;
            data.Type = LogType.Install; // バックアップではないので、インストールにする
            data.Ver = string.Empty;
            data.TotalTime = string.Empty;
            data.Error = string.Empty;
            data.Step = string.Empty;
            Post(data);
        }
        #endregion
        #region インストールステップログ送信
        /// <summary>
        /// インストールステップログ
        /// </summary>
        /// <param name="msg">メッセージ</param>
        /// <param name="error">エラーの場合はTrue</param>
        public static void InstallStep(string msg, bool error = false)
        {
            // エラーの場合は記録しておく
            if (error)
            {
                // Errors accumulate across calls until ClearCashError and are exposed by
                // GetAllError in their original, unescaped form.
                errorList.Add(msg);
            }

            // Commas are replaced and trailing CR/LF removed so the message stays one field on one
            // line; for example "copy failed,retry\r\n" becomes "copy failed|retry".
            string _msg = msg.Replace(",", "|");
            _msg = _msg.TrimEnd('\r', '\n');
            data.Event = LogEvent.STEP;
            data.TotalTime = string.Empty;
            // An error message goes to Error with a "WARNING:" prefix and leaves Step empty, while
            // a normal message goes to Step. Product shape, data shape and version keep the values
            // of the previous event.
            data.Error = error ? "WARNING:" + _msg : string.Empty;
            data.Step = error ? string.Empty : _msg;
            // The antivirus product is read only for error records.
            data.AntiProduct = error ? WinCtrl.ReadAntiVirusProduct() : string.Empty;
            Post(data);
            // ウイルス対策製品はこのエラーの記録だけに載せ、後の記録に残さない
            data.AntiProduct = string.Empty;
        }

        /// <summary>
        /// インストールステップログ
        /// </summary>
        /// <param name="logKey">ログキー</param>
        public static void InstallationStep(string logKey)
        {
            // Messages are replayed in stored order through InstallStep, so flagged ones also
            // enter the error list.
            var msgs = InstallLog.ReadInstallationMsg(logKey);
            foreach (var msg in msgs)
            {
                  InstallStep(msg.Msg, msg.Error);
            }
        }
        #endregion

        #region ログに必要な情報を返す

        public static string UniqKey()
        {
            // The key stays unset until InitUserInfo has run.
            return data.UniqKey;
        }

        public static List<String> GetAllError()
        {
            // Returns the live list rather than a copy, so callers see later additions and
            // clearing.
            return errorList;
        }

        /// <summary>
        /// エラー記録をクリアする
        /// </summary>
        public static void ClearCashError()
        {
            errorList.Clear();
        }
        #endregion
    }
}
