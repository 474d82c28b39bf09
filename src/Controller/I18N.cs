/*
 * Translates captions into Chinese. The static constructor reads the embedded zh.txt once into a
 * dictionary. GetString returns the Chinese text only when the UI culture is Chinese and the key
 * is known, and otherwise returns the key itself.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;

namespace Shadowsocks.Controller
{
    public static class I18N
    {
        // The key is the English text; Data/zh.txt holds a line "English=Chinese" for each key.
        private static readonly Dictionary<string, string> zh = new Dictionary<string, string>();

        static I18N()
        {
            using (StreamReader reader = new StreamReader(Assembly.GetExecutingAssembly().GetManifestResourceStream("zh.txt")))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    int split = line.IndexOf('=');
                    // Lines without '=' or starting with it are skipped, text after the first '='
                    // is kept whole, and a later duplicate key overwrites an earlier one.
                    if (split > 0)
                    {
                        zh[line.Substring(0, split)] = line.Substring(split + 1);
                    }
                }
            }
        }

        public static string GetString(string key)
        {
            string value;
            if (CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "zh" && zh.TryGetValue(key, out value))
            {
                return value;
            }
            return key;
        }
    }
}
