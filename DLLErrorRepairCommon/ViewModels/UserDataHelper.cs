/*
 * Persists small values as one JSON file per key in the UserData folder, each holding the value's
 * JSON text plus an optional expiry time. Every public method takes the same static lock. Because
 * Monitor locks are re-entrant, ReduceReservationCount can call GetOrDefault and TrySet while
 * holding it. Expiry is enforced lazily: Read deletes an expired file when it meets one, so reads
 * and listings also clean up.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DLLErrorRepairCommon.Utils;
using Newtonsoft.Json;

namespace DLLErrorRepairCommon.ViewModels
{
    /// <summary>
    /// 用户数据：每个键一个 JSON 文件（%APPDATA%\DllRepair\UserData\&lt;键&gt;.json），可设保存天数，过期后删除
    /// </summary>
    public static class UserDataHelper
    {
        /// <summary>
        /// On-disk record whose Value is itself serialized JSON, so a value is encoded twice; the
        /// number 3 with no expiry is stored as {"Expire":null,"Value":"3"}.
        /// </summary>
        private class Entry
        {
            public DateTime? Expire { get; set; }

            public string Value { get; set; }
        }

        private static readonly object Locker = new object();

        /// <summary>
        /// Each access re-checks the folder and creates it if it is missing.
        /// </summary>
        private static string Folder => PathUtils.CreateFileDirectoryIfNeed("UserData");

        /// <summary>
        /// The key is used directly as the file name, so it must be valid in a file name.
        /// </summary>
        private static string FileOf(string key) => Path.Combine(Folder, key + ".json");

        /// <summary> 键的值；没有、已过期或读取失败时为 defaultValue() </summary>
        public static T GetOrDefault<T>(string key, Func<T> defaultValue)
        {
            lock (Locker)
            {
                Entry entry = Read(FileOf(key));
                // Missing, expired or unreadable files give defaultValue(); otherwise the stored
                // Value text is deserialized to T.
                return entry == null ? defaultValue() : JsonConvert.DeserializeObject<T>(entry.Value);
            }
        }

        public static bool TrySet(string key, object value) => TrySet(key, value, 0);

        /// <summary> 保存键的值；deleteAfterDays 大于 0 时该天数后过期 </summary>
        public static bool TrySet(string key, object value, int deleteAfterDays)
        {
            lock (Locker)
            {
                try
                {
                    // A deleteAfterDays of 0 or less stores no expiry, so the entry lasts until
                    // overwritten; 7 stores the local time now plus seven days.
                    var entry = new Entry
                    {
                        Expire = deleteAfterDays > 0 ? DateTime.Now.AddDays(deleteAfterDays) : null,
                        Value = JsonConvert.SerializeObject(value),
                    };
                    // Replaces any previous entry for the key, including its expiry.
                    File.WriteAllText(FileOf(key), JsonConvert.SerializeObject(entry));
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        /// <summary> 以 prefix 开头、未过期的键 </summary>
        public static IEnumerable<string> GetFileList(string prefix)
        {
            lock (Locker)
            {
                // ToList runs the query inside the lock, since a lazily evaluated sequence would
                // read files after release; Read also deletes expired matches during the scan.
                return Directory.GetFiles(Folder, prefix + "*.json")
                    .Where(file => Read(file) != null)
                    .Select(Path.GetFileNameWithoutExtension)
                    .ToList();
            }
        }

        /// <summary> 用掉一次预约次数（不少于 0），返回剩余次数 </summary>
        public static int ReduceReservationCount()
        {
            lock (Locker)
            {
                var count = GetOrDefault(UserRemainingReservationCount.Key, () => new UserRemainingReservationCount());
                // At 0 nothing is written and 0 is returned; at 1 the count drops to 0, is saved,
                // and 0 is returned.
                if (count.Count > 0)
                {
                    count.Count--;
                    TrySet(UserRemainingReservationCount.Key, count);
                }
                return count.Count;
            }
        }

        /// <summary> 读取文件；过期的删除并返回 null </summary>
        private static Entry Read(string file)
        {
            try
            {
                if (!File.Exists(file))
                {
                    return null;
                }
                Entry entry = JsonConvert.DeserializeObject<Entry>(File.ReadAllText(file));
                // An empty file deserializes to null and comes back as null; entries without an
                // expiry are kept, and expiry compares local times as TrySet writes them.
                if (entry?.Expire != null && entry.Expire < DateTime.Now)
                {
                    File.Delete(file);
                    return null;
                }
                return entry;
            }
            catch (Exception)
            {
                // Any read, parse or delete error is treated as no entry.
                return null;
            }
        }
    }
}
