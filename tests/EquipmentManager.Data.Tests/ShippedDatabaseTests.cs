/*
 * Works on a copy that TempDatabase makes of the em_db.sqlite in the test output, so the shipped
 * file itself is never written.
 */
using System;
using System.IO;
using EquipmentManager.Data.Models;
using Xunit;

namespace EquipmentManager.Data.Tests
{
    public class ShippedDatabaseTests
    {
        /// <summary>
        /// The program's Data\em_db.sqlite ships empty, and takes a row in each table it writes.
        /// </summary>
        [Fact]
        public void ShippedDatabase_IsEmpty_AndStoresARowInEachTableTheProgramWrites()
        {
            using (var db = new TempDatabase(Path.Combine(AppContext.BaseDirectory, "Data", "em_db.sqlite")))
            {
                // An empty prefix matches every setting name, so an empty group means no settings
                // are stored at all.
                Assert.Empty(db.Context.GetSettingGroup(string.Empty));
                Assert.Empty(db.Context.GetEquipment());

                Assert.True(db.Context.UpdateSetting("USER_ACCEPTED_DISCLAIMER", true.ToString()) > 0);
                Assert.Equal(1, db.Context.InsertRecord(TempDatabase.NewEquipment(30)));
                Assert.True(db.Context.Log("WebServiceConnection", "Upload succeeded") > 0);
                Assert.Equal(1, db.Context.InsertRecord(new UserFeedback { CompanyGuid = "company", Content = "Works well" }));
            }
        }
    }
}
