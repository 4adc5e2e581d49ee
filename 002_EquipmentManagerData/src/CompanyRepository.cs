/*
 * Builds a company profile from named application settings in the "COMPANY" group of an
 * EMDataContext, and writes a profile back as those same settings. GetCompanyDetails reads the
 * group once and maps each setting name onto one property of a CompanyDetails view model, parsing
 * the timestamp settings into dates. UpdateCompanyDetails writes settings back one at a time
 * through _db.UpdateSetting. It creates a GUID when the profile has none and stamps either a
 * created or an updated time. The same setting names link the two methods, so a name changed in
 * one must be changed in the other.
 */
using EquipmentManager.Data.Models;
using EquipmentManager.Data.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EquipmentManager.Data
{
    /// <summary>
    /// Repository for Company Details
    /// </summary>
    public class CompanyRepository : IDisposable
    {


        /// <summary>
        /// Data context supplied through the constructor; both repository methods go through it for
        /// every read and write.
        /// </summary>
        private EMDataContext _db;

        /// <summary>
        /// The context is stored as given, with no null check, so a null argument fails only on the
        /// first method call.
        /// </summary>
        public CompanyRepository(EMDataContext db)
        {
            _db = db;
        }


        /// <summary>
        /// Get the Company Details from the app settings
        /// </summary>
        /// <returns>details as CompanyDetails view model</returns>
        public CompanyDetails GetCompanyDetails()
        {
            // Every lookup below searches this one group result by setting name instead of
            // querying the context again.
            IEnumerable<ApplicationSetting> allSettings = _db.GetSettingGroup("COMPANY");

            CompanyDetails output = new CompanyDetails();

            // Each text property follows the same rule: if the setting is missing, or its HasValue
            // is false, the property gets string.Empty. If two settings share a name,
            // FirstOrDefault takes the first.
            ApplicationSetting guidSetting = allSettings.FirstOrDefault(o => o.Name == "COMPANY_GUID");
            output.CompanyGuid = guidSetting != null && guidSetting.HasValue ? guidSetting.Value : string.Empty;
            ApplicationSetting idSetting = allSettings.FirstOrDefault(o => o.Name == "COMPANY_ID");
            output.CompanyId = idSetting != null && idSetting.HasValue ? idSetting.Value : string.Empty;
            ApplicationSetting nameSetting = allSettings.FirstOrDefault(o => o.Name == "COMPANY_NAME");
            output.Name = nameSetting != null && nameSetting.HasValue ? nameSetting.Value : string.Empty;
            ApplicationSetting contactSetting = allSettings.FirstOrDefault(o => o.Name == "COMPANY_CONTACT");
            output.ContactName = contactSetting != null && contactSetting.HasValue ? contactSetting.Value : string.Empty;
            ApplicationSetting address1Setting = allSettings.FirstOrDefault(o => o.Name == "COMPANY_ADDRESS1");
            output.AddressLine1 = address1Setting != null && address1Setting.HasValue ? address1Setting.Value : string.Empty;
            ApplicationSetting address2Setting = allSettings.FirstOrDefault(o => o.Name == "COMPANY_ADDRESS2");
            output.AddressLine2 = address2Setting != null && address2Setting.HasValue ? address2Setting.Value : string.Empty;
            ApplicationSetting address3Setting = allSettings.FirstOrDefault(o => o.Name == "COMPANY_ADDRESS3");
            output.AddressLine3 = address3Setting != null && address3Setting.HasValue ? address3Setting.Value : string.Empty;
            ApplicationSetting postcodeSetting = allSettings.FirstOrDefault(o => o.Name == "COMPANY_POSTCODE");
            output.Postcode = postcodeSetting != null && postcodeSetting.HasValue ? postcodeSetting.Value : string.Empty;
            ApplicationSetting telephoneSetting = allSettings.FirstOrDefault(o => o.Name == "COMPANY_TELEPHONE");
            output.Telephone = telephoneSetting != null && telephoneSetting.HasValue ? telephoneSetting.Value : string.Empty;
            ApplicationSetting faxSetting = allSettings.FirstOrDefault(o => o.Name == "COMPANY_FAX");
            output.Fax = faxSetting != null && faxSetting.HasValue ? faxSetting.Value : string.Empty;
            ApplicationSetting emailSetting = allSettings.FirstOrDefault(o => o.Name == "COMPANY_EMAIL");
            output.Email = emailSetting != null && emailSetting.HasValue ? emailSetting.Value : string.Empty;
            ApplicationSetting websiteSetting = allSettings.FirstOrDefault(o => o.Name == "COMPANY_WEBSITE");
            output.WebsiteUrl = websiteSetting != null && websiteSetting.HasValue ? websiteSetting.Value : string.Empty;
            // The API key is passed through SetAPIKey rather than assigned, and it is left
            // untouched when the setting is absent.
            ApplicationSetting apiKeySetting = allSettings.FirstOrDefault(o => o.Name == "COMPANY_API_KEY");
            if (apiKeySetting != null && apiKeySetting.HasValue)
            {
                output.SetAPIKey(apiKeySetting.Value);
            }
            // The three timestamps use DateTime.TryParse with the current culture. A stored value
            // that fails to parse leaves its property as CompanyDetails initialises it, and no
            // error is raised.
            DateTime createdAt;
            ApplicationSetting createdAtSetting = allSettings.FirstOrDefault(o => o.Name == "COMPANY_CREATED_AT");
            if (createdAtSetting != null && createdAtSetting.HasValue)
            {
                if (DateTime.TryParse(createdAtSetting.Value, out createdAt))
                {
                    output.CreatedAt = createdAt;
                }
            }
            DateTime updatedAt;
            ApplicationSetting updatedAtSetting = allSettings.FirstOrDefault(o => o.Name == "COMPANY_UPDATED_AT");
            if (updatedAtSetting != null && updatedAtSetting.HasValue)
            {
                if (DateTime.TryParse(updatedAtSetting.Value, out updatedAt))
                {
                    output.UpdatedAt = updatedAt;
                }
            }
            DateTime lastBackup;
            ApplicationSetting lastBackupSetting = allSettings.FirstOrDefault(o => o.Name == "COMPANY_LAST_BACKUP_AT");
            if (lastBackupSetting != null && lastBackupSetting.HasValue)
            {
                if (DateTime.TryParse(lastBackupSetting.Value, out lastBackup))
                {
                    output.LastBackedUp = lastBackup;
                }
            }


            return output;

        }

        /// <summary>
        /// Update the Company Details
        /// </summary>
        /// <param name="company">details as CompanyDetails view model</param>
        public void UpdateCompanyDetails(CompanyDetails company)
        {
            // A profile with no GUID gets a new one, stored both on the passed object and in
            // settings. An existing GUID is never rewritten here.
            if (string.IsNullOrEmpty(company.CompanyGuid))
            {
                company.CompanyGuid = Guid.NewGuid().ToString();
                _db.UpdateSetting("COMPANY_GUID", company.CompanyGuid);
            }
            // The branch depends on whether the incoming CreatedAt is set. A first save writes
            // only COMPANY_CREATED_AT, and later saves write only COMPANY_UPDATED_AT. The time is
            // written with DateTime.Now.ToString(), which gives the culture-dependent text that
            // GetCompanyDetails parses back.
            if (!company.CreatedAt.HasValue)
            {
                _db.UpdateSetting("COMPANY_CREATED_AT", DateTime.Now.ToString());
            }
            else
            {
                _db.UpdateSetting("COMPANY_UPDATED_AT", DateTime.Now.ToString());
            }

            // These values are written unconditionally, null or empty ones included. The API key
            // and last-backup settings are not written by this method.
            _db.UpdateSetting("COMPANY_ID", company.CompanyId);
            _db.UpdateSetting("COMPANY_NAME", company.Name);
            _db.UpdateSetting("COMPANY_CONTACT", company.ContactName);
            _db.UpdateSetting("COMPANY_ADDRESS1", company.AddressLine1);
            _db.UpdateSetting("COMPANY_ADDRESS2", company.AddressLine2);
            _db.UpdateSetting("COMPANY_ADDRESS3", company.AddressLine3);
            _db.UpdateSetting("COMPANY_POSTCODE", company.Postcode);
            _db.UpdateSetting("COMPANY_TELEPHONE", company.Telephone);
            _db.UpdateSetting("COMPANY_FAX", company.Fax);
            _db.UpdateSetting("COMPANY_EMAIL", company.Email);
            _db.UpdateSetting("COMPANY_WEBSITE", company.WebsiteUrl);
        }

        /// <summary>
        /// This method only suppresses finalization and makes no call on _db.
        /// </summary>
        public void Dispose()
        {
            GC.SuppressFinalize(this);
        }

    }
}
