/*
 * xUnit tests for the update service, which reads stop reports from the JumpTrack server and is
 * expected to set order statuses, save signatures and photos as attachment files and log each
 * delivered line. Each test resets the database and sends its orders through the extract service
 * so the server holds their deliveries. It posts finished stops with TestDb.DriverStop, runs one
 * update pass and polls for the result. One UpdateService instance, started once, is shared by all
 * tests. SetPassword changes a private static field and is restored in a finally block.
 */
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using JumpTrack.Core;
using JumpTrackUpdate;
using Newtonsoft.Json.Linq;
using Xunit;

namespace JumpTrack.Tests
{
    /// <summary>The update service behind its licence check: OnStart once, then passes on demand.</summary>
    internal class UpdateService : JumpTrackUpdateStatus
    {
        /// <summary>
        /// Set only by Started and never cleared, so OnStart and its licence wait happen once per
        /// run.
        /// </summary>
        private static UpdateService started;

        internal static UpdateService Started
        {
            get
            {
                if (started == null)
                {
                    // The worker that OnStart begins opens a new shared connection first; passes wait
                    // until its licence check has refused, as they would in the service.
                    int[] mark = TestDb.Mark();
                    started = new UpdateService();
                    started.OnStart(new string[0]);
                    // Polls up to a minute for the Invalid License row. mark restricts the search
                    // to rows written after this start.
                    TestDb.WaitFor(() => TestDb.LogSince(mark, "Error").Rows.Cast<DataRow>().Any(r => r["LogMessage2"].Equals("Invalid License")));
                }
                return started;
            }
        }

        internal void Pass()
        {
            // Runs one pass on demand through the inherited method.
            RetrievePriviLixOrders();
        }

        internal static void SetPassword(string password)
        {
            // Static field: the change holds for later tests until it is set back.
            typeof(JumpTrackUpdateStatus).GetField("JTPasswd", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, password);
        }
    }

    public class UpdateTests
    {
        public UpdateTests()
        {
            // Each test gets a fresh instance and so starts with empty order and attachment
            // tables.
            TestDb.Reset();
        }

        /// <summary>Sends this test's ready orders through the extract service, as the two services run together.</summary>
        private static void SendOrders()
        {
            // Reuses the shared extract service, starting it first if no earlier test has.
            ExtractService.Started.Pass();
            // Waits until every order has a JumpTrackID, so all of a test's orders must be ready
            // for delivery or this times out.
            TestDb.WaitFor(() => TestDb.Count("SELECT count(*) FROM SalesOrders WHERE JumpTrackID IS NULL") == 0);
        }

        private static string Status(string soNumber)
        {
            // Rows[0] throws if the order does not exist.
            return TestDb.Query("SELECT Status FROM SalesOrders WHERE SONumber = @p0", soNumber).Rows[0][0].ToString();
        }

        private static DataTable Attachments()
        {
            // Only attachments linked to an order are listed, ordered by DBFileID so the list is
            // stable.
            return TestDb.Query("SELECT DBFileID, FileName, LinkID FROM Attachments WHERE LinkID IS NOT NULL ORDER BY DBFileID");
        }

