/*
 * Colours a chat bubble: true (a message of the user) gives the dark green (20, 125, 60), anything
 * else the light grey (235, 238, 243). Converting back throws NotSupportedException.
 */
using System;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media;

namespace RENRENOR.Infrastructure
{
    public sealed class ChatBubbleBrushConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
            => new SolidColorBrush(value is bool b && b
                ? Windows.UI.Color.FromArgb(255, 20, 125, 60)
                : Windows.UI.Color.FromArgb(255, 235, 238, 243));

        public object ConvertBack(object value, Type targetType, object parameter, string language)
            => throw new NotSupportedException();
    }
}
