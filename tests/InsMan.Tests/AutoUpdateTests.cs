/*
 * Checks the update flow's filtering of a server reply, and that the JSON form of an update list
 * (the one passed over the checker's pipe) comes back unchanged. The first test chains the license
 * filter and the installed-version filter in place on each product, then drops products left with
 * no versions. The second test round-trips one product, then checks that an empty reply yields
 * null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using InsMan.Cmn;
using Xunit;

namespace InsMan.Tests
{
    public class AutoUpdateTests
    {
        /// <summary>
        /// 自動更新：サーバーの応答から、保守期限で使える版のうちインストール済みより新しいものだけが残る
        /// （Updater.GetUpdateProductList と同じ順で絞る）
        /// </summary>
        [Fact]
        public void サーバー応答をライセンスとインストール済みで絞る()
        {
            // The reply has three products, each with a dataId and a list of versions with release
            // dates, given as JSON text.
            const string reply = @"[
{ ""dataId"": 1, ""dataList"": [ { ""installVer"": ""1.0.0"", ""release"": ""2020-01-01"" },
    { ""installVer"": ""1.1.0"", ""release"": ""2021-06-01"" }, { ""installVer"": ""2.0.0"", ""release"": ""2021-06-01"" } ] },
{ ""dataId"": 2, ""dataList"": [ { ""installVer"": ""1.0.1"", ""release"": ""2020-06-01"" }, { ""installVer"": ""1.0.2"", ""release"": ""2021-06-01"" } ] },
{ ""dataId"": 4, ""dataList"": [ { ""installVer"": ""3.0.0"", ""release"": ""2020-06-01"" } ] } ]";
            // Installed versions: program 1.0.0, data 1.0.0 and support content 3.0.0. The support
            // content matches the only version in the reply, so nothing of it survives.
            var installed = new List<InstallProduct>
            {
                new InstallProduct { DataIdShape = DataShape.As_Program, dataList = new List<Data> { new Data { installVer = "1.0.0" } } },
                new InstallProduct { DataIdShape = DataShape.As_Data, dataList = new List<Data> { new Data { installVer = "1.0.0" } } },
                new InstallProduct { DataIdShape = DataShape.As_SupportContent, dataList = new List<Data> { new Data { installVer = "3.0.0" } } },
            };
            // Maintenance limit 2021-01-01. For dataId 1 this keeps 1.0.0 and 1.1.0 (1.1.0 is
            // released after the limit but has the same major version) and drops 2.0.0. For dataId
            // 2 it keeps 1.0.1 and drops 1.0.2.
            var license = new LiInfo { ProductId = WebLiProductShape.MADRICAs, MaintenanceLimit = new DateTime(2021, 1, 1) };

            var list = Json.ToInstallProductList(reply);
            foreach (var product in list)
            {
                var dataList = product.dataList;
                // The license filter runs before the installed filter, so 1.0.0 of dataId 1 passes
                // the date check and is then removed as already installed, which leaves 1.1.0.
                Config.RemoveNonLicenseData(ref dataList, license, product.DataIdShape);
                Config.RemoveInstalledData(ref dataList, product.DataIdShape, installed);
                product.dataList = dataList;
            }
            // dataId 4 reaches this line with an empty list, so it is removed here and two
            // products remain.
            list.RemoveAll(product => product.dataList == null || product.dataList.Count <= 0);

            // プログラムは期限後でも同じメジャー版までは更新でき、データは期限後の版が外れる
            Assert.Equal(new[] { "As_Program 1.1.0", "As_Data 1.0.1" },
                list.Select(p => p.DataIdShape + " " + string.Join(" ", p.dataList.Select(d => d.installVer))));
        }

        /// <summary>
        /// チェッカーからの更新：チェッカーがパイプに書いた更新一覧を、インストーラーがそのまま受け取る
        /// （Mono の名前付きパイプにはメッセージモードが無いので、パイプの両端が使う JSON の変換で確かめる）
        /// </summary>
        [Fact]
        public void チェッカーの更新一覧をパイプの文字列で受け渡す()
        {
            var list = new List<InstallProduct>
            {
                new InstallProduct { ProductIdShape = ProductShape.As, DataIdShape = DataShape.As_Program, installTargetDir = @"C:\A's",
                    dataList = new List<Data> { new Data { installVer = "1.1.0", dataPath = new List<DataPath> { new DataPath { remotePath = "p", fileSize = 3, admini = "true" } } } } },
            };

            // Serialises the list, parses it back, and requires exactly one product.
            var received = Json.ToInstallProductList(Json.InstallProductListToStirng(list)).Single();

            // The directory contains an apostrophe, so the serialised text must escape it and
            // still restore the exact path. fileSize 3 comes back as 3.0.
            Assert.Equal((ProductShape.As, DataShape.As_Program, @"C:\A's", "1.1.0", 3.0),
                (received.ProductIdShape, received.DataIdShape, received.installTargetDir, received.dataList.Single().installVer, received.dataList.Single().dataPath.Single().fileSize));
            // admini is the string "true" here, so IsAdmini has to be true when the round-tripped
            // text is read back.
            Assert.True(received.dataList.Single().dataPath.Single().IsAdmini);
            // 何も受け取れなければ一覧なし
            Assert.Null(Json.ToInstallProductList(""));
        }
    }
}
