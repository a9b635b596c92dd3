/*
 * Turns a bool into Visible for true and Collapsed for false. The unboxing cast throws for null or
 * non-bool values, and ConvertBack throws, so it suits one-way bindings only.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Thinktecture.UIAnnotations
{
  public class BooleanToVisibilityConverter : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      bool boolvalue = (bool)value;
      if (boolvalue)
        return Visibility.Visible;
      else 
        return Visibility.Collapsed;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      throw new NotImplementedException();
    }
  }
}
