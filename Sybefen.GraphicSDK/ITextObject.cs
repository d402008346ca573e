namespace Sybefen.GraphicSDK
{
    /// <summary>
    /// Represents an IBaseObject capable of containing text data.
    /// </summary>
    public interface ITextObject : IBaseObject
    {
        /// <summary>
        /// Gets or sets the text to display.
        /// </summary>
        string Text { get; set; }
        
        /// <summary>
        /// Gets or sets the font used to render this text block.
        /// </summary>
        IFont Font { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether or not word wrap is enabled.
        /// </summary>
        bool WordWrapEnabled { get; set; }

        /// <summary>
        /// Gets or sets the width dimension used to measure when to wrap long text lines.
        /// </summary>
        double WordWrapSize { get; set; }
        
        /// <summary>
        /// Gests or sets a value indicatiang whether or not to size this object to fit a specified width.
        /// </summary>
        bool SizeToFitWidthEnabled { get; set; }

        /// <summary>
        /// Gests or sets the new width dimension.
        /// </summary>
        double SizeToFitWidth { get; set; }

        /// <summary>
        /// Gests or sets the width, above which, the resize logic is invoked.
        /// </summary>
        double SizeToFitWidthThreshold { get; set; }
        
        /// <summary>
        /// Gests or sets a value indicatiang whether or not to size this object to fit a specified height.
        /// </summary>
        bool SizeToFitHeightEnabled { get; set; }

        /// <summary>
        /// Gests or sets the new height dimension.
        /// </summary>
        double SizeToFitHeight { get; set; }

        /// <summary>
        /// Gests or sets the height, above which, the resize logic is invoked.
        /// </summary>
        double SizeToFitHeightThreshold { get; set; }

        /// <summary>
        /// Gets or sets the alignment used when displaying multiple lines of text.
        /// </summary>
        Alignment Alignment { get; set; }

        /// <summary>
        /// Gets or sets format string for date/time field.
        /// </summary>
        string Format { get; set; }

        /// <summary>
        /// Gets or sets a value indicating if the text should be capitalized or not.
        /// </summary>
        bool UpperCase { get; set; }
    }
}
