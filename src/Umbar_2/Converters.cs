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

    /// <summary>
    /// Hides the element when the bound value is null; Collapsed also removes its layout space,
    /// unlike Hidden.
    /// </summary>
    public class VisibilityNullableConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
                return Visibility.Collapsed;
            else
                return Visibility.Visible;
        }

        /// <summary>
        /// Only one-way bindings are supported; a write-back would set the source to null.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }

    /// <summary>
    /// Enables a control only when its bound value is not null; ConvertBack likewise only suits
    /// one-way bindings.
    /// </summary>
    public class EnabledNullabelConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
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

}
