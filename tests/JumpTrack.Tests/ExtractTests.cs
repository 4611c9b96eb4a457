/*
 * xUnit tests that run the extract service in-process and check what it leaves in the database and
 * on the JumpTrack server. Each test starts from TestDb.Reset and creates orders with
 * TestDb.Order. It takes a TestDb.Mark, runs one pass, then polls with TestDb.WaitFor until the
 * expected log rows or JumpTrackID values appear. The one ExtractService instance is shared by
 * every test, including UpdateTests. SetPassword changes a private static field, so each test that
 * changes it restores it in a finally block.
 */
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using JumpTrack.Core;
using JumpTrackExtract;
using Xunit;

namespace JumpTrack.Tests
{
    /// <summary>The extract service behind its licence check: OnStart once, then passes on demand.</summary>
    internal class ExtractService : JumpTrackSendManifest
    {
        /// <summary>
        /// Set only by Started and never cleared, so OnStart runs once per test run.
        /// </summary>
        private static ExtractService started;

        internal static ExtractService Started
        {
            get
            {
                // There is no lock here; this relies on the assembly-wide
                // DisableTestParallelization in TestDb.cs, so two tests never race to start the
                // service.
                if (started == null)
                {
                    started = new ExtractService();
                    started.OnStart(new string[0]);
                }
                return started;
            }
        }

        internal void Pass()
        {
            // Calls the inherited pass method directly, so each test chooses when a pass happens.
            RetrievePriviLixOrders();
        }

        internal static void SetPassword(string password)
        {
            // JTPasswd is static, so the new value holds for every instance and later tests until
            // it is set back. If the field is renamed, GetField returns null and SetValue throws
            // NullReferenceException.
            typeof(JumpTrackSendManifest).GetField("JTPasswd", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, password);
        }
    }

    public class ExtractTests
    {
        public ExtractTests()
        {
            // xUnit builds a new ExtractTests per test, so every test starts with empty order,
            // line and attachment tables.
            TestDb.Reset();
        }

        private static bool Sent(string soNumber)
        {
            // An order counts as sent once its JumpTrackID is filled in.
            return TestDb.Count("SELECT count(*) FROM SalesOrders WHERE SONumber = @p0 AND JumpTrackID IS NOT NULL", soNumber) == 1;
        }

        [Fact]
        public void PassSendsReadyOrdersAsManifestsAndRecordsThemAsSent()
        {
            // Lines are item and quantity pairs, here PAPER 3, PRINTER 1 and TONER 2. The delivery
            // id E101.1 is returned.
            string first = TestDb.Order("E101", Configs.EAReadyForDelivery, "PAPER", 3, "PRINTER", 1, "TONER", 2);
            string second = TestDb.Order("E102", Configs.EAReadyForDelivery, "STAPLES", 5);
            string other = TestDb.Order("E103", "OPEN", "PAPER", 1);
            // Taken after the inserts and before the pass, so LogSince and ApiLogSince see only
            // rows the pass writes.
            int[] mark = TestDb.Mark();

            ExtractService.Started.Pass();
            // E103 has status OPEN, so only the two ready orders are expected to be logged as Info
            // and sent.
            TestDb.WaitFor(() => TestDb.LogSince(mark, "Info").Rows.Count == 2 && Sent("E101") && Sent("E102"));

            string manifest = TestDb.StoredDelivery(first);
            // Each fragment follows from TestDb.Order. ShipMethod TRUCK7 and BranchNumber BR2 are
            // fixed, 'C' plus E101 gives CE101, and SN plus the item gives SNTONER.
            foreach (string part in new[] { "<id>TRUCK7</id>", "<distribution-name>BR2</distribution-name>", "<delivery-date>2026-12-18</delivery-date>",
                "<account>CE101</account>", "<address1>1 Main St</address1>", "<zip>62701</zip>", "<delivery type=\"delivery\">", "<delivery-po>POE101</delivery-po>",
                "<delivery-line qty-target=\"3\">", "<product-no>PRINTER</product-no>", "<license-plate>SNTONER</license-plate>" })
            {
                Assert.Contains(part, manifest);
            }
            // Splitting on the tag gives one more piece than there are matches, so three lines
            // give four pieces.
            Assert.Equal(3, manifest.Split(new[] { "<delivery-line" }, 0).Length - 1);
            Assert.Contains("<product-no>STAPLES</product-no>", TestDb.StoredDelivery(second));
            Assert.Null(TestDb.StoredDelivery(other));
            // Only the two ready orders carry a JumpTrackID; ORDER BY 1 keeps the comparison
            // stable.
            Assert.Equal(new[] { first, second }, TestDb.Query("SELECT JumpTrackID FROM SalesOrders WHERE JumpTrackID IS NOT NULL ORDER BY 1").Rows.Cast<System.Data.DataRow>().Select(r => r[0]));
            // The server answers op="add" only for a delivery id it did not hold, so two adds mean
            // both deliveries were stored as new.
            Assert.Equal(2, TestDb.ApiLogSince(mark).Rows.Cast<System.Data.DataRow>().Count(r => r["ResponseText"].ToString().Contains("op=\"add\"")));

            // An order whose lines can't be gathered (a quantity above 255) is not sent at all.
            TestDb.Order("E104", Configs.EAReadyForDelivery, "PAPER", 300);
            mark = TestDb.Mark();
            ExtractService.Started.Pass();
            // An absent API call can't be polled for, so a fixed one-second sleep gives the pass
            // time before asserting that nothing was logged.
            Thread.Sleep(1000);
            Assert.Empty(TestDb.ApiLogSince(mark).Rows);
            // LogMessage1 is expected to name the order whose lines could not be gathered.
            Assert.Equal("E104", TestDb.LogSince(mark, "Error").Rows[0]["LogMessage1"]);
            Assert.False(Sent("E104"));
        }

