using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace IxveLor.Converters
{
    /// <summary>
    /// Converts a bool to Visibility, with optional invert and Hidden fallback driven by the
    /// binding's ConverterParameter as "invert=true;usehidden=true" style pairs
    /// (usehidden = the false state is Hidden instead of Collapsed).
    /// Also converts visibility back to a bool.
    /// </summary>
    public sealed class InvertibleBooleanToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any value that is not a bool, null included, counts as false.
            bool isChecked = false;
            var invert = false;
            var useHidden = false;
            if (value is bool b)
                isChecked = b;

            if (parameter is string raw)
            {
                // The parameter holds pairs such as "invert=true;usehidden=true". A pair without
                // '=' is skipped and unknown keys are ignored. Any value other than "true" (in any
                // case) means false, and a later duplicate key wins.
                foreach (var pair in raw.Split(';', StringSplitOptions.RemoveEmptyEntries))
                {
                    var parts = pair.Split('=', 2);
                    if (parts.Length != 2)
                        continue;
                    string key = parts[0].Trim().ToLowerInvariant();
                    bool val = parts[1].Trim().ToLowerInvariant() == "true";
                    switch (key)
                    {
                        case "invert":
                            invert = val;
                            break;
                        case "usehidden":
                            useHidden = val;
                            break;
                    }
                }
            }

            if (invert)
                isChecked = !isChecked;

            if (isChecked)
                return Visibility.Visible;
            // For example, false with "usehidden=true" gives Hidden, while false with no parameter
            // gives Collapsed.
            return useHidden ? Visibility.Hidden : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Visible maps back to true, or to false with "invert=true": the parameter is read the
            // same way as in Convert, by converting true with it.
            if (value is Visibility visibility)
                return (visibility == Visibility.Visible) == (Convert(true, targetType, parameter, culture) is Visibility.Visible);
            return false;
        }
    }
}
