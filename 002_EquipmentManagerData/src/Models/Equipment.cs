/*
 * Maps one piece of equipment to a SQLite row keyed by a string Id, with its calibration, expiry
 * and reminder dates, reminder contacts and lifecycle timestamps. IsValid checks the object
 * through reflection: each property tagged NotNull must hold a non-empty string or a DateTime
 * other than DateTime.MinValue. Each failure adds a message to Errors. Because reading IsValid
 * replaces Errors, read Errors only after IsValid.
 */
using EquipmentManager.Data.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace EquipmentManager.Data.Models
{
	public class Equipment
	{
        /// <summary>
        /// The string key has no AutoIncrement, so this class does not generate Id.
        /// WebServiceConnector also puts Id into the equipment PUT and notify URLs.
        /// </summary>
        [SQLite.PrimaryKey]
		public string Id { get; set; }

		public string CompanyGuid { get; set; }

        [SQLite.NotNull]
        public string Type { get; set; }

        [SQLite.NotNull]
        public string Make { get; set; }

        [SQLite.NotNull]
        public string Model { get; set; }

		public string SerialNumber { get; set; }

		public string CertificateNumber { get; set; }

        [SQLite.NotNull]
        public DateTime CalibrationDate { get; set; }

        [SQLite.NotNull]
		public DateTime ExpiryDate { get; set; }

        [SQLite.NotNull]
		public DateTime ReminderDate { get; set; }

		public string ReminderType { get; set; }

		public DateTime? SystemReminderDate { get; set; }

		public string ReminderNotes { get; set; }

		public string EmailReminderName1 { get; set; }

        public string EmailReminderAddress1 { get; set; }

		public string EmailReminderName2 { get; set; }

        public string EmailReminderAddress2 { get; set; }

		public DateTime CreatedAt { get; set; }

        public DateTime? UpdatedAt { get; set; }

		public DateTime? DeletedAt { get; set; }

		public DateTime? BackedUpAt { get; set; }

        public DateTime? EmailedAt { get; set; }

        [SQLite.Ignore]
        public bool IsValid
        {
            get
            {
                bool isValid = true;
                PropertyInfo[] properties = this.GetType().GetProperties();
                // A fresh list is made on every read, so messages from an earlier check do not
                // pile up.
                this.Errors = new List<string>();

                // Check against validation attributes
                foreach (var p in properties)
                {
                    var attributes = p.CustomAttributes;
                    // Only NotNull tags drive validation. Six properties carry one. IsValid and
                    // Errors are also returned by GetProperties but have no tag, so they are
                    // skipped.
                    var notNull = attributes.FirstOrDefault(o => o.AttributeType == typeof(SQLite.NotNullAttribute));
                    if (notNull != null)
                    {
                        // Check for empty and null strings, dates etc.
                        var value = p.GetValue(this);
                        if (value == null)
                        {
                            isValid = false;
                            this.Errors.Add(string.Format("FieldError: Field {0} ({1}) cannot be null", p.Name, p.PropertyType));
                        }
                        else
                        {
                            if (value.GetType() == typeof(string))
                            {
                                if (string.IsNullOrEmpty((string)value))
                                {
                                    isValid = false;
                                    Errors.Add(string.Format("FieldError: Field {0} ({1}) is required", p.Name, p.PropertyType));
                                }
                            }

                            // DateTime is a value type whose default is DateTime.MinValue, so an
                            // unset date is caught here. For example, a new Equipment() fails all
                            // six checks: FieldErrors for Type, Make and Model, and DateErrors for
                            // the three dates.
                            if (value.GetType() == typeof(DateTime))
                            {
                                if (value == null || (DateTime)value == DateTime.MinValue)
                                {
                                    isValid = false;
                                    Errors.Add(string.Format("DateError: Field {0} ({1}) is required", p.Name, p.PropertyType));
                                }
                            }
                        }
                    }
                }

                return isValid;
            }
        }

        /// <summary>
        /// Ignored by SQLite, so it is never stored. It is filled by reading IsValid.
        /// </summary>
        [SQLite.Ignore]
        public List<string> Errors { get; set; }

        /// <summary>
        /// Errors starts empty, so it is non-null before IsValid is first read.
        /// </summary>
        public Equipment()
        {
            Errors = new List<string>();
        }
	}
}
