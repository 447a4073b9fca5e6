using System;
using System.IO;
using InsMan.Cmn;
using Xunit;

namespace InsMan.Tests
{
    public class WebLiLoginTests
    {
        // ライセンス認証画面が保存したログイン情報を、次回の入力欄と更新処理が読み戻せること
        [Fact]
        public void SavedLoginIsReadBack()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")));
            string name = Trial.ConvDispTrialName("C001");

            Assert.True(WebLi.SaveLoginUserInfo("C001", "p=w", name));
            Assert.True(WebLi.LoginUserInfoExists());
            Assert.True(WebLi.LoadLoginUserInfo(out string id, out string pass, out string loaded));
            Assert.Equal(("C001", "p=w", "C001"), (id, pass, loaded));
            // 同じ内容なら書き直さない
            Assert.False(WebLi.SaveLoginUserInfo("C001", "p=w", name));
        }
    }
}
