using System.ComponentModel;

namespace Sybefen.GraphicSDK
{
    /// <summary>
    /// Represents a property of an IBaseObject
    /// </summary>
    public enum AnimationChannel
    {
        /// <summary>
        /// Represents an Alpha animation channel.
        /// </summary>
        [Description("Alpha")]
        Alpha,

        /// <summary>
        /// Represents a Blur animation channel.
        /// </summary>
        [Description("Blur")]
        Blur,

        /// <summary>
        /// Represents a X animation channel.
        /// </summary>
        [Description("X")]
        PosX,

        /// <summary>
        /// Represents a Y animation channel.
        /// </summary>
        [Description("Y")]
        PosY,

        /// <summary>
        /// Represents a Rotation animation channel.
        /// </summary>
        [Description("Rotation")]
        Rotation,

        /// <summary>
        /// Represents a ScaleX animation channel.
        /// </summary>
        [Description("H. Scale")]
        ScaleX,

        /// <summary>
        /// Represents a ScaleY animation channel.
        /// </summary>
        [Description("V. Scale")]
        ScaleY,
    }
}
