using System.Configuration;
using System.Linq;
using EquipmentManager.Data.Models;
using EquipmentManager.Data.ViewModels;
using WebService;
using Xunit;

namespace EquipmentManager.Data.Tests
{
    /// <summary>
    /// The connector against the web service stand-in, started on the test config's WebServiceUrl.
    /// The tests of this class run one after another, so only one of them listens at a time.
    /// </summary>
    public class WebServiceConnectorTests
    {
        private static WebServiceStandIn StartService()
        {
            // Disposing the returned service, as the using blocks do, closes the listener and
            // waits for its loop to end, before the next test starts a service on the same URL.
            var service = new WebServiceStandIn(ConfigurationManager.AppSettings["WebServiceUrl"]);
            service.Start();
            return service;
        }

        /// <summary>
        /// Saves the company as the details page does, then registers it through a connector built
        /// as MainWindow builds it.
        /// </summary>
        private static WebServiceConnector Register(TempDatabase db, out CompanyDetails company)
        {
            company = TempDatabase.NewCompany();
            using (var repository = new CompanyRepository(db.Context))
            {
                repository.UpdateCompanyDetails(company);
            }

            // The connector is built before registration, from what the just-saved company holds.
            var connector = new WebServiceConnector(apiKey: company.GetAPIKey(), companyGuid: company.CompanyGuid, dbConnectionString: db.FilePath);
            string apiKey;
            Assert.True(connector.PostCompanyDetails(company, out apiKey));
            Assert.False(string.IsNullOrEmpty(apiKey));
            return connector;
        }

        private static int NetworkErrors(TempDatabase db)
        {
            // A second connection goes straight to the file, so the count reads what the connector
            // logged without going through EMDataContext.
            using (var connection = new SQLite.SQLiteConnection(db.FilePath))
            {
                return connection.ExecuteScalar<int>("SELECT COUNT(*) FROM ApplicationLog WHERE Type = ?", "NetworkError");
            }
        }

        [Fact]
        public void Registration_StoresTheKey_AndAConnectorBuiltFromTheDatabaseIsAuthenticated()
        {
            using (StartService())
            using (var db = new TempDatabase())
            {
                CompanyDetails company;
                Register(db, out company);
                // After registration, the key is found in the COMPANY_API_KEY setting.
                Assert.False(string.IsNullOrEmpty(db.Context.GetSettingValue("COMPANY_API_KEY")));

                var equipment = TempDatabase.NewEquipment(30);
                db.Context.InsertRecord(equipment);
                // The service answers 401 to a wrong key and 404 to an unknown company, so a
                // connector given only the database path has read what it needs from the database.
                Assert.True(new WebServiceConnector(db.FilePath).PostEquipmentDetails(equipment));
            }
        }

        [Fact]
        public void PutCompanyDetails_UpdatesARegisteredCompany()
        {
            using (StartService())
            using (var db = new TempDatabase())
            {
                CompanyDetails company;
                var connector = Register(db, out company);

                company.Name = "Southfield Garage Services";
                Assert.True(connector.PutCompanyDetails(company));
            }
        }

        [Fact]
        public void PostEquipmentDetails_StampsBackedUpAt_AndGoesOnAsPutOnConflict()
        {
            using (StartService())
            using (var db = new TempDatabase())
            {
                CompanyDetails company;
                var connector = Register(db, out company);
                var equipment = TempDatabase.NewEquipment(30);
                db.Context.InsertRecord(equipment);

                Assert.True(connector.PostEquipmentDetails(equipment));
                // A backup that went through stamps BackedUpAt on the item's stored row.
                Assert.NotNull(db.Context.GetEquipment().Single().BackedUpAt);

                // The second POST meets the 409, which is logged, and the PUT goes through
                Assert.True(connector.PostEquipmentDetails(equipment));
                // Exactly one error is logged, so the first POST and the PUT logged nothing.
                Assert.Equal(1, NetworkErrors(db));
            }
        }

        [Fact]
        public void PostEquipmentDetails_WithoutApiKey_SendsNothing()
        {
            using (StartService())
            using (var db = new TempDatabase())
            {
                var equipment = TempDatabase.NewEquipment(30);
                db.Context.InsertRecord(equipment);

                // With no key stored, the connector gives false without logging a NetworkError row
                // and leaves BackedUpAt unset.
                Assert.False(new WebServiceConnector(db.FilePath).PostEquipmentDetails(equipment));
                Assert.Equal(0, NetworkErrors(db));
                Assert.Null(db.Context.GetEquipment().Single().BackedUpAt);
            }
        }

        [Fact]
        public void Feedback_AndNotificationOfAStoredItem_GoThrough_NotificationOfAnUnknownItemDoesNot()
        {
            using (StartService())
            using (var db = new TempDatabase())
            {
                CompanyDetails company;
                var connector = Register(db, out company);
                Assert.True(connector.PostUserFeedback(new UserFeedback { CompanyGuid = company.CompanyGuid, Content = "Works well" }));

                var equipment = TempDatabase.NewEquipment(0);
                db.Context.InsertRecord(equipment);
                connector.PostEquipmentDetails(equipment);
                Assert.True(connector.PostEquipmentNotification(equipment));
                // This is a new item that was never posted, so its notification fails.
                Assert.False(connector.PostEquipmentNotification(TempDatabase.NewEquipment(0)));
            }
        }

        [Fact]
        public void NoServiceListening_GivesFalse_AndLogsANetworkError()
        {
            using (var db = new TempDatabase())
            {
                // No service is started here, so nothing listens on the configured URL.
                var connector = new WebServiceConnector(apiKey: "key", companyGuid: "company", dbConnectionString: db.FilePath);

                Assert.False(connector.PostUserFeedback(new UserFeedback { CompanyGuid = "company", Content = "Works well" }));
                // The failed connection is logged once.
                Assert.Equal(1, NetworkErrors(db));
            }
        }
    }
}
