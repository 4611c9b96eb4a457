/*
 * Runs as a Windows service that repeatedly pulls delivery results for pending sales orders from a
 * remote XML endpoint and stores them. Each worker pass validates the license, reads the orders
 * whose status is ready, partial or refused, and posts one stop-notification request per order
 * through one static HttpClient. Each response's delivery stops become signature and driver-photo
 * files, stop-log rows for each delivery line, and order attachments. The call is then logged and
 * an update procedure applies the batch. All database calls share the static cn connection, which
 * DoWork opens and OnStop closes, and OnStart must set BaseAddress before any request URI is
 * built.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.ServiceProcess;
using System.Text;
using System.Threading;
using System.Data.SqlTypes;
using JumpTrack.Core;
using TelveNo;
using Crypto.Crypto;
using System.Net.Http;
using System.Xml.Serialization;
using System.Xml;
using System.IO;
using System.Net;
using System.Xml.Linq;
using System.Linq;
using System.Xml.XPath;
using System.Net.Http.Headers;
using cn = JumpTrack.Core.Database;

namespace JumpTrackUpdate
{
    public class JumpTrackUpdateStatus : ServiceBase
    {
        static Crypto.Crypto.SimpleAES crypto = new Crypto.Crypto.SimpleAES();
        internal const string Version = "1.1.0";
        internal static string ApplicationPath;
        private BackgroundWorker _BackgroundWorker;
        /// <summary>
        /// One client for the whole process, shared by every order's request; its BaseAddress is
        /// read when each request URI is built.
        /// </summary>
        private static System.Net.Http.HttpClient _JumpTrackClient = new System.Net.Http.HttpClient();
        private static string JTUserID = Configs.JumpTrackUserID;
        /// <summary>
        /// Decrypted once, when the type is first used; the plain value goes only into the request
        /// URI and is masked in the URI that is logged.
        /// </summary>
        private static string JTPasswd = crypto.DecryptString(Configs.JumpTrackPasswd);
        private int sleepInterval;
        private IContainer components;
        /// <summary>
        /// Maps fixed keys to configured order status values; the four instance fields below read
        /// it by key, and the values are passed as stored-procedure parameters, both to select
        /// orders and to apply updates.
        /// </summary>
        private static Dictionary<string, string> statusMap = new Dictionary<string, string>()
        {
            { "ReadyForDelivery", Configs.EAReadyForDelivery },
            { "PartialDelivery", Configs.EAPartialDelivery },
            { "RefusedDelivery", Configs.EARefusedDelivery },
            { "DeliveryCompleted", Configs.EADeliveryCompleted },
        };
        private string eaReadyStatus = statusMap["ReadyForDelivery"];
        private string eaPartialStatus = statusMap["PartialDelivery"];
        private string eaRefusedStatus = statusMap["RefusedDelivery"];
        private string eaCompletedStatus = statusMap["DeliveryCompleted"];

        public JumpTrackUpdateStatus()
        {
            InitializeComponent();
            // Replaces the placeholder name that InitializeComponent sets, so this line must come
            // after that call.
            this.ServiceName = Settings.Default.ServiceName;
            CanStop = true;
            AutoLog = true;
            this._BackgroundWorker = new BackgroundWorker();
            this._BackgroundWorker.WorkerSupportsCancellation = true;
            this._BackgroundWorker.DoWork += new DoWorkEventHandler(this.DoWork);
        }

        /// <summary>
        /// BaseAddress is set before the worker starts, and once per process: HttpClient accepts
        /// it only before its first request.
        /// </summary>
        protected override void OnStart(string[] args)
        {
            base.OnStart(args);
            if (_JumpTrackClient.BaseAddress == null)
                _JumpTrackClient.BaseAddress = new Uri(Configs.JumpTrackURL);
            this._BackgroundWorker.RunWorkerAsync();
        }

        protected override void OnStop()
        {
            // Closes the shared connection first; the worker loop only sees CancelAsync at its
            // next CancellationPending check, which can come up to a full sleep interval later.
            cn.CloseConnection();
            _BackgroundWorker.CancelAsync();
            base.OnStop();
        }

        private async void DoWork(object sender, DoWorkEventArgs e)
        {
            // When the connection fails the service stops, and no pass runs.
            if (!cn.InitConnection())
            {
                // Stop runs OnStop, which closes the connection and cancels the worker.
                Stop();
                return;
            }

            // Created once and reused, but each pass revalidates the license through the API.
            CheckLicense licenseCheck = new CheckLicense(Configs.DealerNumber);
            // OnStop's CancelAsync sets CancellationPending, which ends the loop at its next check.
            while (!this._BackgroundWorker.CancellationPending)
            {
                // ServiceSleepInterval is read as minutes, and it is read again on every pass; the
                // default of 30 gives 1,800,000 ms.
                sleepInterval = (int)TimeSpan.FromMinutes(Convert.ToDouble(Settings.Default.ServiceSleepInterval)).TotalMilliseconds;
                // Floor of 15 minutes: a setting of 5 gives 300,000 ms, which is raised to
                // 900,000.
                if (sleepInterval < 900000)
                {
                    sleepInterval = 900000;
                }
                try
                {
                    // An invalid license skips the order pass but not the log trim or the sleep.
                    if (await licenseCheck.ValidateLicenseAPIAsync())
                    {
                        RetrievePriviLixOrders();
                    }
                    else
                    {
                        Log.Error("Update Order", "JumpTrackUpdateStatus.cs", "DoWork", "Invalid License", 0);
                    }
                }
                catch (Exception ex)
                {
                    Log.Error("Update Order", "JumpTrackUpdateStatus.cs", "DoWork-Update", ex.Message, 0);
                    // After an exception this sleep is followed by the one below, so the next pass
                    // starts two intervals later (60 minutes with the default setting).
                    Thread.Sleep(sleepInterval);
                }

                // ExecuteProc logs a failed trim itself; what escapes it (a failure while logging)
                // must not end the service.
                try
                {
                    TrimLogs();
                }
                catch { }
                Thread.Sleep(sleepInterval);
            }
        }

        protected void RetrievePriviLixOrders()
        {
            GetOrdersSentToJumpTrack(this.eaReadyStatus, this.eaPartialStatus, this.eaRefusedStatus);
        }

        /// <summary>
        /// Reads the pending orders with the three status values and handles the rows in order; an
        /// empty result does nothing.
        /// </summary>
        private void GetOrdersSentToJumpTrack(string eaReadyStatus, string eaPartialStatus, string eaRefusedStatus)
        {
            // Holds the parameters and the 120-second timeout that are handed to the cn helper;
            // the cn helper runs the procedure.
            SqlCommand param = new SqlCommand();
            param.CommandTimeout = 120;
            cn.ProcCommand.AddParam("@ReadyStatus", eaReadyStatus, ParameterDirection.Input, param);
            cn.ProcCommand.AddParam("@PartialStatus", eaPartialStatus, ParameterDirection.Input, param);
            cn.ProcCommand.AddParam("@RefusedStatus", eaRefusedStatus, ParameterDirection.Input, param);
            DataTable dtOrders = cn.GetProcDataSet("_jumpTrack.cuJumpTrack_GetSalesOrdersSentToJumpTrack", param);

            DataRow row = null;
            for (int i = 0; i < dtOrders.Rows.Count; i++)
            {
                row = dtOrders.Rows[i];
                // GetSalesOrdersFromJumpTrack is async void, so this call returns at its first
                // incomplete await and the loop moves on. Requests for several rows can then be in
                // flight together, and each one's failures are handled inside that method.
                GetSalesOrdersFromJumpTrack(row);
            }
        }

        /// <summary>
        /// Posts the stop-notification request for one order row and turns the response into files,
        /// log rows and attachments. Any exception ends the work on this order and is logged with
        /// the request XML; the success API log and UpdateEAOrder are then skipped. Other rows are
        /// not affected.
        /// </summary>
        private async void GetSalesOrdersFromJumpTrack(DataRow row)
        {
            JumpTrackUpdate.Models.requestReport order = GatherOrderData(row);
            int logHeaderKey = 0;
            // Twelve digits, from a two-digit year down to seconds; every stop-log row for this
            // order carries it and it is passed to the update procedure. Calls made in the same
            // second get the same ID.
            long batchID = Convert.ToInt64(DateTime.Now.ToString("yyMMddHHmmss"));
            string detailDescr = string.Empty;
            string sWhere = string.Empty;

            string xmlOutput = string.Empty;
            // Prefixes the BaseAddress set in OnStart; logURI is the same address with the
            // password masked, and only logURI is written to the logs.
            string URI = _JumpTrackClient.BaseAddress + "?userid=" + JTUserID + "&passwd=" + JTPasswd;
            string logURI = _JumpTrackClient.BaseAddress + "?userid=" + JTUserID + "&passwd=********";

            try
            {
                JumpTrackUpdate.Models.request requestMessage = new JumpTrackUpdate.Models.request();
                requestMessage.report = order;

                XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
                // An empty prefix and namespace stop the serializer from adding the default xsi
                // and xsd namespace declarations to the root element.
                ns.Add("", "");
                var settings = new XmlWriterSettings()
                {
                    Indent = true,
                    OmitXmlDeclaration = false,
                    Encoding = Encoding.UTF8
                };

                // Serializes through a navigator on an empty XmlDocument so the result is
                // available as OuterXml, which is sent and is also appended to every error
                // message.
                XmlDocument xmlDoc = new XmlDocument();
                XPathNavigator nav = xmlDoc.CreateNavigator();
                if (nav != null)
                {
                    using (XmlWriter writer = XmlWriter.Create(nav.AppendChild(), settings))
                    {
                        XmlSerializer serializer = new XmlSerializer(requestMessage.GetType());
                        serializer.Serialize(writer, requestMessage, ns);
                    }
                }

                xmlOutput = xmlDoc.OuterXml;

                var content = new StringContent(xmlOutput, Encoding.UTF8, "application/xml");
                EAAttachments attachments = new EAAttachments();

                HttpRequestMessage requestJT = new HttpRequestMessage(HttpMethod.Post, new Uri(URI))
                {
                    Content = content
                };

                var jtClientResponse = await _JumpTrackClient.SendAsync(requestJT);

                string jtClientResult = await jtClientResponse.Content.ReadAsStringAsync();

                //Endpoint response return and parse
                XElement xdoc = XElement.Parse(jtClientResult);
                // The status code for the API log is the one of this response.
                HttpStatusCode statusCode = jtClientResponse.StatusCode;

                //Check if response results returned a report with a delivery-stop line - indicating that the deliver was successful at the least some of what was ordered
                var reportResults = xdoc.Elements("results").Elements("report").Elements("stop-notification").Elements("delivery-stop");

                // Elements chains yield empty sequences for missing nodes, so a response without
                // any delivery-stop goes straight to logging and UpdateEAOrder.
                if (reportResults.Any())
                {
                    // Element returns the first match at each level; this path is only taken after
                    // the check above found delivery-stop elements.
                    var stopResults = xdoc.Element("results").Element("report").Element("stop-notification").Elements("delivery-stop");

                    foreach (var stop in stopResults)
                    {
                        // A stop without signature, name or date throws NullReferenceException,
                        // which the outer catch logs, ending this order's processing.
                        string signedBy = stop.Element("signature").Element("name").Value;
                        string signedDate = stop.Element("signature").Element("date").Value;

                        // Every delivery in the stop is handled inside this loop, once per
                        // signature image.
                        foreach (var signature in stop.Element("signature").Elements("image"))
                        {
                            string imageUrl = signature.Element("url").Value;
                            string signatureImageBase64String = signature.Element("base64").Value;
                            string signatureImageFormat = signature.Element("base64").Attribute("format").Value;
                            string attachmentPath = attachments.GetFilePath();

                            foreach (var delivery in stop.Elements("delivery"))
                            {
                                string orderNumber = delivery.Element("id").Value;
                                string poNumber = delivery.Element("delivery-po").Value;
                                string status = delivery.Element("status").Value;
                                string deliveryNote = delivery.Element("driver-note") == null ? "" : delivery.Element("driver-note").Value;

                                // Dots become s: order 1234.01 with format png gives file
                                // 1234s01.png, content type image/png and a description starting
                                // "1234.01: Signed by".
                                string signatureFileName = orderNumber.Replace(".", "s");
                                string signatureExt = "." + signatureImageFormat;
                                string signatureDescription = orderNumber + ": Signed by " + signedBy + " on " + signedDate;

                                string signatureFile = signatureFileName + signatureExt;
                                string filePath = Path.Combine(attachmentPath, signatureFile);
                                string signatureContentType = "image" + signatureExt.Replace(".", "/");
                               
                                // Malformed base64 throws FormatException, which ends this order
                                // through the outer catch.
                                byte[] signatureBytes = Convert.FromBase64String(signatureImageBase64String);

                                // Throws InvalidDataException for an empty name, a name with any
                                // character invalid in file names, or a name made only of dots;
                                // that ends the order through the outer catch before the file is
                                // written.
                                EnsurePlainFileName(signatureFile);
                                File.WriteAllBytes(attachmentPath + signatureFile, signatureBytes);
                                FileInfo fi = new FileInfo(filePath);
                                // Size of the written file; it is passed to the signature
                                // attachment after the line loop.
                                long size = fi.Length;

                                foreach (var deliveredItem in delivery.Elements("delivery-line"))
                                {
                                    // A missing qty-target or qty-final attribute, non-integer
                                    // text in either one, or a missing product-no throws and ends
                                    // the order through the outer catch. license-plate and
                                    // partial-reason are optional and become empty strings.
                                    int qtyTarget = int.Parse(deliveredItem.Attribute("qty-target").Value);
                                    int qtyDelivered = int.Parse(deliveredItem.Attribute("qty-final").Value);
                                    string item = deliveredItem.Element("product-no").Value;
                                    string serialNumber = deliveredItem.Element("license-plate") == null ? "" : deliveredItem.Element("license-plate").Value;
                                    string partialReason = deliveredItem.Element("partial-reason") == null ? "" : deliveredItem.Element("partial-reason").Value;

                                    // With N photos, each line writes N log rows, one per photo
                                    // URL. Each photo is written and attached once, with the
                                    // delivery's first line.
                                    bool firstLine = deliveredItem == delivery.Element("delivery-line");
                                    if (delivery.Elements("driver-photo").Any())
                                    {
                                        foreach (var photo in delivery.Elements("driver-photo"))
                                        {
                                            string driverPhotoUrl = photo.Element("url").Value;
                                            string driverPhotoBase64String = photo.Element("base64").Value;
                                            string driverPhotoImageFormat = photo.Element("base64").Attribute("format").Value;

                                            // The d replacement keeps the photo name apart from
                                            // the signature name for the same order: 1234.01 gives
                                            // 1234d01.
                                            string driverFileName = orderNumber.Replace(".", "d");
                                            string driverExt = "." + driverPhotoImageFormat;
                                            string driverDescription = orderNumber + ": Driver photo";

                                            string driverFile = driverFileName + driverExt;
                                            string driverFilePath = Path.Combine(attachmentPath, driverFile);
                                            string driverContentType = "image" + driverExt.Replace(".", "/");

                                            byte[] driverBytes = Convert.FromBase64String(driverPhotoBase64String);

                                            EnsurePlainFileName(driverFile);
                                            long _size = 0;
                                            // On later lines the file is not rewritten and _size
                                            // stays 0, but no attachment is made on those lines
                                            // either, so a size of 0 is never sent.
                                            if (firstLine)
                                            {
                                                File.WriteAllBytes(attachmentPath + driverFile, driverBytes);
                                                FileInfo _fi = new FileInfo(driverFilePath);
                                                _size = _fi.Length;
                                            }

                                            //Update the log with a row per line served
                                            CreateStopLogEntry(batchID, signedBy, signedDate, imageUrl, orderNumber, poNumber, status, deliveryNote
                                            , driverPhotoUrl, qtyTarget, qtyDelivered, item, serialNumber, partialReason);

                                            //Attach the driver photo to the order
                                            if (firstLine)
                                            {
                                                try
                                                {
                                                    attachments.CreateFileAttachment(driverContentType, driverFileName, driverExt, driverDescription,
                                                        "Sales Orders", orderNumber, attachmentPath, _size, Configs.EAUserID);
                                                }
                                                catch (Exception ex)
                                                {
                                                    //Log this error too - don't want to stop bc of a driver photo attachment error
                                                    sWhere = orderNumber;
                                                    detailDescr = "Error attaching driver photo " + driverFile + " from JumpTrack: " + ex.Message;
                                                    detailDescr = detailDescr + "-" + xmlOutput;
                                                    Log.Error("Update Order", "JumpTrackUpdateStatus.cs", sWhere, detailDescr, 0);
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        string driverPhotoUrl = "";

                                        //Update the log with a row per line served
                                        CreateStopLogEntry(batchID, signedBy, signedDate, imageUrl, orderNumber, poNumber, status, deliveryNote, driverPhotoUrl,
                                            qtyTarget, qtyDelivered, item, serialNumber, partialReason);
                                    }
                                }

                                //Insert 2 attachments for priviLix - Signature file
                                try
                                {
                                    // Runs once per delivery, after all of its lines; a failure is
                                    // logged and the loop moves on to the next delivery.
                                    attachments.CreateFileAttachment(signatureContentType, signatureFileName, signatureExt, signatureDescription,
                                    "Sales Orders", orderNumber, attachmentPath, size, Configs.EAUserID);
                                }
                                catch (Exception ex)
                                {
                                    //Log this error too - don't want to stop bc of a signature attachment error
                                    sWhere = orderNumber;
                                    detailDescr = "Error attaching signature file " + signatureFileName + " from JumpTrack: " + ex.Message;
                                    detailDescr = detailDescr + "-" + xmlOutput;
                                    Log.Error("Update Order", "JumpTrackUpdateStatus.cs", sWhere, detailDescr, 0);
                                }
                            }
                        }
                    }
                }

                //Write the Log entry
                detailDescr = "Order Update Received from JumpTrack.";
                // Logged once all stops are processed, with the masked URI, the status code name
                // (for example OK), the request XML and the raw response.
                logHeaderKey = Log.API("JumpTrackSendManifest", logURI, "POST", statusCode.ToString(), detailDescr, xmlOutput, jtClientResult, string.Empty);

                // Sends the Version constant as @JTVersion, together with the batch ID that tagged
                // this order's stop-log rows.
                UpdateEAOrder(batchID, Version);
            }
            catch (WebException ex)
            {
                // Reads the error body, when the exception carries a response, so it can be
                // appended to the logged message.
                var resp = ex.Response == null ? string.Empty : new StreamReader(ex.Response.GetResponseStream()).ReadToEnd();
                ex.Response?.Close();
                sWhere = order.number;
                detailDescr = "Error retrieving deliveries from JumpTrack.  Message: " + ex.Message;
                detailDescr = detailDescr + "-" + resp;
                detailDescr = detailDescr + "-" + xmlOutput;
                // The API log row gets an empty status code; the key it returns links the error
                // row below to it.
                logHeaderKey = Log.API("JumpTrackSendManifest", logURI, "POST", string.Empty, detailDescr, xmlOutput, string.Empty, string.Empty);

                Log.Error("Update Order", "JumpTrackUpdateStatus.cs", sWhere, detailDescr, logHeaderKey);
            }
            catch (Exception ex)
            {
                // Same logging as the handler above, but without a response body.
                sWhere = order.number;
                detailDescr = "Error retrieving deliveries from JumpTrack.  Message: " + ex.Message;
                detailDescr = detailDescr + "-" + xmlOutput;
                logHeaderKey = Log.API("JumpTrackSendManifest", logURI, "POST", string.Empty, detailDescr, xmlOutput, string.Empty, string.Empty);

                Log.Error("Update Order", "JumpTrackUpdateStatus.cs", sWhere, detailDescr, logHeaderKey);
            }
        }

        /// <summary>
        /// Rejects names that cannot be a plain file in the attachment folder: empty names, names
        /// with characters such as a slash, or names made only of dots such as "..".
        /// </summary>
        private static void EnsurePlainFileName(string fileName)
        {
            if (string.IsNullOrEmpty(fileName) || fileName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || fileName.Trim('.').Length == 0)
            {
                throw new InvalidDataException("Invalid attachment file name: " + fileName);
            }
        }

        /// <summary>
        /// Builds the request body for one order row, taking the number from the ID column and the
        /// stop-notification options from configuration. If reading them fails, the error is logged
        /// and the partly filled object is still returned; if stopnotification was never set, the
        /// serializer leaves that element out.
        /// </summary>
        private JumpTrackUpdate.Models.requestReport GatherOrderData(DataRow row)
        {
            JumpTrackUpdate.Models.requestReport oOrder = new JumpTrackUpdate.Models.requestReport();
            JumpTrackUpdate.Models.requestReportStopnotification oStopNotification = new JumpTrackUpdate.Models.requestReportStopnotification();

            string detailDescr = string.Empty;
            string sWhere = string.Empty;

            try
            {
                oOrder.number = row["ID"].ToString();
                // Convert.ToBoolean accepts only true or false text, in any case, and
                // Convert.ToByte accepts only 0 to 255; any other value lands in the catch.
                oStopNotification.encodeimage = Convert.ToBoolean(Configs.APIEncodeImage);
                oStopNotification.max = Convert.ToByte(Configs.APIMax);
                oOrder.stopnotification = oStopNotification;

            }
            catch
            {
                sWhere = oOrder.number;
                detailDescr = "Error gathering order header data";
                Log.Error("Update Order", "JumpTrackUpdateStatus.cs", sWhere, detailDescr, 0);
            }

            return oOrder;
        }

        /// <summary>
        /// Inserts one stop-log row per call; the numbers are the declared sizes of the string
        /// parameters, and the batch ID ties together the rows from one order's response.
        /// </summary>
        private void CreateStopLogEntry(long batchID, string signedBy, string signedDate, string imageUrl, string orderNumber, string poNumber,
            string status, string deliveryNote, string driverPhotoUrl, int qtyTarget, int qtyDelivered, string item, string serialNumber, string partialReason)
        {
            SqlCommand param = new SqlCommand();
            param.CommandTimeout = 120;
            cn.ProcCommand.AddParam("@BatchID", batchID, ParameterDirection.Input, param);
            cn.ProcCommand.AddParam("@SignedBy", signedBy, ParameterDirection.Input, 100, param);
            cn.ProcCommand.AddParam("@SignedDate", signedDate, ParameterDirection.Input, 100, param);
            cn.ProcCommand.AddParam("@ImageUrl", imageUrl, ParameterDirection.Input, 3000, param);
            cn.ProcCommand.AddParam("@OrderNumber", orderNumber, ParameterDirection.Input, 100, param);
            cn.ProcCommand.AddParam("@PONumber", poNumber, ParameterDirection.Input, 3000, param);
            cn.ProcCommand.AddParam("@Status", status, ParameterDirection.Input, 100, param);
            cn.ProcCommand.AddParam("@Note", deliveryNote, ParameterDirection.Input, 3000, param);
            cn.ProcCommand.AddParam("@DriverPhotoUrl", driverPhotoUrl, ParameterDirection.Input, 3000, param);
            cn.ProcCommand.AddParam("@QtyTarget", qtyTarget, ParameterDirection.Input, param);
            cn.ProcCommand.AddParam("@QtyDelivered", qtyDelivered, ParameterDirection.Input, param);
            cn.ProcCommand.AddParam("@Item", item, ParameterDirection.Input, 100, param);
            cn.ProcCommand.AddParam("@SerialNumber", serialNumber, ParameterDirection.Input, 3000, param);
            cn.ProcCommand.AddParam("@PartialReason", partialReason, ParameterDirection.Input, 3000, param);
            cn.ExecuteProc("_jumpTrack.cujumpTrackInsertStopResponseLog", param);

        }

        /// <summary>
        /// Passes the partial, refused and completed statuses, whereas the order query used ready,
        /// partial and refused.
        /// </summary>
        private void UpdateEAOrder(long batchID, string JTVersion)
        {
            SqlCommand param = new SqlCommand();
            param.CommandTimeout = 120;
            cn.ProcCommand.AddParam("BatchID", batchID, ParameterDirection.Input, param);
            cn.ProcCommand.AddParam("@PartialStatus", this.eaPartialStatus, ParameterDirection.Input, param);
            cn.ProcCommand.AddParam("@RefusedStatus", this.eaRefusedStatus, ParameterDirection.Input, param);
            cn.ProcCommand.AddParam("@CompletedStatus", this.eaCompletedStatus, ParameterDirection.Input, param);
            cn.ProcCommand.AddParam("@JTVersion", JTVersion, ParameterDirection.Input, param);
            cn.ExecuteProc("_jumpTrack.cujumpTrack_UpdateOrders", param);
        }

        /// <summary>
        /// Runs the trim procedure with no parameters; DoWork calls it after every pass, whether or
        /// not the order pass succeeded.
        /// </summary>
        protected void TrimLogs()
        {
            SqlCommand param = new SqlCommand();
            cn.ExecuteProc("_jumpTrack.TrimLogs", param);
        }

        /// <summary>
        /// Disposes the designer container that InitializeComponent creates.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }


        /// <summary>
        /// Sets a placeholder ServiceName, which the constructor then replaces with the configured
        /// one.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            this.ServiceName = "Service1";
        }


    }
}
