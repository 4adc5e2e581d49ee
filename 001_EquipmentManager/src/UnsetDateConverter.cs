using System;
using System.Globalization;
using System.Windows.Data;

namespace EquipmentManager
{
  /// <summary>
  /// Shows an unset date (DateTime.MinValue) as no date, so a new item's date pickers start empty
  /// rather than in the year 1, and gives no date back as an unset date, which Equipment.IsValid
  /// reports.
  /// </summary>
  public class UnsetDateConverter : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      if (value is DateTime && (DateTime)value == DateTime.MinValue)
      {
        return null;
      }

      return value;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      return value ?? DateTime.MinValue;
    }
  }
}
