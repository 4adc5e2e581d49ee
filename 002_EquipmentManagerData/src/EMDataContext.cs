/*
 * Reads and writes a SQLite database file through sqlite-net, holding only the file path. Each
 * method opens its own connection in a using block and closes it before returning, so calls share
 * no connection or transaction. CreateTables builds the schema and should run before the read and
 * write methods. InsertRecord and UpdateRecord turn a SQLiteException into -1; the settings and
 * logging helpers build on them and pass that -1 on. Settings are found by name without regard to
 * case.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using EquipmentManager.Data.Models;
using SQLite;

namespace EquipmentManager.Data
{
    public class EMDataContext : IDisposable
    {
        /// <summary>
        /// Database file path, passed unchanged to every connection this class opens.
        /// </summary>
        private string _dbPath;

        public EMDataContext(string connString)
        {
            _dbPath = connString;
        }

        public void CreateTables(bool backupBeforeCreate, bool populateSampleData)
        {
            // Only an existing file is copied, so the first run goes straight to creating tables.
            if (backupBeforeCreate && File.Exists(_dbPath))
            {
                // Take a backup of the DB, if it exists
                try
                {
                    var backupPath = Path.GetDirectoryName(_dbPath);
                    // The file time counts 100-nanosecond ticks, so each call made at a different
                    // tick writes a differently named backup next to the database.
                    var backupFile = $@"{backupPath}\em_db_{DateTime.Now.ToFileTime()}.bak.sqlite";
                    File.Copy(_dbPath, backupFile);
                }
                catch (Exception ex)
                {
                    var err = ex.Message;
                    // No table is dropped without the backup that was asked for
                    throw;
                }
            }
            // With storeDateTimeAsTicks false, sqlite-net stores DateTime values as text rather
            // than ticks.
            using (var _dbConnection = new SQLiteConnection(_dbPath, storeDateTimeAsTicks: false))
            {
                // Dropping first discards every stored setting row; with populateSampleData false
                // the settings table is left empty.
                _dbConnection.DropTable<ApplicationSetting>(); //Remove old settings, as changes might be not be applied
                _dbConnection.CreateTable<ApplicationSetting>();
                // In sqlite-net, CreateTable makes the table if it is missing and adds any new
                // mapped columns, so rows in these tables survive.
                _dbConnection.CreateTable<Equipment>();
                _dbConnection.CreateTable<ApplicationLog>();
                _dbConnection.CreateTable<UserFeedback>();
                if (populateSampleData)
                {
                    var sampleData = new SampleData();
                    sampleData.Settings().ForEach(o => _dbConnection.Insert(o));
                }
            }
        }

        /// <summary>
        /// Returns the number of rows sqlite-net reports as updated, or -1 on a SQLiteException;
        /// any other exception reaches the caller.
        /// </summary>
        public int UpdateRecord(object record)
        {
            try
            {
                using (var _dbConnection = new SQLiteConnection(_dbPath, storeDateTimeAsTicks: false))
                {
                    return _dbConnection.Update(record);
                }
            }
            catch (SQLiteException ex)
            {
                var err = ex.Message;
            }

            return -1;
        }

        /// <summary>
        /// Returns the inserted row count, or -1 on a SQLiteException; other exceptions propagate.
        /// </summary>
        public int InsertRecord(object record)
        {
            try
            {
                using (var _dbConnection = new SQLiteConnection(_dbPath, storeDateTimeAsTicks: false))
                {
                    return _dbConnection.Insert(record);
                }
            }
            catch (SQLiteException ex)
            {
                var err = ex.Message;
            }

            return -1;
        }

        public List<Equipment> GetEquipment()
        {
            using (var _dbConnection = new SQLiteConnection(_dbPath, storeDateTimeAsTicks: false))
            {
                // All rows are loaded before the filter, so soft-deleted rows are removed in
                // memory rather than by the query.
                var list = _dbConnection.Table<Equipment>().ToList().Where(o => !o.DeletedAt.HasValue).ToList();
                return list;
            }
        }

        public ObservableCollection<Equipment> GetEquipmentForNotification()
        {
            using (var _dbConnection = new SQLiteConnection(_dbPath, storeDateTimeAsTicks: false))
            {
                // Soft-deleted rows are left out, as in GetEquipment.
                var table = _dbConnection.Table<Equipment>().ToList().Where(o => !o.DeletedAt.HasValue);
                // ReminderDate is compared by date alone, but SystemReminderDate by full time. For
                // example, at 10:00 a row due yesterday with SystemReminderDate today at 18:00 is
                // skipped; from 18:00 on it is included.
                var filtered = table.Where(o => {
                    // Get all equipment with reminder date on the current date or earlier
                    var dateCheck = o.ReminderDate.Date <= DateTime.Now.Date;

                    // If equipment has reminder date on the current date or earlier and doesn't have system reminder date or it has system 
                    // reminder date value on the current date or earlier we get it for notification, otherwise we don't
                    if (dateCheck)
                    {
                        if (!o.SystemReminderDate.HasValue)
                        {
                            return true;
                        }
                        else
                        {
                            return o.SystemReminderDate.Value <= DateTime.Now;
                        }
                    }

                    return false;
                }).ToList();

                return new ObservableCollection<Equipment>(filtered);
            }
        }

        public ApplicationSetting GetSetting(string name)
        {
            using (var _dbConnection = new SQLiteConnection(_dbPath, storeDateTimeAsTicks: false))
            {
                // Both sides are upper-cased, so the match ignores case; null is returned when no
                // name matches.
                var setting = _dbConnection.Table<ApplicationSetting>().FirstOrDefault(o => o.Name.ToUpper() == name.ToUpper());
                return setting;
            }
        }

        /// <summary>
        /// Unlike GetSetting, a missing setting gives string.Empty instead of null.
        /// </summary>
        public string GetSettingValue(string name)
        {
            var setting = GetSetting(name);
            if (setting == null)
            {
                return string.Empty;
            }
            return setting.Value;
        }

        public IEnumerable<ApplicationSetting> GetSettingGroup(string settingPrefix)
        {
            using (var _dbConnection = new SQLiteConnection(_dbPath, storeDateTimeAsTicks: false))
            {
                // The prefix is trimmed and upper-cased, while stored names are compared as they
                // are, which matches names written in upper case as UpdateSetting does.
                settingPrefix = settingPrefix.Trim().ToUpper();
                var setting = _dbConnection.Table<ApplicationSetting>().Where(o => o.Name.StartsWith(settingPrefix)).ToList();
                return setting;
            }
        }

        /// <summary>
        /// Updates the setting if its name exists, otherwise inserts it, and returns the record's
        /// Id on success.
        /// </summary>
        public int UpdateSetting(string name, string value)
        {
            var setting = GetSetting(name);
            if (setting != null)
            {
                setting.Value = value;
                if (UpdateRecord(setting) == -1)
                {
                    return -1;
                }
            }
            else
            {
                // New names are stored upper-cased, so later lookups and prefix searches find
                // them.
                setting = new ApplicationSetting()
                {
                    Name = name.ToUpper(),
                    Value = value
                };
                if (InsertRecord(setting) == -1)
                {
                    return -1;
                }
            }
            // A failed update or insert is passed on as -1.
            return setting.Id;
        }

        public int Log(string logType, string logText)
        {
            // Date is taken from the local clock when the entry is built.
            var log = new ApplicationLog
            {
                Date = DateTime.Now,
                Type = logType,
                Text = logText
            };

            if (InsertRecord(log) == -1)
            {
                return -1;
            }

            return log.Id;
        }

        public int LogGeneralException(Exception ex)
        {
            var logType = "Exception";
            // Builds a single text from the message, the stack trace and the inner exception's
            // message and stack trace; the inner parts are empty when there is no inner exception.
            var exceptionData = $"Exception: {ex.Message} | Stack trace: {ex.StackTrace} | Inner exception: {(ex.InnerException != null ? ex.InnerException.Message : string.Empty)} | Inner exception message: {(ex.InnerException != null ? ex.InnerException.StackTrace : string.Empty)}";
            var rowId = Log(logType, exceptionData);

            return rowId;
        }

        /// <summary>
        /// Standard dispose pattern; SuppressFinalize keeps the finalizer from running after an
        /// explicit Dispose.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~EMDataContext()
        {
            Dispose(false);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }
}
