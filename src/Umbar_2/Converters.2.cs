using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Umbar_2
{
    /// <summary>
    /// Display converter for a value shown through SettingsWindow.ReturnSexContent; a null value
    /// stays null instead of being passed on.
    /// </summary>
    public class EmployeeSexConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null) return null;
            return SettingsWindow.ReturnSexContent(value);
        }

        /// <summary>
        /// One-way only; anything written back from the view becomes null.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }

    /// <summary>
    /// Shows the element only when the bool equals the parameter, so "False" as parameter inverts
    /// it; null or a mismatch collapses it.
    /// </summary>
    [ValueConversion(typeof(bool), typeof(System.Windows.Visibility))]
    public class BooleanToVisibility : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value != null)
            {
                // A missing parameter converts to false, so without one the element is visible
                // only for false values.
                bool ConvertParameter = System.Convert.ToBoolean(parameter);
                if ((bool)value == ConvertParameter) return System.Windows.Visibility.Visible;
            }
            return System.Windows.Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return System.Windows.Visibility.Collapsed;
        }
    }
}
