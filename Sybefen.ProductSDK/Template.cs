using System.Collections.Generic;
using System.Xml.Serialization;

namespace Sybefen.ProductSDK
{
    /// <summary>
    /// A kind of graphic the product knows by its tags (object names); DatabaseLink names the
    /// product's table for it.
    /// </summary>
    public class Template
    {
        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public string Type { get; set; }

        [XmlAttribute]
        public string DatabaseLink { get; set; }

        [XmlElement("Tag")]
        public List<Tag> Tags { get; set; } = new List<Tag>();
    }

    public class Tag
    {
        [XmlAttribute]
        public string Name { get; set; }
    }
}
