/*
 * Builds a list of twelve company settings whose names all start with COMPANY_, matching the names
 * WebServiceConnector looks up. Each call creates new objects, so callers can change them freely.
 */
using System.Collections.Generic;

namespace EquipmentManager.Data.Models
{
    public class SampleData
    {
        public List<ApplicationSetting> Settings()
        {
            // The Ids stay 0 and are left for SQLite's auto-increment to assign. The list has no
            // COMPANY_API_KEY entry, so that key has to come from registration.
            List<ApplicationSetting> settings = new List<ApplicationSetting>() {
				new ApplicationSetting() { Name = "COMPANY_GUID", Value = "EAE7C801-2BF1-4B0A-ADCE-E8F0DF1ED6B5"},
				new ApplicationSetting() { Name = "COMPANY_ID", Value = "123456" },
				new ApplicationSetting() { Name = "COMPANY_NAME", Value = "Northfield Garage Services" },
				new ApplicationSetting() { Name = "COMPANY_CONTACT", Value = "Jane Doe" },
				new ApplicationSetting() { Name = "COMPANY_ADDRESS1", Value = "1 Example Street" },
				new ApplicationSetting() { Name = "COMPANY_ADDRESS2", Value = "Sampletown" },
				new ApplicationSetting() { Name = "COMPANY_ADDRESS3", Value = "Samplecounty" },
				new ApplicationSetting() { Name = "COMPANY_POSTCODE", Value = "AB1 2CD" },
				new ApplicationSetting() { Name = "COMPANY_TELEPHONE", Value = "01234 567890" },
				new ApplicationSetting() { Name = "COMPANY_FAX", Value = "01234 567891" },
				new ApplicationSetting() { Name = "COMPANY_EMAIL", Value = "contact@garage.example"},
				new ApplicationSetting() { Name = "COMPANY_WEBSITE", Value = "https://www.garage.example"},
            };

            return settings;
        }
    }
}
