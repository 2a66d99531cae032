/*
 * Text of the OP / FV tabs: white on the tab whose type (the converter parameter) equals the
 * current PaymentOrderType, dark grey (60, 64, 72) on the other. Converting back throws
 * NotSupportedException.
 */
using System;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media;

namespace RENRENOR.Infrastructure
{
    public sealed class OpfvTabForegroundConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
            => new SolidColorBrush(string.Equals(value as string, parameter as string, StringComparison.OrdinalIgnoreCase)
                ? Windows.UI.Color.FromArgb(255, 255, 255, 255)
                : Windows.UI.Color.FromArgb(255, 60, 64, 72));

        public object ConvertBack(object value, Type targetType, object parameter, string language)
            => throw new NotSupportedException();
    }
}
