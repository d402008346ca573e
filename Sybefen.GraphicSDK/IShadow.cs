namespace Sybefen.GraphicSDK
{
    /// <summary>
    /// Represents a font shadow.
    /// </summary>
    public interface IShadow : IFace
    {
        /// <summary>
        /// Gets or sets the angle, in degrees, that the shadow is measured from the face/edge the shadow is offset.
        /// </summary>
        int Angle { get; set; }

        /// <summary>
        /// Gets or sets the offset, in pixels, of the shadow from the face/edge.
        /// </summary>
        int Offset { get; set; }
    }
}
