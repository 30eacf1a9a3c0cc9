/*
 * Deletes a named .lnk shortcut from the desktop folders and from the Programs folder of the
 * per-user and all-users Start Menus. Each file goes through FileHelper.TryDeleteFile, so a
 * missing or undeletable file is passed over quietly. A method returns false only when building
 * the paths throws, for example on a null name.
 */
using System;
using System.IO;
using System.Linq;
using Uninstall.Utils;

namespace Uninstall.ViewModels
{
    public static class ShortcutHelper
    {
        /// <summary>
        /// 删除桌面上指定名称的快捷方式
        /// </summary>
        /// <param name="shortcutName"></param>
        /// <returns></returns>
        public static bool TryDeleteDesktopShortcut(string shortcutName)
        {
            try
            {
                // The extension is added unless the name already ends with it in any case: "Tool"
                // becomes "Tool.lnk", while "Tool.LNK" stays as it is.
                if (!shortcutName.EndsWith(".lnk", StringComparison.OrdinalIgnoreCase))
                {
                    shortcutName += ".lnk";
                }

                // Desktop and DesktopDirectory resolve to the same user folder, so that file is
                // tried twice; the second attempt just fails quietly.
                var shortcutFolders = new string[] {
                    Environment.GetFolderPath(Environment.SpecialFolder.Desktop),
                    Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory),
                    Environment.GetFolderPath(Environment.SpecialFolder.CommonDesktopDirectory)
                };


                foreach (var folder in shortcutFolders)
                {
                    // Each result is ignored, so true is returned even when nothing was deleted.
                    FileHelper.TryDeleteFile(Path.Combine(folder, shortcutName));
                }
            }
            catch
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 删除Start Menu的快捷方式
        /// </summary>
        /// <param name="folder"></param>
        /// <param name="shortcutName"></param>
        /// <returns></returns>
        public static bool TryDeleteStartMenuShortcut(string folder, string shortcutName)
        {
            try
            {
                if (!shortcutName.EndsWith(".lnk", StringComparison.OrdinalIgnoreCase))
                {
                    shortcutName += ".lnk";
                }

                var startMenuDirectories = new string[] {
                    Environment.GetFolderPath(Environment.SpecialFolder.StartMenu),
                    Environment.GetFolderPath(Environment.SpecialFolder.CommonStartMenu)
                };

                // An empty or whitespace folder targets Programs directly. Otherwise the subfolder
                // is used: folder "Tool" with name "Tool" gives Start Menu\Programs\Tool\Tool.lnk.
                if (string.IsNullOrWhiteSpace(folder))
                {
                    startMenuDirectories = startMenuDirectories
                        .Select(p => Path.Combine(p, "Programs")).ToArray();
                }
                else
                {
                    startMenuDirectories = startMenuDirectories
                    .Select(p => Path.Combine(p, "Programs", folder)).ToArray();
                }

                foreach (var d in startMenuDirectories)
                {
                    // The subfolder itself is left in place, even when it ends up empty.
                    FileHelper.TryDeleteFile(Path.Combine(d, shortcutName));
                }
            }
            catch
            {
                return false;
            }

            return true;
        }
    }

}
