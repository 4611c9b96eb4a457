/*
 * Runs as a Windows service whose background loop checks a license on each pass, asks a stored
 * procedure for sales orders in the configured ready status, and sends each order as an XML
 * manifest in an HTTP POST to a configured endpoint. GetSalesOrdersToSend hands each row to
 * SendOrderToJumpTrack. That method gets the manifest tree from GatherOrderData, serializes it,
 * strips empty elements, posts it and sorts the reply into error, ignore or success. Only a full
 * success that is not marked ignore calls UpdateEAOrder to record the order as sent. The
 * HttpClient and credentials are static and shared by all sends. OnStart must give the client its
 * base address before the worker starts, because every request URI is built from it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.ServiceProcess;
using System.Threading;
using System.Linq;
using System.Xml.Linq;
using System.Web;
using System.Net;
using System.Text;
using System.IO;
using System.Net.Http;
using System.Xml.XPath;
using System.Xml;
using System.Xml.Serialization;
using Crypto.Crypto;
using JumpTrack.Core;
using JumpTrackExtract.Models;
using cn = JumpTrack.Core.Database;


namespace JumpTrackExtract
{
    public class JumpTrackSendManifest : ServiceBase
    {
        internal const string Version = "1.1.0";
        /// <summary>
        /// Must stay above JTPasswd: static field initializers run in textual order, so moving it
        /// below would leave it null when JTPasswd is initialized.
        /// </summary>
        private static SimpleAES crypto = new SimpleAES();
        /// <summary>
        /// One client for the whole process; every send reuses it, and its BaseAddress is the root
        /// of each request URI.
        /// </summary>
        private static readonly HttpClient _JumpTrackClient = new HttpClient();
        private static readonly string JTUserID = JumpTrack.Core.Configs.JumpTrackUserID;
        /// <summary>
        /// Decrypted once when the type is initialized, so a change to the configured password
        /// takes effect only after a restart.
        /// </summary>
        private static readonly string JTPasswd = crypto.DecryptString(Configs.JumpTrackPasswd);


        /// <summary>
        /// Set by Program.Main before the service runs, and written into the log by its
        /// unhandled-exception handler.
        /// </summary>
        internal static string ApplicationPath;

        private BackgroundWorker _BackgroundWorker;

        /// <summary>
        /// Milliseconds, recomputed from the setting at the top of every loop pass.
        /// </summary>
        private int sleepInterval;
        /// <summary>
        /// Status value passed to the order query. It is read from statusMap, which as a static
        /// field is initialized before this instance initializer runs.
        /// </summary>
        private string eaStatus = statusMap["ReadyForDelivery"];


        #region Dictionaries

        /// <summary>
        /// Maps fixed keys to values from configuration, read once at type initialization.
        /// </summary>
        private static readonly Dictionary<string, string> statusMap = new Dictionary<string, string>()
        {
              { "ReadyForDelivery", Configs.EAReadyForDelivery}
            , { "DeliveryCompleted" , Configs.EADeliveryCompleted}
            , { "RequestType", Configs.APIXmlRequestType}
            , { "RequestVersion", Configs.APIXmlVersion}

        };

        #endregion

        #region Constructors
        public JumpTrackSendManifest()
        {
            this.InitializeComponent();

            // Assigned after InitializeComponent, which sets a placeholder name, so the configured
            // name is the one kept.
            this.ServiceName = Settings.Default.ServiceName;
            this.CanStop = true;
            this.AutoLog = true;

            this._BackgroundWorker = new BackgroundWorker();
            // Required for OnStop: CancelAsync throws InvalidOperationException when the worker
            // does not support cancellation.
            this._BackgroundWorker.WorkerSupportsCancellation = true;
            this._BackgroundWorker.DoWork += this.DoWork;
        }
        #endregion

        #region Service start/Stop 
        protected override void OnStart(string[] args)
        {
            base.OnStart(args);
            // HttpClient accepts a BaseAddress only before its first request, so it is set once
            // per process, before the worker that sends can start.
            if (_JumpTrackClient.BaseAddress == null)
                _JumpTrackClient.BaseAddress = new Uri(Configs.JumpTrackURL);
            // Starts the send loop on a thread-pool thread so OnStart can return to the service
            // controller.
            this._BackgroundWorker.RunWorkerAsync();
        }

        protected override void OnStop()
        {
            // Only sets CancellationPending. The loop checks it at the start of each pass, so
            // stopping takes effect after the current pass and its sleep.
            this._BackgroundWorker.CancelAsync();
            base.OnStop();
        }
        #endregion

        #region DoWork 
        private async void DoWork(object sender, DoWorkEventArgs e)
        {
            // Created once and reused for the license check on every pass.
            TelveNo.CheckLicense licenseCheck = new TelveNo.CheckLicense(Configs.DealerNumber);


            while (!this._BackgroundWorker.CancellationPending)
            {
                // With the default setting of "30", this gives 30 minutes, that is 1,800,000
                // milliseconds.
                sleepInterval = (int)TimeSpan.FromMinutes(Convert.ToDouble(Settings.Default.ServiceSleepInterval)).TotalMilliseconds;


                try
                {
                    // The license is checked again on every pass. When the check fails, nothing is
                    // fetched and the loop only logs and waits.
                    if (await licenseCheck.ValidateLicenseAPIAsync())
                    {
                        // When the configured defaults are not valid, the pass sends nothing but
                        // still sleeps.
                        if (Configs.validDefaults)
                        {
                            RetrievePriviLixOrders();
                        }
                        Thread.Sleep(sleepInterval);

                    }
                    else
                    {
                        Log.Error("Submit to JumpTrack", "JumpTrackSendManifest.cs", "DoWork", "Invalid License", 0);
                        Thread.Sleep(sleepInterval);
                    }

                }

                catch (Exception ex)
                {
                    // Any exception from the license check or the order fetch is logged here, and
                    // the loop goes on to the next pass.
                    Log.Error("Submit to JumpTrack", "JumpTrackSendManifest.cs", string.Empty, ex.Message, 0);

                }



            }


        }


        #endregion

        #region Retrieve E2 Orders
        protected void RetrievePriviLixOrders()    
        {
            // Queries with the ready status held in eaStatus and with the service version.
            GetSalesOrdersToSend(eaStatus, Version);
        }
        #endregion

        #region Get Sales Orders
        private void GetSalesOrdersToSend(string eaStatus, string Version)
        {
            var sqlCmd = new SqlCommand();
            cn.ProcCommand.AddParam("@ReadyStatus", eaStatus, ParameterDirection.Input, sqlCmd);
            cn.ProcCommand.AddParam("@JTVersion", Version, ParameterDirection.Input, sqlCmd);
            // Each row must carry the header columns GatherOrderData reads, such as SONumber and
            // ID. A missing column makes that order be skipped.
            var dataTbl = cn.GetProcDataSet("_jumpTrack.cuJumpTrack_GetSalesOrdersToSendToJumpTrack", sqlCmd);
            DataRow dr = null;
            for (var i = 0; i < dataTbl.Rows.Count; i++)
            {
                dr = dataTbl.Rows[i];
                // SendOrderToJumpTrack is async void, so this call returns at its first await and
                // the loop moves on. Sends for several rows can therefore be in flight at once.
                SendOrderToJumpTrack(dr);
            }
        }
        #endregion

        #region Send Sales Order
        private async void SendOrderToJumpTrack(DataRow row)
        {
            // Holds the value Log.API returns, which is passed on to the following Log.Error or
            // Log.Info call.
            int logId = 0;

            string URI = _JumpTrackClient.BaseAddress + "?userid=" + JTUserID + "&passwd=" + JTPasswd;
            // Same address without the password; only this form is passed to Log.API.
            string logURI = _JumpTrackClient.BaseAddress + "?userid=" + JTUserID;
            // Gathering main API elements

            var order = GatherOrderData(row);
            string msg1 = string.Empty;
            string msg2 = string.Empty;
            string xmlOutput = string.Empty;

            // GatherOrderData returns the order with an empty number on error. An empty number
            // means no request is made for this row.
            if (!string.IsNullOrWhiteSpace(order.number))
            {
                try
                {
                    // The request root carries version and type attributes from configuration and
                    // wraps the manifest.
                    request exportManifest = new request();

                    exportManifest.manifest = order;
                    XmlSerializerNamespaces namespaces = new XmlSerializerNamespaces();
                    // An empty prefix mapped to an empty namespace keeps the serializer from
                    // adding its default xsi and xsd declarations to the root.
                    namespaces.Add("", "");

                    XmlDocument doc = new XmlDocument();
                    // Serializing through the navigator writes straight into the XmlDocument, so
                    // the result can be searched and pruned with XPath before it is sent.
                    XPathNavigator nav = doc.CreateNavigator();

                    if (nav != null)
                    {
                        using (XmlWriter xmlWriter = nav.AppendChild())
                        {
                            var serializer = new XmlSerializer(exportManifest.GetType());
                            serializer.Serialize(xmlWriter, exportManifest, namespaces);
                        }
                    }

                    // Selects every element that has no attributes and whose whole text is empty,
                    // such as a blank address2 from a DBNull column. A parent whose children are
                    // all empty matches as well and is removed whole. Delivery-line elements keep
                    // their qty-target attribute and stay.
                    XmlNodeList nodesToRemove = doc.SelectNodes("//*[count(@*) = 0 and . = '']");
                    foreach (XmlNode node in nodesToRemove)
                    {
                        node.ParentNode.RemoveChild(node);
                    }

                    xmlOutput = doc.OuterXml;

                    // Sent as the body with UTF-8 encoding and an application/xml content type.
                    HttpContent myContent = new StringContent(xmlOutput, Encoding.UTF8, "application/xml");

                    HttpRequestMessage message = new HttpRequestMessage(HttpMethod.Post, new Uri(URI))
                    {
                        Content = myContent
                    };

                    var result = await _JumpTrackClient.SendAsync(message);
                    string jtResponse = await result.Content.ReadAsStringAsync();

                    // A reply that is not XML throws here, before the status is checked. The
                    // general catch then logs it with an empty response field.
                    XElement xelement = XElement.Parse(jtResponse);
                    // Element returns null when a child is absent, so a reply without success ends
                    // in NullReferenceException and is logged by the general catch; an error reply
                    // has no results/manifest/delivery path and leaves action null.
                    string success = xelement.Element("success").Value;




                    // Reads the op attribute under results/manifest/delivery. The null-conditional
                    // chain yields null when any step is missing instead of throwing.
                    var action = xelement.Element("results")?.Element("manifest")?.Element("delivery")?.Attribute("op")?.Value;


                    var status = result.StatusCode;


                    // Because the body is parsed first, this branch is reached only for a non-OK
                    // reply whose body is XML with a success element.
                    if (status != HttpStatusCode.OK)
                    {

                        // A non-empty number means GatherOrderData completed its try block, so
                        // order.stop.delivery is set and its id can be logged.
                        msg1 = order.stop.delivery.id;
                        msg2 = "Error sending order to JumpTrack.  Return status: " + status.ToString();
                        // The sent XML is appended, so the logged text holds both the status and
                        // the full manifest.
                        msg2 = msg2 + "-" + xmlOutput;
                        logId = Log.API("JumpTrackSendManifest", logURI, "POST", status.ToString(), msg2, xmlOutput, jtResponse);
                        Log.Error("Submit to JumpTrack", "JumpTrackSendManifest.cs", msg1, msg2, logId);

                    }


                    else if (success != "full" && status == HttpStatusCode.OK)
                    // if the response was 200 but not a full success log the issue and move on.

                    {
                        msg1 = order.stop.delivery.id;
                        // This path expects errors/error/message in the reply. If any of them is
                        // missing, Element returns null and the NullReferenceException goes to the
                        // general catch.
                        msg2 = "Error sending order to JumpTrack. " + xelement.Element("errors").Element("error").Element("message").Value;
                        msg2 = msg2 + "-" + xmlOutput;
                        logId = Log.API("JumpTrackSendManifest", logURI, "POST", status.ToString(), msg2, xmlOutput, jtResponse);
                        Log.Error("Submit to JumpTrack", "JumpTrackSendManifest.cs", msg1, msg2, logId);
                    }

                    else if (success == "full" && status == HttpStatusCode.OK && action == "ignore")
                    // if the response was 200 but they did not except it as a new order and are just ignoring it
                    {
                        msg1 = order.stop.delivery.id;
                        msg2 = "Unable to send order " + order.number + " to JumpTrack.";
                        msg2 = msg2 + "-" + xmlOutput;
                        logId = Log.API("JumpTrackSendManifest", logURI, "POST", status.ToString(), msg2, xmlOutput, jtResponse);
                        Log.Error("Submit to JumpTrack", "JumpTrackSendManifest.cs", msg1, msg2, logId);
                    }

                    else
                    {
                        // Reached for a 200 reply with success "full" whose delivery op is
                        // anything but "ignore", including when the op is absent.
                        msg2 = "Order Successfully Submitted to JumpTrack.";
                        logId = Log.API("JumpTrackSendManifest", logURI, "POST", status.ToString(), msg2, xmlOutput, jtResponse);
                        Log.Info("Submit to JumpTrack", "JumpTrackSendManifest.cs", msg1, msg2, logId);
                        // Only this branch records the order as sent; a row that ends in any other
                        // branch is not updated.
                        UpdateEAOrder(row);
                    }
                }
                catch (WebException webEx)
                {
                    // When the exception carries a response, its body is read and the response
                    // then closed, so the text can go into the log.
                    string returnResp = webEx.Response != null ? new StreamReader(webEx.Response.GetResponseStream()).ReadToEnd() : string.Empty;
                    webEx.Response?.Close();
                    msg1 = order.stop.delivery.id;
                    msg2 = "Error sending order to JumpTrack.  Message: " + webEx.Message;
                    msg2 = msg2 + "-" + returnResp;
                    msg2 = msg2 + "-" + xmlOutput;
                    logId = Log.API("JumpTrackSendManifest", logURI, "POST", string.Empty, msg2, xmlOutput, returnResp);
                    Log.Error("Submit to JumpTrack", "JumpTrackSendManifest.cs", msg1, msg2, logId);
                }
                catch (Exception ex)
                {
                    msg1 = order.stop.delivery.id;
                    msg2 = "Error sending order to JumpTrack.  Message: " + ex.Message;
                    msg2 = msg2 + "-" + xmlOutput;
                    logId = Log.API("JumpTrackSendManifest", logURI, "POST", string.Empty, msg2, xmlOutput, string.Empty);
                    Log.Error("Submit to JumpTrack", "JumpTrackSendManifest.cs", msg1, msg2, logId);
                }


            }

        }

        #region Additional Methods

        /// <summary>
        /// Writes the string into a new MemoryStream with StreamWriter's default UTF-8 encoding and
        /// rewinds it, so a reader starts at the first byte.
        /// </summary>
        public static Stream ToStream(string test)
        {
            var stream = new MemoryStream();
            var writer = new StreamWriter(stream);
            writer.Write(test);
            // Flush pushes the buffered text into the stream. The writer is not disposed because
            // that would also close the returned stream.
            writer.Flush();
            stream.Position = 0;
            return stream;
        }
        #endregion

        #region Gather Order Data
        /// <summary>
        /// Maps a header row and its detail rows into the manifest tree. On any failure it logs and
        /// returns the order with an empty number, so the caller sends nothing for it.
        /// </summary>
        private requestManifest GatherOrderData(DataRow row)
        {
            // The route, stop, site and delivery objects are linked into order only after all
            // header columns are read.
            var order = new requestManifest();

            var route = new requestManifestRoute();
            var stop = new requestManifestStop();
            var site = new requestManifestStopSite();
            var delivery = new requestManifestStopDelivery();

            string ecimsg = string.Empty, msg1 = string.Empty;

            try
            {
                // Set first so the catch can log which order failed. A DBNull SONumber becomes an
                // empty string, and the caller then skips the order.
                order.number = row["SONumber"].ToString();

                route.id = row["ShipMethod"].ToString();
                route.distributionname = row["BranchNumber"].ToString();

                string configdate = Configs.DeliveryDateOption;
                // "C" takes the CurrentSystemDate column, "N" NextBusinessDate and "R" ReqDate.
                // Any other option leaves deliverydate null, and the serializer then writes no
                // delivery-date element.
                switch(configdate)

                {
                    case "C":
                        stop.deliverydate = row["CurrentSystemDate"].ToString();
                        break;
                    case "N":
                        stop.deliverydate = row["NextBusinessDate"].ToString();
                        break;
                    case "R":
                        stop.deliverydate = row["ReqDate"].ToString();
                        break;
                }
                




                // DBNull columns become empty strings here, and the resulting empty elements are
                // removed after serialization in SendOrderToJumpTrack.
                site.account = row["CustomerNumber"].ToString();
                site.name = row["CustomerName"].ToString();
                site.address1 = row["ShipToAddress1"].ToString();
                site.address2 = row["ShipToAddress2"].ToString();
                site.address3 = row["ShipToAddress3"].ToString();
                site.city = row["ShipToCity"].ToString();
                site.state = row["ShipToState"].ToString();
                site.zip = row["ShipToZip"].ToString();

                delivery.deliveryType = row["DeliveryType"].ToString();
                delivery.id = row["ID"].ToString();
                delivery.deliverypo = row["PONumber"].ToString();

                order.route = route;
                order.stop = stop;
                stop.site = site;
                stop.delivery = delivery;

                // Delivery Detail
                var sqlCmd = new SqlCommand();
                // The detail query is keyed by the same order number as the header.
                cn.ProcCommand.AddParam("@SoNumber", order.number, ParameterDirection.Input, sqlCmd);

                List<requestManifestStopDeliveryDeliveryline> deliveryLine = new List<requestManifestStopDeliveryDeliveryline>();

                DataTable dt = cn.GetProcDataSet("_jumpTrack.cujumpTrack_GetSalesOrderDetailsToSendTojumpTrack", sqlCmd);
                foreach (DataRow dlrow in dt.Rows)
                {
                    var detail = new requestManifestStopDeliveryDeliveryline();

                    // Convert.ToByte limits the quantity to 0–255. A value such as 300 throws
                    // OverflowException, and a DBNull quantity throws as well. In both cases the
                    // catch below empties the number and the whole order is not sent.
                    detail.qtytarget = Convert.ToByte(dlrow["BinQuantity"]);
                    detail.name = dlrow["Description"].ToString();
                    detail.productno = dlrow["Item"].ToString();
                    detail.uom = dlrow["UOM"].ToString();
                    detail.licenseplate = dlrow["SerialNumber"].ToString();

                    deliveryLine.Add(detail);
                }

                // With no detail rows the array is empty, and the delivery carries no
                // delivery-line elements.
                delivery.deliveryline = deliveryLine.ToArray();


            }

            catch
            {
                // Read before the number is cleared so the log names the order. It is null if
                // reading SONumber itself failed.
                ecimsg = order.number;
                msg1 = "Error gathering order header data";
                Log.Error("Submit to JumpTrack", "JumpTrackSendManifest.cs", ecimsg, msg1, 0);
                // The empty number is the only failure signal the caller sees; the caller then
                // sends nothing for the row.
                order.number = string.Empty;

            }

            return order;
        }
        #endregion

        #region Update EA

        private void UpdateEAOrder(DataRow row)
        {
            var sqlCmd = new SqlCommand();
            // 300 seconds, that is five minutes, for the update procedure.
            sqlCmd.CommandTimeout = 300;


            cn.ProcCommand.AddParam("@OrderNumber", row["SONumber"].ToString(), ParameterDirection.Input, 100, sqlCmd);
            // Reads the same column that GatherOrderData reads as "ID"; DataRow lookup by name
            // falls back to a case-insensitive match.
            cn.ProcCommand.AddParam("@JumpTrackID", row["id"].ToString(), ParameterDirection.Input, 100, sqlCmd);
            // Local server time, not UTC.
            cn.ProcCommand.AddParam("@RequestedDate", DateTime.Now, ParameterDirection.Input, sqlCmd);
            cn.ProcCommand.AddParam("@UserID", JumpTrack.Core.Configs.JumpTrackUserID, ParameterDirection.Input, 100, sqlCmd);
            cn.ProcCommand.AddParam("@TrackingConfig", Configs.DefaultSOConfig, ParameterDirection.Input, 50, sqlCmd);
            cn.ProcCommand.AddParam("@JTVersion", Version, ParameterDirection.Input, 50, sqlCmd);
            cn.ExecuteProc("_jumpTrack.cuJumpTrackUpdateSent", sqlCmd);
        }
        #endregion

        #endregion

        #region Designer code
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // components is created by InitializeComponent and disposed only on an explicit
            // Dispose, not from a finalizer.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.ServiceName = "Service1";
        }
        #endregion
        #endregion
    }
}
