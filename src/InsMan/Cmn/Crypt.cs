/*
 * Encrypts and decrypts strings with AES in CBC mode and PKCS7 padding, and hashes files into
 * lowercase hex strings. Text becomes bytes through Config.enc_shift_jis, and ciphertext travels
 * as Base64. EnCrypt and DeCrypt each create a fresh RijndaelManaged and configure it through
 * InitRijndaeInfo with the same constant key and IV. Because of this, DeCrypt reverses EnCrypt
 * only while both use these constants. CheckMD5 and CheckSHA256 stream a whole file into the
 * digest and format the result.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace InsMan.Cmn
{
    public static class Crypt
    {
        /// <summary>
        /// Both constants become bytes through Config.enc_shift_jis, and the IV must encode to 16
        /// bytes to match the 128-bit block size set below.
        /// </summary>
        const string AesIV = @"YOUR-AES-IV-16CH";
        const string AesKey = @"YOUR-AES-KEY-24-CHARS-XX";

        /// <summary>
        /// 暗号化・複合化共通の初期化処理
        /// </summary>
        /// <returns>初期化に成功したか</returns>
        static bool InitRijndaeInfo(ref RijndaelManaged aes)
        {
            // Any setter can throw, for example when the encoded key or IV has a length the
            // algorithm rejects. The exception is logged and false is returned instead of
            // propagating.
            try
            {
                aes.BlockSize = 128;
                aes.KeySize = 128;
                aes.Padding = PaddingMode.PKCS7;
                aes.Mode = CipherMode.CBC;
                // Key is assigned after KeySize, so the key size ends up following the byte length
                // of the encoded key.
                aes.Key = Config.enc_shift_jis.GetBytes(AesKey);
                aes.IV = Config.enc_shift_jis.GetBytes(AesIV);
                return true;
            }
            catch (Exception e)
            {
                Log.InstallStep($"暗号化・複合化処理の初期化失敗：{e.Message}", true);
                return false;
            }
        }

        /// <summary>
        /// 暗号化を行う
        /// </summary>
        /// <param name="text">暗号化前の文字列</param>
        /// <returns>暗号化された文字列</returns>
        public static string EnCrypt(string text)
        {
            var aes = new RijndaelManaged();
            InitRijndaeInfo(ref aes);

            // 結果格納用
            var encrypted = string.Empty;

            // 暗号化開始
            ICryptoTransform encryptor = aes.CreateEncryptor();
            using (MemoryStream ms = new MemoryStream())
            {
                using (CryptoStream cs = new CryptoStream(ms, encryptor, CryptoStreamMode.Write))
                {
                    // 暗号化処理
                    byte[] value = Config.enc_shift_jis.GetBytes(text);
                    cs.Write(value, 0, value.Length);
                    // FlushFinalBlock writes the padded last block before the buffer is read. For
                    // example, 5 input bytes become one 16-byte block, which Base64 renders as 24
                    // characters. Exactly 16 input bytes become 32 bytes, or 44 characters,
                    // because a whole padding block is added.
                    cs.FlushFinalBlock();
                    encrypted = Convert.ToBase64String(ms.ToArray());
                }
            }
            // 暗号化終了

            // 結果を返す
            return encrypted;
        }

        /// <summary>
        /// 複合化を行う
        /// </summary>
        /// <param name="cryptText">復号化する文字列</param>
        public static string DeCrypt(string cryptText)
        {
            // 結果格納用
            var decrypted = string.Empty;

            // Only the FormatException from malformed Base64 is caught and turned into an empty
            // string. Other exceptions, such as a padding mismatch while reading, reach the
            // caller.
            try
            {
                // AESの初期化
                var aes = new RijndaelManaged();
                InitRijndaeInfo(ref aes);

                // 複合化に使う数値をバイトデータに変換
                byte[] buf = Convert.FromBase64String(cryptText);

                // 複合化開始
                ICryptoTransform decryptor = aes.CreateDecryptor();
                using (MemoryStream ms = new MemoryStream(buf))
                {
                    using (CryptoStream cs = new CryptoStream(ms, decryptor, CryptoStreamMode.Read))
                    {
                        // 複合化処理（パディングを除いた読めた分だけを文字列にする）
                        byte[] byteDecrypted = new byte[buf.Length];
                        int length = 0, read;
                        // Read is looped because CryptoStream may return fewer bytes than
                        // requested. The buffer is sized to the ciphertext length, which is never
                        // shorter than the unpadded plaintext. When the loop ends, length holds
                        // the plaintext byte count.
                        while ((read = cs.Read(byteDecrypted, length, byteDecrypted.Length - length)) > 0)
                            length += read;
                        decrypted = Config.enc_shift_jis.GetString(byteDecrypted, 0, length);
                    }
                }
            }
            catch (FormatException e)
            {
                Log.InstallStep($"複合化の失敗：{e.Message}", true);
                return string.Empty;
            }

            // 結果を返す
            return decrypted;
        }

        /// <summary>
        /// Opens the file read-only and hashes its full content. Each of the 16 digest bytes
        /// becomes two lowercase hex digits, giving a 32-character string.
        /// </summary>
        public static string CheckMD5(string filePath)
        {
            var fs = new FileStream(filePath, FileMode.Open, FileAccess.Read);
            var crypt = new MD5CryptoServiceProvider();
            var hash = crypt.ComputeHash(fs);
            crypt.Clear();
            fs.Close();

            var vs = new StringBuilder();
            foreach (var b in hash)
            {
                vs.Append(b.ToString("x2"));
            }
            return vs.ToString();
        }

        /// <summary>
        /// Works the same way as CheckMD5, but the 32-byte digest gives a 64-character lowercase
        /// hex string.
        /// </summary>
        public static string CheckSHA256(string filePath)
        {
            var fs = new FileStream(filePath, FileMode.Open, FileAccess.Read);
            var crypt = new SHA256CryptoServiceProvider();
            var hash = crypt.ComputeHash(fs);
            crypt.Clear();
            fs.Close();

            var vs = new StringBuilder();
            foreach (var b in hash)
            {
                vs.Append(b.ToString("x2"));
            }
            return vs.ToString();
        }
    }
}
