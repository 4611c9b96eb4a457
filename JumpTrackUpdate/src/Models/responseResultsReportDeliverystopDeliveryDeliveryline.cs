/*
 * Maps one delivery line of a delivery stop in a report response to and from XML through
 * XmlSerializer. The attributes on the public properties choose the XML element and attribute
 * names, and the private fields only back those properties.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace JumpTrackUpdate.Models
{
    /// <summary>
    /// AnonymousType makes the serializer treat this class as the inline type of its parent element
    /// instead of a named schema type.
    /// </summary>
    [Serializable()]
    [DesignerCategory("code")]
    [XmlType(AnonymousType = true)]
    public class responseResultsReportDeliverystopDeliveryDeliveryline
    {
        private string nameField;

        private string productnoField;

        private string uomField;

        /// <summary>
        /// Because this is typed object, the serializer does not give back a plain string for the
        /// desc element, so readers must check the runtime type.
        /// </summary>
        private object descField;

        private responseResultsReportDeliverystopDeliveryDeliverylineLicenseplate licenseplateField;

        private byte qtytargetField;

        private byte qtyfinalField;

        /// <summary>
        /// With no XML attribute, this maps to an element named exactly "name", and uom works the
        /// same way.
        /// </summary>
        public string name
        {
            get
            {
                return nameField;
            }
            set
            {
                nameField = value;
            }
        }

        [System.Xml.Serialization.XmlElement("product-no")]
        public string productno
        {
            get
            {
                return productnoField;
            }
            set
            {
                productnoField = value;
            }
        }

        public string uom
        {
            get
            {
                return uomField;
            }
            set
            {
                uomField = value;
            }
        }

        public object desc
        {
            get
            {
                return descField;
            }
            set
            {
                descField = value;
            }
        }

        /// <summary>
        /// The nested element is read into its own class and stays null when it is absent.
        /// </summary>
        [System.Xml.Serialization.XmlElement("license-plate")]
        public responseResultsReportDeliverystopDeliveryDeliverylineLicenseplate licenseplate
        {
            get
            {
                return licenseplateField;
            }
            set
            {
                licenseplateField = value;
            }
        }

        /// <summary>
        /// A byte only holds 0 to 255, so an attribute value outside that range, such as "300",
        /// makes deserialization fail.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("qty-target")]
        public byte qtytarget
        {
            get
            {
                return qtytargetField;
            }
            set
            {
                qtytargetField = value;
            }
        }

        /// <summary>
        /// A missing attribute leaves 0, so an explicit zero cannot be told apart from an absent
        /// one.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("qty-final")]
        public byte qtyfinal
        {
            get
            {
                return qtyfinalField;
            }
            set
            {
                qtyfinalField = value;
            }
        }
    }
}
