/*
 * XmlSerializer model of the request body posted for each order: a request root with type and
 * version attributes from configuration, holding a report whose stop-notification element carries
 * encode-image and max attributes, as in <request type="..."
 * version="..."><report><stop-notification encode-image="true" max="5" /></report></request>.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using JumpTrack.Core;

namespace JumpTrackUpdate.Models
{
    [Serializable]
    [DesignerCategory("code")]
    [XmlType(AnonymousType = true)]
    [XmlRoot(Namespace = "", IsNullable = false)]
    public class request
    {
        [XmlAttribute]
        public string type { get; set; } = Configs.APIXmlRequestType;

        [XmlAttribute]
        public string version { get; set; } = Configs.APIXmlVersion;

        [XmlElement]
        public requestReport report { get; set; }
                
    }

    [Serializable]
    [DesignerCategory("code")]
    [XmlType(AnonymousType = true)]
    public class requestReport
    {
        [XmlElement(ElementName = "stop-notification")]
        public requestReportStopnotification stopnotification { get; set; }
        /// <summary>
        /// Kept out of the XML; it holds the order ID for error and log messages.
        /// </summary>
        [XmlIgnore]
        public string number { get; set; }
    }

    [Serializable]
    [DesignerCategory("code")]
    [XmlType(AnonymousType = true)]
    public class requestReportStopnotification
    {
        [XmlAttribute(AttributeName = "encode-image")]
        public bool encodeimage { get; set; }
        [XmlAttribute(AttributeName = "max")]
        public byte max { get; set; }

    }
}
