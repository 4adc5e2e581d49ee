/*
 * Maps one log row to SQLite: an auto-incremented Id plus a date, a type and a text, all of which
 * must be non-null.
 */
using System;

namespace EquipmentManager.Data.Models
{
    internal class ApplicationLog
    {
        [SQLite.PrimaryKey, SQLite.AutoIncrement]
        public int Id { get; set; }

        [SQLite.NotNull]
        public DateTime Date { get; set; }

        [SQLite.NotNull]
        public string Type { get; set; }

        [SQLite.NotNull]
        public string Text { get; set; }
    }
}
