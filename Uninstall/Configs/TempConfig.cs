/*
 * Keeps a claimed-offer counter in a text file so it survives between runs; every read and every
 * write goes to disk.
 */
using System.IO;
using Uninstall.Utils;

namespace Uninstall.Configs
{
    /// <summary> 跨次运行保留的少量数值，存于用户目录下的文本文件 </summary>
    public class TempConfig
    {
        public static TempConfig Instance { get; } = new TempConfig();

        private static string ClaimedCountFile => FileHelper.CreatUserRoleFilePath("ClaimedCount.txt", "TempConfig");

        /// <summary> 已领取优惠的人数 </summary>
        public int ClaimedCount
        {
            // A missing file, or text that isn't an integer, reads as 0. An increment is a
            // separate read followed by a write.
            get => File.Exists(ClaimedCountFile) && int.TryParse(File.ReadAllText(ClaimedCountFile), out int count) ? count : 0;
            set => File.WriteAllText(ClaimedCountFile, value.ToString());
        }
    }
}
