/*
 * Builds paths under the DllRepair folder of the roaming application-data directory.
 * CreateFileDirectoryIfNeed adds an optional subfolder and creates it on disk, and the file-path
 * helpers append a file name to the result. TxtFileOverwrite writes text there without a
 * byte-order mark and swallows any I/O error. HttpCline.StrToFloat parses configuration numbers
 * independently of the machine's culture.
 */
using System;
using System.IO;
using System.Text;

namespace DLLErrorRepairCommon.Utils
{
    /// <summary> 用户目录 %APPDATA%\DllRepair 下的文件路径与写入 </summary>
    public static class PathUtils
    {
        private static readonly string AppName = "DllRepair";

        /// <summary> 根目录下子目录中的文件路径，子目录不存在时创建；文件名为空时返回空字符串 </summary>
        public static string CreatUserRoleFilePath(string fileName, string directoryName)
        {
            // The directory is created before the name is checked, so even an empty name leaves
            // the folder on disk; ("a.txt", "Scan") gives <AppData>\DllRepair\Scan\a.txt.
            var rootPath = CreateFileDirectoryIfNeed(directoryName);
            if (string.IsNullOrEmpty(fileName))
            {
                return "";
            }
            return Path.Combine(rootPath, fileName);
        }

        /// <summary> 扫描、修复记录的文件路径 </summary>
        public static string CreatScanFilePath(string fileName, string directoryName)
        {
            return CreatUserRoleFilePath(fileName, directoryName);
        }

        public static string CreateFileDirectoryIfNeed(string directoryName)
        {
            string rootPath = GetRootFolder();
            // A null or empty directoryName yields the root folder itself.
            if (!string.IsNullOrEmpty(directoryName))
            {
                rootPath = Path.Combine(rootPath, directoryName);
            }
            if (!Directory.Exists(rootPath))
            {
                // CreateDirectory also makes any missing parents, including the DllRepair folder.
                Directory.CreateDirectory(rootPath);
            }
            return rootPath;
        }

        public static string GetRootFolder()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\" + AppName;
        }

        /// <summary> 覆盖写入文本（UTF-8）；失败时不写 </summary>
        public static void TxtFileOverwrite(string filePath, string text)
        {
            try
            {
                // UTF8Encoding(false) omits the byte-order mark; an existing file is replaced, not
                // appended to.
                File.WriteAllText(filePath, text, new UTF8Encoding(false));
            }
            catch (Exception)
            {
            }
        }
    }

    public static class HttpCline
    {
        /// <summary> 配置中的小数（与区域设置无关），无法解析时为 0 </summary>
        public static float StrToFloat(string value)
        {
            // Invariant culture makes "0.5" parse as 0.5 even where the locale uses a decimal
            // comma; null, empty or text such as "abc" yields 0.
            return float.TryParse(value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float result) ? result : 0;
        }
    }
}
