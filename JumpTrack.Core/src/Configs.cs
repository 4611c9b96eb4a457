/*
 * Reads the integration's settings from the application's appSettings into public static strings,
 * and as the last step of type initialization checks the default sales order setting and the
 * attachment folder. That check runs before any of these static fields is first read, and it
 * queries the database through Database, whose connection string is built from these same fields.
 * A field is null when its key is absent from the configuration.
 */
using System;
using System.Configuration;

namespace JumpTrack.Core
{
    public class Configs
    {
        /// <summary>
        /// Library version written into every log entry.
        /// </summary>
        internal const string Version = "1.1.0";

        public static string SQLUser = ConfigurationManager.AppSettings["SQLUser"];
        /// <summary>
        /// Holds the database password in encrypted form; Database.InitConnection decrypts it
        /// before building the connection string.
        /// </summary>
        public static string SQLPwd = ConfigurationManager.AppSettings["SQLPassword"];
        public static string SQLServer = ConfigurationManager.AppSettings["SQLServer"];
        public static string SQLCompany = ConfigurationManager.AppSettings["SQLDatabase"];
        public static string JumpTrackURL = ConfigurationManager.AppSettings["JumpTrackURL"];
        public static string JumpTrackUserID = ConfigurationManager.AppSettings["JumpTrackUserID"];
        public static string JumpTrackPasswd = ConfigurationManager.AppSettings["JumpTrackPasswd"];
        public static string EAReadyForDelivery = ConfigurationManager.AppSettings["EAReadyForDelivery"];
        public static string EADeliveryCompleted = ConfigurationManager.AppSettings["EADeliveryCompleted"];
        public static string EAPartialDelivery = ConfigurationManager.AppSettings["EAPartialDelivery"];
        public static string EARefusedDelivery = ConfigurationManager.AppSettings["EARefusedDelivery"];
        public static string APIXmlVersion = ConfigurationManager.AppSettings["APIXmlVersion"];
        public static string APIXmlRequestType = ConfigurationManager.AppSettings["APIXmlRequestType"];
        public static string APIEncodeImage = ConfigurationManager.AppSettings["APIEncodeImage"];
        public static string APIMax = ConfigurationManager.AppSettings["APIMax"];
        public static string EAUserID = ConfigurationManager.AppSettings["EAUserID"];
        public static string DeliveryDateOption = ConfigurationManager.AppSettings["DeliveryDateOption"];
        public static string DefaultSOConfig = ConfigurationManager.AppSettings["DefaultSOConfig"];
        public static string DealerNumber = ConfigurationManager.AppSettings["DealerNumber"];
        public static string Mode = ConfigurationManager.AppSettings["Mode"];

        /// <summary>
        /// Static initializers run in textual order, so every setting above is loaded before
        /// Validate opens the connection; placed above them, it would read nulls.
        /// </summary>
        public static Boolean validDefaults = Validate();  //Validate the Configs

        public static bool Validate()
        {
            bool val = true;
            Validate valid = new Validate();
            if (!valid.ValidateDefaults(DefaultSOConfig, "checkConfig"))
            {
                val = false;
            }
            return val;
        }
    }
}
