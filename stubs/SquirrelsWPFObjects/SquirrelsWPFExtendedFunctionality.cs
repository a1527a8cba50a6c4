// Stand-in for the maker's SquirrelsWPFObjects library (not available): parsing helpers and the
// visual-tree search.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Media;

namespace SquirrelsWPFObjects
{
    public static class SquirrelsWPFExtendedFunctionality
    {
        /// <summary>The form that TryParseDateTime reads back.</summary>
        public static string ConvertDateTimeToString(this DateTime dateTime)
        {
            return dateTime.ToString("o", CultureInfo.InvariantCulture);
        }

        public static bool TryParseBool(this string value, out bool result)
        {
            return bool.TryParse(value?.Trim(), out result);
        }

        /// <summary>A missing or unparsable value gives the fallback and returns false.</summary>
        public static bool TryParseBool(this string value, bool fallback, out bool result)
        {
            if (TryParseBool(value, out result))
                return true;
            result = fallback;
            return false;
        }

        /// <summary>A missing or unparsable value gives the fallback and returns false.</summary>
        public static bool TryParseInt(this string value, int fallback, out int result)
        {
            if (int.TryParse(value?.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out result))
                return true;
            result = fallback;
            return false;
        }

        public static bool TryParseDouble(this string value, out double result)
        {
            return double.TryParse(value?.Trim(), NumberStyles.Float, CultureInfo.CurrentCulture, out result)
                || double.TryParse(value?.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out result);
        }

        /// <summary>
        /// Reads ConvertDateTimeToString's form, and dates written in the current or the invariant
        /// culture.
        /// </summary>
        public static bool TryParseDateTime(this string value, out DateTime? result)
        {
            result = null;
            if (DateTime.TryParseExact(value, "o", CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out DateTime parsed)
                || DateTime.TryParse(value, CultureInfo.CurrentCulture, DateTimeStyles.None, out parsed)
                || DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out parsed))
            {
                result = parsed;
            }
            return result.HasValue;
        }

        public static IEnumerable<T> FindVisualChildren<T>(DependencyObject parent) where T : DependencyObject
        {
            if (parent == null)
                yield break;

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                if (child is T found)
                    yield return found;
                foreach (T descendant in FindVisualChildren<T>(child))
                    yield return descendant;
            }
        }
    }
}
