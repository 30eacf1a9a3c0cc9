// Stand-in for the Config.Net library, which no registry here serves: only the members that
// GlobalConfig calls. An interface is built as a proxy whose properties read and write keys of
// a store; a property typed as another interface groups its keys under its name ("Parent.Key").
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Config.Net
{
    [AttributeUsage(AttributeTargets.Property)]
    public class OptionAttribute : Attribute
    {
        public object DefaultValue { get; set; }
    }

    public class ConfigurationBuilder<T> where T : class
    {
        internal IConfigStore Store;

        public T Build()
        {
            return (T)ConfigProxy.Create(typeof(T), Store, "");
        }
    }

    public static class ConfigurationExtensions
    {
        public static ConfigurationBuilder<T> UseIniFile<T>(this ConfigurationBuilder<T> builder, string iniFilePath) where T : class
        {
            // Each Use… call here replaces the single store, so only the last one chained is read
            // and written. Config.Net instead keeps every store that is added and reads them in
            // the order they were added.
            builder.Store = new IniFileStore(iniFilePath);
            return builder;
        }

        public static ConfigurationBuilder<T> UseAppConfig<T>(this ConfigurationBuilder<T> builder) where T : class
        {
            builder.Store = new AppConfigStore();
            return builder;
        }
    }

    internal interface IConfigStore
    {
        string Read(string key);
        void Write(string key, string value);
    }

    public class ConfigProxy : DispatchProxy
    {
        private IConfigStore _store;
        private string _prefix;
        private readonly ConcurrentDictionary<string, object> _sections = new ConcurrentDictionary<string, object>();

        internal static object Create(Type type, IConfigStore store, string prefix)
        {
            var proxy = DispatchProxy.Create(type, typeof(ConfigProxy));
            var config = (ConfigProxy)proxy;
            config._store = store;
            config._prefix = prefix;
            return proxy;
        }

        protected override object Invoke(MethodInfo targetMethod, object[] args)
        {
            string name = targetMethod.Name.Substring(4);
            PropertyInfo property = targetMethod.DeclaringType.GetProperty(name);
            string key = _prefix + name;
            if (property.PropertyType.IsInterface)
            {
                return _sections.GetOrAdd(key, k => Create(property.PropertyType, _store, k + "."));
            }
            if (targetMethod.Name.StartsWith("set_"))
            {
                _store.Write(key, Convert.ToString(args[0], CultureInfo.InvariantCulture));
                return null;
            }
            string value = _store.Read(key);
            if (value == null)
            {
                object defaultValue = property.GetCustomAttribute<OptionAttribute>()?.DefaultValue;
                if (defaultValue != null) return Convert.ChangeType(defaultValue, property.PropertyType, CultureInfo.InvariantCulture);
                return property.PropertyType.IsValueType ? Activator.CreateInstance(property.PropertyType) : null;
            }
            return Convert.ChangeType(value, property.PropertyType, CultureInfo.InvariantCulture);
        }
    }

    /// <summary> An INI file: the key's part before the first '.' is the section. </summary>
    internal class IniFileStore : IConfigStore
    {
        private readonly string _path;
        private readonly object _lock = new object();

        public IniFileStore(string path)
        {
            _path = path;
        }

        public string Read(string key)
        {
            lock (_lock)
            {
                SplitKey(key, out string section, out string name);
                Load().TryGetValue(section, out var values);
                return values != null && values.TryGetValue(name, out string value) ? value : null;
            }
        }

        public void Write(string key, string value)
        {
            lock (_lock)
            {
                SplitKey(key, out string section, out string name);
                var sections = Load();
                if (!sections.ContainsKey(section)) sections[section] = new Dictionary<string, string>();
                sections[section][name] = value;
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(_path)));
                var lines = new List<string>();
                foreach (var pair in sections)
                {
                    if (pair.Key.Length > 0) lines.Add("[" + pair.Key + "]");
                    lines.AddRange(pair.Value.Select(v => v.Key + "=" + v.Value));
                }
                File.WriteAllLines(_path, lines);
            }
        }

        private static void SplitKey(string key, out string section, out string name)
        {
            int dot = key.IndexOf('.');
            section = dot < 0 ? "" : key.Substring(0, dot);
            name = key.Substring(dot + 1);
        }

        private Dictionary<string, Dictionary<string, string>> Load()
        {
            var sections = new Dictionary<string, Dictionary<string, string>> { [""] = new Dictionary<string, string>() };
            if (!File.Exists(_path)) return sections;
            var current = sections[""];
            foreach (string raw in File.ReadAllLines(_path))
            {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith(";")) continue;
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    string section = line.Substring(1, line.Length - 2);
                    if (!sections.TryGetValue(section, out current)) sections[section] = current = new Dictionary<string, string>();
                    continue;
                }
                int eq = line.IndexOf('=');
                if (eq > 0) current[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
            }
            return sections;
        }
    }

    /// <summary> The program's app config (appSettings); a value set in the run is kept for the run. </summary>
    internal class AppConfigStore : IConfigStore
    {
        private readonly ConcurrentDictionary<string, string> _set = new ConcurrentDictionary<string, string>();

        public string Read(string key)
        {
            return _set.TryGetValue(key, out string value) ? value : ConfigurationManager.AppSettings[key];
        }

        public void Write(string key, string value)
        {
            _set[key] = value;
        }
    }
}
