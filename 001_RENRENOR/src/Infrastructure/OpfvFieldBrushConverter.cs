/*
 * Turns the "#RRGGBB" colour strings of the payment-order form (PaymentOrderValidationBrush) into
 * a brush; anything that is not such a string gives grey (144, 154, 171). Converting back throws
 * NotSupportedException.
 */
using System;
using System.Globalization;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media;

namespace RENRENOR.Infrastructure
{
    public sealed class OpfvFieldBrushConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            var hex = (value as string ?? "").TrimStart('#');
            if (hex.Length != 6 || !int.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var rgb))
                return new SolidColorBrush(Windows.UI.Color.FromArgb(255, 144, 154, 171));
            return new SolidColorBrush(Windows.UI.Color.FromArgb(255, (byte)(rgb >> 16), (byte)(rgb >> 8), (byte)rgb));
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
            => throw new NotSupportedException();
    }
}
