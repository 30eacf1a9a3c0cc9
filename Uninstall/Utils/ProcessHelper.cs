/*
 * Two launch helpers that turn any startup exception into false. A true result only means the
 * process started, not that it finished or succeeded.
 */
using System.Diagnostics;
using System.IO;

namespace Uninstall.Utils
{
    public static class ProcessHelper
    {
        /// <summary> 在隐藏的 cmd 中执行命令，不等待其结束 </summary>
        public static bool TryExecuteCommand(string command, string workingDirectory)
        {
            try
            {
                // /c makes cmd exit after the command. UseShellExecute must be false for
                // CreateNoWindow to take effect.
                Process.Start(new ProcessStartInfo("cmd.exe", "/c " + command)
                {
                    WorkingDirectory = workingDirectory,
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    WindowStyle = ProcessWindowStyle.Hidden,
                });
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary> 启动程序，失败时返回 false </summary>
        public static bool TryRun(string fileName, string arguments)
        {
            try
            {
                Process.Start(new ProcessStartInfo(fileName, arguments)
                {
                    WorkingDirectory = Path.GetDirectoryName(fileName),
                    UseShellExecute = false,
                });
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
