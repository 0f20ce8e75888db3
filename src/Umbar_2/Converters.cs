/*
 * Value converters for WPF bindings. Each class maps one bound value to a display value in
 * Convert. All of them except InvertBool return a fixed result from ConvertBack (null, or
 * Collapsed for BooleanToVisibility), so they suit one-way bindings.
 */
using System;
using System.Windows.Data;
using System.Windows;
using System.Globalization;

namespace Umbar_2
{
    /// <summary>
    /// Throws when value is not a bool; ConvertBack inverts the value back as well.
    /// </summary>
    [ValueConversion(typeof(bool), typeof(bool))]
    public class InvertBool : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return !(Boolean)value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return !(Boolean)value;
        }
    }

    public class VisibilityNullableConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Any non-null value, including an empty string or false, counts as present and gives
            // Visible.
            if (value == null)
                return Visibility.Collapsed;
            else
                return Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }

    public class EnabledNullabelConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Uses the same null test as VisibilityNullableConverter, but the result is a bool,
            // for binding IsEnabled.
            if (value == null)
                return false;
            else
                return true;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }

    public class EmployeeSexConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null value returns null before reaching SettingsWindow.ReturnSexContent, so that
            // method only ever receives non-null values.
            if (value == null) return null;
            return SettingsWindow.ReturnSexContent(value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }

    [ValueConversion(typeof(bool), typeof(System.Windows.Visibility))]
    public class BooleanToVisibility : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value != null)
            {
                // The binding's ConverterParameter picks which bool shows the element.
                // System.Convert.ToBoolean turns the string "False" into false, and a missing
                // parameter into false as well. So with parameter "False", a bound false gives
                // Visible and a bound true gives Collapsed.
                bool ConvertParameter = System.Convert.ToBoolean(parameter);
                if ((bool)value == ConvertParameter) return System.Windows.Visibility.Visible;
            }
            // A null value is Collapsed whatever the parameter is.
            return System.Windows.Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return System.Windows.Visibility.Collapsed;
        }
    }
}
