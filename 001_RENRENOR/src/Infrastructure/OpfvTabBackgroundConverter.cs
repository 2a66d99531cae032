/*
 * Background of the OP / FV tabs: the tab whose type (the converter parameter) equals the current
 * PaymentOrderType gets the dark green (20, 125, 60), the other stays transparent. Converting back
 * throws NotSupportedException.
 */
using System;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media;

namespace RENRENOR.Infrastructure
{
    public sealed class OpfvTabBackgroundConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
            => new SolidColorBrush(string.Equals(value as string, parameter as string, StringComparison.OrdinalIgnoreCase)
                ? Windows.UI.Color.FromArgb(255, 20, 125, 60)
                : Windows.UI.Color.FromArgb(0, 0, 0, 0));

        public object ConvertBack(object value, Type targetType, object parameter, string language)
            => throw new NotSupportedException();
    }
}
