/*
 * Tests AccountHelper's logins, VIP state and partner migration against the stub AppServer from
 * the shared fixture. AccountHelper.Instance and AccountManager.Instance are singletons, so their
 * state carries over between tests. The constructor points the communicator at the stub server and
 * gives each test a fresh device id. Logins finish asynchronously, so the tests poll with WaitFor
 * until the server's account for a device id or WeChat openId appears on the helper.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using DLLRepairNoLogin;
using Stubs;
using TorlaVex.Account;
using TorlaVex.Account.Model;
using TorlaVex.Common.Args;
using TorlaVex.Common.Enums;
using TorlaVex.ServerCommunicate;
using Xunit;

namespace Enterprise.Tests.DLLRepairNoLoginPart
{
    [Collection("AppServer")]
    public class AccountHelperTests
    {
        private const string Package = "com.example.dllrepair";
        private readonly AppServer server;
        private readonly AccountHelper helper = AccountHelper.Instance;

        public AccountHelperTests(AppServerFixture fixture)
        {
            server = fixture.Server;
            AccountManager.Instance.ServerCommunicate = new ServerCommunicateManager("2021000", Package, server.Salt, "1001", "2002", "", "1.0.9.3");
            // A new id per test means FindAccount("Device", …) names only the account that this
            // test's login created.
            AccountManager.Instance.DeviceId = "dev" + Guid.NewGuid().ToString("N");
            helper.PackageName = Package;
            helper.PackageChannel = DataServicesPlatform.QH360;
        }

        private static void WaitFor(Func<bool> condition)
        {
            // Polls up to 200 times, 50 ms apart, for about ten seconds. The final assert makes a
            // timeout fail the test instead of letting it pass silently.
            for (int i = 0; i < 200 && !condition(); i++) Thread.Sleep(50);
            Assert.True(condition());
        }

        /// <summary> Starts a manual login and scans its official-account code as the WeChat user openId. </summary>
        private void LoginAndScan(string openId)
        {
            // Counting the ticket requests first lets the wait below spot the one that this login
            // adds, not one left by an earlier test.
            int tickets = server.Requests.Count(r => r.Path.EndsWith("officialAccount/ticket"));
            helper.Login();
            WaitFor(() => server.Requests.Count(r => r.Path.EndsWith("officialAccount/ticket")) > tickets);
            // The stub needs the sceneStr from that request's JSON body to act out the scan for
            // this login.
            string scene = (string)server.Requests.Last(r => r.Path.EndsWith("officialAccount/ticket")).Json["sceneStr"];
            server.ScanOfficialAccountCode(scene, openId);
            WaitFor(() => helper.UserAccount != null && helper.UserAccount.Id == server.FindAccount("WX", openId)?.UserId);
        }

        [Fact]
        public void DeviceLoginSetsTheDeviceAccountFromTheServer()
        {
            helper.LoginByDevice();
            WaitFor(() => helper.DeviceAccount != null && helper.DeviceAccount.Id == server.FindAccount("Device", AccountManager.Instance.DeviceId)?.UserId);

            Assert.False(helper.DeviceAccount.IsVip);
            Assert.True(helper.IsDeviceLogin);
        }

        [Fact]
        public void ManualLoginWaitsForTheScanThenAutoLoginRepeatsItUntilLogout()
        {
            var statuses = new ConcurrentQueue<LoginStatus>();
            helper.UserLoginStateChanged = statuses.Enqueue;
            string openId = "open" + Guid.NewGuid().ToString("N");

            LoginAndScan(openId);
            // The login reports exactly two states, waiting for the scan and then logged in.
            Assert.Equal(new[] { LoginStatus.WaitingScan, LoginStatus.Logined }, statuses.ToArray());

            helper.UserAccount = null;
            // The result is asserted with no wait, so auto-login is expected to restore the same
            // account before it returns.
            helper.LoginByAuto();
            Assert.Equal(server.FindAccount("WX", openId).UserId, helper.UserAccount.Id);

            helper.LoginOut();
            Assert.Null(helper.UserAccount);
            // After LoginOut, auto-login finds no account to restore.
            helper.LoginByAuto();
            Assert.Null(helper.UserAccount);
        }

        [Fact]
        public void RefreshReadsTheVipBoughtOnTheServer()
        {
            string openId = "open" + Guid.NewGuid().ToString("N");
            LoginAndScan(openId);
            Assert.False(helper.isVip);

            // The order is paid on the server only, so the VIP status can reach the helper only
            // through RefreshAllVip.
            var order = AccountManager.Instance.ServerCommunicate.PurchaseTorlavexAccount(helper.UserAccount.Id, 99, "VIP", 12, "t", AccountCategory.WeChat);
            server.MarkPaid(order.TradeNo);
            helper.RefreshAllVip();

            WaitFor(() => helper.isVip);
            Assert.False(helper.isForeverVip);
            // The bound allows for an expiry at least eleven months ahead.
            Assert.True(helper.VipExpired > DateTime.Now.AddMonths(11));
            helper.LoginOut();
        }

        [Fact]
        public void VipStateRulesOfThePartnerEditionAndTheOthers()
        {
            var device = new AccountInfo { Id = "d", IsVip = true, VipExpired = new DateTime(2099, 1, 1) };
            var user = new AccountInfo { Id = "u", IsVip = false, VipExpired = new DateTime(2030, 5, 1) };
            try
            {
                helper.UserAccount = null;
                helper.DeviceAccount = device;
                // On QH360 a VIP device account doesn't count, and VipExpired stays at MinValue.
                Assert.False(helper.isVip);
                Assert.False(helper.isForeverVip);
                Assert.Equal(DateTime.MinValue, helper.VipExpired);

                helper.PackageChannel = DataServicesPlatform.EvritraIntermodal;
                // On the partner edition the device's VIP counts, and its 2099 expiry makes it a
                // forever VIP.
                Assert.True(helper.isVip);
                Assert.True(helper.isForeverVip);
                Assert.Equal(device.VipExpired, helper.VipExpired);

                // Both set: the later expiry counts.
                helper.UserAccount = user;
                // With the device moved to 2029 and the user at 2030, the later date wins even
                // though the user isn't a VIP.
                device.VipExpired = new DateTime(2029, 1, 1);
                Assert.True(helper.isVip);
                Assert.False(helper.isForeverVip);
                Assert.Equal(user.VipExpired, helper.VipExpired);
            }
            finally
            {
                // The helper is a singleton, so its channel and accounts are restored for the
                // tests that follow.
                helper.PackageChannel = DataServicesPlatform.QH360;
                helper.UserAccount = null;
                helper.DeviceAccount = null;
            }
        }

        [Fact]
        public void DeviceVipMigratesToThePartnerAccountOnce()
        {
            helper.LoginByDevice();
            WaitFor(() => helper.DeviceAccount != null && helper.DeviceAccount.Id == server.FindAccount("Device", AccountManager.Instance.DeviceId)?.UserId);
            // A fresh partner id ensures that no migration has been done for it before.
            helper.EvritraId = "lx" + Guid.NewGuid().ToString("N");

            Assert.True(helper.EvritraVipSyncCondition());
            Assert.True(helper.EvritraVipSync());
            // After one migration both the condition and a second sync report false.
            Assert.False(helper.EvritraVipSyncCondition());
            Assert.False(helper.EvritraVipSync());
        }
    }
}
