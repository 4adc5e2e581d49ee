/*
 * Checks EMDataContext and CompanyRepository against a new SQLite file from TempDatabase. Each
 * test gets its own file, which is deleted when the test's using block ends, so no test sees
 * another test's rows. Most tests write through the context and read back through its queries, and
 * they also assert on the values the write calls return. The two validation tests at the end build
 * objects in memory and touch no database.
 */
using System;
using System.Linq;
using EquipmentManager.Data.Models;
using EquipmentManager.Data.ViewModels;
using Xunit;

namespace EquipmentManager.Data.Tests
{
    public class DataContextTests
    {
        [Fact]
        public void CompanyDetails_SaveThenLoad_GivesBackEveryField_AndStampsCreatedThenUpdated()
        {
            using (var db = new TempDatabase())
            using (var repository = new CompanyRepository(db.Context))
            {
                // The company is saved with no guid set, and the assertion reads the same object,
                // so UpdateCompanyDetails fills CompanyGuid in on the instance it is given.
                var company = TempDatabase.NewCompany();
                repository.UpdateCompanyDetails(company);
                Assert.False(string.IsNullOrEmpty(company.CompanyGuid));

                var loaded = repository.GetCompanyDetails();
                // Only these names are compared, so a property added to CompanyDetails goes
                // unchecked until it is added to this list.
                foreach (var name in new[] { "CompanyGuid", "CompanyId", "Name", "ContactName", "AddressLine1", "AddressLine2", "AddressLine3", "Postcode", "Telephone", "Fax", "Email", "WebsiteUrl" })
                {
                    var property = typeof(CompanyDetails).GetProperty(name);
                    Assert.Equal(property.GetValue(company), property.GetValue(loaded));
                }
                Assert.NotNull(loaded.CreatedAt);
                Assert.Null(loaded.UpdatedAt);

                // Saving the loaded copy again updates the same row: the guid and CreatedAt stay
                // as they were, and UpdatedAt gets its first value.
                repository.UpdateCompanyDetails(loaded);
                var reloaded = repository.GetCompanyDetails();
                Assert.Equal(company.CompanyGuid, reloaded.CompanyGuid);
                Assert.Equal(loaded.CreatedAt, reloaded.CreatedAt);
                Assert.NotNull(reloaded.UpdatedAt);
            }
        }

        [Fact]
        public void Settings_UpdateInsertsThenUpdates_LookupIgnoresCase_GroupHoldsOnlyItsPrefix()
        {
            using (var db = new TempDatabase())
            {
                // UpdateSetting gives back the row's id, so getting the same id for the second
                // value shows the name was updated in place rather than stored twice.
                var id = db.Context.UpdateSetting("COMPANY_NAME", "First");
                Assert.Equal(id, db.Context.UpdateSetting("COMPANY_NAME", "Second"));
                // This name does not start with COMPANY, so the group lookup below must leave it
                // out.
                db.Context.UpdateSetting("PROMO_IMAGE_CURRENT_V2", "_BPRIAEM");

                // The setting is stored as COMPANY_NAME but found as company_name, so names match
                // whatever their case.
                Assert.Equal("Second", db.Context.GetSetting("company_name").Value);
                Assert.Equal("Second", db.Context.GetSettingValue("COMPANY_NAME"));
                // GetSettingValue gives an empty string, not null, for a name that was never
                // stored.
                Assert.Equal(string.Empty, db.Context.GetSettingValue("COMPANY_MISSING"));
                // Only COMPANY_NAME comes back: the PROMO setting lacks the prefix, and
                // COMPANY_MISSING was only looked up, never stored.
                Assert.Equal(new[] { "COMPANY_NAME" }, db.Context.GetSettingGroup("company").Select(o => o.Name));
            }
        }

        [Fact]
        public void Equipment_InsertUpdateAndSoftDelete()
        {
            using (var db = new TempDatabase())
            {
                var equipment = TempDatabase.NewEquipment(30);
                Assert.Equal(1, db.Context.InsertRecord(equipment));

                equipment.Model = "TW-200";
                Assert.Equal(1, db.Context.UpdateRecord(equipment));
                Assert.Equal("TW-200", db.Context.GetEquipment().Single().Model);

                // Deleting is setting DeletedAt and saving, and GetEquipment then leaves the item
                // out.
                equipment.DeletedAt = DateTime.Now;
                db.Context.UpdateRecord(equipment);
                Assert.Empty(db.Context.GetEquipment());
            }
        }

