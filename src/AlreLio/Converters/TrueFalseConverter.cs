/*
 * Maps a boolean binding value to one of two configurable values of type T; conversion is one-way
 * only.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace AlreLio.Converters
{
    public class TrueFalseConverter<T> : IValueConverter
    {
        public T TrueValue { get; set; }

        public T FalseValue { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null or any non-bool value, such as the string "true", returns FalseValue instead of
            // throwing.
            if (value != null && value is bool)
            {
                return (bool)value ? TrueValue : FalseValue;
            }
            return FalseValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
