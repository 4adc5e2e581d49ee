/*
 * Holds a company's contact and address details, which WebServiceConnector serializes to JSON when
 * registering or updating the company. IsValid requires seven fields to be non-empty. CompanyGuid,
 * the second and third address lines, Fax, WebsiteUrl and the timestamps may be empty. The API key
 * sits in a private field behind three methods, apart from the public properties.
 */
using EquipmentManager.Data.Attributes;
using System;

namespace EquipmentManager.Data.ViewModels
{
    public class CompanyDetails
    {
        /// <summary>
        /// Json.NET skips private fields by default, so the key never appears when SendRequest
        /// serializes this object.
        /// </summary>
        private string _apiKey; // read only, never occurs over the wire

        public string CompanyGuid { get; set; }

        [Required]
        public string CompanyId { get; set; }

        [Required]
        public string Name { get; set; }

        [Required]
        public string ContactName { get; set; }

        [Required]
        public string AddressLine1 { get; set; }

        public string AddressLine2 { get; set; }

        public string AddressLine3 { get; set; }

        [Required]
        public string Postcode { get; set; }

        [Required]
        public string Telephone { get; set; }

        public string Fax { get; set; }

        [Required]
        public string Email { get; set; }

        public string WebsiteUrl { get; set; }

        // Assigned internally

        public DateTime? CreatedAt { get; set; }

        public DateTime? UpdatedAt { get; set; }

        public DateTime? LastBackedUp { get; set; }

        /// <summary>
        /// Checks every field marked Required; the attributes themselves are not read.
        /// </summary>
        public bool IsValid
        {
            get
            {
                // Null and empty strings are treated alike. For example, every required field set
                // but Email empty gives false.
                return
                    // Is valid if all fields required have a value
                    !string.IsNullOrEmpty(CompanyId) &&
                    !string.IsNullOrEmpty(Name) &&
                    !string.IsNullOrEmpty(ContactName) &&
                    !string.IsNullOrEmpty(AddressLine1) &&
                    !string.IsNullOrEmpty(Postcode) &&
                    !string.IsNullOrEmpty(Telephone) &&
                    !string.IsNullOrEmpty(Email);
            }
        }

        public void SetAPIKey(string apiKey)
        {
            _apiKey = apiKey;
        }

        public string GetAPIKey()
        {
            return _apiKey;
        }

        public bool HasAPIKey()
        {
            // Returns false for both a null key and an empty key.
            return !string.IsNullOrEmpty(_apiKey);
        }
    }
}
