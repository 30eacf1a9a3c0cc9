/*
 * Calls ServerCommunicateManager directly against the shared AppServer. It covers account lookups,
 * request signing, price lists, QR and partner orders, trade status, use counts, order uploads,
 * the storage secret, the native cashier and the official-account QR login. Manager signs with the
 * server's salt unless given another and sets the publish status. NewId keeps the ids of different
 * tests apart on the shared server. Trades change state only through server.MarkPaid, and the next
 * status query or lookup reads that change.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Stubs;
using TorlaVex.Common.Enums;
using TorlaVex.ServerCommunicate;
using TorlaVex.ServerCommunicate.CommonModel;
using TorlaVex.ServerCommunicate.JsonModel;
using Xunit;

namespace Enterprise.Tests.ServerCommunicatePart
{
    [Collection("AppServer")]
    public class ServerCommunicateManagerTests
    {
        private const string Package = "com.example.dllrepair";
        /// <summary>
        /// A new 2048-bit RSA private key is made once per run and Base64-encoded in PKCS#8 form as
        /// the partner key.
        /// </summary>
        private static readonly string PartnerKey = Convert.ToBase64String(RSA.Create(2048).ExportPkcs8PrivateKey());
        private readonly AppServer server;

        public ServerCommunicateManagerTests(AppServerFixture fixture)
        {
            server = fixture.Server;
        }

        /// <summary>
        /// A null salt means the server's salt. Any other value gives a sign the server refuses.
        /// </summary>
        private ServerCommunicateManager Manager(string salt = null)
        {
            var manager = new ServerCommunicateManager("2021000", Package, salt ?? server.Salt, "1001", "2002", PartnerKey, "1.0.9.3");
            manager.SetPublishStatus(true);
            return manager;
        }

        /// <summary>
        /// This gives the prefix plus the first 8 hex digits of a Guid, e.g. "wx" plus 8
        /// characters.
        /// </summary>
        private static string NewId(string prefix) => prefix + Guid.NewGuid().ToString("N").Substring(0, 8);

        [Fact]
        public void AccountLookupsCreateTheAccountOnceAndReturnIt()
        {
            var manager = Manager();
            string openId = NewId("wx"), aliId = NewId("ali"), deviceId = NewId("dev"), evritraId = NewId("lx");

            AccountModel first = manager.GetTorlavexAccountById(openId, AccountCategory.WeChat);
            Assert.False(first.IsVip);
            Assert.Equal(openId, first.LoginId);
            // Looking up the same open id again returns the existing account instead of creating a
            // second one.
            Assert.Equal(first.Id, manager.GetTorlavexAccountById(openId, AccountCategory.WeChat).Id);
            Assert.Equal(server.FindAccount("WX", openId).AccessToken, first.Token);
            // The same lookup in another category creates a separate account.
            Assert.NotEqual(first.Id, manager.GetTorlavexAccountById(aliId, AccountCategory.Alipay).Id);
            string deviceUser = manager.GetTorlavexAccountByDeviceId(deviceId).Id;
            Assert.Equal(server.FindAccount("Device", deviceId).UserId, deviceUser);
            Assert.Equal(evritraId, manager.GetEvritraAccountById(evritraId).Id);
            Assert.NotNull(server.FindAccount("LX", evritraId));
        }

        [Fact]
        public void LookupRulesForBadInputAndRefusedAnswers()
        {
            var manager = Manager();
            // An empty id throws ArgumentNullException. The Evritra category is rejected here,
            // since GetEvritraAccountById handles those accounts.
            Assert.Throws<ArgumentNullException>(() => manager.GetTorlavexAccountById("", AccountCategory.WeChat));
            Assert.Throws<ArgumentException>(() => manager.GetTorlavexAccountById("x", AccountCategory.Evritra));
            Assert.Throws<ArgumentNullException>(() => manager.GetTorlavexAccountByDeviceId(null));

            // A wrong salt gives a sign the server refuses: null, except by device id, which throws.
            var wrongSalt = Manager("other-salt");
            Assert.Null(wrongSalt.GetTorlavexAccountById(NewId("wx"), AccountCategory.WeChat));
            Assert.Null(wrongSalt.GetPrivileges("vip_year"));
            // A refused device-id lookup throws ArgumentException, while the other refused calls
            // return null.
            Assert.Throws<ArgumentException>(() => wrongSalt.GetTorlavexAccountByDeviceId(NewId("dev")));
        }

        [Fact]
        public void RequestSignTheServerReceivesFollowsTheMd5Rule()
        {
            string openId = NewId("wx");
            Manager().GetTorlavexAccountById(openId, AccountCategory.WeChat);

            var body = server.Requests.Last(r => r.Path.EndsWith("threePartiesLogin") && (string)r.Json["openId"] == openId).Json;
            // The sign is the uppercase MD5 of "noncestr=…&timestamp=…&key=" plus the salt. It
            // covers only those two body fields.
            string expected = AppServer.Md5Upper("noncestr=" + body["noncestr"] + "&timestamp=" + body["timestamp"] + "&key=" + server.Salt);
            Assert.Equal(expected, (string)body["sign"]);
            Assert.Equal(32, ((string)body["noncestr"]).Length);
            Assert.Equal(Package, (string)body["head"]["packagename"]);
            // AccountCategory.WeChat is sent as the login platform "WX".
            Assert.Equal("WX", (string)body["loginPlatform"]);
        }

        [Fact]
        public void PriceListCarriesFormattedPricesAndCategory()
        {
            PrivilegeModel[] prices = Manager().GetPrivileges("vip_year", "svip_forever");

            Assert.Equal(2, prices.Length);
            PrivilegeModel year = prices.Single(p => p.FunctionId == "vip_year");
            // The price is prefixed with ￥ and has no trailing zeros, so 99 becomes "￥99".
            Assert.Equal("￥99", year.FormatterPrice);
            Assert.Equal("￥79.2", year.FormatterDiscountPrice);
            Assert.Equal("CNY", year.Unit);
            Assert.Equal(PrivilegeCategory.VIP, year.Category);
            Assert.Equal(PrivilegeCategory.SVIP, prices.Single(p => p.FunctionId == "svip_forever").Category);
        }

        [Fact]
        public void PartnerQrOrderIsReusedForTenMinutesPerFunction()
        {
            var manager = Manager();
            string user = NewId("lx");

            QRcodeModel order = manager.PurchaseEvritraAccount(user, "tk", "vip_year", 99, "99", "VIP", 12, "t");
            Assert.StartsWith("https://cloud-rest.lenovomm.com/cashier?tradeNo=", order.QRcode);
            // The price is in hundredths: 99 gives 9900.
            Assert.Equal(9900, order.Price);
            // Asking again for the same user and function returns the same object, not a new
            // order.
            Assert.Same(order, manager.PurchaseEvritraAccountWithLogin(user, "vip_year", 99, "99", "VIP", 12, "t"));
            // A different function gets its own trade number.
            QRcodeModel month = manager.PurchaseEvritraAccount(user, "tk", "vip_month", 29.9, "29.9", "VIP", 1, "t");
            Assert.NotEqual(order.TradeNo, month.TradeNo);
            Assert.Equal(2990, month.Price);
            Assert.Equal(1990, manager.PurchaseEvritraAccountWithLogin(NewId("lx"), "vip_year", 19.9, "19.9", "VIP", 12, "t").Price);
            // An empty function id gives null from both purchase methods.
            Assert.Null(manager.PurchaseEvritraAccount(user, "tk", "", 99, "99", "VIP", 12, "t"));
            Assert.Null(manager.PurchaseEvritraAccountWithLogin(user, "", 99, "99", "VIP", 12, "t"));
        }

        [Theory]
        [InlineData(AccountCategory.WeChat)]
        [InlineData(AccountCategory.Alipay)]
        public async Task QrOrderReadsNotPayUntilTheTradeIsPaid(AccountCategory category)
        {
            var manager = Manager();
            AccountModel account = manager.GetTorlavexAccountById(NewId("id"), category);

            QRcodeModel order = manager.PurchaseTorlavexAccount(account.Id, 19.9, "VIP", 12, "2026-12-13", category);
            // 19.9 becomes 1990.
            Assert.Equal(1990, order.Price);
            Assert.Equal(1990, manager.PurchaseTimeTorlavexAccount("vip_year", account.Id, 19.9, "VIP", 12, "t", category).Price);
            // CheckPass includes the trade number that the status query sends.
            Assert.Contains(order.TradeNo, order.CheckPass);
            await order.UpdateStatusAsync();
            Assert.Equal(TradeStatus.NotPay, order.TradeStatus);

            server.MarkPaid(order.TradeNo);
            await order.UpdateStatusAsync();
            Assert.Equal(TradeStatus.Success, order.TradeStatus);
            // Paying the order makes the account VIP on the next lookup.
            Assert.True(manager.GetTorlavexAccountById(account.LoginId, category).IsVip);
        }

        [Fact]
        public async Task TradeQueryWithAForgedCheckPassIsClosed()
        {
            var manager = Manager();
            QRcodeModel order = manager.PurchaseTorlavexAccount(NewId("u"), 9.9, "VIP", 1, "t", AccountCategory.WeChat);
            // Changing the sign inside CheckPass makes the query read Closed, even though the
            // trade has been paid.
            order.CheckPass = order.CheckPass.Replace("<sign>", "<sign>X");
            server.MarkPaid(order.TradeNo);
            await order.UpdateStatusAsync();
            Assert.Equal(TradeStatus.Closed, order.TradeStatus);
        }

        [Fact]
        public void UseCountIsBoughtThenUsedUp()
        {
            var manager = Manager();
            AccountModel account = manager.GetTorlavexAccountById(NewId("wx"), AccountCategory.WeChat);
            // This buys uses of "ai_times" with 0 VIP months.
            QRcodeModel order = manager.PurchaseTimeTorlavexAccount("ai_times", account.Id, 9.9, "AI", 0, "t", AccountCategory.WeChat);
            // Before payment there is no use to take, so the result is null.
            Assert.Null(manager.ReduceUseCount("ai_times", account.Token));

            server.MarkPaid(order.TradeNo);
            AccountModel after = manager.ReduceUseCount("ai_times", account.Token);
            // Payment gives one use, which this call spends down to 0. The next call gets null.
            Assert.Equal(0, after.Functions.Single(f => f.FunctionId == "ai_times").UseNumber);
            Assert.Null(manager.ReduceUseCount("ai_times", account.Token));
        }

        [Fact]
        public void UploadOrderReportsTheOrderInYuan()
        {
            string orderId = NewId("order");
            Assert.True(Manager().UploadOrder("u1", orderId, 9900, "vip_year", "VIP", DateTime.Today, DateTime.Today));
            var order = server.UploadedOrders.Single(o => (string)o["orderId"] == orderId);
            // The amount is given in hundredths and reported in yuan: 9900 becomes 99.0, sent as a
            // "subscribe" order.
            Assert.Equal(99.0, (double)order["payMoney"]);
            Assert.Equal("subscribe", (string)order["orderType"]);
        }

        [Fact]
        public void StorageSecretNeedsTheSharedSalt()
        {
            Assert.NotNull(ServerCommunicateManager.GetOssAccessSecretKey("oss-key", Package, server.Salt));
            // Only the shared salt gets the secret back. A wrong salt gives null.
            Assert.Null(ServerCommunicateManager.GetOssAccessSecretKey("oss-key", Package, "wrong"));
        }

        [Fact]
        public void NativeCashierByDeviceReportsNotPaidAndAFailedUploadOpensNone()
        {
            var manager = Manager();
            int code = 0;
            string reported = null;
            LYSDK_PAYSTATUS_CALLBACK callback = (c, o) => { code = c; reported = o; };
            string orderNo = NewId("no");

            Assert.Equal(-1, manager.PopUpLyPayByDevice("imei", orderNo, "u1", "tk", "vip_year", 99, "99", "VIP", 12, "t", IntPtr.Zero, callback));
            // The cashier returns -1 and reports the same code with the order number to the
            // callback.
            Assert.Equal((-1, orderNo), (code, reported));
            // The order upload fails (no function): the cashier is not opened.
            Assert.Equal(-100, manager.PopUpLyPayNoAccountSigning(NewId("no"), "u1", "tk", "", 99, "99", "VIP", 12, "t", IntPtr.Zero, callback));
            // The delegate stays reachable until both calls have finished, which matters if it was
            // handed to native code.
            GC.KeepAlive(callback);
        }

        [Fact]
        public void OfficialAccountCodeIsUnscannedUntilScanned()
        {
            var manager = Manager();
            var code = manager.GetWxOfficialAccountQrcode();
            // The QR address is built from "ticket-" followed by the scene string the manager
            // received.
            Assert.Equal("https://mp.weixin.qq.com/cgi-bin/showqrcode?ticket=ticket-" + code.SignData.sceneStr, code.Qrcode);
            Assert.Equal(LoginQrcodeState.Unscan, manager.GetWxOfficialAccountQrcodeState(code.SignData).State);

            // The server records a scan by WeChat open id "open-1". The state query then returns
            // that account's user id.
            server.ScanOfficialAccountCode(code.SignData.sceneStr, "open-1");
            var scanned = manager.GetWxOfficialAccountQrcodeState(code.SignData);
            Assert.Equal(LoginQrcodeState.Scanned, scanned.State);
            Assert.Equal(server.FindAccount("WX", "open-1").UserId, scanned.UserId);

            code.SignData.sceneStr = "unknown";
            // An unknown scene string reads as Expired, not Unscan.
            Assert.Equal(LoginQrcodeState.Expired, manager.GetWxOfficialAccountQrcodeState(code.SignData).State);
        }
    }
}
