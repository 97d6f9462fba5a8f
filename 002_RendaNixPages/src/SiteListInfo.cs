/*
 * XML shapes for the site list: a NewDataSet root with an optional XML Schema element and repeated
 * Sites elements, each holding one Column1 string.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace RendaNix.Pages
{
    [XmlRoot(ElementName = "Sites")]
    public class Sites
    {
        [XmlElement(ElementName = "Column1")]
        public string Column1 { get; set; }
    }

    [XmlRoot(ElementName = "NewDataSet")]
    public class SiteListInfo
    {
        [XmlElement(ElementName = "schema", Namespace = "http://www.w3.org/2001/XMLSchema")]
        public Schema Schema { get; set; }

        [XmlElement(ElementName = "Sites")]
        public List<Sites> Column1 { get; set; }
    }
}
