/*
 * Lets the uninstaller run from a private copy under the user's Temp folder and remove that copy
 * afterwards. Main calls TryRunCurrentExeInTempPath first. When launched from anywhere else, it
 * copies the executable into a fresh GUID subfolder, starts the copy with the original folder
 * appended as --app-location, and returns true. The Temp copy later calls
 * TryDeleteCurrentExeDirectory, which passes the folder removal to a cmd-style command line.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Uninstall.Utils
{
    public static class ExeHelper
    {
        /// <summary>
        /// 删除自身所在的文件夹和文件
        /// Only the copy under Temp is deleted: when the copy could not be made or started, the
        /// program runs in the install folder, which stays.
        /// </summary>
        public static void TryDeleteCurrentExeDirectory()
        {
            try
            {
                var directory = Directory.GetParent(Assembly.GetExecutingAssembly().Location).FullName;
                // The prefix test ignores case; a folder outside Temp, such as the install folder,
                // is never deleted here.
                if (!directory.StartsWith(Path.GetTempPath(), StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }
                var rootDirectory = Directory.GetDirectoryRoot(directory);
                // The loop tries rmdir up to 20 times, one second apart, and stops at the first
                // success. This gives the removal time to work once the running files are
                // released.
                ProcessHelper.TryExecuteCommand($"for /l %i in (1,1,20) do @(rmdir /s /q \"{directory}\" && exit) & timeout /t 1 > nul", rootDirectory);
            }
            catch
            {
            }
        }

        /// <summary>
        /// 如果当前进程不是在Temp下执行，则托管新的进程执行
        /// </summary>
        /// <returns></returns>
        public static bool TryRunCurrentExeInTempPath(string[] args)
        {
            try
            {
                var tempDirectory = Path.GetTempPath();
                var currentPath = Assembly.GetExecutingAssembly().Location;
                var exeFileName = Path.GetFileName(currentPath);
                if (!currentPath.StartsWith(tempDirectory, StringComparison.OrdinalIgnoreCase))
                {
                    var subDirectory = Path.Combine(tempDirectory, Guid.NewGuid().ToString());//要添加子目录，否则会检测到当前exe尚在使用导致无法删除
                    Directory.CreateDirectory(subDirectory);
                    var exePath = Path.Combine(subDirectory, exeFileName);
                    // Overwrite is allowed, although the GUID folder is new and empty.
                    File.Copy(currentPath, exePath, true);

                    //需要告诉当前程序所在的目录
                    var newArgsList=args.ToList();
                    newArgsList.Add("--app-location");
                    newArgsList.Add(Directory.GetParent(currentPath).FullName);

                    // Every argument, including the appended pair, is wrapped in double quotes and
                    // joined with spaces. For example, args [-x] from C:\App become "-x"
                    // "--app-location" "C:\App".
                    System.Diagnostics.Process.Start(exePath, string.Join(" ", newArgsList.Select(p => $"\"{p}\"")));
                    return true;
                }
            }
            catch
            {
            }

            // Also reached after any exception, so a failed copy or launch leaves the program
            // running from its current folder.
            return false;
        }
    }

}
