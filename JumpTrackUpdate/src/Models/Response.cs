/*
 * XmlSerializer model of the endpoint's response: a response root with success, errors and
 * results, where results holds a report whose stop-notification wrapper lists delivery-stop
 * entries. Each stop pairs a signature (signer name, date, and an image with a url and base64 text
 * carrying a format attribute) with a delivery (id, display-cd, delivery-po, a status with a final
 * attribute, repeated delivery-line elements and a type attribute). Every class here is a set of
 * private fields with pass-through properties; the attributes alone decide the element and
 * attribute names.
 */
using System;
using System.Xml;
using System.Xml.Serialization;


namespace JumpTrackUpdate.Models
{
    /// <summary>
    /// Maps the root element with no namespace, so children are matched by their bare names.
    /// </summary>
    [System.Serializable()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false)]
    public class response
    {

        string successField;

        /// <summary>
        /// Typed as object, so the serializer assumes no structure for the errors content.
        /// </summary>
        object errorsField;

        responseResults resultsField;

        public string success
        {
            get
            {
                return this.successField;
            }
            set
            {
                this.successField = value;
            }
        }

        public object errors
        {
            get
            {
                return this.errorsField;
            }
            set
            {
                this.errorsField = value;
            }
        }

        /// <summary>
        /// With no attribute, the property name is the element name: this binds the results child.
        /// </summary>
        public responseResults results
        {
            get
            {
                return this.resultsField;
            }
            set
            {
                this.resultsField = value;
            }
        }
    }

    [System.Serializable()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class responseResults
    {

        responseResultsReport reportField;

        public responseResultsReport report
        {
            get
            {
                return this.reportField;
            }
            set
            {
                this.reportField = value;
            }
        }
    }

    [System.Serializable()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class responseResultsReport
    {

        responseResultsReportDeliverystop[] stopnotificationField;

        string runtimeField;

        /// <summary>
        /// XmlArray names the wrapper and XmlArrayItem the repeated child, so
        /// &lt;stop-notification&gt; holding two &lt;delivery-stop&gt; elements gives a two-element
        /// array.
        /// </summary>
        [System.Xml.Serialization.XmlArrayAttribute("stop-notification")]
        [System.Xml.Serialization.XmlArrayItemAttribute("delivery-stop", IsNullable = false)]
        public responseResultsReportDeliverystop[] stopnotification
        {
            get
            {
                return this.stopnotificationField;
            }
            set
            {
                this.stopnotificationField = value;
            }
        }

        /// <summary>
        /// Read from the report element's run-time attribute and kept as text.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute("run-time")]
        public string runtime
        {
            get
            {
                return this.runtimeField;
            }
            set
            {
                this.runtimeField = value;
            }
        }
    }

    [System.Serializable()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class responseResultsReportDeliverystop
    {

        /// <summary>
        /// Each stop maps a single signature element and a single delivery element, each as one
        /// object and not as an array.
        /// </summary>
        responseResultsReportDeliverystopSignature signatureField;

        responseResultsReportDeliverystopDelivery deliveryField;

        public responseResultsReportDeliverystopSignature signature
        {
            get
            {
                return this.signatureField;
            }
            set
            {
                this.signatureField = value;
            }
        }

        public responseResultsReportDeliverystopDelivery delivery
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

    [System.Serializable()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class responseResultsReportDeliverystopSignature
    {

        string nameField;

        string dateField;

        /// <summary>
        /// A single image element under signature.
        /// </summary>
        responseResultsReportDeliverystopSignatureImage imageField;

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

        public string date
        {
            get
            {
                return this.dateField;
            }
            set
            {
                this.dateField = value;
            }
        }

        public responseResultsReportDeliverystopSignatureImage image
        {
            get
            {
                return this.imageField;
            }
            set
            {
                this.imageField = value;
            }
        }
    }

    [System.Serializable()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class responseResultsReportDeliverystopSignatureImage
    {

        string urlField;

        /// <summary>
        /// Element that carries the image data as base64 text together with its format.
        /// </summary>
        responseResultsReportDeliverystopSignatureImageBase64 base64Field;

        public string url
        {
            get
            {
                return this.urlField;
            }
            set
            {
                this.urlField = value;
            }
        }

        public responseResultsReportDeliverystopSignatureImageBase64 base64
        {
            get
            {
                return this.base64Field;
            }
            set
            {
                this.base64Field = value;
            }
        }
    }

    [System.Serializable()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class responseResultsReportDeliverystopSignatureImageBase64
    {

        string formatField;

        string valueField;

        /// <summary>
        /// format attribute of the base64 element, such as png in &lt;base64
        /// format="png"&gt;...&lt;/base64&gt;; the service uses this same attribute for the file
        /// extension.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string format
        {
            get
            {
                return this.formatField;
            }
            set
            {
                this.formatField = value;
            }
        }

        /// <summary>
        /// XmlText binds the element's text content, which here is the base64 data itself.
        /// </summary>
        [System.Xml.Serialization.XmlTextAttribute()]
        public string Value
        {
            get
            {
                return this.valueField;
            }
            set
            {
                this.valueField = value;
            }
        }
    }

    [System.Serializable()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class responseResultsReportDeliverystopDelivery
    {

        string idField;

        string displaycdField;

        object deliverypoField;

        responseResultsReportDeliverystopDeliveryStatus statusField;

        responseResultsReportDeliverystopDeliveryDeliveryline[] deliverylineField;

        string typeField;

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

        /// <summary>
        /// The hyphenated element name needs an explicit mapping, because a property name cannot
        /// contain a hyphen.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("display-cd")]
        public string displaycd
        {
            get
            {
                return this.displaycdField;
            }
            set
            {
                this.displaycdField = value;
            }
        }

        /// <summary>
        /// Typed as object, so no particular content is assumed for delivery-po.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("delivery-po")]
        public object deliverypo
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

        public responseResultsReportDeliverystopDeliveryStatus status
        {
            get
            {
                return this.statusField;
            }
            set
            {
                this.statusField = value;
            }
        }

        /// <summary>
        /// XmlElement on an array maps repeated delivery-line elements placed directly under
        /// delivery, with no wrapper: three delivery-line siblings give a three-element array.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("delivery-line")]
        public responseResultsReportDeliverystopDeliveryDeliveryline[] deliveryline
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
        /// type attribute of the delivery element.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string type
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

    [System.Serializable()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class responseResultsReportDeliverystopDeliveryStatus
    {

        bool finalField;

        string valueField;

        /// <summary>
        /// The final attribute is parsed as xs:boolean, so it accepts true, false, 1 or 0; any
        /// other text makes deserialization fail.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool final
        {
            get
            {
                return this.finalField;
            }
            set
            {
                this.finalField = value;
            }
        }

        /// <summary>
        /// Status text, the content of an element such as &lt;status
        /// final="true"&gt;...&lt;/status&gt;.
        /// </summary>
        [System.Xml.Serialization.XmlTextAttribute()]
        public string Value
        {
            get
            {
                return this.valueField;
            }
            set
            {
                this.valueField = value;
            }
        }
    }
}