        [Fact]
        public void PassSavesProofOfDeliveryAndSetsStatuses()
        {
            string full = TestDb.Order("U101", Configs.EAReadyForDelivery, "PAPER", 3, "PRINTER", 1);
            string partial = TestDb.Order("U102", Configs.EAReadyForDelivery, "TONER", 4);
            SendOrders();
            // U101 receives everything and a photo. U102 receives 1 of 4 TONER with a reason, so
            // the server reports it as partial.
            TestDb.DriverStop(full, TestDb.Base64("signature U101"), new JObject { ["PAPER"] = 3, ["PRINTER"] = 1 }, TestDb.Base64("photo U101"));
            TestDb.DriverStop(partial, TestDb.Base64("signature U102"), new JObject { ["TONER"] = 1 }, partialReason: "Damaged box");
            // The next attachment id becomes 32768, above what a 16-bit signed integer holds, so
            // the pass must handle such ids.
            TestDb.Exec("SELECT setval(pg_get_serial_sequence('attachments', 'dbfileid'), 32767)");
            int[] mark = TestDb.Mark();

            UpdateService.Started.Pass();
            TestDb.WaitFor(() => Status("U101") == Configs.EADeliveryCompleted && Status("U102") == Configs.EAPartialDelivery);

            DataTable attachments = Attachments();
            // Signatures are named order plus s1 with their png format, photos order plus d1 with
            // jpg. U102 sent no photo.
            Assert.Equal(new[] { "U101:U101d1.jpg", "U101:U101s1.png", "U102:U102s1.png" },
                attachments.Rows.Cast<DataRow>().Select(r => r["LinkID"] + ":" + r["FileName"]).OrderBy(s => s));
            foreach (DataRow row in attachments.Rows)
            {
                string name = row["FileName"].ToString();
                // The saved name is the base name, an underscore, the DBFileID, then _0 and the
                // extension; U101s1.png with id 32768 would be U101s1_32768_0.png.
                string saved = Path.Combine(TestDb.AttachmentFolder(), Path.GetFileNameWithoutExtension(name) + "_" + row["DBFileID"] + "_0" + Path.GetExtension(name));
                // Each file holds the decoded base64, that is, the text given to TestDb.Base64.
                Assert.Equal((name.Contains("d1") ? "photo " : "signature ") + row["LinkID"], File.ReadAllText(saved, Encoding.UTF8));
            }
            // Three files for U101 and U102 together means no extra file was written.
            Assert.Equal(3, TestDb.Files("U10").Length);
            // U102's line shows target 4, delivered 1 and the reason. The full lines end in a
            // space where the reason is empty.
            Assert.Equal(new[] { "U101.1 PAPER 3 3 ", "U101.1 PRINTER 1 1 ", "U102.1 TONER 4 1 Damaged box" },
                TestDb.Query("SELECT OrderNumber || ' ' || Item || ' ' || QtyTarget || ' ' || QtyDelivered || ' ' || PartialReason FROM _jumpTrack.StopResponseLog " +
                    "WHERE OrderNumber IN (@p0, @p1) ORDER BY 1", full, partial).Rows.Cast<DataRow>().Select(r => r[0]));
            // The pass must log two API calls, one of them the report request with max 50 and
            // images encoded, answered with both deliveries.
            TestDb.WaitFor(() => TestDb.ApiLogSince(mark).Rows.Count == 2);
            Assert.Contains(TestDb.ApiLogSince(mark).Rows.Cast<DataRow>(), r => r["Body"].ToString().Contains("<stop-notification encode-image=\"true\" max=\"50\"") &&
                r["ResponseText"].ToString().Contains("<id>U101.1</id>") && r["ResponseText"].ToString().Contains("<id>U102.1</id>"));

            // The server returns each stop only once, so a second pass must change nothing.
            // Statuses, attachments, files and log rows stay at the counts above.
            mark = TestDb.Mark();
            UpdateService.Started.Pass();
            TestDb.WaitFor(() => TestDb.ApiLogSince(mark).Rows.Count == 1);
            Assert.Equal(Configs.EADeliveryCompleted, Status("U101"));
            Assert.Equal(Configs.EAPartialDelivery, Status("U102"));
            Assert.Equal(3, Attachments().Rows.Count);
            Assert.Equal(3, TestDb.Files("U10").Length);
            Assert.Equal(3, TestDb.Count("SELECT count(*) FROM _jumpTrack.StopResponseLog WHERE OrderNumber IN (@p0, @p1)", full, partial));
        }

        [Fact]
        public void StopServingTwoDeliveriesLogsTheLinesOfEach()
        {
            string first = TestDb.Order("U501", Configs.EAReadyForDelivery, "PAPER", 2);
            string second = TestDb.Order("U502", Configs.EAReadyForDelivery, "TONER", 4, "STAPLES", 1);
            SendOrders();
            // One stop under one signature serves both orders. U501 gets its 2 PAPER, and U502
            // gets 1 of 4 TONER plus 1 STAPLES, so U501 is delivered and U502 is partial.
            TestDb.DriverStop(new JArray(first, second), TestDb.Base64("signature U50"), new JObject { ["PAPER"] = 2, ["TONER"] = 1, ["STAPLES"] = 1 });

            UpdateService.Started.Pass();
            TestDb.WaitFor(() => Status("U501") == Configs.EADeliveryCompleted);
            Assert.Equal(Configs.EAPartialDelivery, Status("U502"));
            // This query has no PartialReason column, so there is no trailing space.
            Assert.Equal(new[] { "U501.1 PAPER 2 2", "U502.1 STAPLES 1 1", "U502.1 TONER 4 1" },
                TestDb.Query("SELECT OrderNumber || ' ' || Item || ' ' || QtyTarget || ' ' || QtyDelivered FROM _jumpTrack.StopResponseLog " +
                    "WHERE OrderNumber IN (@p0, @p1) ORDER BY 1", first, second).Rows.Cast<DataRow>().Select(r => r[0]));
            // One shared signature still gives each order its own file.
            Assert.Equal(new[] { "U501:U501s1.png", "U502:U502s1.png" }, Attachments().Rows.Cast<DataRow>().Select(r => r["LinkID"] + ":" + r["FileName"]).OrderBy(s => s));
        }

