/*
 * Describes, as XmlSerializer classes, the XML reply to a manifest request: a root response
 * element with a success string, an errors element holding one error, and a results element of no
 * fixed type. The classes are nested inside JumpTrackResponse, so outside code names them through
 * it, for example JumpTrackResponse.responseErrorsError. Each property maps to a child element of
 * the same name unless it is marked as an attribute.
 */
using System;
using System.Xml.Serialization;
using JumpTrack.Core;


namespace JumpTrackExtract.Models
{
    public class JumpTrackResponse
    {


        //API XML structure Services


        #region Response

        [System.SerializableAttribute()]
        [System.ComponentModel.DesignerCategoryAttribute("code")]
        [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
        [System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false)]
        public class response
        {

            /// <summary>
            /// Holds the success text; the send code treats only "full" as complete success.
            /// </summary>
            private string successField;

            /// <summary>
            /// Present in error replies; the send code reads its error/message text for the log.
            /// </summary>
            private responseErrors errorsField;

            private object resultsField;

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

            public responseErrors errors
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

            public object results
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

        /// <summary>
        /// Wraps a single error. The property is not an array, so it maps one error element.
        /// </summary>
        [System.SerializableAttribute()]
        [System.ComponentModel.DesignerCategoryAttribute("code")]
        [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
        public class responseErrors
        {
            private responseErrorsError errorField;

            public responseErrorsError error
            {
                get
                {
                    return this.errorField;
                }
                set
                {
                    this.errorField = value;
                }
            }
        }

        [System.SerializableAttribute()]
        [System.ComponentModel.DesignerCategoryAttribute("code")]
        [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
        public class responseErrorsError
        {
            /// <summary>
            /// Kept as text, so no date format is imposed when reading it.
            /// </summary>
            private string timeField;

            /// <summary>
            /// Names the manifest and delivery the error applies to.
            /// </summary>
            private responseErrorsErrorContext contextField;
            /// <summary>
            /// Kept as text, so codes with letters or leading zeros come through unchanged.
            /// </summary>
            private string codeField;

            private string messageField;

            /// <summary>
            /// Read from an index attribute as a byte, so only values 0 to 255 can be deserialized.
            /// </summary>
            private byte indexField;

            public string time
            {
                get
                {
                    return this.timeField;
                }
                set
                {
                    this.timeField = value;
                }
            }

            public responseErrorsErrorContext context
            {
                get
                {
                    return this.contextField;
                }
                set
                {
                    this.contextField = value;
                }
            }

            public string code
            {
                get
                {
                    return this.codeField;
                }
                set
                {
                    this.codeField = value;
                }
            }

            public string message
            {
                get
                {
                    return this.messageField;
                }
                set
                {
                    this.messageField = value;
                }
            }

            [System.Xml.Serialization.XmlAttributeAttribute()]
            public byte index
            {
                get
                {
                    return this.indexField;
                }
                set
                {
                    this.indexField = value;
                }
            }
        }

        /// <summary>
        /// Both members are plain text identifying where the error occurred.
        /// </summary>
        [System.SerializableAttribute()]
        [System.ComponentModel.DesignerCategoryAttribute("code")]
        [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
        public class responseErrorsErrorContext
        {
            private string manifestField;

            private string deliveryField;

            public string manifest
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

            public string delivery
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

        #endregion
    }

}
