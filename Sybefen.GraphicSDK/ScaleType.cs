using System.ComponentModel;

namespace Sybefen.GraphicSDK
{
    /// <summary>
    /// Represents a QuadObject scale type.
    /// </summary>
    public enum ScaleType
    {
        /// <summary>
        /// Defaulted frame size.
        /// </summary>
        None,

        /// <summary>
        /// Size to fit allowable space.
        /// </summary>
        [Description("Size To Fit")]
        SizeToFit,

        /// <summary>
        /// Stretch to fit the allowable space.
        /// </summary>
        Stretch
    }
}
