/*
 * Defines the object tree that XmlSerializer turns into the request body. A request root with
 * version and type attributes holds a manifest of one route and one stop, and the stop's site and
 * delivery carry the ship-to address and the lines being delivered. The send code fills one tree
 * per sales order row, serializes it and posts the result. Hyphenated XML names such as
 * delivery-date and product-no come from XmlElement and XmlAttribute renames, since C# names
 * cannot hold hyphens. String members left null are not written, and number is never written at
 * all.
 */
using System;
using System.Xml.Serialization;
using JumpTrack.Core;

namespace JumpTrackExtract.Models
{
    /// <summary>
    /// Root element request in no namespace; the send code also suppresses the default namespace
    /// declarations.
    /// </summary>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false)]
    public class request
    {

        /// <summary>
        /// The one manifest this request carries; the send code builds a new request for each
        /// order.
        /// </summary>
        private requestManifest manifestField;



        /// <summary>
        /// Initialized from configuration when each request is created, and written as the root's
        /// version attribute.
        /// </summary>
        private string requestVersionField = Configs.APIXmlVersion;

        /// <summary>
        /// Likewise taken from configuration and written as the root's type attribute.
        /// </summary>
        private string requestTypeField = Configs.APIXmlRequestType;

        public requestManifest manifest
        {
            get
            {
                return this.manifestField;
            }
            set
            {
                this.manifestField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string version
        {
            get
            {
                return this.requestVersionField;
            }
            set
            {
                this.requestVersionField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string type
        {
            get
            {
                return this.requestTypeField;
            }
            set
            {
                this.requestTypeField = value;
            }
        }
    }

    /// <summary>
    /// Holds exactly one route and one stop, so each request describes a single delivery stop.
    /// </summary>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class requestManifest
    {

        private requestManifestRoute routeField;

        private requestManifestStop stopField;

        private string numberField;

        public requestManifestRoute route
        {
            get
            {
                return this.routeField;
            }
            set
            {
                this.routeField = value;
            }
        }

        public requestManifestStop stop
        {
            get
            {
                return this.stopField;
            }
            set
            {
                this.stopField = value;
            }
        }

        /// <summary>
        /// Excluded from the XML. The send code uses it as the order key for the detail query and
        /// as its failure flag, where an empty value means do not send.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public string number
        {
            get
            {
                return this.numberField;
            }
            set
            {
                this.numberField = value;
            }
        }
    }

    /// <summary>
    /// Route element with id and distribution-name children; the send code fills them from the
    /// ShipMethod and BranchNumber columns.
    /// </summary>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class requestManifestRoute
    {

        private string idField;

        private string distributionnameField;

        public string id
        {
            get
            {
                return this.idField;
            }
            set
            {
                this.idField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("distribution-name")]
        public string distributionname
        {
            get
            {
                return this.distributionnameField;
            }
            set
            {
                this.distributionnameField = value;
            }
        }
    }

    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class requestManifestStop
    {

        /// <summary>
        /// Kept as text, so the serializer writes the database value as given instead of applying
        /// its own date format.
        /// </summary>
        private string deliverydateField;

        private requestManifestStopSite siteField;

        private requestManifestStopDelivery deliveryField;

        [System.Xml.Serialization.XmlElementAttribute("delivery-date")]
        public string deliverydate
        {
            get
            {
                return this.deliverydateField;
            }
            set
            {
                this.deliverydateField = value;
            }
        }

        public requestManifestStopSite site
        {
            get
            {
                return this.siteField;
            }
            set
            {
                this.siteField = value;
            }
        }

        public requestManifestStopDelivery delivery
        {
            get
            {
                return this.deliveryField;
            }
            set
            {
                this.deliveryField = value;
            }
        }
    }

    /// <summary>
    /// Customer account, name and ship-to address; blank parts are pruned from the XML before
    /// sending.
    /// </summary>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class requestManifestStopSite
    {

        private string accountField;

        private string nameField;

        private string address1Field;

        private string address2Field;

        private string address3Field;

        private string cityField;

        private string stateField;

        private string zipField;

        public string account
        {
            get
            {
                return this.accountField;
            }
            set
            {
                this.accountField = value;
            }
        }

        public string name
        {
            get
            {
                return this.nameField;
            }
            set
            {
                this.nameField = value;
            }
        }

        public string address1
        {
            get
            {
                return this.address1Field;
            }
            set
            {
                this.address1Field = value;
            }
        }

        public string address2
        {
            get
            {
                return this.address2Field;
            }
            set
            {
                this.address2Field = value;
            }
        }

        public string address3
        {
            get
            {
                return this.address3Field;
            }
            set
            {
                this.address3Field = value;
            }
        }

        public string city
        {
            get
            {
                return this.cityField;
            }
            set
            {
                this.cityField = value;
            }
        }

        public string state
        {
            get
            {
                return this.stateField;
            }
            set
            {
                this.stateField = value;
            }
        }

        public string zip
        {
            get
            {
                return this.zipField;
            }
            set
            {
                this.zipField = value;
            }
        }
    }

    /// <summary>
    /// Delivery element with a type attribute and with id, delivery-po and delivery-line children.
    /// </summary>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class requestManifestStopDelivery
    {

        private string idField;

        private string deliverypoField;

        private requestManifestStopDeliveryDeliveryline[] deliverylineField;

        private string typeField;

        public string id
        {
            get
            {
                return this.idField;
            }
            set
            {
                this.idField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("delivery-po")]
        public string deliverypo
        {
            get
            {
                return this.deliverypoField;
            }
            set
            {
                this.deliverypoField = value;
            }
        }

        /// <summary>
        /// XmlElement on an array writes each line as a repeated delivery-line element directly
        /// under delivery, with no wrapper. A null or empty array writes none.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("delivery-line")]
        public requestManifestStopDeliveryDeliveryline[] deliveryline
        {
            get
            {
                return this.deliverylineField;
            }
            set
            {
                this.deliverylineField = value;
            }
        }

        /// <summary>
        /// Written as the type attribute rather than an element, under the XML name type instead of
        /// the property name.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute("type")]
        public string deliveryType
        {
            get
            {
                return this.typeField;
            }
            set
            {
                this.typeField = value;
            }
        }
    }

    /// <summary>
    /// One delivered item: name, product-no, uom and license-plate are elements, and the quantity
    /// is an attribute.
    /// </summary>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class requestManifestStopDeliveryDeliveryline
    {

        private string nameField;

        private string productnoField;

        private string uomField;

        private string licenseplateField;

        private byte qtytargetField;

        public string name
        {
            get
            {
                return this.nameField;
            }
            set
            {
                this.nameField = value;
            }
        }

        /// <summary>
        /// Filled from the Item column.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("product-no")]
        public string productno
        {
            get
            {
                return this.productnoField;
            }
            set
            {
                this.productnoField = value;
            }
        }

        public string uom
        {
            get
            {
                return this.uomField;
            }
            set
            {
                this.uomField = value;
            }
        }

        /// <summary>
        /// Filled from the SerialNumber column.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("license-plate")]
        public string licenseplate
        {
            get
            {
                return this.licenseplateField;
            }
            set
            {
                this.licenseplateField = value;
            }
        }

        /// <summary>
        /// A byte is a value type, so qty-target is written on every line, even when it is 0. That
        /// attribute keeps each delivery-line from being removed as empty, and its range is 0 to
        /// 255.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute("qty-target")]
        public byte qtytarget
        {
            get
            {
                return this.qtytargetField;
            }
            set
            {
                this.qtytargetField = value;
            }
        }
    }

}
