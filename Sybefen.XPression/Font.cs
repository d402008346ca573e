/*
 * Adapts an engine font to the IFont interface; Graphic.CreateFont wraps a font newly created in
 * the scene's project in one of these. The engine font given to the constructor becomes
 * BackingStore, and Name and SmallCaps read and write it directly, so every other holder of that
 * engine font sees their values.
 */
using Sybefen.GraphicSDK;
using NormeVex.ViewModel;
using XPression;

namespace Sybefen.XPression
{
    /// <summary>
    /// Wraps an engine font. Name and SmallCaps are passed to the engine font; the other settings
    /// are only held here.
    /// </summary>
    class Font : WrappingModelBase<xpFont>, IFont
    {
        public Font(xpFont font) : base(font)
        {
        }

        public string Name
        {
            get { return BackingStore.Name; }
            set { BackingStore.Name = value; }
        }

        public int SmallCaps
        {
            get { return BackingStore.SmallCaps; }
            set { BackingStore.SmallCaps = value; }
        }

        /// <summary>
        /// Id and the settings below start at their defaults in each new wrapper; they are not read
        /// from the engine font.
        /// </summary>
        public long Id { get; set; }

        public string FontFamily { get; set; }

        public int Size { get; set; }

        public int Kerning { get; set; }

        public double Leading { get; set; }

        public bool MonoSpace { get; set; }

        public bool MonoSpaceNumbers { get; set; }

        public int Slant { get; set; }

        public double Spacing { get; set; }

        public FontWeight Weight { get; set; }

        public FontStyle Style { get; set; }

        public int Width { get; set; }

        public IFace Face { get; }

        public IEdge Edge { get; }

        public IShadow Shadow { get; }
    }
}
