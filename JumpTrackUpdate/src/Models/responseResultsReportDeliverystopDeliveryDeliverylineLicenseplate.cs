using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace JumpTrackUpdate.Models
{
    /// <summary>
    /// The license-plate element of a delivery line; its text is the serial number.
    /// </summary>
    [Serializable()]
    [DesignerCategory("code")]
    [XmlType(AnonymousType = true)]
    public class responseResultsReportDeliverystopDeliveryDeliverylineLicenseplate
    {
        private string valueField;

        [XmlText()]
        public string Value
        {
            get
            {
                return valueField;
            }
            set
            {
                valueField = value;
            }
        }
    }
}
