/*
 * A WPF markup extension that turns a key into translated text. The static constructor loads one
 * "key,value" text resource per language in a fixed list into a shared table, once per process.
 * Both ProvideValue overloads then look up Key in the table for the language part of the current
 * thread's culture, for XAML and for code-behind callers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows.Resources;
using System.Globalization;
using System.Threading;

namespace EasyPay.View
{
    public class Lang : System.Windows.Markup.MarkupExtension
    {

        /// <summary>
        /// Outer key is the language code from the regions list and inner maps a translation key to
        /// its text; it is only written during static construction.
        /// </summary>
        static Dictionary<string, Dictionary<string, string>> dict = new Dictionary<string, Dictionary<string, string>>();
        static Lang()
        {

            string[] regions = new string[] { "zh", "en", "pt", "es", "vi", "th", "de", "fr","ru","ko","ja"};

            foreach (var region in regions)
            {
                try
                {
                    Dictionary<string, string> regionDict = null;
                    // A language whose file is missing or fails to load is left out, so lookups
                    // for it fall through to the placeholder text.
                    if (TryLoad(region, out regionDict))
                    {
                        dict.Add(region, regionDict);
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        private static bool TryLoad(string name, out Dictionary<string, string> regionDict)
        {
            regionDict = null;
            try
            {
                StreamResourceInfo s = System.Windows.Application.GetResourceStream(new Uri($"/EasyPay;component/Resources/Globalization/{name}.txt", UriKind.Relative));
                regionDict = new Dictionary<string, string>();
                using StreamReader sr = new StreamReader(s.Stream);

                while (!sr.EndOfStream)
                {
                    string line = sr.ReadLine();
                    if (!string.IsNullOrEmpty(line) && line.Contains(","))
                    {
                        // Only the first two fields are used, so "Save,Save file,now" maps "Save"
                        // to "Save file" and drops the rest; a duplicate key throws and stops
                        // reading that file.
                        string[] arrStr = line.Split(',').ToArray();
                        regionDict.Add(arrStr[0], arrStr[1]);
                    }
                }
            }
            catch (Exception)
            {
            }

            // True whenever the dictionary was created, even if reading stopped partway.
            return regionDict != null;

        }

        public Lang() { }

        public Lang(string key) : this() { Key = key; }

        [System.Windows.Markup.ConstructorArgument("key")]
        public string Key { get; private set; }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            CultureInfo ci = Thread.CurrentThread.CurrentCulture;
            if (ci != null)
            {
                string name = ci.Name;

                // "pt-BR" becomes "pt", while a name without a dash such as "ja" is used as is.
                var culture = name.Contains("-")? name.Split('-')[0]:name;

                if (dict.TryGetValue(culture, out var regionDict))
                {
                    if (regionDict.TryGetValue(Key, out string value))
                    {
                        return value;
                    }
                }
            }
            // Returned when the culture's language was not loaded or the key is absent.
            return "<Translation not found>";
        }

        public string ProvideValue()
        {
            CultureInfo ci = Thread.CurrentThread.CurrentCulture;
            if (ci != null)
            {
                string name = ci.Name;

                var culture = name.Contains("-") ? name.Split('-')[0] : name;

                if (dict.TryGetValue(culture, out var regionDict))
                {
                    if (regionDict.TryGetValue(Key, out string value))
                    {
                        return value;
                    }
                }
            }
            return "<Translation not found>";
        }
    }
}
