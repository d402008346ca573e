/*
 * Wraps an engine text object. Text, font, format and small caps pass through to the engine, while
 * the size is read from the object's online bounding box. Width adds the fixed Padding on both
 * sides, and the coordinate conversions shift by one Padding, flipping Y against SceneHeight.
 * Layout settings such as word wrap, size-to-fit and alignment are held only in this wrapper.
 */
using Sybefen.GraphicSDK;
using System;
using XPression;

namespace Sybefen.XPression
{
    class TextObject : Object, ITextObject
    {
        private xpTextObject textObject;
        private double Padding = 10.0;

        public TextObject(xpScene scene, xpTextObject obj = null) : base(scene, obj as xpBaseObject)
        {
            textObject = obj;
        }

        public override ObjectType ObjectType => ObjectType.Text;

        public string Text
        {
            get { return textObject.Text; }
            set
            {
                textObject.Text = value;
            }
        }

        public double Width
        {
            get
            {
                var box = textObject.OnlineBoundingBox;
                // With a 200-wide box, the reported width is 220, because Padding is counted on
                // both sides. Height adds no padding.
                return box.Width + Padding * 2.0;
            }
        }

        public double Height
        {
            get
            {
                var box = textObject.OnlineBoundingBox;
                return box.Height;
            }
        }

        protected override double ConvertToPosX(double x)
        {
            return x + Padding;
        }

        protected override double ConvertToPosY(double y)
        {
            // Uses the same formula as ConvertToY, so the conversion undoes itself. With
            // SceneHeight 1080, y 50 and Height 40, it gives 1000, and 1080 - 1000 - 40 + 10
            // returns 50. Height comes from the current bounding box, so a text change between the
            // two calls shifts the result.
            return SceneHeight - y - Height + Padding;
        }

        protected override double ConvertToX(double posX)
        {
            return posX - Padding;
        }

        protected override double ConvertToY(double posY)
        {
            return SceneHeight - posY - Height + Padding;
        }

        public IFont Font
        {
            // Creates a new Font wrapper on each read.
            get { return new Font(textObject.CurrentFont); }
            set
            {
                textObject.CurrentFont = (value as Font).BackingStore;
            }
        }

        public double? MaximumWidth { get; set; }

        public double? MaximumHeight { get; set; }

        public bool WordWrapEnabled { get; set; }

        public double WordWrapSize { get; set; }

        public bool SizeToFitWidthEnabled { get; set; }

        public double SizeToFitWidth { get; set; }

        public double SizeToFitWidthThreshold { get; set; }

        public bool SizeToFitHeightEnabled { get; set; }

        public double SizeToFitHeight { get; set; }

        public double SizeToFitHeightThreshold { get; set; }

        public Alignment Alignment { get; set; }

        public string Format
        {
            get
            {
                // The format is stored as object metadata under the key format, not as an engine
                // text property.
                return Metadata.GetMetaData(textObject, "format");
            }
            set
            {
                Metadata.SetMetaData(textObject, "format", value);
            }
        }

        public bool UpperCase
        {
            // Reads true only when SmallCaps is exactly 100, and any other value reads false. The
            // setter writes only 100 or 0.
            get { return textObject.CurrentFont.SmallCaps == 100; }
            set
            {
                textObject.CurrentFont.SmallCaps = value ? 100 : 0;
            }
        }
    }
}
