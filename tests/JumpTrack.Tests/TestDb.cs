/*
 * Static helpers the tests share for the business database and for the JumpTrack server on port
 * 18080. One SqlConnection is opened from the Configs settings on first use of TestDb and stays
 * open for the whole run. Every statement goes through Command, which binds the values in order as
 * @p0, @p1 and so on. Mark, LogSince and ApiLogSince let a test look only at log rows written
 * after a point, and WaitFor polls for the outcome of a pass. The assembly setting runs tests one
 * at a time, which the shared connection and shared rows rely on.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Crypto.Crypto;
using JumpTrack.Core;
using Newtonsoft.Json.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace JumpTrack.Tests
{
    /// <summary>
    /// The tests' own view of the stand-ins: the business database through the SQL Server stand-in,
    /// with the services' own settings, and the JumpTrack stand-in's driver and delivery calls.
    /// </summary>
    internal static class TestDb
    {
        /// <summary>
        /// If opening fails in this static initializer, the first use of TestDb throws
        /// TypeInitializationException, and every later use fails the same way.
        /// </summary>
        private static readonly SqlConnection Connection = Open();
        internal const string JumpTrack = "http://127.0.0.1:18080/";

        private static SqlConnection Open()
        {
            // MultipleActiveResultSets lets a command run on the one connection while another
            // result set is still open.
            var cn = new SqlConnection("user id=" + Configs.SQLUser + ";password=" + new SimpleAES().DecryptString(Configs.SQLPwd) +
                ";server=" + Configs.SQLServer + ";database=" + Configs.SQLCompany + ";MultipleActiveResultSets=True");
            cn.Open();
            return cn;
        }

        private static SqlCommand Command(string sql, object[] values)
        {
            var cmd = new SqlCommand(sql, Connection);
            for (int i = 0; i < values.Length; i++)
            {
                // A null value becomes DBNull.Value, because a parameter whose value is null
                // counts as not supplied and the command fails.
                cmd.Parameters.AddWithValue("@p" + i, values[i] ?? DBNull.Value);
            }
            return cmd;
        }

        internal static void Exec(string sql, params object[] values)
        {
            Command(sql, values).ExecuteNonQuery();
        }

        internal static DataTable Query(string sql, params object[] values)
        {
            var table = new DataTable();
            new SqlDataAdapter(Command(sql, values)).Fill(table);
            return table;
        }

        internal static int Count(string sql, params object[] values)
        {
            // Reads row 0, column 0; a query with no rows throws IndexOutOfRangeException.
            return Convert.ToInt32(Query(sql, values).Rows[0][0]);
        }

        /// <summary>Removes the orders and attachments of earlier tests, so a pass sees only this test's orders.</summary>
        internal static void Reset()
        {
            // The log tables are kept; tests use Mark to look only at rows added after a point.
            Exec("DELETE FROM SalesOrderLines");
            Exec("DELETE FROM SalesOrders");
            Exec("DELETE FROM Attachments");
        }

        /// <summary>An order with its delivery ID, "SONumber.1", and one line per (item, quantity).</summary>
        internal static string Order(string soNumber, string status, params object[] lines)
        {
            // Every order gets one delivery numbered .1, so E101 gives E101.1.
            string deliveryId = soNumber + ".1";
            // The || operator joins strings, so E101 gets customer CE101 and PO POE101, as
            // ExtractTests expects.
            Exec("INSERT INTO SalesOrders (SONumber, DeliveryID, Status, ShipMethod, BranchNumber, ReqDate, CustomerNumber, CustomerName, " +
                "ShipToAddress1, ShipToCity, ShipToState, ShipToZip, PONumber, DeliveryType) " +
                "VALUES (@p0, @p1, @p2, 'TRUCK7', 'BR2', '2026-12-18', 'C' || @p0, 'Customer ' || @p0, '1 Main St', 'Springfield', 'IL', '62701', 'PO' || @p0, 'delivery')",
                soNumber, deliveryId, status);
            // lines alternates item and quantity, so an odd count makes lines[i + 1] throw. The
            // index i (0, 2, 4) is passed as the second column.
            for (int i = 0; i < lines.Length; i += 2)
            {
                // The last column is SN plus the item, for example SNTONER, which ExtractTests
                // finds as the license plate.
                Exec("INSERT INTO SalesOrderLines VALUES (@p0, @p1, @p2, 'About ' || @p2, 'EA', @p3, 'SN' || @p2)", soNumber, i, lines[i], lines[i + 1]);
            }
            return deliveryId;
        }

        /// <summary>The highest id of the integration log and of the API log, to count what a pass adds.</summary>
        internal static int[] Mark()
        {
            // coalesce turns an empty table's max into 0, so "> 0" then matches every row.
            return new[] { Count("SELECT coalesce(max(LogID), 0) FROM _jumpTrack.IntegrateLog"), Count("SELECT coalesce(max(APILogID), 0) FROM _jumpTrack.APILog") };
        }

        internal static DataTable LogSince(int[] mark, string logType)
        {
            return Query("SELECT * FROM _jumpTrack.IntegrateLog WHERE LogID > @p0 AND LogType = @p1 ORDER BY LogID", mark[0], logType);
        }

        internal static DataTable ApiLogSince(int[] mark)
        {
            return Query("SELECT * FROM _jumpTrack.APILog WHERE APILogID > @p0 ORDER BY APILogID", mark[1]);
        }

        internal static void WaitFor(Func<bool> condition)
        {
            // Up to 300 tries 200 ms apart, about a minute. The condition is checked once more so
            // that the assertion reports the final state.
            for (int i = 0; i < 300 && !condition(); i++)
            {
                Thread.Sleep(200);
            }
            Assert.True(condition(), "timed out");
        }

        /// <summary>The driver's handheld call to the JumpTrack stand-in: a finished stop, for one delivery id or an array of them.</summary>
        internal static void DriverStop(JToken deliveryId, string signature, JObject delivered, string photo = null, string partialReason = null)
        {
            var stop = new JObject { ["delivery"] = deliveryId, ["signedBy"] = "Pat Receiver", ["signature"] = signature, ["format"] = "png", ["delivered"] = delivered };
            if (photo != null)
            {
                stop["photo"] = photo;
                stop["photoFormat"] = "jpg";
            }
            // The server adds a partial-reason only to lines delivered short of their target.
            if (partialReason != null) stop["partialReason"] = partialReason;
            using (var web = new WebClient())
            {
                // The server answers 404 for an unknown delivery id, which WebClient raises as a
                // WebException that fails the calling test.
                web.UploadString(JumpTrack + "driver/stops", stop.ToString());
            }
        }

        internal static string StoredDelivery(string deliveryId)
        {
            try
            {
                using (var web = new WebClient())
                {
                    // Escaping keeps an id such as U302/x.1 one path segment; the server unescapes
                    // it before the lookup.
                    return web.DownloadString(JumpTrack + "deliveries/" + Uri.EscapeDataString(deliveryId));
                }
            }
            catch (WebException)
            {
                // Any WebException, including the 404 for an id the server does not hold, gives
                // null. ExtractTests uses this to show an order was never sent.
                return null;
            }
        }

        internal static string AttachmentFolder()
        {
            // Convert.ToString turns a DBNull value into an empty string.
            return Convert.ToString(Query("SELECT Value FROM CoRegValues WHERE Name = 'DBFilesLocationPath'").Rows[0][0]);
        }

        internal static string[] Files(string prefix)
        {
            // Returns file names only, sorted. Prefix U10 matches the files of U101 and U102
            // alike.
            return Directory.GetFiles(AttachmentFolder(), prefix + "*").Select(Path.GetFileName).OrderBy(f => f).ToArray();
        }

        internal static string Base64(string text)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
        }
    }
}
