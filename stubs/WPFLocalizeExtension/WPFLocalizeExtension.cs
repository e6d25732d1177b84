// Stand-in for the WPFLocalizeExtension library, which NuGet does not serve here: a working
// replacement with only the members that xCapture calls (see README.md).
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Resources;

namespace WPFLocalizeExtension.Engine
{
    /// <summary>The culture that localized strings are read in.</summary>
    public class LocalizeDictionary
    {
        public static readonly LocalizeDictionary Instance = new LocalizeDictionary();

        private CultureInfo culture;

        /// <summary>The UI culture until it is set.</summary>
        public CultureInfo Culture
        {
            get { return culture ?? CultureInfo.CurrentUICulture; }
            set { culture = value; }
        }
    }
}

namespace WPFLocalizeExtension.Extensions
{
    using WPFLocalizeExtension.Engine;

    /// <summary>A string resource named "Assembly:Dictionary:Key".</summary>
    public class LocTextExtension
    {
        private readonly string key;

        public LocTextExtension(string key)
        {
            this.key = key;
        }

        /// <summary>Reads the key from the assembly's resources named Dictionary, in LocalizeDictionary's culture.</summary>
        public bool ResolveLocalizedValue(out string resolvedValue)
        {
            resolvedValue = null;
            var parts = key.Split(':');
            if (parts.Length != 3)
                return false;

            var assembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == parts[0]);
            if (assembly == null)
                return false;

            var suffix = "." + parts[1] + ".resources";
            var resourceName = assembly.GetManifestResourceNames().FirstOrDefault(n => n.EndsWith(suffix, StringComparison.Ordinal));
            if (resourceName == null)
                return false;

            var manager = new ResourceManager(resourceName.Substring(0, resourceName.Length - ".resources".Length), assembly);
            resolvedValue = manager.GetString(parts[2], LocalizeDictionary.Instance.Culture);
            return resolvedValue != null;
        }
    }
}
