/*
 * Lets a property be marked as required, at most once per property, with an optional error message
 * held in ErrorMessage.
 */
using System;

namespace EquipmentManager.Data.Attributes
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public class RequiredAttribute : Attribute
    {
        private string errorMessage;

        public string ErrorMessage
        {
            get { return errorMessage; }
            set { this.errorMessage = value; }
        }
    }
}
