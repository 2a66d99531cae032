/*
 * Turns a flag into a text brush: true gives dark red (180, 35, 35), and false, null or a non-bool
 * value gives dark green (20, 125, 60). Converting back is unsupported and throws.
 */
using System;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media;

namespace RENRENOR.Infrastructure
{
    public sealed class BoolToStatusForegroundConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            var isErr = value is bool b && b;
            var color = isErr
                ? Windows.UI.Color.FromArgb(255, 180, 35, 35)
                : Windows.UI.Color.FromArgb(255, 20, 125, 60);

            return new SolidColorBrush(color);
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
            => throw new NotSupportedException();
    }
}
