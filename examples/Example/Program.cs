using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using DLLRepairNoLogin;
using RepairCore.Config;
using Stubs;
using TorlaVex.Account;
using TorlaVex.Common.Enums;
using TorlaVex.ServerCommunicate;
using ZenveTor;
using ZenveTor.Utils;

namespace Example
{
    /// <summary> Runs each library's jobs that run here against the stand-in server and prints what comes back. </summary>
    public static class Program
    {
        public static void Main()
        {
            // What the jobs write (settings, last login, telemetry store) goes into a fresh temp folder of the example's own:
            // off Windows the user's folders follow these variables.
            string folder = Path.Combine(Path.GetTempPath(), "enterprise-example-" + Guid.NewGuid().ToString("N"));
            foreach (string name in new[] { "HOME", "XDG_CONFIG_HOME", "XDG_DATA_HOME", "TMPDIR" })
                Environment.SetEnvironmentVariable(name, Directory.CreateDirectory(Path.Combine(folder, name)).FullName);
            using (AppServer server = AppServer.Start())
            {
                // GlobalConfig: the per-user settings file
                var userConfig = GlobalConfig.GlobalConfig.PDFConverterConfig.UserConfig;
                Console.WriteLine($"Settings file: {GlobalConfig.GlobalConfig.GetConfigFilePath()}");
                Console.WriteLine($"Watermark: {userConfig.WatermarkConfig.Content}, CAJ conversions: {userConfig.CajConversionTimes}");
                userConfig.CajConversionTimes++;
                Console.WriteLine($"CAJ conversions after one more: {userConfig.CajConversionTimes}");
                // RepairCore.Config: the repair download URL
                Console.WriteLine($"DLL repair download: {RepairGlobalConfig.Instance.DllRepairDownloadUrl}");

                // TorlaVex.ServerCommunicate: price list, device login, a WeChat QR order and its status
                var manager = new ServerCommunicateManager("2021000", "com.example.dllrepair", server.Salt, "1001", "2002", "", "1.0.9.3");
                foreach (var price in manager.GetPrivileges("vip_month", "vip_year"))
                    Console.WriteLine($"Price {price.FunctionId}: {price.FormatterPrice} -> {price.FormatterDiscountPrice} ({price.Category})");
                var account = manager.GetTorlavexAccountByDeviceId("example-device");
                Console.WriteLine($"Device account {account.Id}: VIP {account.IsVip}");
                var order = manager.PurchaseTorlavexAccount(account.Id, 99, "VIP 1 year", 12, DateTime.Now.ToString(), AccountCategory.WeChat);
                order.UpdateStatusAsync().Wait();
                Console.WriteLine($"WeChat order {order.TradeNo} ({order.QRcode}): {order.TradeStatus}");

                // DLLRepairNoLogin with TorlaVex.Account: the no-login edition's device login and its VIP state
                AccountManager.Instance.ServerCommunicate = manager;
                AccountManager.Instance.DeviceId = "example-device";
                AccountHelper.Instance.PackageChannel = DataServicesPlatform.QH360;
                var deviceLogin = new ManualResetEventSlim();
                AccountHelper.Instance.DeviceAccountChanged = a => deviceLogin.Set();
                AccountHelper.Instance.LoginByDevice();
                deviceLogin.Wait(10000);
                Console.WriteLine($"Device login {AccountHelper.Instance.DeviceAccount.Id}: VIP {AccountHelper.Instance.DeviceAccount.IsVip}, edition VIP {AccountHelper.Instance.isVip}, expires {AccountHelper.Instance.VipExpired:yyyy-MM-dd}");

                // DLLErrorRepairCommon: the A/B groups from the remote config and the platform's price override
                DLLErrorRepairCommon.Configs.AppSettings.Default.Platform = DataServicesPlatform.QH360;
                var abTest = new DLLErrorRepairCommon.ABTest.ABTest();
                abTest.ABRouleConfig();
                abTest.OtherDynamicPriceCludle();
                Console.WriteLine($"A/B groups: user {EasyPay.UserAccountHelper.UsetRole}, 618 activity {EasyPay.UserAccountHelper.ABLY618ActivityTestRole}, " +
                    $"week VIP {EasyPay.UserAccountHelper.WeekVipTestRole}, no-login {EasyPay.UserAccountHelper.ABNoLogin}");
                Console.WriteLine($"Retention price on QH360: {EasyPay.UserAccountHelper.OtherPriceModel?.retain?.price} (was {EasyPay.UserAccountHelper.OtherPriceModel?.retain?.orginPrice})");

                // EasyPay: the payment module: device-code login, the price list and a WeChat QR purchase
                EasyPay.AccountConfig.Lantanex_AUTH_PackageName = "com.example.dllrepair";
                EasyPay.AccountConfig.Lantanex_AUTH_Salt = server.Salt;
                EasyPay.UserAccountHelper.ABNoLogin = "b";
                EasyPay.UserAccountHelper.Initialize(DataServicesPlatform.QH360);
                var payAccount = (EasyPay.NationUserAccount)EasyPay.UserAccountHelper.DefaultAccount;
                payAccount.ThirdPartLoginAsync().Wait();
                Console.WriteLine($"EasyPay device login {payAccount.User.ShowName}: {payAccount.CurrentLoginStatus}, VIP {payAccount.User.IsVIP}");
                payAccount.GetAllPrivilegeItem().Wait();
                foreach (var item in payAccount.Privileges)
                    Console.WriteLine($"EasyPay price {item.Key} ({item.Title}): {item.Price} (was {item.OriginalPrice}), VIP type {item.VIPType}");
                var payment = payAccount.CreatCodeStr(payAccount.Privileges[0], EasyPay.Enums.LoginType.Wechat).Result;
                Console.WriteLine($"EasyPay order {payment.PurchaseOrder}: pay {payment.PayAmount} at {payment.SuccessMessage}, " +
                    $"status {EasyPay.Utils.TradeHelper.QueryTradeStatusAsync(EasyPay.Enums.LoginType.Wechat, payment.PurchaseOrder, null).Result}");

                // ZenveTor: a launch report and a page event, as the receiver gets them. Off Windows the
                // device reader's first read (WMI) throws; later reads give an empty device.
                ZenveTorManager.ExceptionAction = e => Console.WriteLine("Telemetry error: " + e.Message);
                try { _ = LocalInfoReader.Instance; } catch (PlatformNotSupportedException) { }
                ZenveTorManager.ReportAppLaunch("DllRepair", "1.0.9.3", DataServicesPlatform.QH360, 1700000000, 1700000100, false, new Dictionary<string, object>());
                ZenveTorManager.ReportTracking("MainPage");
                for (int i = 0; i < 200 && !server.TelemetryEvents.Any(e => (string)e["ep"]?["pageUrl"] == "MainPage"); i++) Thread.Sleep(100);
                foreach (var received in server.TelemetryEvents.Where(e => (string)e["ep"]?["pageUrl"] != "Health"))
                    Console.WriteLine($"Telemetry {received["en"]} from {received["a"]?["ad"]} ({received["c"]}): page {received["ep"]?["pageUrl"]}, serial {received["ep"]?["serialNo"]}");
            }
        }
    }
}