        [Fact]
        public void RefusedCredentialsAndIgnoredDeliveriesAreLoggedAndNotRecordedAsSent()
        {
            TestDb.Order("E201", Configs.EAReadyForDelivery, "PAPER", 1);
            int[] mark = TestDb.Mark();
            // With this password the server answers every request with code 401 and success none.
            ExtractService.SetPassword("wrong");
            try
            {
                ExtractService.Started.Pass();
                TestDb.WaitFor(() => TestDb.LogSince(mark, "Error").Rows.Count == 1);
            }
            finally
            {
                // Restores the decrypted configured password even if the wait times out.
                ExtractService.SetPassword(new Crypto.Crypto.SimpleAES().DecryptString(Configs.JumpTrackPasswd));
            }
            Assert.Contains("Invalid user id or password.", TestDb.LogSince(mark, "Error").Rows[0]["LogMessage2"].ToString());
            Assert.False(Sent("E201"));

            // With the right password restored, E201 is sent and the server stores E201.1.
            ExtractService.Started.Pass();
            TestDb.WaitFor(() => Sent("E201"));
            // Clearing JumpTrackID makes E201 eligible again. The server already holds E201.1 and
            // answers op="ignore", which the pass must log as an error without recording it as
            // sent.
            TestDb.Exec("UPDATE SalesOrders SET JumpTrackID = NULL");
            mark = TestDb.Mark();
            ExtractService.Started.Pass();
            TestDb.WaitFor(() => TestDb.LogSince(mark, "Error").Rows.Count == 1);
            Assert.StartsWith("Unable to send order E201 to JumpTrack.", TestDb.LogSince(mark, "Error").Rows[0]["LogMessage2"].ToString());
            Assert.False(Sent("E201"));
        }

        [Fact]
        public async Task LicenceAndSettingsChecksFailAndLogWhy()
        {
            int[] mark = TestDb.Mark();
            // The test configuration's dealer number is expected to fail, writing an Error row
            // whose LogEvent is Check License.
            Assert.False(await new TelveNo.CheckLicense(Configs.DealerNumber).ValidateLicenseAPIAsync());
            Assert.Equal("Check License", TestDb.LogSince(mark, "Error").Rows[0]["LogEvent"]);

            // The finally restores the setting, so the last Validate call and later tests see the
            // real value.
            string config = Configs.DefaultSOConfig;
            Configs.DefaultSOConfig = "No such configuration";
            try
            {
                Assert.False(Configs.Validate());
            }
            finally
            {
                Configs.DefaultSOConfig = config;
            }
            string folder = TestDb.AttachmentFolder();
            // Validate reads the attachment folder from this CoRegValues row, so pointing it at a
            // missing folder must make Validate fail.
            TestDb.Exec("UPDATE CoRegValues SET Value = @p0 WHERE Name = 'DBFilesLocationPath'", "/no/such/folder/");
            try
            {
                Assert.False(Configs.Validate());
            }
            finally
            {
                TestDb.Exec("UPDATE CoRegValues SET Value = @p0 WHERE Name = 'DBFilesLocationPath'", folder);
            }
            // Skip(1) drops the Check License row. The two Validate failures must follow it in
            // this order.
            Assert.Equal(new[] { "Invalid sales order configurations", "Unable to connect to file attachment directory" },
                TestDb.LogSince(mark, "Error").Rows.Cast<System.Data.DataRow>().Skip(1).Select(r => r["LogMessage2"]));
            // Passing again shows both settings were put back.
            Assert.True(Configs.Validate());
        }
    }
}
