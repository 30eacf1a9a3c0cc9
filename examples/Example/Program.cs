using System;
using RepairCore.Config;

namespace Example
{
    /// <summary> Runs each library's jobs that run here and prints what comes back. </summary>
    public static class Program
    {
        public static void Main()
        {
            // 005: the per-user settings file
            var userConfig = GlobalConfig.GlobalConfig.PDFConverterConfig.UserConfig;
            Console.WriteLine($"Settings file: {GlobalConfig.GlobalConfig.GetConfigFilePath()}");
            Console.WriteLine($"Watermark: {userConfig.WatermarkConfig.Content}, CAJ conversions: {userConfig.CajConversionTimes}");
            userConfig.CajConversionTimes++;
            Console.WriteLine($"CAJ conversions after one more: {userConfig.CajConversionTimes}");
            // 007: the repair download URL
            Console.WriteLine($"DLL repair download: {RepairGlobalConfig.Instance.DllRepairDownloadUrl}");
        }
    }
}
