/*
 * File and folder helpers: recursive or best-effort deletion, a check on a parent folder's name,
 * and a role flag read from a text file under the roaming AppData folder. Also reads a VIP flag
 * from an encrypted JSON registry value. Public methods turn exceptions into a false result.
 * Decryption goes from DecryptDES to ProcessDES, which derives both the DES key and the IV from
 * the MD5 digest of Key.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;
using Newtonsoft.Json;

namespace Uninstall.Utils
{
    public static class FileHelper
    {
        /// <summary>
        /// Folder name placed under roaming AppData by GetRootFolder.
        /// </summary>
        private static readonly string AppName = "TorlaVexZipSEM";
        /// <summary>
        /// Only the MD5 digest of this string is used, split into DES key and IV.
        /// </summary>
        private const string Key = "<DES_KEY_PLACEHOLDER>";
        /// <summary>
        /// 尝试删除整个文件夹（包括其下文件和文件夹）
        /// </summary>
        /// <param name="path">要删除的目录的路径。</param>
        /// <param name="deleteOneByOne"></param>
        /// <returns></returns>
        public static bool TryDeleteDirectory(string path, bool deleteOneByOne = false)
        {
            try
            {
                // One-by-one mode skips files it cannot delete and still returns true. Bulk
                // Directory.Delete throws on the first item it cannot remove, which gives false.
                if (deleteOneByOne)
                {
                    DeleteDirectoryFiles(path);
                }
                else
                {
                    Directory.Delete(path, true);
                }

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 逐个删除文件夹
        /// </summary>
        /// <param name="path"></param>
        private static void DeleteDirectoryFiles(string path)
        {
            // Files go first, then subfolders recursively, then the folder itself, because a
            // folder can only be removed once it is empty. A listing failure propagates up to
            // TryDeleteDirectory and becomes false.
            var files = Directory.GetFiles(path);
            foreach (var f in files)
            {
                TryDeleteFile(f);
            }

            var directories = Directory.GetDirectories(path);
            foreach (var d in directories)
            {
                DeleteDirectoryFiles(d);
            }

            // Quietly leaves the folder when anything inside could not be deleted.
            TryDeleteDirectoryIfEmpty(path);
        }

        /// <summary>
        /// 尝试删除文件夹
        /// </summary>
        /// <param name="path"></param>
        public static bool TryDeleteDirectoryIfEmpty(string path)
        {
            try
            {
                // This delete is non-recursive, so a folder that still has content, or does not
                // exist, throws and gives false.
                Directory.Delete(path);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 判断指定的路径的父目录的名称是否为预期的名称
        /// </summary>
        /// <param name="path"></param>
        /// <param name="expectedDirectory"></param>
        /// <param name="parentPath">返回父级路径</param>
        /// <returns></returns>
        public static bool ParentDirectoryIsEquals(string path, string expectedDirectory, out string parentPath)
        {
            parentPath = null;
            try
            {
                // Trailing separators are stripped, so that GetParent of C:\Apps\Tool\ gives
                // C:\Apps rather than C:\Apps\Tool. With expected name "apps", the names match,
                // and parentPath becomes C:\Apps.
                path = path.TrimEnd('\\').TrimEnd('/');
                var dinfo = Directory.GetParent(path);

                // The comparison ignores case. A root path has a null parent, so it throws and
                // ends as false.
                if (string.Equals(dinfo.Name, expectedDirectory, StringComparison.OrdinalIgnoreCase))
                {
                    parentPath = dinfo.FullName;
                    return true;
                }
                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 尝试删除文件
        /// </summary>
        /// <param name="path"></param>
        public static bool TryDeleteFile(string path)
        {
            try
            {
                File.Delete(path);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// True only when uninstallerRole.txt in the ABTestRoleFile folder holds exactly "b" with
        /// no trimming, so a trailing newline gives false. A missing file keeps "a", which gives
        /// false. The folder is created as a side effect.
        /// </summary>
        public static bool IsRoleDejude()
        {
            try
            {              
                var roleString = "a";
                var filepath = CreatUserRoleFilePath("uninstallerRole.txt", "ABTestRoleFile");
                if (File.Exists(filepath))
                {
                    roleString = File.ReadAllText(filepath);
                }
                if (!string.IsNullOrEmpty(roleString) && roleString.Equals("b"))
                {
                    return true;
                }
                return false;
            }
            catch (Exception)
            {
                return false;
            }           
        }

        /// <summary>
        /// The folder is created even when fileName is empty, and "" is then returned.
        /// </summary>
        public static string CreatUserRoleFilePath(string fileName, string directoryName)
        {
            var rootPath = CreateFileDirectoryIfNeed(directoryName);
            if (string.IsNullOrEmpty(fileName))
            {
                return "";
            }
            return Path.Combine(rootPath, fileName);
        }
        public static string CreateFileDirectoryIfNeed(string directoryName)
        {
            string rootPath = GetRootFolder();
            if (!string.IsNullOrEmpty(directoryName))
            {
                rootPath = Path.Combine(rootPath, directoryName);
            }
            if (!Directory.Exists(rootPath))
            {
                Directory.CreateDirectory(rootPath);
            }
            return rootPath;
        }

        public static string GetRootFolder()
        {
            string folder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            return folder + "\\" + AppName;
        }

        public static bool GetUserMessageIsVip(string AppRegPath)
        {
            try
            {
                // A missing key or value yields null. DecryptDES then throws on it, which ends as
                // false.
                var o = Registry.GetValue(AppRegPath, "user_info", null);
                // A JSON literal null deserialises to null, which the next check handles.
                UserInfo info = JsonConvert.DeserializeObject<UserInfo>(DecryptDES((string)o));
                if (info != null)
                {
                    return info.IsVIP;
                }
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static string DecryptDES(string decryptString)
        {
            // '@' is turned back into '/' before Base64 decoding, so stored strings use '@' where
            // standard Base64 has '/'.
            decryptString = decryptString.Replace('@', '/');
            byte[] bytes = ProcessDES(Convert.FromBase64String(decryptString), false);
            return Encoding.UTF8.GetString(bytes);
        }

        private static byte[] ProcessDES(byte[] data, bool isEncrypt)
        {
            using (DESCryptoServiceProvider desCryptoServiceProvider = new DESCryptoServiceProvider())
            {
                // The 16-byte MD5 digest is split: bytes 0-7 become the DES key and bytes 8-15 the
                // IV.
                byte[] bytes = Md5(Key);

                byte[] rgbKey = new ArraySegment<byte>(bytes, 0, 8).ToArray();
                byte[] rgbIV = new ArraySegment<byte>(bytes, 8, 8).ToArray();

                var cryptoTransform = isEncrypt ? desCryptoServiceProvider.CreateEncryptor(rgbKey, rgbIV) : desCryptoServiceProvider.CreateDecryptor(rgbKey, rgbIV);
               
                using (MemoryStream memoryStream = new MemoryStream())
                {
                    using (CryptoStream cryptoStream = new CryptoStream(memoryStream, cryptoTransform, CryptoStreamMode.Write))
                    {
                        cryptoStream.Write(data, 0, data.Length);
                        // FlushFinalBlock processes the final block and its padding before the
                        // bytes are read. On decryption, a wrong key or damaged input throws here.
                        cryptoStream.FlushFinalBlock();
                        return memoryStream.ToArray();
                    }
                }
            }
        }

        public static byte[] Md5(string str)
        {
            using (var md5 = MD5.Create())
            {
                return md5.ComputeHash(Encoding.UTF8.GetBytes(str));
            }
        }
    }
    /// <summary>
    /// Shape of the JSON held in the user_info registry value; only IsVIP is read here. UpdateDate
    /// keeps the creation time when the JSON does not supply it.
    /// </summary>
    public class UserInfo
    {
        public string UserName { get; set; }
        public bool IsVIP { get; set; }
        public string ExpiredDate { get; set; }
        public string ShowName { get; set; }
        public string UnionId { get; set; }
        public int? VipType { get; set; }
        public string EvritraId { get; set; }
        public string EvritraAccount { get; set; }
        public DateTime UpdateDate { get; set; } = DateTime.Now;
    }
}
