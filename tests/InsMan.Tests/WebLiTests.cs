/*
 * Tests WebLi's login memory: saving and loading an ID, password and name. Restore protects both
 * login files in the WebLicense folder under application data. Login_as.dat is the file written.
 * Login.dat is only read, as a fallback when Login_as.dat is missing.
 */
using System;
using System.IO;
using InsMan.Cmn;
using Xunit;

namespace InsMan.Tests
{
    public class WebLiTests
    {
        // WebLi がログイン情報を置く場所（Mono ではホームの .config の下）
        static readonly string Dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Example Vendor", "WebLicense");
        static readonly string LoginFile = Path.Combine(Dir, "Login_as.dat");
        static readonly string AD1LoginFile = Path.Combine(Dir, "Login.dat");

        /// <summary>
        /// ログインの記憶：保存したログイン情報がそのまま読み戻せる
        /// </summary>
        [Fact]
        public void ログイン情報を保存して読み戻す()
        {
            using (new Restore(LoginFile, AD1LoginFile))
            {
                // A password containing '=' and a Japanese name must come back character for
                // character.
                Assert.True(WebLi.SaveLoginUserInfo("C001", "p=ss", "山田"));

                Assert.True(WebLi.LoginUserInfoExists());
                string id, pass, name;
                Assert.True(WebLi.LoadLoginUserInfo(out id, out pass, out name));
                Assert.Equal(new[] { "C001", "p=ss", "山田" }, new[] { id, pass, name });
            }
        }

        /// <summary>
        /// 同じ情報の再保存は書かず、変わった値は書き換え、パスワードが無ければ記憶なし、
        /// A's の記憶が無ければ読み込みだけ AD1 の記憶に代わる
        /// </summary>
        [Fact]
        public void 保存と読み込みの規則()
        {
            using (new Restore(LoginFile, AD1LoginFile))
            {
                string id, pass, name;
                WebLi.SaveLoginUserInfo("C001", "old", "山田");
                // Saving identical values returns false because nothing is written. Changing the
                // password returns true and rewrites the file.
                Assert.False(WebLi.SaveLoginUserInfo("C001", "old", "山田"));
                Assert.True(WebLi.SaveLoginUserInfo("C001", "new", "山田"));
                WebLi.LoadLoginUserInfo(out id, out pass, out name);
                Assert.Equal("new", pass);

                // Saving with an empty password leaves no stored login, so the exists check is
                // false.
                WebLi.SaveLoginUserInfo("C001", "", "山田");
                Assert.False(WebLi.LoginUserInfoExists());

                WebLi.SaveLoginUserInfo("AD1", "ad1pass", "鈴木");
                // Moving the saved file to the AD1 name leaves only an AD1 login. The exists check
                // looks only at the A's file, but loading falls back to the AD1 file.
                System.IO.File.Move(LoginFile, AD1LoginFile);
                Assert.False(WebLi.LoginUserInfoExists());
                Assert.True(WebLi.LoadLoginUserInfo(out id, out pass, out name));
                Assert.Equal(new[] { "AD1", "ad1pass", "鈴木" }, new[] { id, pass, name });
            }
        }
    }
}
