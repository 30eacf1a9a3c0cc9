/*
 * Provides static helpers for building paths under a folder in the roaming application-data
 * directory, overwriting a text file, parsing enum names, and granting the current Windows user
 * full control of a folder. CreatReportSavePath calls CreateFileDirectoryIfNeed, which calls
 * GetRootFolder, so asking for a path also creates its directory.
 */
using System;
using System.IO;
using System.Security.AccessControl;
using System.Text;

namespace ZenveTor.Utils
{
    public static class Utils
    {
        /// <summary>
        /// Name of the folder created under the roaming application-data directory.
        /// </summary>
        private static readonly string AppName = "PDFConvert";

        /// <summary>
        /// Enum.Parse is case-sensitive here and throws on names it does not know. A numeric string
        /// such as "5" also parses, even when no member has that value.
        /// </summary>
        public static T ToEnum<T>(this string str)
        {
            return (T)Enum.Parse(typeof(T), str);
        }


        /// <summary>
        /// 基于应用程序数据目录拼接指定文件路径
        /// </summary>
        /// <param name="fileName">文件名</param>
        /// <param name="foderName">子目录</param>
        /// <returns></returns>
        public static string CreatReportSavePath(string fileName, string foderName)
        {
            // The directory is created even when fileName is empty, in which case an empty string
            // is returned instead of a path.
            var rootPath = CreateFileDirectoryIfNeed(foderName);
            if (string.IsNullOrEmpty(fileName))
            {
                return "";
            }
            return Path.Combine(rootPath, fileName);
        }

        /// <summary>
        /// 创建指定目录
        /// </summary>
        /// <param name="directoryName"></param>
        /// <returns></returns>
        public static string CreateFileDirectoryIfNeed(string directoryName)
        {
            string directoryPath = GetRootFolder();

            // A null or empty directoryName leaves the root folder itself as the target.
            if (!string.IsNullOrEmpty(directoryName))
            {
                directoryPath = Path.Combine(directoryPath, directoryName);
            }
            // CreateDirectory also creates any missing parent folders, including the application
            // root.
            if (!Directory.Exists(directoryPath))
            {
                Directory.CreateDirectory(directoryPath);
            }
            return directoryPath;
        }

        /// <summary>
        /// 获取根目录
        /// </summary>
        /// <returns></returns>
        public static string GetRootFolder()
        {
            // Joined with a backslash rather than Path.Combine, so the result uses the Windows
            // separator.
            return Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\" + AppName;
        }

        /// <summary>
        /// FileMode.Create truncates an existing file or creates a new one, so each call replaces
        /// all previous text. Text is encoded with Encoding.Default: the system ANSI code page on
        /// .NET Framework, UTF-8 on .NET Core and later. Any error is swallowed, so callers cannot
        /// tell whether the write happened.
        /// </summary>
        public static void TxtFileOverwrite(string filePath, string txtConteng)
        {
            try
            {
                using FileStream fs = new FileStream(filePath, FileMode.Create);
                // 字符串转化为字节数组
                var data = Encoding.Default.GetBytes(txtConteng);
                // 写入字符
                fs.Write(data, 0, data.Length);
                // Close here and the dispose at the end of the using declaration both release the
                // stream; the second release does nothing.
                fs.Flush();

                fs.Close();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Adds an inheriting full-control allow rule for the current user. Returns whether the
        /// ACL changed, and false on any error.
        /// </summary>
        public static bool AddSecurityControll2Folder(string dirPath)
        {
            try
            {
                //获取文件夹信息
                DirectoryInfo di = new DirectoryInfo(dirPath);

                //获得该文件夹的所有访问权限
                System.Security.AccessControl.DirectorySecurity ds = di.GetAccessControl(AccessControlSections.Access);

                //设定文件ACL继承
                InheritanceFlags inherits = InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit;

                // The rule targets the current user's SID and is inherited by subfolders and
                // files. With PropagationFlags.None it applies to the folder itself as well as its
                // children.
                FileSystemAccessRule acRule = new System.Security.AccessControl.FileSystemAccessRule(System.Security.Principal.WindowsIdentity.GetCurrent().User, FileSystemRights.FullControl, inherits, PropagationFlags.None, AccessControlType.Allow);

                //添加当前用户的访问权限规则 完全控制权限
                ds.ModifyAccessRule(System.Security.AccessControl.AccessControlModification.Add, acRule, out bool isModified);

                //设置访问权限
                di.SetAccessControl(ds);
                // SetAccessControl has already been called, whatever this value is.
                return isModified;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
