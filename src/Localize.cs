/*
 * Looks up localized text by key through two statically held resource managers, which callers
 * assign before use; the formatting overloads fetch the text first and then fill its placeholders
 * with string.Format.
 */
using CalraVia.Core.Resources;
using CalraVia.Core.Utils;

namespace CalraVia.TelveRix
{
    class Localize
    {        
        private static TxtResourceManager _TelveRixResourceManager;
        private static TxtResourceManager _master;

        public static TxtResourceManager TelveRixResourceManager
        {
            set { _TelveRixResourceManager = value; }
            get { return _TelveRixResourceManager; }
        }

        public static TxtResourceManager Master
        {
            set { _master = value; }
        }

        public static string GetString(string key)
        {
            return BTUtil.GetStringFromMultipleDictionary(key, _master, _TelveRixResourceManager);                        
        }

        /// <summary>
        /// The looked-up text is the format string, so for a text holding {0} and arg0 "5", that
        /// placeholder is replaced by 5.
        /// </summary>
        internal static string GetString(string key, string arg0)
        {
            return string.Format(GetString(key), arg0);
        }

        internal static string GetString(string key, string arg0, string arg1)
        {
            return string.Format(GetString(key), arg0, arg1);
        }

        internal static string GetString(string key, string arg0, string arg1, string arg2)
        {
            return string.Format(GetString(key), arg0, arg1, arg2);
        }
    }
}
