using System;
using System.Xml.Serialization;

namespace Sybefen.GraphicSDK.Serialization
{
    /// <summary>
    /// Represents data necessary to load TextObject objects.
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(TextObject))]
    public class TextObject : BaseObject
    {
        /// <summary>
        /// Initializes a new instance of a TextObject class.
        /// </summary>
        public TextObject()
        {
            // -1 means no font, matching the copy constructor.
            FontId = -1;
            // Alignment is set explicitly because the enum starts at 1. Its default value of 0
            // names no member.
            Alignment = Alignment.Left;
        }

        /// <summary>
        /// Initializes a new instance of a TextObject class.
        /// </summary>
        /// <param name="initialObj">An existing ITextObject from which to copy.</param>
        public TextObject(ITextObject initialObj) : base(initialObj)
        {
            Text = initialObj.Text;
            // The font is saved by its Id rather than by reference. A null Font is written as -1.
            FontId = initialObj.Font != null ? initialObj.Font.Id : -1;

            // Word Wrap
            WordWrapEnabled = initialObj.WordWrapEnabled;
            // The wrap width is copied even when wrapping is disabled, so re-enabling it after a
            // reload restores the old width.
            WordWrapSize = initialObj.WordWrapSize;

            // SizeToFitWidth
            SizeToFitWidthEnabled = initialObj.SizeToFitWidthEnabled;
            // The target and threshold are copied regardless of the Enabled flag. Per the property
            // docs, text wider than the threshold is resized to SizeToFitWidth.
            SizeToFitWidth = initialObj.SizeToFitWidth;
            SizeToFitWidthThreshold = initialObj.SizeToFitWidthThreshold;

            // SizeToFitHeight
            SizeToFitHeightEnabled = initialObj.SizeToFitHeightEnabled;
            // These follow the same rule as the width settings, applied to height.
            SizeToFitHeight = initialObj.SizeToFitHeight;
            SizeToFitHeightThreshold = initialObj.SizeToFitHeightThreshold;

            // Format & Alignment
            Format = initialObj.Format;
            // Format applies to date/time tags in the text. UpperCase capitalizes the text when
            // rendered.
            UpperCase = initialObj.UpperCase;
            Alignment = initialObj.Alignment;
        }

        /// <summary>
        /// Gets or sets the Text to display
        /// </summary>
        [XmlAttribute("text")]
        public string Text { get; set; }

        /// <summary>
        /// Gets or sets the Unique Id of the Font to use when rendering the Text.
        /// </summary>
        [XmlAttribute("fontId")]
        public long FontId { get; set; }

        /// <summary>
        /// Gets or sets the Alignment to use when aligning the Text Block.
        /// </summary>
        [XmlAttribute("alignment")]
        public Alignment Alignment { get; set; }

        /// <summary>
        /// Gets or sets the Format string to use when applying Date/Time tags.
        /// </summary>
        [XmlAttribute("format")]
        public string Format { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether or not the Text is capitalized.
        /// </summary>
        [XmlAttribute("upperCase")]
        public bool UpperCase { get; set; }

        /// <summary>
        /// Gets or sets a value capable of enabling or disabling the Word Wrap logic.
        /// </summary>
        [XmlAttribute("wordWrapEnabled")]
        public bool WordWrapEnabled { get; set; }

        /// <summary>
        /// Gets or sets the Width of the Text Block. The Text Block is only visible when WordWrapEnabled is True.
        /// </summary>
        [XmlAttribute("wordWrapSize")]
        public double WordWrapSize { get; set; }

        /// <summary>
        /// Gets or sets a value capable of enabling or disabling the SizeToFitWidth logic.
        /// </summary>
        [XmlAttribute("sizeToFitWidthEnabled")]
        public bool SizeToFitWidthEnabled { get; set; }

        /// <summary>
        /// Gets or sets the desired Width to obtain when the Width of the Text exceeds the SizeToFitWidthThreshold.
        /// </summary>
        [XmlAttribute("sizeToFitWidth")]
        public double SizeToFitWidth { get; set; }

        /// <summary>
        /// Gets or sets the Width of the Text above which the SizeToFitWidth is triggered.
        /// </summary>
        [XmlAttribute("sizeToFitWidthThreshold")]
        public double SizeToFitWidthThreshold { get; set; }

        /// <summary>
        /// Gets or sets a value capable of enabling or disabling the SizeToFitHeight logic.
        /// </summary>
        [XmlAttribute("sizeToFitHeightEnabled")]
        public bool SizeToFitHeightEnabled { get; set; }

        /// <summary>
        /// Gets or sets the desired Height to obtain when the Height of the Text exceeds the SizeToFitHeightThreshold.
        /// </summary>
        [XmlAttribute("sizeToFitHeight")]
        public double SizeToFitHeight { get; set; }

        /// <summary>
        /// Gets or sets the Height of the Text above which the SizeToFitHeight is triggered.
        /// </summary>
        [XmlAttribute("sizeToFitHeightThreshold")]
        public double SizeToFitHeightThreshold { get; set; }
    }
}
