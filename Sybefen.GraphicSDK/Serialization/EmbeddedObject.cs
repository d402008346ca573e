/*
 * Holds an embedded object's settings for XML: the base object settings plus width, height,
 * location and mute, all written as attributes.
 */
using System;
using System.Xml.Serialization;

using NormeVex.Xml;

namespace Sybefen.GraphicSDK.Serialization {
    /// <summary>
    /// Serialization object used to save/load embedded objects on a graphic.
    /// </summary>
    [System.Serializable, XmlInclude(typeof(EmbeddedObject))]
    public class EmbeddedObject : BaseObject {
        /// <summary>
        /// XmlSerializer needs this constructor to build the object when loading.
        /// </summary>
        public EmbeddedObject() {
        }

        public EmbeddedObject(IEmbeddedObject initialObj)
            : base(initialObj) {
            Width = initialObj.Width;
            Height = initialObj.Height;
            Location = initialObj.Location;
            Mute = initialObj.Mute;
        }

        [XmlAttribute("width")]
        public double Width { get; set; }

        [XmlAttribute("height")]
        public double Height { get; set; }

        [XmlAttribute("location")]
        public string Location { get; set; }

        [XmlAttribute("mute")]
        public bool Mute { get; set; }
    }
}
