namespace Sybefen.GraphicSDK
{
    /// <summary>
    /// Representas a font object.
    /// </summary>
    public interface IFont
    {
        /// <summary>
        /// Gets or sets the unique identifier for this object.
        /// </summary>
        long Id { get; set; }

        /// <summary>
        /// Gets or sets the name of this font.
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// Gets or sets the font's font family.
        /// </summary>
        string FontFamily { get; set; }

        /// <summary>
        /// Gets or sets the size of this font.
        /// </summary>
        int Size { get; set; }
        
        /// <summary>
        /// Gets or sets the kerning value.
        /// </summary>
        int Kerning { get; set; }

        /// <summary>
        /// Gets or sets a value, in pixels, of the distance between each linen of text.
        /// </summary>
        double Leading { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether or not every character is the same width.
        /// </summary>
        bool MonoSpace { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether or not all number share the same width.
        /// </summary>
        bool MonoSpaceNumbers { get; set; }

        /// <summary>
        /// Gets or sets a value, in degrees, that text can be rotated left or right. (Slant).
        /// </summary>
        int Slant { get; set; }

        /// <summary>
        /// Gets or sets the size used to scale upper-case characters when SmallCaps is enabled.
        /// </summary>
        int SmallCaps { get; set; }

        /// <summary>
        /// Gets or sets the value, in pixels, used to pad the space between characters.
        /// </summary>
        double Spacing { get; set; }

        /// <summary>
        /// Gets or sets the weight of this font.
        /// </summary>
        FontWeight Weight { get; set; }

        /// <summary>
        /// Gets or sets this font's style.
        /// </summary>
        FontStyle Style { get; set; }

        /// <summary>
        /// Gets or sets this font's width.
        /// </summary>
        int Width { get; set; }

        /// <summary>
        /// Gets an object containing Face attributes.
        /// </summary>
        IFace Face { get; }

        /// <summary>
        /// Gets an object containing Edge attributes.
        /// </summary>
        IEdge Edge { get; }

        /// <summary>
        /// Gets an object containing Shadow attributes.
        /// </summary>
        IShadow Shadow { get; }
    }
}
