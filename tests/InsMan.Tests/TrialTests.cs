/*
 * Tests that the trial conversions change nothing outside trial mode, and that only the embedded
 * trial account matches the trial account check.
 */
using System.Collections.Generic;
using InsMan.Cmn;
using Xunit;

namespace InsMan.Tests
{
    public class TrialTests
    {
        /// <summary>
        /// 体験版モードでない（出荷時の設定）ので、体験版ライセンスもデータ区分も本製品に変わらない
        /// </summary>
        [Fact]
        public void 体験版モードでなければ何も変換しない()
        {
            var list = new List<LiInfo> { new LiInfo { ProductId = WebLiProductShape.MADRICAs体験版 } };
            Trial.ConvTrialLiInfo(ref list);
            var dataShape = DataShape.As_Program;
            Trial.ConvTrialDataShape(ref dataShape);

            Assert.Equal(WebLiProductShape.MADRICAs体験版, list[0].ProductId);
            Assert.Equal(DataShape.As_Program, dataShape);
        }

        /// <summary>
        /// 体験版アカウントの判定：埋め込みの体験版アカウントだけが一致し、ID かパスワードが違えば一致しない
        /// </summary>
        [Fact]
        public void 体験版アカウントの判定()
        {
            EmbeddedData account;
            // The call returns false here, yet the account it fills in is still used below as the
            // known trial credentials.
            Assert.False(Trial.GetEmbeddedTrialAccount(out account));

            // The exact embedded ID and password match.
            Assert.True(Trial.CheckTrialAccount(account.Id, account.Pass));
            // One extra character on either the password or the ID is enough to break the match.
            Assert.False(Trial.CheckTrialAccount(account.Id, account.Pass + "x"));
            Assert.False(Trial.CheckTrialAccount(account.Id + "x", account.Pass));
        }
    }
}
