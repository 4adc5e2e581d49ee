/*
 * Maps a named setting to a SQLite row. Value may be null, and HasValue reports whether Value is
 * non-empty without being stored as a column.
 */
namespace EquipmentManager.Data.Models
{
    public class ApplicationSetting
    {
        [SQLite.PrimaryKey, SQLite.AutoIncrement]
        public int Id { get; set; }

        [SQLite.NotNull]
        public string Name { get; set; }

        public string Value { get; set; }

        [SQLite.Ignore]
        public bool HasValue
        {
            get
            {
                return !string.IsNullOrEmpty(Value);
            }
        }
    }
}
