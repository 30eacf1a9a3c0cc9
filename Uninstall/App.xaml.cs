/*
 * Sets up the uninstaller when the WPF application starts, and cleans up when it exits.
 * Command-line arguments are parsed first. With the --set-uninstallpath switch, the code only
 * rewrites the uninstall registry entry and shuts down without showing any page. Otherwise it
 * registers the ordered page sequence and the ordered uninstall actions on the shared progress
 * view model, which later drives navigation and runs those actions. On exit, the running
 * executable's folder is handed to deletion, which only acts on a copy under Temp.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using Microsoft.Win32;
using Uninstall.Configs;
using Uninstall.Pages;
using Uninstall.Utils;
using Uninstall.UninstallActions;
using Uninstall.ViewModels;

namespace Uninstall
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
           
            CommandArgs.TryParseFrom(e.Args);
            // The switch is looked for in the raw arguments, not in the parsed options, so it is
            // found whether or not option parsing succeeded.
            if (e.Args.Contains("--set-uninstallpath"))
            {
                try
                {
                    var productInfo = RegistryHelper.GetProductInfo(AppInfo.Instance.ProductCode, RegistryHive.LocalMachine, RegistryView.Registry64);
                    var uninstallPath = Path.Combine(productInfo.InstallLocation, AppInfo.Instance.UninstallFileName);

                    var setUninstallPathDict = new Dictionary<string, object>();             
                    setUninstallPathDict["UninstallPath"] = uninstallPath;
                    setUninstallPathDict["UninstallString"] = uninstallPath;
                    // Both values point at the uninstaller inside the install location, which is
                    // read from the 64-bit machine hive. The key name joins product name and
                    // version with one space. Any failure, such as a missing product entry, is
                    // swallowed and the app still shuts down.
                    RegistryHelper.TrySetValue($"SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\{AppInfo.Instance.ProductName} {AppInfo.Instance.ProductVersion}", setUninstallPathDict, AppInfo.Instance.RegistryHive, AppInfo.Instance.RegistryView);
                }
                catch
                {
                }

                Shutdown();
                return;
            }


            //Role 
            UninstallProgressVm.Instance.IsRoleB = true;
            if (UninstallProgressVm.Instance.IsRoleB)
            {
                // The order here is the navigation order, and the first item becomes the current
                // page. The item created with true is the page jumped to while the uninstall runs.
                UninstallProgressVm.Instance.RegisterPage(
                    UninstallPageItem.Create<GetDiscountsPage>(top: true),
                    UninstallPageItem.Create<UninstallConfirmationPage>(),
                    UninstallPageItem.Create<UninstallPage>(true),
                    UninstallPageItem.Create<UninstallCompletedPage>());
            }
            else
            {
                UninstallProgressVm.Instance.RegisterPage(
                    UninstallPageItem.Create<UninstallConfirmationPage>(),
                    UninstallPageItem.Create<UninstallPage>(true),
                    UninstallPageItem.Create<UninstallCompletedPage>());
            }

            // Actions run in this order on a background task, so processes are stopped before the
            // uninstall step.
            UninstallProgressVm.Instance.RegisterUninstallActions(
                new ViewModels.UninstallAction(UninstallActions.ProcessKiller.Kill),
                new ViewModels.UninstallAction(UninstallActions.Uninstaller.Unstall));

        }

        protected override void OnExit(ExitEventArgs e)
        {
            base.OnExit(e);
            ExeHelper.TryDeleteCurrentExeDirectory();
        }
    }
}
