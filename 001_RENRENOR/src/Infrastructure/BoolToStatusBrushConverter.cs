/*
 * Turns a flag into a background brush: true gives light red (251, 232, 232), and anything else,
 * null included, gives light green (231, 247, 236). Converting back throws.
 */
using System;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media;

namespace RENRENOR.Infrastructure
{
    public sealed class BoolToStatusBrushConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            var isErr = value is bool b && b;
            var color = isErr
                ? Windows.UI.Color.FromArgb(255, 251, 232, 232)
                : Windows.UI.Color.FromArgb(255, 231, 247, 236);

            return new SolidColorBrush(color);
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
            => throw new NotSupportedException();
    }
}
