using System.Xml.Serialization;

namespace Sybefen.GraphicSDK.Serialization {
    /// <summary>
    /// Serialization object used to save/load edge settings of an object.
    /// </summary>
    [System.Serializable]
    public class Edge {
        /// <summary>
        /// These defaults apply when a file has no edge element: disabled, size 10, opaque black.
        /// </summary>
        public Edge() {
            Enabled = false;
            Size = 10;
            Color = "#FF000000";
        }

        public Edge(IEdge initialObj) {
            Enabled = initialObj.Enabled;
            Size = initialObj.Size;
            // Colors are stored as strings through Tools, and StringToColor reads them back when
            // loading.
            Color = Tools.ColorToString(initialObj.Color);
        }

        /// <summary>
        /// Gets or sets a value indicating whether edge rendering is enabled for this object.
        /// </summary>
        /// <value><c>true</c> if enabled; otherwise, <c>false</c>.</value>
        [XmlAttribute("enabled")]
        public bool Enabled { get; set; }

        /// <summary>
        /// Gets or sets the size of the edge in pixels.
        /// </summary>
        /// <value>The size.</value>
        [XmlAttribute("size")]
        public int Size { get; set; }

        /// <summary>
        /// Gets or sets the color of the edge.
        /// </summary>
        /// <value>The color.</value>
        [XmlAttribute("color")]
        public string Color { get; set; }
    }

    /// <summary>
    /// Serialization object used to save/load face settings of an object.
    /// </summary>
    [System.Serializable]
    public class Face {
        /// <summary>
        /// A face is on by default, unlike edge and shadow, so text without a face element still
        /// renders its glyphs.
        /// </summary>
        public Face() {
            Enabled = true;
            Color = "#FF000000";
        }

        public Face(IFace initialObj) {
            Enabled = initialObj.Enabled;
            Color = Tools.ColorToString(initialObj.Color);
        }

        /// <summary>
        /// Gets or sets a value indicating whether face rendering is enabled for this object.
        /// </summary>
        /// <value><c>true</c> if enabled; otherwise, <c>false</c>.</value>
        [XmlAttribute("enabled")]
        public bool Enabled { get; set; }

        /// <summary>
        /// Gets or sets the color of the face of the object.
        /// </summary>
        /// <value>The color.</value>
        [XmlAttribute("color")]
        public string Color { get; set; }
    }

    /// <summary>
    /// Serialization object used to save/load shadow settings of an object.
    /// </summary>
    [System.Serializable]
    public class Shadow {
        /// <summary>
        /// A shadow is off by default, at 45 degrees with an offset of 10 and opaque black.
        /// </summary>
        public Shadow() {
            Enabled = false;
            Angle = 45;
            Offset = 10;
            Color = "#FF000000";
        }

        public Shadow(IShadow initialObj) {
            Enabled = initialObj.Enabled;
            Angle = initialObj.Angle;
            Offset = initialObj.Offset;
            Color = Tools.ColorToString(initialObj.Color);
        }

        /// <summary>
        /// Gets or sets a value indicating whether shadow is enabled for this object.
        /// </summary>
        /// <value><c>true</c> if enabled; otherwise, <c>false</c>.</value>
        [XmlAttribute("enabled")]
        public bool Enabled { get; set; }

        /// <summary>
        /// Gets or sets the angle of the shadow in degrees.
        /// </summary>
        /// <value>The angle.</value>
        [XmlAttribute("angle")]
        public int Angle { get; set; }

        /// <summary>
        /// Gets or sets the shadow offset.
        /// </summary>
        /// <value>The offset.</value>
        [XmlAttribute("offset")]
        public int Offset { get; set; }

        /// <summary>
        /// Gets or sets the color of the shadow.
        /// </summary>
        /// <value>The color.</value>
        [XmlAttribute("color")]
        public string Color { get; set; }
    }
}
