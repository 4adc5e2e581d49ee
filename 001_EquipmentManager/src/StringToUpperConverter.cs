/*
 * Uppercases string values in both binding directions, using the current culture rather than the
 * culture argument; any other value, including null, passes through unchanged.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace EquipmentManager
{
  public class StringToUpperConverter : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      if (value != null && value.GetType() == typeof(string))
      {
        return ((string)value).ToUpper();
      }

      return value;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      if (value != null && value.GetType() == typeof(string))
      {
        return ((string)value).ToUpper();
      }

      return value;
    }
  }
}