        [Fact]
        public void Reminders_DueOrPastSnoozeComeBack_LaterSnoozedOrDeletedDoNot()
        {
            using (var db = new TempDatabase())
            {
                // NewEquipment(n) puts ReminderDate n days from today, so 0 is due today, -3 is
                // three days overdue and 1 is tomorrow.
                var dueToday = TempDatabase.NewEquipment(0);
                var overdue = TempDatabase.NewEquipment(-3);
                var snoozePassed = TempDatabase.NewEquipment(-1);
                // This item was due yesterday and snoozed until five minutes ago, so the snooze is
                // over and it is due again; snoozed, below, is due today but held off for another
                // hour.
                snoozePassed.SystemReminderDate = DateTime.Now.AddMinutes(-5);
                var dueLater = TempDatabase.NewEquipment(1);
                var snoozed = TempDatabase.NewEquipment(0);
                snoozed.SystemReminderDate = DateTime.Now.AddHours(1);
                var deleted = TempDatabase.NewEquipment(0);
                deleted.DeletedAt = DateTime.Now;
                foreach (var item in new[] { dueToday, overdue, snoozePassed, dueLater, snoozed, deleted })
                {
                    db.Context.InsertRecord(item);
                }

                // Both sides are sorted by Id, so the check does not depend on the order in which
                // the query returns rows.
                var due = db.Context.GetEquipmentForNotification().Select(o => o.Id).OrderBy(o => o);
                Assert.Equal(new[] { dueToday.Id, overdue.Id, snoozePassed.Id }.OrderBy(o => o), due);
            }
        }

        [Fact]
        public void Feedback_IsStored()
        {
            using (var db = new TempDatabase())
            {
                var feedback = new UserFeedback { CompanyGuid = "company", Content = "Works well" };
                Assert.Equal(1, db.Context.InsertRecord(feedback));
                Assert.True(feedback.Id > 0);
            }
        }

        [Fact]
        public void Log_AndLogGeneralException_StoreARow()
        {
            using (var db = new TempDatabase())
            {
                // In the fresh log table the first call gives 1 and the exception's call gives 2,
                // one more for each row added.
                Assert.Equal(1, db.Context.Log("NetworkError", "no answer"));
                Assert.Equal(2, db.Context.LogGeneralException(new InvalidOperationException("failed")));
            }
        }

        [Fact]
        public void EquipmentIsValid_NeedsRequiredTextsAndDates()
        {
            var equipment = TempDatabase.NewEquipment(30);
            Assert.True(equipment.IsValid);
            Assert.Empty(equipment.Errors);

            equipment.Make = string.Empty;
            // default(DateTime) is DateTime.MinValue, the unset date that UnsetDateConverter gives
            // back for a cleared date picker.
            equipment.ExpiryDate = default(DateTime);
            Assert.False(equipment.IsValid);
            // Errors are matched by prefix only, so the text after the field name can change
            // without breaking the test.
            Assert.Contains(equipment.Errors, o => o.StartsWith("FieldError: Field Make"));
            Assert.Contains(equipment.Errors, o => o.StartsWith("DateError: Field ExpiryDate"));
        }

        [Theory]
        [InlineData("CompanyId")]
        [InlineData("Name")]
        [InlineData("ContactName")]
        [InlineData("AddressLine1")]
        [InlineData("Postcode")]
        [InlineData("Telephone")]
        [InlineData("Email")]
        public void CompanyIsValid_IsFalseWhenARequiredFieldIsEmpty(string field)
        {
            var company = TempDatabase.NewCompany();
            Assert.True(company.IsValid);

            // Blanking any one listed field must make the company invalid; AddressLine2,
            // AddressLine3, Fax and WebsiteUrl are not tried here.
            typeof(CompanyDetails).GetProperty(field).SetValue(company, string.Empty);
            Assert.False(company.IsValid);
        }
    }
}
