/*
 * Defines the XML shapes for a tank search response. A NewDataSet root carries an XML schema
 * element and a run of FilteredTanks elements, and each of these becomes one tank record. Every
 * field is text except LastDate, so callers must convert numbers and coordinates themselves.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace RendaNix.Pages
{
    [XmlRootAttribute(ElementName = "FilteredTanks")]
    public class FilteredTanks
    {
        [XmlElementAttribute(ElementName = "TankID")]
        public string TankID { get; set; }
        /// <summary>
        /// Mapped like the server fields, but FilterTankDetails overwrites it with the last two
        /// characters of TankID.
        /// </summary>
        [XmlElementAttribute(ElementName = "TempTankId")]
        public string TempTankId { get; set; }
        [XmlElementAttribute(ElementName = "SiteID")]
        public string SiteID { get; set; }
        [XmlElementAttribute(ElementName = "LastInch")]
        public string LastInch { get; set; }
        [XmlElementAttribute(ElementName = "GallonVolume")]
        public string GallonVolume { get; set; }
        [XmlElementAttribute(ElementName = "GPSLat")]
        public string GPSLat { get; set; }
        [XmlElementAttribute(ElementName = "GPSLong")]
        public string GPSLong { get; set; }
        [XmlElementAttribute(ElementName = "ZoneStatus")]
        public string ZoneStatus { get; set; }
        [XmlElementAttribute(ElementName = "Address1")]
        public string Address1 { get; set; }
        [XmlElementAttribute(ElementName = "Address2")]
        public string Address2 { get; set; }
        [XmlElementAttribute(ElementName = "City")]
        public string City { get; set; }
        [XmlElementAttribute(ElementName = "State")]
        public string State { get; set; }
        [XmlElementAttribute(ElementName = "ProductName")]
        public string ProductName { get; set; }
        /// <summary>
        /// XmlSerializer reads this as an xs:dateTime, so the element text must be in that format
        /// or deserialization fails.
        /// </summary>
        [XmlElementAttribute(ElementName = "LastDate")]
        public DateTime LastDate { get; set; }
    }

    [XmlRootAttribute(ElementName = "NewDataSet")]
    public class SearchResponseProduct
    {
        /// <summary>
        /// Captures the inline schema element in the XML Schema namespace instead of letting it go
        /// unmapped.
        /// </summary>
        [XmlElementAttribute(ElementName = "schema", Namespace = "http://www.w3.org/2001/XMLSchema")]
        public Schema Schema { get; set; }
        /// <summary>
        /// With XmlElement on a list, each repeated FilteredTanks element directly under the root
        /// becomes one item, with no wrapper element.
        /// </summary>
        [XmlElementAttribute(ElementName = "FilteredTanks")]
        public List<FilteredTanks> FilteredTanks { get; set; }
    }
}
