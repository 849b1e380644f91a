// Stand-in for the CalraVia.Core library of the host framework: logging, exceptions, validity
// items and the text resources. Free of WPF, so the tests compile it as it is.
using System;
using System.Collections.Generic;
using System.IO;

namespace CalraVia.Core
{
    // The namespace holds no type that the component uses; this keeps it in the assembly.
    internal static class NamespaceMarker
    {
    }
}

namespace CalraVia.Core.Utilities
{
    // The namespace holds no type that the component uses; this keeps it in the assembly.
    internal static class NamespaceMarker
    {
    }
}

namespace CalraVia.Core.Logging
{
    public class Logger
    {
        public void Log(string message)
        {
            Console.WriteLine("{0:yyyy-MM-dd HH:mm:ss} {1}", DateTime.Now, message);
        }

        public void Log(string message, Exception ex)
        {
            Log(message + ex);
        }

        public void Debug(string message)
        {
            Log("DEBUG " + message);
        }

        public void LogException(string source, Exception ex)
        {
            Log(source + ": ", ex);
        }
    }
}

namespace CalraVia.Core.Exceptions
{
    public class BTException : Exception
    {
        public BTException(string message)
            : base(message)
        {
        }
    }
}

namespace CalraVia.Core.Validation.ProjectsValidity
{
    public class ValidityItem
    {
    }

    public class ProjectValidity
    {
    }
}

namespace CalraVia.Core.Resources
{
    /// <summary>
    /// Texts of one strings file, one key=value a line. With TextID set, a lookup gives the key
    /// itself in place of the text.
    /// </summary>
    public class TxtResourceManager
    {
        private readonly Dictionary<string, string> texts = new Dictionary<string, string>();

        public bool TextID { get; set; }

        public TxtResourceManager()
        {
        }

        public TxtResourceManager(string filePath)
        {
            foreach (string line in File.ReadAllLines(filePath))
            {
                int separator = line.IndexOf('=');
                if (separator > 0)
                    texts[line.Substring(0, separator).Trim()] = line.Substring(separator + 1);
            }
        }

        public bool TryGetString(string key, out string text)
        {
            if (!texts.TryGetValue(key, out text))
                return false;
            if (TextID)
                text = key;
            return true;
        }
    }

    public static class LanguageManager
    {
        public static TxtResourceManager InitLanguage(string resourceBaseName, string resourceName, string langCode, string folder)
        {
            return new TxtResourceManager(Path.Combine(folder, resourceName + ".txt"));
        }
    }
}

namespace CalraVia.Core.Utils
{
    using CalraVia.Core.Resources;

    public static class BTUtil
    {
        /// <summary>
        /// The text of the first manager that holds the key; throws where none does.
        /// </summary>
        public static string GetStringFromMultipleDictionary(string key, params TxtResourceManager[] managers)
        {
            foreach (TxtResourceManager manager in managers)
            {
                string text;
                if (manager != null && manager.TryGetString(key, out text))
                    return text;
            }
            throw new KeyNotFoundException("No text for " + key);
        }
    }
}
