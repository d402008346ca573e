namespace Sybefen.GraphicSDK
{
    /// <summary>
    /// Represents a font edge.
    /// </summary>
    public interface IEdge : IFace
    {
        /// <summary>
        /// Gets or sets the width, in pixels, the edge extends beyond the extremes of its respective face.
        /// </summary>
        int Size { get; set; }
    }
}
