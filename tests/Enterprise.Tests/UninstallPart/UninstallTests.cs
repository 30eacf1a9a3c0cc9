/*
 * Runs the uninstaller's parts on real folders under the temp path: command-line parsing,
 * relaunching from a temp copy, removing the product and its desktop shortcut, ending processes,
 * and the file helpers. NewFolder gives each test its own folder. Off Windows the process test
 * starts copies of the sleep command from two folders and checks that only the one inside the
 * install folder is ended.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Uninstall;
using Uninstall.Configs;
using Uninstall.Models;
using Uninstall.UninstallActions;
using Uninstall.Utils;
using Uninstall.ViewModels;
using Xunit;

namespace Enterprise.Tests.UninstallPart
{
    public class UninstallTests
    {
        private static string NewFolder()
        {
            // A Guid in the name keeps folders from different tests and runs apart.
            string folder = Path.Combine(Path.GetTempPath(), "uninstall-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        [Fact]
        public void AppLocationOptionIsParsedAndAnUnknownOneRefused()
        {
            Assert.True(CommandArgs.TryParseFrom(new[] { "--app-location", "/opt/app" }));
            Assert.Equal("/opt/app", CommandArgs.Value.AppLocation);
            // GetArgs rebuilds the option list from the parsed value.
            Assert.Equal(new[] { "--app-location", "/opt/app" }, CommandArgs.GetArgs());

            Assert.False(CommandArgs.TryParseFrom(new[] { "--no-such-option" }));
            // A failed parse clears the earlier value, so GetArgs comes back empty.
            Assert.Empty(CommandArgs.GetArgs());
        }

        [Fact]
        public void RunningOutsideTheTempFolderCopiesTheProgramIntoANewTempFolder()
        {
            string temp = Path.GetTempPath();
            // A snapshot of the existing folders lets the new copy folder be found by difference.
            // Single throws unless exactly one new folder holds Uninstall.dll.
            var before = Directory.GetDirectories(temp).ToHashSet();

            bool relaunched = ExeHelper.TryRunCurrentExeInTempPath(new string[0]);

            string copy = Directory.GetDirectories(temp).Except(before)
                .Select(d => Path.Combine(d, "Uninstall.dll")).Single(File.Exists);
            // Here the program is a .dll, which cannot be started as a process: the run goes on in place.
            Assert.False(relaunched);
            Directory.Delete(Path.GetDirectoryName(copy), true);
        }

        [Fact]
        public void UninstallerRemovesTheInstalledProductAndItsDesktopShortcut()
        {
            string install = NewFolder();
            Directory.CreateDirectory(Path.Combine(install, "plugins"));
            // A nested plugins folder means removing the install folder has to be recursive.
            File.WriteAllText(Path.Combine(install, AppInfo.Instance.AppExeName), "exe");
            File.WriteAllText(Path.Combine(install, "plugins", "a.dll"), "dll");
            // Off Windows the desktop folder is known once it exists.
            Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Desktop"));
            string desktop = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            // The shortcut is named after the product with a .lnk extension.
            string shortcut = Path.Combine(desktop, AppInfo.Instance.ProductName + ".lnk");
            File.WriteAllText(shortcut, "lnk");

            Uninstaller.Unstall(new UninstallContext { ProductInfo = new ProductInfo { InstallLocation = install } });

            Assert.False(Directory.Exists(install));
            Assert.False(File.Exists(shortcut));
            // No product information (nothing installed): nothing to remove, and no error.
            Uninstaller.Unstall(new UninstallContext());
        }

        [Fact]
        public void ProcessKillerEndsOnlyProcessesRunningFromTheInstallFolder()
        {
            // On Windows the test returns at once, because it relies on /bin/sleep and Unix file
            // modes.
            if (OperatingSystem.IsWindows()) return;
            string install = NewFolder(), other = NewFolder();
            // Both copies share the name "sleep", so only their folder tells them apart.
            File.Copy("/bin/sleep", Path.Combine(install, "sleep"));
            File.Copy("/bin/sleep", Path.Combine(other, "sleep"));
            File.SetUnixFileMode(Path.Combine(install, "sleep"), UnixFileMode.UserExecute | UnixFileMode.UserRead);
            File.SetUnixFileMode(Path.Combine(other, "sleep"), UnixFileMode.UserExecute | UnixFileMode.UserRead);
            using (Process product = Process.Start(Path.Combine(install, "sleep"), "30"))
            using (Process unrelated = Process.Start(Path.Combine(other, "sleep"), "30"))
            {
                ProcessKiller.Kill(new UninstallContext { ProductInfo = new ProductInfo { InstallLocation = install } });

                // The product process must exit within 5000 ms. The unrelated one is killed by
                // hand afterwards so it does not outlive the test.
                Assert.True(product.WaitForExit(5000));
                Assert.False(unrelated.HasExited);
                unrelated.Kill();
            }
        }

        [Fact]
        public void FileHelperDeletesWhatItIsGiven()
        {
            string folder = NewFolder();
            Directory.CreateDirectory(Path.Combine(folder, "sub"));
            File.WriteAllText(Path.Combine(folder, "sub", "f.txt"), "x");

            // A folder that still has content is not deleted, and the call returns false.
            Assert.False(FileHelper.TryDeleteDirectoryIfEmpty(folder));
            // Even with a trailing "/", the parent of sub matches the folder's name, and its full
            // path comes back through the out parameter.
            Assert.True(FileHelper.ParentDirectoryIsEquals(Path.Combine(folder, "sub") + "/", Path.GetFileName(folder), out string parent));
            Assert.Equal(folder, parent);
            Assert.True(FileHelper.TryDeleteDirectory(folder, true));
            Assert.False(Directory.Exists(folder));
            // Deleting a folder that is already gone returns false instead of throwing.
            Assert.False(FileHelper.TryDeleteDirectory(folder));
        }
    }
}
