using System;
using System.Windows.Controls;

namespace EquipmentManager
{
    /// <summary>
    /// Validation rule used in DataGrids. Validates that a provided DateTime is in the future.
    /// </summary>
    public class FutureDateRule : ValidationRule
    {
        /// <summary>
        /// Accepts only dates from tomorrow at midnight on; any time today, such as 23:59, fails.
        /// </summary>
        public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
        {
            // Unboxing a non-null value of another type throws InvalidCastException; a null value
            // becomes an empty DateTime? and reaches the last branch.
            DateTime? date;
            try
            {
                // Throws an exception if the input value isn't a DateTime
                date = ((DateTime?)value);
            }
            catch (Exception)
            {
                return new ValidationResult(false, "Not a valid date");
            }

            if (date != null)
            {
                if (date.Value < DateTime.Today.AddDays(1))
                    return new ValidationResult(false, "Date must be in the future");
                else
                    return new ValidationResult(true, null);
            }
            else
            {
                return new ValidationResult(false, "Date has no value");
            }
        }
    }
}
