/*
 * Formats grid cells. A long is shown with PopupFormat.Duration when the parameter is the string
 * "Duration", and with PopupFormat.Size otherwise. A value that is not a long, including null,
 * shows as empty text.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Evvinor.Plugin.DevicePodcast.Popup;

namespace Evvinor.Plugin.DevicePodcast
{
    /// <summary>
    /// Shows a grid cell's seconds (parameter "Duration") or bytes (parameter "Size") as text.
    /// </summary>
    public class CellTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is long))
            {
                return string.Empty;
            }
            // Calling Equals on the literal also handles a null parameter, which falls through to
            // Size.
            if ("Duration".Equals(parameter))
            {
                return PopupFormat.Duration((long)value);
            }
            return PopupFormat.Size((long)value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
