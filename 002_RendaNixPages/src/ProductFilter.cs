/*
 * Defines the XML shapes for a product-list response: a NewDataSet root holding a schema element
 * and repeated ProductList elements, each with one product name.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace RendaNix.Pages
{
    [XmlRootAttribute(ElementName = "ProductList")]
    public class ProductList
    {
        [XmlElementAttribute(ElementName = "ProductName")]
        public string ProductName { get; set; }
    }

    [XmlRootAttribute(ElementName = "NewDataSet")]
    public class ProductListResponce
    {
        [XmlElementAttribute(ElementName = "schema", Namespace = "http://www.w3.org/2001/XMLSchema")]
        public Schema Schema { get; set; }
        [XmlElementAttribute(ElementName = "ProductList")]
        public List<ProductList> ProductList { get; set; }
    }
}
