/*
 * Turns a flag into a brush: true gives the dark green (20, 125, 60) also used for the non-error
 * foreground, and anything else gives grey (144, 154, 171). Converting back throws
 * NotSupportedException.
 */
using System;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media;

namespace RENRENOR.Infrastructure
{
    public sealed class BoolToConnectedBrushConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            var connected = value is bool b && b;
            var color = connected
                ? Windows.UI.Color.FromArgb(255, 20, 125, 60)
                : Windows.UI.Color.FromArgb(255, 144, 154, 171);

            return new SolidColorBrush(color);
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
            => throw new NotSupportedException();
    }
}