        [Fact]
        public void StopRefusedOutrightSetsRefusedStatus()
        {
            string refused = TestDb.Order("U201", Configs.EAReadyForDelivery, "PAPER", 2);
            SendOrders();
            // An empty delivered object makes every qty-final 0, which the server reports as
            // refused.
            TestDb.DriverStop(refused, TestDb.Base64("signature U201"), new JObject());

            UpdateService.Started.Pass();
            TestDb.WaitFor(() => Status("U201") == Configs.EARefusedDelivery);
        }

        [Fact]
        public void StopsWithBadImageOrFileNameAreLoggedAndLeaveNoFile()
        {
            string badImage = TestDb.Order("U301", Configs.EAReadyForDelivery, "PAPER", 1);
            // The slash in U302/x is expected to be rejected as an attachment file name.
            string badName = TestDb.Order("U302/x", Configs.EAReadyForDelivery, "PAPER", 1);
            SendOrders();
            // Each entry holds a delivery id, the signature text and the text the Error row must
            // contain. The server stores the signature string unchecked, so "not base64!" reaches
            // the pass as is.
            foreach (string[] stop in new[] { new[] { badImage, "not base64!", "Base-64" }, new[] { badName, TestDb.Base64("signature"), "Invalid attachment file name" } })
            {
                TestDb.DriverStop(stop[0], stop[1], new JObject { ["PAPER"] = 1 });
                // Marked after each post, so each pass is checked for exactly one new Error row.
                int[] mark = TestDb.Mark();
                UpdateService.Started.Pass();
                TestDb.WaitFor(() => TestDb.LogSince(mark, "Error").Rows.Count == 1);
                Assert.Contains(stop[2], TestDb.LogSince(mark, "Error").Rows[0]["LogMessage2"].ToString());
            }
            // Neither order leaves a file or attachment row, and both stay ready for delivery.
            Assert.Empty(TestDb.Files("U30"));
            Assert.Equal(2, TestDb.Count("SELECT count(*) FROM SalesOrders WHERE Status = @p0", Configs.EAReadyForDelivery));
            Assert.Empty(Attachments().Rows);
        }

        [Fact]
        public void RefusedCredentialsAreLoggedAndChangeNoOrder()
        {
            string order = TestDb.Order("U401", Configs.EAReadyForDelivery, "PAPER", 1);
            SendOrders();
            TestDb.DriverStop(order, TestDb.Base64("signature U401"), new JObject { ["PAPER"] = 1 });
            int[] mark = TestDb.Mark();
            // With a wrong password, the server refuses the report with code 401 and marks no stop
            // as reported.
            UpdateService.SetPassword("wrong");
            try
            {
                UpdateService.Started.Pass();
                // Here the refusal is read from the API log rather than the integration log.
                TestDb.WaitFor(() => TestDb.ApiLogSince(mark).Rows.Count == 1);
            }
            finally
            {
                UpdateService.SetPassword(new Crypto.Crypto.SimpleAES().DecryptString(Configs.JumpTrackPasswd));
            }
            Assert.Contains("Invalid user id or password.", TestDb.ApiLogSince(mark).Rows[0]["ResponseText"].ToString());
            Assert.Equal(Configs.EAReadyForDelivery, Status("U401"));
            Assert.Equal(0, TestDb.Count("SELECT count(*) FROM _jumpTrack.StopResponseLog WHERE OrderNumber = @p0", order));

            // The stop was never reported, so the next pass with the right password still receives
            // it.
            UpdateService.Started.Pass();
            TestDb.WaitFor(() => Status("U401") == Configs.EADeliveryCompleted);
        }
    }
}
