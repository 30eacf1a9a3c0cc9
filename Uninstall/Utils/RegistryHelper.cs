/*
 * Reads, writes and deletes keys in a chosen registry hive and view, mainly under the Windows
 * Uninstall key. Every method catches all exceptions and reports them as null or false.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;
using Uninstall.Models;

namespace Uninstall.Utils
{
    public static class RegistryHelper
    {
        public const string UninstallKeyPath = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\";

        /// <summary> 读取产品的卸载注册表项；没有该项或读取失败时返回 null </summary>
        public static ProductInfo GetProductInfo(string productCode, RegistryHive hive, RegistryView view)
        {
            try
            {
                using (var baseKey = RegistryKey.OpenBaseKey(hive, view))
                using (var key = baseKey.OpenSubKey(UninstallKeyPath + productCode))
                {
                    // A missing key gives null. A missing or non-string InstallLocation gives a
                    // ProductInfo whose InstallLocation is null.
                    return key == null ? null : new ProductInfo { InstallLocation = key.GetValue("InstallLocation") as string };
                }
            }
            catch
            {
                return null;
            }
        }

        public static bool TrySetValue(string subKeyPath, Dictionary<string, object> values, RegistryHive hive, RegistryView view)
        {
            try
            {
                using (var baseKey = RegistryKey.OpenBaseKey(hive, view))
                using (var key = baseKey.CreateSubKey(subKeyPath))
                {
                    foreach (var value in values)
                    {
                        // CreateSubKey opens the key writable or creates it. Value kinds follow
                        // the .NET types, so an int becomes a DWORD and a string a string value.
                        // Values written before a failure stay in place.
                        key.SetValue(value.Key, value.Value);
                    }
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        public static bool TryDeleteKey(string subKeyPath, RegistryHive hive, RegistryView view)
        {
            try
            {
                using (var baseKey = RegistryKey.OpenBaseKey(hive, view))
                {
                    // Passing false for throwOnMissingSubKey makes a missing key count as success;
                    // otherwise the whole subtree is removed.
                    baseKey.DeleteSubKeyTree(subKeyPath, false);
                }
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
