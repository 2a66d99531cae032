/*
 * Lets a DatePicker (whose Date is a DateTimeOffset) edit the view model's DateTime fields (the
 * transfer period and the report period): the date goes to the picker as a local DateTimeOffset and
 * comes back as its calendar date.
 */
using System;
using Microsoft.UI.Xaml.Data;

namespace RENRENOR.Infrastructure
{
    public sealed class DateTimeToDateTimeOffsetConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
            => value is DateTime d ? new DateTimeOffset(d) : DateTimeOffset.Now;

        public object ConvertBack(object value, Type targetType, object parameter, string language)
            => value is DateTimeOffset d ? d.Date : DateTime.Today;
    }
}
