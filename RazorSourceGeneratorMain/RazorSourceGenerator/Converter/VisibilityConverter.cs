/*
 * One-way binding converter that shows an element when the bound value converts to true and
 * otherwise hides it, keeping its layout space.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace RazorSourceGenerator.Converter
{
    public class VisibilityConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Convert.ToBoolean gives false for null and parses strings like "True", so null
            // yields Hidden; a non-boolean string throws.
            bool isVisible = System.Convert.ToBoolean(value);
            if (isVisible)
            {
                return System.Windows.Visibility.Visible;
            }
            else
                return System.Windows.Visibility.Hidden;
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
