/*
 * Maps one feedback message for a company to SQLite. DateUploaded stays null until something sets
 * it.
 */
using System;

namespace EquipmentManager.Data.Models
{
	public class UserFeedback
	{
		[SQLite.PrimaryKey, SQLite.AutoIncrement]
		public int Id { get; set; }

		[SQLite.NotNull]
		public string CompanyGuid { get; set; }

		[SQLite.NotNull]
		public string Content { get; set; }

		public DateTime? DateUploaded { get; set; }
	}
}
