/*
 * Defines the classes that XmlSerializer maps a recipient-list XML reply onto. A RecipientList
 * root holds a schema element, a ResponseCode element and any number of ActionEMail, ActionVoice
 * and ActionFax elements. Each of those carries a client ID, a record number, a display name and
 * one contact value. Both pages in this document deserialize the whole reply into
 * ActionUsersResponceModel and then read its three lists.
 */
using System.Net.Http;
using System.Xml.Serialization;
using Xamarin.Forms;
using System.Collections.Generic;

namespace RendaNix.Pages
{
    [XmlRoot(ElementName = "ResponseCode")]
    public class ResponseCode
    {

        /// <summary>
        /// The property cannot be named ResponseCode because C# forbids a member with its enclosing
        /// type's name, so this attribute maps the inner ResponseCode element onto ResponseCode1.
        /// </summary>
        [XmlElement(ElementName = "ResponseCode")]
        public string ResponseCode1 { get; set; }

        [XmlElement(ElementName = "Message")]
        public string Message { get; set; }

    }
    [XmlRoot(ElementName = "ActionEMail")]
    public class ActionEMail
    {

        [XmlElement(ElementName = "ClientID")]
        public string ClientID { get; set; }

        [XmlElement(ElementName = "RecordNumber")]
        public string RecordNumber { get; set; }

        [XmlElement(ElementName = "DisplayName")]
        public string DisplayName { get; set; }

        [XmlElement(ElementName = "Address")]
        public string Address { get; set; }

    }
    [XmlRoot(ElementName = "ActionVoice")]
    public class ActionVoice
    {

        [XmlElement(ElementName = "ClientID")]
        public string ClientID { get; set; }

        [XmlElement(ElementName = "RecordNumber")]
        public string RecordNumber { get; set; }

        [XmlElement(ElementName = "DisplayName")]
        public string DisplayName { get; set; }

        [XmlElement(ElementName = "PhoneNumber")]
        public string PhoneNumber { get; set; }

    }
    [XmlRoot(ElementName = "ActionFax")]
    public class ActionFax
    {

        [XmlElement(ElementName = "ClientID")]
        public string ClientID { get; set; }

        [XmlElement(ElementName = "RecordNumber")]
        public string RecordNumber { get; set; }

        [XmlElement(ElementName = "DisplayName")]
        public string DisplayName { get; set; }

        [XmlElement(ElementName = "FaxNumber")]
        public string FaxNumber { get; set; }

    }
    [XmlRoot(ElementName = "RecipientList")]
    public class ActionUsersResponceModel
    {

        [XmlElement(ElementName = "schema", Namespace = "http://www.w3.org/2001/XMLSchema")]
        public Schema Schema { get; set; }

        [XmlElement(ElementName = "ResponseCode")]
        public ResponseCode ResponseCode { get; set; }

        /// <summary>
        /// XmlElement on a List means each ActionEMail element sits directly under RecipientList
        /// with no wrapping element, and each one read becomes one entry, in document order.
        /// </summary>
        [XmlElement(ElementName = "ActionEMail")]
        public List<ActionEMail> ActionEMail { get; set; }

        [XmlElement(ElementName = "ActionVoice")]
        public List<ActionVoice> ActionVoice { get; set; }

        [XmlElement(ElementName = "ActionFax")]
        public List<ActionFax> ActionFax { get; set; }

    }
}
