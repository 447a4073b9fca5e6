/*
 * Handles license lookup against the server and the locally saved login. GetAllInfo and its async
 * twin post the company ID and password as form values over TLS 1.2, decode the Shift-JIS XML
 * reply and parse each license entry into a LiInfo; on any failure they log and return null. The
 * login is kept as key=value lines in a Shift-JIS text file under the roaming application data
 * folder, with a separate file for trial mode and an older Login.dat that is read only as a
 * fallback. Loading, checking and saving all share one line reader and one key parser, and saving
 * rewrites the four known keys while keeping any other lines.
 */
using Ionic.Zip;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using System.Windows;

namespace InsMan.Cmn
{
    public static class WebLi
    {
        /// <summary>
        /// Keys of the saved login file. KeyId also names the company ID form field in the license
        /// request, while the password form field there uses a spelling that differs from KeyPass.
        /// </summary>
        private const string KeyId = "会社ID";
        private const string KeyPass = "ﾊﾟｽﾜｰﾄﾞ";
        private const string KeyName = "使用者名";
        private const string keySave = "保存";

        private static bool ValidateRemoteCertificate(object sender, X509Certificate cert, X509Chain chain, SslPolicyErrors error)
        {
            if (error == SslPolicyErrors.None)
            {
                return true;
            }

            Console.WriteLine("X509Certificate [{0}] Policy Error: '{1}'",
                cert.Subject, error.ToString());

            return false;
        }

