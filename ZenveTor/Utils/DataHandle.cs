/*
 * Reflection helpers that move data between dictionaries and objects, plus two dictionary
 * extensions. DicToObject fills a new T's public properties from same-named keys, converting each
 * value through its text; ObjectToMap goes the other way, reading public instance getters into a
 * new dictionary; ChangeDicKey renames a fixed set of long keys to short ones in place; AddRange
 * merges one dictionary into another without overwriting. The methods share no state.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZenveTor.Utils
{
    internal static class DataHandle
    {
        /// <summary>
        /// Keys already in source keep their existing value and only keys it lacks are copied, so
        /// merging {a:1} into {a:0, b:2} leaves a at 0.
        /// </summary>
        public static void AddRange<T, S>(this Dictionary<T, S> source, Dictionary<T, S> collection)
        {
            if (collection == null)
            {
                throw new ArgumentNullException("Collection is null");
            }

            foreach (var item in collection)
            {
                if (!source.ContainsKey(item.Key))
                {
                    source.Add(item.Key, item.Value);
                }
            }
        }

        /// <summary>
        /// Properties with no matching key keep whatever new T() gave them, and keys with no
        /// matching property are ignored.
        /// </summary>
        public static T DicToObject<T>(Dictionary<string, object> dic) where T : new()
        {
            //反射实体
            Type t = typeof(T);
            T model = new T();

            //获取实体属性
            System.Reflection.PropertyInfo[] propertys = t.GetProperties();
            string value = string.Empty;
            object convertVal = null;

            foreach (System.Reflection.PropertyInfo pi in propertys)
            {

                // Every matched value is read as its text, so numbers and bools convert too, and a
                // null value reads as empty.
                if (dic.ContainsKey(pi.Name))
                {
                    //根据实体属性，获取对应字典value
                    value = Convert.ToString(dic[pi.Name]);
                    //根据实体属性,设置相应的类型默认值
                    object defaultVal;
                    // The type is matched by its short name, so a Nullable property, whose name is
                    // "Nullable`1", skips these three branches and takes the later ones.
                    if (pi.PropertyType.Name.Equals("String"))
                    {
                        defaultVal = "";
                    }
                    else if (pi.PropertyType.Name.Equals("Boolean"))
                    {
                        // Example: a stored bool true becomes the text "True" and matches
                        // case-insensitively, an int 1 becomes "1", and both end as true.
                        defaultVal = false;
                        // Only "1", "on" or "true" (in any case) mean true; any other text becomes
                        // False.
                        value = (value.Equals("1") || value.Equals("on") || value.Equals("true", StringComparison.OrdinalIgnoreCase)).ToString();
                    }
                    else if (pi.PropertyType.Name.Equals("Decimal"))
                    {
                        defaultVal = Decimal.Zero;
                    }
                    else
                    {
                        // Other value types (long, double, DateTime, their Nullable forms) take the
                        // default of their own type when the value is empty.
                        defaultVal = pi.PropertyType.IsValueType ? Activator.CreateInstance(Nullable.GetUnderlyingType(pi.PropertyType) ?? pi.PropertyType) : null;
                    }

                    //根据类型T的属性，将dictionary的值转为相应的类型并赋值
                    if (!pi.PropertyType.IsGenericType)
                    {
                        // Example: for an int property, "42" becomes 42 and an empty or null value
                        // becomes 0; a string property given null gets "" rather than null.
                        convertVal = String.IsNullOrEmpty(value) ? defaultVal : Convert.ChangeType(value, pi.PropertyType);
                    }
                    else if (pi.PropertyType.GetGenericTypeDefinition() == typeof(Nullable<>))
                    {
                        convertVal = String.IsNullOrEmpty(value) ? defaultVal : Convert.ChangeType(value, Nullable.GetUnderlyingType(pi.PropertyType));
                    }
                    else
                    {
                        // Other generic types, such as lists, take the dictionary's own object.
                        convertVal = dic[pi.Name];
                    }

                    //赋值
                    pi.SetValue(model, convertVal, null);
                }
            }

            return model;
        }

        public static Dictionary<string, object> ObjectToMap(this object obj, bool isIgnoreNull = false)
        {
            Dictionary<string, object> dic = new Dictionary<string, object>();
            var props = obj.GetType().GetProperties(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
            foreach (var prop in props)
            {
                var getter = prop.GetGetMethod();
                if (getter != null && getter.IsPublic)
                {
                    // With isIgnoreNull set, properties whose getter returns null are left out;
                    // otherwise every readable property appears, null or not. The getter runs
                    // twice for each kept property.
                    if (getter.Invoke(obj, new object[] { }) != null || !isIgnoreNull)
                    {
                        dic.Add(prop.Name, getter.Invoke(obj, new object[] { }));
                    }
                }
            }
            return dic;
        }

        public static void ChangeDicKey(this Dictionary<string, object> orgDic)
        {
            List<string> orgList = new List<string>();
            // The two arrays pair by index (UserID with id, EventName with en, and so on), so they
            // must keep the same length and order.
            string[] oldKeys = { "UserID", "UserInfo", "AppInfo", "ChannelName", "DeviceInfo", "SessionID", "EventName", "EventTime", "EventParam", "GeoInfo" };
            string[] newKeys = { "id", "u", "a", "c", "d", "s", "en", "et", "ep", "g" };
            orgList.AddRange(oldKeys);
            // The keys are copied first because the loop adds and removes keys, which would break
            // enumeration of the live key collection.
            var setArr = orgDic.Keys.ToArray();
            foreach (string orgKey in setArr)
            {
                object value;
                orgDic.TryGetValue(orgKey, out value);

                for (int i = 0; i < orgList.Count; i++)
                {
                    string oKey = orgList[i];
                    string newKey = newKeys[i];
                    if (string.Equals(orgKey, oKey))
                    {
                        // Add throws if the short key is already present, so the dictionary must
                        // not hold both forms of a key; keys outside the list stay unchanged.
                        orgDic.Add(newKey, value);
                        orgDic.Remove(orgKey);
                        break;
                    }
                }
            }
        }
    }
}
