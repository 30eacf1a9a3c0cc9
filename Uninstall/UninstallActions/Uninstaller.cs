/*
 * Removes the installed product in a fixed order: install folder, then shortcuts, then uninstall
 * registry entries. Every step is a Try call, so one failure doesn't stop the rest.
 */
using Uninstall.Configs;
using Uninstall.Utils;
using Uninstall.ViewModels;

namespace Uninstall.UninstallActions
{
    public static class Uninstaller
    {
        /// <summary> 删除安装目录、桌面与开始菜单的快捷方式和卸载注册表项 </summary>
        public static void Unstall(UninstallContext context)
        {
            var installLocation = context.ProductInfo?.InstallLocation;
            if (!string.IsNullOrWhiteSpace(installLocation) && !FileHelper.TryDeleteDirectory(installLocation))
            {
                // 有文件被占用时逐个删除，尽量删掉其余的
                FileHelper.TryDeleteDirectory(installLocation, true);
            }

            var appInfo = AppInfo.Instance;
            ShortcutHelper.TryDeleteDesktopShortcut(appInfo.ProductName);
            // Shortcuts are tried both inside a start-menu folder named after the product and,
            // with null, directly in the start menu.
            ShortcutHelper.TryDeleteStartMenuShortcut(appInfo.ProductName, appInfo.ProductName);
            ShortcutHelper.TryDeleteStartMenuShortcut(null, appInfo.ProductName);

            // Both possible uninstall keys are deleted: one named by the product name, a space and
            // the version, and one named by the product code.
            RegistryHelper.TryDeleteKey(RegistryHelper.UninstallKeyPath + $"{appInfo.ProductName} {appInfo.ProductVersion}", appInfo.RegistryHive, appInfo.RegistryView);
            RegistryHelper.TryDeleteKey(RegistryHelper.UninstallKeyPath + appInfo.ProductCode, appInfo.RegistryHive, appInfo.RegistryView);
        }
    }
}
