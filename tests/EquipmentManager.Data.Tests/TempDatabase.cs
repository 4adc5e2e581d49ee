using System;
using System.IO;
using EquipmentManager.Data.Models;
using EquipmentManager.Data.ViewModels;

namespace EquipmentManager.Data.Tests
{
    /// <summary>
    /// A temporary SQLite file whose tables come from EMDataContext.CreateTables, or a copy of a
    /// given file; removed on Dispose.
    /// </summary>
    public class TempDatabase : IDisposable
    {
        public string FilePath { get; }

        public EMDataContext Context { get; }

        public TempDatabase(string copyOf = null)
        {
            this.FilePath = Path.Combine(Path.GetTempPath(), string.Format("em_test_{0:N}.sqlite", Guid.NewGuid()));
            this.Context = new EMDataContext(this.FilePath);
            if (copyOf != null)
            {
                File.Copy(copyOf, this.FilePath);
            }
            else
            {
                this.Context.CreateTables(false, false);
            }
        }

        /// <summary>
        /// A company with every field set, not saved yet.
        /// </summary>
        public static CompanyDetails NewCompany()
        {
            return new CompanyDetails
            {
                CompanyId = "123456",
                Name = "Northfield Garage Services",
                ContactName = "Jane Doe",
                AddressLine1 = "1 Example Street",
                AddressLine2 = "Sampletown",
                AddressLine3 = "Samplecounty",
                Postcode = "AB1 2CD",
                Telephone = "01234 567890",
                Fax = "01234 567891",
                Email = "contact@garage.example",
                WebsiteUrl = "https://www.garage.example"
            };
        }

        /// <summary>
        /// An item with every required field set, its reminder due in the given number of days.
        /// </summary>
        public static Equipment NewEquipment(int reminderInDays)
        {
            return new Equipment
            {
                Id = Guid.NewGuid().ToString(),
                CompanyGuid = "company",
                Type = "TORQUE WRENCH",
                Make = "Acme",
                Model = "TW-100",
                CalibrationDate = DateTime.Today.AddDays(-10),
                ExpiryDate = DateTime.Today.AddDays(reminderInDays + 14),
                ReminderDate = DateTime.Today.AddDays(reminderInDays),
                EmailReminderAddress1 = "engineer@garage.example",
                CreatedAt = DateTime.Now
            };
        }

        public void Dispose()
        {
            this.Context.Dispose();
            File.Delete(this.FilePath);
        }
    }
}
