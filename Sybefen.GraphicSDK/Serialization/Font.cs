using System;
using System.Xml.Serialization;

using NormeVex.Xml;

namespace Sybefen.GraphicSDK.Serialization {
    /// <summary>
    /// Serialization object used to save/load font settings.
    /// </summary>
    [System.Serializable]
    public class Font {
        /// <summary>
        /// Used when loading; a font without a face, edge or shadow element keeps their defaults.
        /// </summary>
        public Font() {
            Face = new Face();
            Edge = new Edge();
            Shadow = new Shadow();
        }

        /// <summary>
        /// Copies every font setting, including the face, edge and shadow.
        /// </summary>
        public Font(IFont initialObj) {
            Id = initialObj.Id;
            FontFamily = initialObj.FontFamily;
            Kerning = initialObj.Kerning;
            Leading = initialObj.Leading;
            MonoSpace = initialObj.MonoSpace;
            MonoSpaceNumbers = initialObj.MonoSpaceNumbers;
            Name = initialObj.Name;
            Size = initialObj.Size;
            Slant = initialObj.Slant;
            SmallCaps = initialObj.SmallCaps;
            Spacing = initialObj.Spacing;
            Weight = initialObj.Weight;
            Style = initialObj.Style;
            Width = initialObj.Width;

            // Face, edge and shadow are rebuilt as new serialization objects, so the saved font
            // does not point at the live ones.
            Face = new Face(initialObj.Face);
            Edge = new Edge(initialObj.Edge);
            Shadow = new Shadow(initialObj.Shadow);
        }

        [XmlAttribute("id")]
        public long Id { get; set; }
        /// <summary>
        /// Determines the sequence of font characteristics used when selecting a font
        /// from the Avalon font subsystem.
        /// </summary>
        [XmlAttribute("fontFamily")]
        public string FontFamily { get; set; }
        /// <summary>
        /// Horizontal shift between glyph pixel sample points in root pixels.
        /// Affects the rendered size of glyphs.
        /// </summary>
        [XmlAttribute("kerning")]
        public int Kerning { get; set; }
        /// <summary>
        /// Additional space between rendered lines of text.
        /// </summary>
        [XmlAttribute("leading")]
        public double Leading { get; set; }
        /// <summary>
        /// Specifies if selected font is forced into monospace mode.
        /// Affects the rendered size of text as well as the choice of font. Should be
        /// true for fixed-width text (i.e. ticker and data elements).
        /// </summary>
        [XmlAttribute("monoSpace")]
        public bool MonoSpace { get; set; }
        /// <summary>
        /// Specifies if the selected font is forced into monospace mode, but the numbers individually (proportional) 
        /// </summary>
        [XmlAttribute("monoSpaceNumbers")]
        public bool MonoSpaceNumbers { get; set; }
        /// <summary>
        /// Name of this style (usually family name)
        /// </summary>
        [XmlAttribute("name")]
        public string Name { get; set; }
        /// <summary>
        /// Requested rendering size.
        /// </summary>
        [XmlAttribute("size")]
        public int Size { get; set; }
        /// <summary>
        /// Loosely adjusts italic slant.
        /// </summary>
        [XmlAttribute("slant")]
        public int Slant { get; set; }
        /// <summary>
        /// Controls the use of upper case letters only for individual glyphs.
        /// </summary>
        [XmlAttribute("smallCaps")]
        public int SmallCaps { get; set; }
        /// <summary>
        /// Additional space between rendered glyphs.
        /// </summary>
        [XmlAttribute("spacing")]
        public double Spacing { get; set; }
        /// <summary>
        /// Style of font weight to request from the Avalon font subsystem.
        /// </summary>
        [XmlAttribute("weight")]
        public FontWeight Weight { get; set; }
        /// <summary>
        /// Style of font to request from the Avalon font subsystem.
        /// </summary>
        [XmlAttribute("style")]
        public FontStyle Style { get; set; }
        /// <summary>
        /// Requested percent from normal glyph width (used for condensed, expanded text).
        /// </summary>
        [XmlAttribute("width")]
        public int Width { get; set; }
        /// <summary>
        /// The look of the face of the glyphs.
        /// </summary>
        [XmlElement("face")]
        public Face Face { get; set; }
        /// <summary>
        /// The look of the edge of this style.
        /// </summary>
        [XmlElement("edge")]
        public Edge Edge { get; set; }
        /// <summary>
        /// The look of the shadow of the glyphs.
        /// </summary>
        [XmlElement("shadow")]
        public Shadow Shadow { get; set; }
    }
}
