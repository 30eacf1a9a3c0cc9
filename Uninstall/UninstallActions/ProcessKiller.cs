/*
 * Ends every other process whose executable lies under the product's install folder, so that its
 * files can be deleted. Nothing happens when no install location is known.
 */
using System;
using System.Diagnostics;
using System.IO;
using Uninstall.ViewModels;

namespace Uninstall.UninstallActions
{
    public static class ProcessKiller
    {
        /// <summary> 结束从产品安装目录运行的进程（卸载程序自身除外），以便删除其文件 </summary>
        public static void Kill(UninstallContext context)
        {
            var installLocation = context.ProductInfo?.InstallLocation;
            if (string.IsNullOrWhiteSpace(installLocation))
            {
                return;
            }

            // The trailing separator keeps a folder such as C:\App from matching C:\AppData\x.exe.
            var directory = Path.GetFullPath(installLocation).TrimEnd('\\', '/') + Path.DirectorySeparatorChar;
            var currentId = Process.GetCurrentProcess().Id;
            foreach (var process in Process.GetProcesses())
            {
                try
                {
                    if (process.Id != currentId && process.MainModule.FileName.StartsWith(directory, StringComparison.OrdinalIgnoreCase))
                    {
                        process.Kill();
                        // Waits up to 5 seconds per process so its files are released before
                        // deletion starts.
                        process.WaitForExit(5000);
                    }
                }
                catch
                {
                    // 无权访问的系统进程等，跳过
                }
                finally
                {
                    // Every Process object from GetProcesses is disposed, whether it was killed or
                    // not.
                    process.Dispose();
                }
            }
        }
    }
}
