using Microsoft.Win32;

namespace Uninstall.Configs
{
    /// <summary> 被卸载产品的固定信息 </summary>
    public class AppInfo
    {
        public static AppInfo Instance { get; } = new AppInfo();

        /// <summary> 安装程序写在 Uninstall 注册表下的产品键名 </summary>
        public string ProductCode => "{6F1B3C52-8A4E-4D7B-9C21-5E0A7D3B9F14}";

        public string ProductName => "TorlaVexZip";

        public string ProductVersion => "1.0.0.0";

        /// <summary> 主程序，“领取优惠”时以 --uninstall-act 启动 </summary>
        public string AppExeName => "TorlaVexZip.exe";

        /// <summary> 安装目录中的卸载程序 </summary>
        public string UninstallFileName => "Uninstall.exe";

        public RegistryHive RegistryHive => RegistryHive.LocalMachine;

        public RegistryView RegistryView => RegistryView.Registry64;
    }
}
