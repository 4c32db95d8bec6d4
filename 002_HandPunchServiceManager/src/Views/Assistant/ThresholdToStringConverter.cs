/*
 * One-way WPF converter that shows a threshold of -1 as the text of AccessLevel.Mismatch and
 * passes every other integer through unchanged.
 */
using HandPunchServiceManager.Model;
using System;
using System.Windows.Data;

namespace HandPunchServiceManager.Views.Assistant
{
    [ValueConversion(typeof(int), typeof(string))]
    public class ThresholdToStringConverter : IValueConverter
    {
        public readonly string Mismatch;

        public ThresholdToStringConverter()
        {
            Mismatch = AccessLevel.Mismatch.ToStringEnum();
        }

        public object Convert(object value, Type targetType, object parameter,
                              System.Globalization.CultureInfo culture)
        {
            // Only a boxed int is accepted; anything else, null included, throws
            // ArgumentException.
            if (!(value is int))
                throw new ArgumentException("Parametr value must be an integer type");

            // Round-trips through text, so 5 becomes "5" and then 5 again; parsing an int's own
            // text always succeeds.
            int.TryParse(value.ToString(), out int threshold);

            if (threshold == -1)
                return Mismatch;

            return threshold;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
                                  System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
