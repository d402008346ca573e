namespace Sybefen.GraphicSDK
{
    /// <summary>
    /// Represents an IAnimatedChannel keyframe marker.
    /// </summary>
    public interface IKeyFrame
    {
        /// <summary>
        /// Gets or sets a time that represents this keyframe marker.
        /// </summary>
        double Time { get; set; }

        /// <summary>
        /// Gets or sets a value that represents Time double value associated with this keyframe marker.
        /// </summary>
        double Value { get; set; }
    }
}
