using System;
using RepairCore.Config;
using Stubs;
using TorlaVex.Common.Enums;
using TorlaVex.ServerCommunicate;

namespace Example
{
    /// <summary> Runs each library's jobs that run here against the stand-in server and prints what comes back. </summary>
    public static class Program
    {
        public static void Main()
        {
            using (AppServer server = AppServer.Start())
            {
                // 005: the per-user settings file
                var userConfig = GlobalConfig.GlobalConfig.PDFConverterConfig.UserConfig;
                Console.WriteLine($"Settings file: {GlobalConfig.GlobalConfig.GetConfigFilePath()}");
                Console.WriteLine($"Watermark: {userConfig.WatermarkConfig.Content}, CAJ conversions: {userConfig.CajConversionTimes}");
                userConfig.CajConversionTimes++;
                Console.WriteLine($"CAJ conversions after one more: {userConfig.CajConversionTimes}");
                // 007: the repair download URL
                Console.WriteLine($"DLL repair download: {RepairGlobalConfig.Instance.DllRepairDownloadUrl}");

                // 004: price list, device login, a WeChat QR order and its status
                var manager = new ServerCommunicateManager("2021000", "com.example.dllrepair", server.Salt, "1001", "2002", "", "1.0.9.3");
                foreach (var price in manager.GetPrivileges("vip_month", "vip_year"))
                    Console.WriteLine($"Price {price.FunctionId}: {price.FormatterPrice} -> {price.FormatterDiscountPrice} ({price.Category})");
                var account = manager.GetTorlavexAccountByDeviceId("example-device");
                Console.WriteLine($"Device account {account.Id}: VIP {account.IsVip}");
                var order = manager.PurchaseTorlavexAccount(account.Id, 99, "VIP 1 year", 12, DateTime.Now.ToString(), AccountCategory.WeChat);
                order.UpdateStatusAsync().Wait();
                Console.WriteLine($"WeChat order {order.TradeNo} ({order.QRcode}): {order.TradeStatus}");
            }
        }
    }
}
