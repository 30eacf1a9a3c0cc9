/*
 * Runs the default NationUserAccount against the shared AppServer through login, price lists,
 * purchases, local caching, coupons and the VIP rules. The constructor resets static state before
 * each test: package name, salt, a ServerCommunicateManager, the no-login A/B role and a new
 * machine code. It then calls UserAccountHelper.Initialize, so each test logs in as a device the
 * server has not seen. Tests that buy something log in first and fetch the price list with
 * GetAllPrivilegeItem before they pick an item from Privileges. An order becomes paid through
 * server.MarkPaid, and a later login or trade query reads the new state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CouponsMg.Coupons;
using EasyPay;
using EasyPay.Enums;
using EasyPay.Model;
using EasyPay.Tool;
using EasyPay.Utils;
using GalaSoft.MvvmLight.Messaging;
using Stubs;
using TorlaVex.Account;
using TorlaVex.Common.Enums;
using TorlaVex.ServerCommunicate;
using Xunit;

namespace Enterprise.Tests.EasyPayPart
{
    /// <summary>
    /// Every class in the "AppServer" collection shares one AppServerFixture, so xUnit runs them
    /// one after another and they see the same server accounts and trades.
    /// </summary>
    [Collection("AppServer")]
    public class EasyPayTests
    {
        private readonly AppServer server;

        /// <summary>
        /// The salt must equal server.Salt, or the server refuses the signed requests. Tests that
        /// change the salt or the A/B roles rely on this constructor putting them back before the
        /// next test.
        /// </summary>
        public EasyPayTests(AppServerFixture fixture)
        {
            server = fixture.Server;
            AccountConfig.Lantanex_AUTH_PackageName = "com.example.pdf";
            AccountConfig.Lantanex_AUTH_Salt = server.Salt;
            AccountManager.Instance.ServerCommunicate = new ServerCommunicateManager("2021000", "com.example.pdf", server.Salt, "1001", "2002", "", "1.0.0");
            UserAccountHelper.ABNoLogin = "b";
            // The "N" format gives 32 hex digits with no dashes. A new value per test means a new
            // device account on the server.
            UserAccountHelper.MachineCode = "pc" + Guid.NewGuid().ToString("N");
            UserAccountHelper.Initialize(DataServicesPlatform.QH360);
        }

        /// <summary>
        /// The cast throws InvalidCastException if Initialize installed any other account type as
        /// DefaultAccount.
        /// </summary>
        private static NationUserAccount Account => (NationUserAccount)UserAccountHelper.DefaultAccount;

        [Fact]
        public async Task DeviceCodeLoginTakesTheVipStateFromTheServer()
        {
            var vipMessages = new List<bool>();
            var statuses = new List<LoginStatus>();
            var recipient = new object();
            // The handler is registered under the "TrackVip" token with a private recipient
            // object, so the finally block removes only this handler from the static
            // Messenger.Default.
            Messenger.Default.Register<bool>(recipient, "TrackVip", vipMessages.Add);
            Account.CurrentLoginStatusChanged += statuses.Add;
            try
            {
                Assert.True(await Account.ThirdPartLoginAsync());
                Assert.Equal(LoginStatus.Suc, Account.CurrentLoginStatus);
                Assert.False(Account.User.IsVIP);
                // A new device user shows its server-side user id as its display name.
                Assert.Equal(server.FindAccount("Device", UserAccountHelper.MachineCode).UserId, Account.User.ShowName);

                await Account.GetAllPrivilegeItem();
                // This creates a WeChat QR order for the yearly VIP item. The item has to come
                // from the fetched Privileges list, which is why GetAllPrivilegeItem runs first.
                PayResult order = await Account.CreatCodeStr(Account.Privileges.Single(p => p.Key == "vip_year"), LoginType.Wechat);
                server.MarkPaid(order.PurchaseOrder);
                // The second login is what brings the paid VIP state from the server into
                // Account.User.
                Assert.True(await Account.ThirdPartLoginAsync());

                Assert.True(Account.User.IsVIP);
                // Only the yyyy-MM-dd prefix is compared, so any time-of-day part in ExpiredDate
                // does not matter. The expiry is twelve months after today.
                Assert.StartsWith(DateTime.Now.AddMonths(12).ToString("yyyy-MM-dd"), Account.User.ExpiredDate);
                // Each login goes Loading then Suc, so two logins give four entries.
                Assert.Equal(new[] { LoginStatus.Loading, LoginStatus.Suc, LoginStatus.Loading, LoginStatus.Suc }, statuses);
                // Four VIP messages arrive over the two logins, and only the last, sent after the
                // paid order is read, is true.
                Assert.Equal(new[] { false, false, false, true }, vipMessages);
            }
            finally
            {
                Messenger.Default.Unregister(recipient);
            }
        }

        [Fact]
        public async Task PriceListFillsPrivilegesAndTheOneTimePrices()
        {
            Assert.True(await Account.GetAllPrivilegeItem());

            Assert.Equal(PrivilegeStatus.Suc, Account.CurrentLPrivilegeStatus);
            // The list comes back ordered forever SVIP first, then year, then month.
            Assert.Equal(new[] { "svip_forever", "vip_year", "vip_month" }, Account.Privileges.Select(p => p.Key));
            PrivilegeItem year = Account.Privileges[1];
            // DigitalPrice is the discounted number (79.2), and OriginalPrice is a string holding
            // the list price.
            Assert.Equal(79.2, year.DigitalPrice);
            Assert.Equal("99", year.OriginalPrice);
            Assert.Equal(ProductVipType.Year, year.VIPType);
            Assert.Equal(PrivilegeCategory.SVIP, Account.Privileges[0].Category);
            // The one-time price list is kept apart from Privileges and holds exactly one item,
            // keyed "ai_times".
            Assert.Equal("ai_times", Assert.Single(UserAccountHelper.OnceDaysPrices).Key);
            Assert.Equal("199", (await Account.GetMaxPrivilegeItem("svip_forever")).OriginalPrice);

            // Another account sorts its own price list again, not the default account's.
            var other = new NationUserAccount();
            Assert.True(await other.GetAllPrivilegeItem());
            PrivilegeItem first = other.Privileges[0];
            // Sorting this account's already sorted list again leaves the same object in first
            // place.
            other.AgainToPriceSort();
            Assert.Same(first, other.Privileges[0]);
        }

        [Fact]
        public async Task PurchaseGivesAnOrderThatReadsUnpaidUntilPaid()
        {
            // A purchase made before this test logs in is expected to fail.
            Assert.False((await Account.Purchase(new PrivilegeItem { Key = "vip_year", DigitalPrice = 79.2 })).IsSuccess);
            await Account.ThirdPartLoginAsync();
            await Account.GetAllPrivilegeItem();
            PrivilegeItem year = Account.Privileges.Single(p => p.Key == "vip_year");

            PayResult wechat = await Account.Purchase(year);
            Assert.True(wechat.IsSuccess);
            Assert.StartsWith("weixin://wxpay/bizpayurl?pr=", wechat.SuccessMessage);
            // The server records the discounted 79.2 as the trade price, not the original 99.
            Assert.Equal(79.2, server.Trades[wechat.PurchaseOrder].Price);
            // A trade reads NotPay until MarkPaid, then Success.
            Assert.Equal(TradeStatus.NotPay, await TradeHelper.QueryTradeStatusAsync(LoginType.Wechat, wechat.PurchaseOrder, null));
            server.MarkPaid(wechat.PurchaseOrder);
            Assert.Equal(TradeStatus.Success, await TradeHelper.QueryTradeStatusAsync(LoginType.Wechat, wechat.PurchaseOrder, null));

            // The same item bought over the Alipay channel gives a separate order with an Alipay
            // QR URL, and that order is still unpaid.
            PayResult alipay = await Account.CreatCodeStr(year, LoginType.ALI);
            Assert.StartsWith("https://qr.alipay.com/", alipay.SuccessMessage);
            Assert.Equal(TradeStatus.NotPay, await TradeHelper.QueryTradeStatusAsync(LoginType.ALI, alipay.PurchaseOrder, null));
        }

        [Fact]
        public void NotifyPurchasedRaisesVipPurchasedWithTheAccountsContext()
        {
            object[] purchased = null;
            bool? vip = null;
            // The handler takes nine values. NotifyPurchased supplies six, and the account adds
            // the purchase source, a renewal flag and the purchase content.
            Account.VipPurchased += (amount, unit, kind, channel, order, suc, source, renewal, content) =>
                purchased = new object[] { amount, unit, kind, channel, order, suc, source, renewal, content };
            Account.CurrentVipStatusChanged += v => vip = v;
            Account.PurchaseSource = "首页进入";
            Account.PurchaseContent = "4";

            // The amount 7920 is 79.20 given in hundredths.
            Account.NotifyPurchased(7920, "CNY", ProductVipType.Year, "wechat", "WX1", true);

            // ProductVipType.Year is reported as 12, and the renewal flag comes out false.
            Assert.Equal(new object[] { 7920, "CNY", 12, "wechat", "WX1", true, "首页进入", false, "4" }, purchased);
            Assert.True(vip);
        }

        [Fact]
        public async Task LoggedInUserIsCachedAndReadBackFromTheLocalStore()
        {
            await Account.ThirdPartLoginAsync();

            // Login writes the user, serialized under the "UserInfo" key, into the local store for
            // the current environment. Here it is parsed back.
            UserInfo cached = UserInfo.ToUserInfo(LocalDataFactory.GetLocalDataByCurrentEnv().GetValue("UserInfo"));
            Assert.Equal(Account.User.UserName, cached.UserName);
            Assert.Equal(Account.User.ShowName, cached.ShowName);
            Assert.Equal(Account.User.IsVIP, cached.IsVIP);
            Assert.Equal(Account.User.UpdateDate, cached.UpdateDate);

            // The server no longer knows the device: the automatic login falls back to the cache.
            server.Accounts.TryRemove("Device:" + UserAccountHelper.MachineCode, out _);
            // A wrong salt makes the server refuse the login too. The next test's constructor
            // restores the salt.
            AccountConfig.Lantanex_AUTH_Salt = "wrong";
            Assert.True(await Account.ThirdPartAutoLoginAsync());
            Assert.Equal(cached.ShowName, Account.User.ShowName);
            // Passed false, the same call reports failure, so that argument decides whether the
            // cached user counts as a login.
            Assert.False(await Account.ThirdPartAutoLoginAsync(false));
        }

        [Fact]
        public void CouponConfigIsDownloadedAndThe618GroupChosen()
        {
            // This switches to the EvritraIntermodal platform, whose coupon file on the server is
            // rewritten further down.
            UserAccountHelper.Initialize(DataServicesPlatform.EvritraIntermodal);
            UserAccountHelper.ABIsLimitedTimeBuyPermanentVip = "b";
            // Outside the double-eleven group: no popup window is opened (WPF does not run here).
            UserAccountHelper.DoubleElevenRole = "b";
            try
            {
                UserAccountHelper.ABLY618ActivityTestRole = "d";
                // Each call downloads the coupon configuration again and picks the 618 group from
                // ABLY618ActivityTestRole.
                ActivityHelp.PopUpEventNotificationsShow();

                Assert.Equal(5, ActivityHelp.CouponsConfig.CouponsModels.Count);
                Assert.True(ActivityHelp.Is618ActivityGroupD);
                // Group D gets a threshold amount of 0, while group B below gets 50.
                Assert.Equal(0, ActivityHelp.GroupA618_ThresholdAmount);

                UserAccountHelper.ABLY618ActivityTestRole = "b";
                // The not-remind-again flag is set before the second call, and the group is still
                // chosen with it set.
                GlobalConfig.GlobalConfig.PDFConverterConfig.ActivityConfig.LY618VIPActivities_NotRemindAgain = true;
                ActivityHelp.PopUpEventNotificationsShow();
                Assert.True(ActivityHelp.Is618ActivityGroupB);
                Assert.False(ActivityHelp.Is618ActivityGroupD);
                Assert.Equal(50, ActivityHelp.GroupA618_ThresholdAmount);

                // An error page in place of the coupon file reads as no coupon file.
                string coupon = System.IO.Path.Combine(server.DataFolder, "files", "PDFConvert-Coupon-EvritraIntermodal_V5_0.xml");
                string file = System.IO.File.ReadAllText(coupon);
                // An HTML body replaces the XML file. The finally block writes the original back
                // so other tests still read a valid file.
                System.IO.File.WriteAllText(coupon, "<html>busy</html>");
                try
                {
                    ActivityHelp.PopUpEventNotificationsShow();
                    // A failed parse leaves CouponsConfig null instead of keeping the config
                    // loaded by the previous call.
                    Assert.Null(ActivityHelp.CouponsConfig);
                }
                finally
                {
                    System.IO.File.WriteAllText(coupon, file);
                }
            }
            finally
            {
                // Putting every A/B role back to "a" keeps this test's groups from leaking into
                // later tests.
                UserAccountHelper.ABIsLimitedTimeBuyPermanentVip = "a";
                UserAccountHelper.ABLY618ActivityTestRole = "a";
                UserAccountHelper.DoubleElevenRole = "a";
            }
        }

        [Fact]
        public void VipCountsTheDeviceUserOnlyInTheNoLoginGroup()
        {
            // RuleAccount can assign User, MachineCodeUser and the login status directly.
            var account = new RuleAccount();
            bool? vip = null;
            account.CurrentVipStatusChanged += v => vip = v;

            UserAccountHelper.ABNoLogin = "b";
            // In no-login group "b", a VIP device user makes the account VIP even when User is
            // null.
            account.Set(user: null, machineCodeUser: new UserInfo { IsVIP = true }, LoginStatus.Suc);
            Assert.True(vip);

            UserAccountHelper.ABNoLogin = "a";
            // In group "a", only User counts: the VIP device user is ignored, so the result is
            // false.
            account.Set(user: new UserInfo { IsVIP = false }, machineCodeUser: new UserInfo { IsVIP = true }, LoginStatus.Fail);
            Assert.False(vip);
        }

        [Fact]
        public void ForeverVipFromTheExpiryDate()
        {
            // IsForeverVIP turns true from a fixed cutoff date on. The cutoff falls between the
            // last false date and the first true date listed here.
            Assert.True(new UserInfo { ExpiredDate = "2099-01-01" }.IsForeverVIP);
            Assert.True(new UserInfo { ExpiredDate = "2098-12-30 00:00:00" }.IsForeverVIP);
            Assert.False(new UserInfo { ExpiredDate = "2098-12-29" }.IsForeverVIP);
            // An empty or unparsable expiry gives false instead of throwing.
            Assert.False(new UserInfo { ExpiredDate = "" }.IsForeverVIP);
            Assert.False(new UserInfo { ExpiredDate = "not a date" }.IsForeverVIP);
        }

        [Fact]
        public void CouponsDiscountApplyToTheirProductsAndExpire()
        {
            var reduction = new CouponsBaseModel { CouponsType = CouponsType.FullReduction, Value = 30, ProductKeys = { "vip_year" } };
            var discount = new CouponsBaseModel { CouponsType = CouponsType.Discount, Value = 0.8, DeadlineType = CouponDeadlineType.SpecifyDate, DeadlineDate = DateTime.Now.AddDays(-1) };
            // The full reduction takes 30 off: 79 − 30 = 49.
            Assert.Equal(49, reduction.CaculateDiscount(79));
            // At a price of 20 the result is 0, not the negative 20 − 30.
            Assert.Equal(0, reduction.CaculateDiscount(20));
            // The discount multiplies the price: 79 × 0.8 = 63.2.
            Assert.Equal(63.2, discount.CaculateDiscount(79));
            Assert.True(discount.IsExpired);

            var config = new CouponsConfig { CouponsModels = { reduction, discount } };
            // At 79 for vip_year both coupons are returned, in config order. The expired discount
            // is still included.
            Assert.Equal(new[] { reduction, discount }, config.GetCoupons(79, ProductVipType.Year, "vip_year"));
            // The reduction is left out for vip_month at 29.9, either by its vip_year product key
            // or because 29.9 is below its 30. The discount has no product keys and stays.
            Assert.Equal(new[] { discount }, config.GetCoupons(29.9, ProductVipType.Month, "vip_month"));

            // The pick-up window runs from one hour ago to one hour ahead, so the coupon can be
            // picked up now.
            var open = new CouponsBaseModel { AvaliablePickUpStartTime = DateTime.Now.AddHours(-1), AvaliablePickUpEndTime = DateTime.Now.AddHours(1), DeadlineType = CouponDeadlineType.FixedTime, Period = CouponsPeriod.OneDay };
            Assert.True(open.CanBePickup);
            open.PickUp();
            Assert.True(open.IsPickedUp);
            // Once picked up, a coupon cannot be picked up again. Its one-day fixed-time period
            // has not yet run out, so it is not expired.
            Assert.False(open.CanBePickup);
            Assert.False(open.IsExpired);
        }

        /// <summary> Sets the account state that the login-status rule reads. </summary>
        private class RuleAccount : NationUserAccount
        {
            /// <summary>
            /// Both users are assigned before the status. The status is set to Loading first, so
            /// the second assignment changes the value whenever status is not Loading, and the
            /// status-change logic then reads the two users just set.
            /// </summary>
            public void Set(UserInfo user, UserInfo machineCodeUser, LoginStatus status)
            {
                User = user;
                MachineCodeUser = machineCodeUser;
                CurrentLoginStatus = LoginStatus.Loading;
                CurrentLoginStatus = status;
            }
        }
    }
}
