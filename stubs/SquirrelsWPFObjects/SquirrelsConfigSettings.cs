// Stand-in for the maker's SquirrelsWPFObjects library (not available): typed reads of
// appSettings values.
using System.Collections.Specialized;
using System.Globalization;

namespace SquirrelsWPFObjects
{
    public class SquirrelsConfigSettings
    {
        /// <summary>False when the key is missing or not a bool.</summary>
        public static bool GetConfigValueAsBool(NameValueCollection settings, string key)
        {
            return bool.TryParse(settings?.Get(key), out bool value) && value;
        }

        /// <summary>Zero when the key is missing or not a number.</summary>
        public static double GetConfigValueAsDouble(NameValueCollection settings, string key)
        {
            return double.TryParse(settings?.Get(key), NumberStyles.Float, CultureInfo.InvariantCulture, out double value) ? value : 0;
        }

        /// <summary>Null when the key is missing.</summary>
        public static string GetConfigValueAsString(NameValueCollection settings, string key)
        {
            return settings?.Get(key);
        }
    }
}