        private static bool OnRemoteCertificateValidationCallback(object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
        {
            return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
        }



        public static List<LiInfo> GetAllInfo(string companyId, string pass)
        {
            // Sets the process-wide protocol before each request, which affects later connections
            // made through ServicePointManager.
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;

            System.Uri url = new Uri(Config.ServerApi(WebAPI.License));

            using (WebClientProxy wc = new WebClientProxy())
            {
                wc.Encoding = Encoding.UTF8;

                try
                {
                    var param = new System.Collections.Specialized.NameValueCollection();
                    param.Add(KeyId, companyId);
                    param.Add("パスワード", pass);

                    // The reply bytes are decoded as Shift-JIS here, not with wc.Encoding.
                    var b = wc.UploadValues(url, param);
                    var strXml = Config.enc_shift_jis.GetString(b);

                    List<LiInfo> liList;
                    // The parser's bool result is ignored. A root with no children yields an empty
                    // list, while malformed XML throws into the catch below and yields null.
                    ToWebLiInfo(out liList, strXml);

                    return liList;

                }
                catch (Exception ex)
                {
                    // Any network, HTTP or parse error ends up here, so null means failure and an
                    // empty list means the reply held no license entries.
                    Log.InstallStep("ライセンス認証失敗：" + ex.Message, true);
                    return null;
                }
            }
        }

        /// <summary>
        /// Sends the same request and parses it the same way as GetAllInfo, but awaits the upload
        /// instead of blocking.
        /// </summary>
        public static async Task<List<LiInfo>> GetAllInfoTaskAsync(string companyId, string pass)
        {
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;

            System.Uri url = new Uri(Config.ServerApi(WebAPI.License));

            using (WebClientProxy wc = new WebClientProxy())
            {
                wc.Encoding = Encoding.UTF8;

                try
                {
                    var param = new System.Collections.Specialized.NameValueCollection();
                    param.Add(KeyId, companyId);
                    param.Add("パスワード", pass);

                    var b = await wc.UploadValuesTaskAsync(url, param);
                    var strXml = Config.enc_shift_jis.GetString(b);

                    List<LiInfo> liList;
                    ToWebLiInfo(out liList, strXml);

                    return liList;

                }
                catch (Exception ex)
                {
                    Log.InstallStep("ライセンス認証失敗：" + ex.Message, true);
                    return null;
                }
            }
        }


        /// <summary>
        /// Expects a root, then LicenseSet elements, then one element per license, then its field
        /// elements. Root children with other names are skipped. Each child of a LicenseSet that
        /// has any child nodes becomes one LiInfo, even if none of its field names match.
        /// </summary>
        private static bool ToWebLiInfo(out List<LiInfo> liList, string strXml)
        {
            liList = new List<LiInfo>();

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(strXml);

            XmlNode root = doc.DocumentElement;
            if (!root.HasChildNodes)
            {
                return false;
            }

            foreach (XmlNode n0 in root.ChildNodes)
            {
                if (!n0.HasChildNodes || !(n0.Name == "LicenseSet"))
                {
                    continue;
                }

                foreach (XmlNode n in n0.ChildNodes)
                {
                    if (n.HasChildNodes)
                    {
                        LiInfo info = new LiInfo();

                        foreach (XmlNode m in n.ChildNodes)
                        {
                            string key = m.Name;

                            switch (key)
                            {
                                case "製品名":
                                    info.ProductName = m.InnerText;
                                    break;

                                case "保守期限":
                                    // An unparsable date leaves MaintenanceLimit at its default.
                                    // DateTime.TryParse reads the text using the current culture.
                                    DateTime dt;
                                    if (DateTime.TryParse(m.InnerText, out dt))
                                    {
                                        info.MaintenanceLimit = dt;
                                    }
                                    break;

                                case "製品ID":

                                    int intPid;
                                    // A failed parse leaves 0, and the cast does no range check,
                                    // so any integer becomes a WebLiProductShape value.
                                    int.TryParse(m.InnerText, out intPid);
                                    info.ProductId = (WebLiProductShape)intPid;
                                    break;

                                case "ライセンス名":
                                    info.LicenseName = m.InnerText;
                                    break;

                                case "ライセンスID":
                                    int licId;
                                    int.TryParse(m.InnerText, out licId);
                                    info.LicenseId = licId;
                                    break;

                                // Each child has a 1-based number attribute and a long value that
                                // is OR-ed into ProductCompositeBit at index number − 1. For
                                // example, number="2" with value 5 sets bits 0 and 2 of element 1.
                                case "製品構成BITSet":

                                    if (!m.HasChildNodes)
                                    {
                                        // This continue skips to the next field element of the
                                        // same license, because it sits inside the field loop.
                                        continue;
                                    }

                                    foreach (XmlNode e in m.ChildNodes)
                                    {
                                        long value;
                                        long.TryParse(e.InnerText, out value);

                                        int nn;
                                        int.TryParse(e.Attributes["number"].InnerText, out nn);

                                        info.ProductCompositeBit[nn - 1] |= value;
                                    }
                                    break;

                                // Merged into the same array with OR, so it can only add bits, and
                                // the result is the same whichever of the two sets comes first.
                                case "製品構成BITSetAdd":

                                    if (!m.HasChildNodes)
                                    {
                                        continue;
                                    }

                                    foreach (XmlNode e in m.ChildNodes)
                                    {
                                        long value;
                                        long.TryParse(e.InnerText, out value);

                                        int nn;
                                        int.TryParse(e.Attributes["number"].InnerText, out nn);

                                        info.ProductCompositeBit[nn - 1] |= value;
                                    }
                                    break;

                                case "所有本数":

                                    int licCount;
                                    int.TryParse(m.InnerText, out licCount);
                                    info.LicenseCount = licCount;
                                    break;

                                case "利用開始日":
                                    DateTime useStart;
                                    if (DateTime.TryParse(m.InnerText, out useStart))
                                    {
                                        info.ServerTime = useStart;
                                    }
                                    break;
                            }
                        }
                        liList.Add(info);
                    }
                }
            }
            return true;
        }


        /// <summary>
        /// Builds the folder path under the roaming ApplicationData folder and passes it to
        /// File.CreateDir on every call, before returning it.
        /// </summary>
        private static string WebLicenseAppDir()
        {
            string appd = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Example Vendor", "WebLicense");

            File.CreateDir(appd);

            return appd;
        }

        /// <summary>
        /// Older login file. It is read only as a fallback when loading, and nothing in this class
        /// writes it.
        /// </summary>
        private static string WebLiAD1UserFilePath()
        {
            string d = WebLicenseAppDir();

            return Path.Combine(d, "Login.dat");
        }

        private static string WebLiUserFilePath()
        {
            string d = WebLicenseAppDir();

            // Trial and normal mode keep separate logins, chosen by Trial.TrialMode at the moment
            // of the call.
            string f = Trial.TrialMode ? "Login_as_trial.dat" : "Login_as.dat";
            return Path.Combine(d, f);
        }



        /// <summary>
        /// Reads the current-mode file, falling back to Login.dat only when loadAD1Info is true. It
        /// returns false with an empty list when no file exists or the read fails, and returns
        /// false when the file is empty.
        /// </summary>
        private static bool LoadLoginUserText(out List<string> rows, bool loadAD1Info)
        {
            rows = new List<string>();

            string fpath = WebLiUserFilePath();

            if (!System.IO.File.Exists(fpath))
            {
                if (loadAD1Info)
                {
                    fpath = WebLiAD1UserFilePath();
                }
                else
                {
                    return false;
                }
            }

            if (!System.IO.File.Exists(fpath))
            {
                return false;
            }

            string text = string.Empty;
            try
            {
                text = System.IO.File.ReadAllText(fpath, Config.enc_shift_jis);
            }
            catch (Exception ex)
            {
                Log.InstallStep(fpath + "読込失敗：" + ex.Message, true);
                return false;
            }

            if (string.IsNullOrEmpty(text))
            {
                return false;
            }

            // Splits on Environment.NewLine only. A trailing newline adds an empty last row, which
            // GetKeyAndVal turns into an empty key that matches nothing.
            var arr = text.Split(new[] { Environment.NewLine }, StringSplitOptions.None);

            rows = new List<string>(arr);


            return rows.Count() > 0;
        }




        /// <summary>
        /// Splits at the first '=' only, so values may contain '='. For example, "a=b=c" gives
        /// ("a", "b=c"), and a line without '=' gives two empty strings.
        /// </summary>
        private static (string key, string val) GetKeyAndVal(string line)
        {
            var strs = line.Split(new[] { '=' }, 2);
            if (strs.Count() < 2)
            {
                return (string.Empty, string.Empty);
            }
            return (strs[0], strs[1]);
        }


        /// <summary>
        /// Scans every row, so when a key repeats, the last occurrence wins; keys that are absent
        /// stay empty.
        /// </summary>
        private static (string id, string pass, string name, string save) GetUserInfo(List<string>  rows)
        {
            string id = string.Empty;
            string pass = string.Empty;
            string name = string.Empty;
            string save = string.Empty;

            foreach (var row in rows)
            {
                (string key, string val) = GetKeyAndVal(row);

                switch(key)
                {
                    case KeyId:
                        id = val;
                        break;

                    case KeyPass:
                        pass = val;
                        break;

                    case KeyName:
                        name = val;
                        break;

                    case keySave:
                        save = val;
                        break;
                }
            }

            return (id, pass, name, save);
        }



        /// <summary>
        /// Returns true whenever a login file was read, even if the ID or password inside it is
        /// empty. The save flag is parsed but not returned.
        /// </summary>
        public static bool LoadLoginUserInfo(out string id, out string pass, out string name)
        {
            id=string.Empty;
            pass=string.Empty;
            name=string.Empty;

            List<string> rows;

            bool res = LoadLoginUserText(out rows, true);

            if(!res)
            {
                return false;
            }

            (string i, string p, string n, string s) = GetUserInfo(rows);

            id = i;
            pass = p;
            name = n;

            return true;
        }


        /// <summary>
        /// Unlike LoadLoginUserInfo, this does not fall back to Login.dat. It requires both the ID
        /// and the password to be non-empty, while the name may be missing.
        /// </summary>
        public static bool LoginUserInfoExists()
        {
            List<string> rows;

            bool res = LoadLoginUserText(out rows, false);

            if (!res)
            {
                return false;
            }


            (string id, string pass, string name, string save) = GetUserInfo(rows);

            if(string.IsNullOrEmpty(id))
            {
                return false;
            }
            if (string.IsNullOrEmpty(pass))
            {
                return false;
            }

            return true;
        }


        /// <summary>
        /// Replaces the first row whose key matches, otherwise appends a new row. For example, rows
        /// ["x=1"] with key x and value 2 become ["x=2"].
        /// </summary>
        private static void AppendOrUpdate(ref List<string> rows, string key, string val)
        {
            var newRow = string.Format("{0}={1}", key, val);   

            var index = rows.FindIndex(row => (GetKeyAndVal(row).key == key));

            if(index < 0)
            {
                rows.Add(newRow);
            }
            else
            {
                rows[index] = newRow;
            }
        }


        public static bool SaveLoginUserInfo(string id, string pass, string name)
        {
            List<string> rows;
            // The read result is ignored. With no file, the rows start empty and the four keys
            // form a new file; any unknown lines already in the file are kept. Login.dat is not
            // consulted, either for this comparison or for the write.
            LoadLoginUserText(out rows, false);

            (string oldId, string oldPass, string oldName, string oldSave) = GetUserInfo(rows);
            // Skips the write and returns false when the stored values already match and the save
            // flag is "true", so false means either nothing to do or a failed write.
            if (id == oldId && pass == oldPass && name == oldName && oldSave == "true") 
            {
                return false;
            }

            AppendOrUpdate(ref rows, KeyId, id);
            AppendOrUpdate(ref rows, KeyPass, pass);
            AppendOrUpdate(ref rows, KeyName, name);
            AppendOrUpdate(ref rows, keySave, "true");

            string text = string.Join(Environment.NewLine, rows.ToArray());

            string fpath = WebLiUserFilePath();

            try
            {
                // Writes Shift-JIS, the same encoding that LoadLoginUserText reads with.
                System.IO.File.WriteAllText(fpath, text, Config.enc_shift_jis);
            }
            catch (Exception ex)
            {
                Log.InstallStep(fpath + "書込失敗：" + ex.Message, true);
                return false;
            }

            return true;
        }


    }

}
