using System;
using CalraVia.SdcComponent;
using System.IO;
using System.Reflection;
using CalraVia.Core.Resources;
using System.Windows.Controls;

namespace CalraVia.TelveRix
{
    internal class ElneViaUtility 
    {
        /// <summary>
        /// Loads the string table for the given language code from the folder of the executing
        /// assembly, using a per-language resource name such as "TelveRix.strings.en".
        /// </summary>
        internal static TxtResourceManager GetResourceManager(string langCode)
        {
            return LanguageManager.InitLanguage("TelveRix.Resources", String.Format("TelveRix.strings.{0}", langCode), langCode, Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));
        }
    }
}
