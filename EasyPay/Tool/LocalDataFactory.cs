/*
 * Provides one process-wide key-value store, kept as a JSON object in EasyPay/LocalData.json under
 * the user's local application data folder. Every call reads the whole file and writes it back
 * after a change. A lock per instance keeps calls on the same instance from interleaving.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace EasyPay.Tool
{
    public static class LocalDataFactory
    {
        /// <summary>
        /// Built once when the type loads. The Create option makes the base folder exist, while the
        /// EasyPay folder is created by Save.
        /// </summary>
        private static readonly LocalData localData = new FileLocalData(Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "EasyPay", "LocalData.json"));

        /// <summary> 当前环境的本地存储（用户目录下的 JSON 文件） </summary>
        public static LocalData GetLocalDataByCurrentEnv() => localData;
    }

    /// <summary> 键值存于一个 JSON 文件 </summary>
    public class FileLocalData : LocalData
    {
        private readonly string path;
        private readonly object locker = new object();

        public FileLocalData(string path)
        {
            this.path = path;
        }

        public string GetValue(string key)
        {
            lock (locker)
            {
                // A missing file or a missing key gives null.
                return Load().TryGetValue(key, out string value) ? value : null;
            }
        }

        public void SetValue(string key, string value)
        {
            lock (locker)
            {
                var values = Load();
                values[key] = value;
                Save(values);
            }
        }

        public void RemoveValue(string key)
        {
            lock (locker)
            {
                var values = Load();
                // The file is rewritten only when the key existed.
                if (values.Remove(key))
                {
                    Save(values);
                }
            }
        }

        private Dictionary<string, string> Load()
        {
            // A missing file, or a file whose JSON is null, gives an empty dictionary.
            return File.Exists(path) ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(path)) ?? new Dictionary<string, string>() : new Dictionary<string, string>();
        }

        private void Save(Dictionary<string, string> values)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, JsonConvert.SerializeObject(values));
        }
    }
}
