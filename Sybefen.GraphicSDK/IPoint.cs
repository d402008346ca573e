namespace Sybefen.GraphicSDK
{
    /// <summary>
    /// Represents a 3D point.
    /// </summary>
    public interface IPoint
    {
        /// <summary>
        /// Gets or sets the x position.
        /// </summary>
        double X { get; set; }

        /// <summary>
        /// Gets or sets the y position.
        /// </summary>
        double Y { get; set; }
        
        /// <summary>
        /// Gets or sets the z position.
        /// </summary>
        double Z { get; set; }
    }
}
