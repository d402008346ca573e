namespace Sybefen.GraphicSDK
{
    /// <summary>
    /// Represents an IBaseObject capable of containing Sybefen graphics.
    /// </summary>
    public interface IQuadObject : IBaseObject
    {
        /// <summary>
        /// Gets or sets the Width dimension.
        /// </summary>
        double Width { get; set; }

        /// <summary>
        /// Gets or sets the Height dimension.
        /// </summary>
        double Height { get; set; }

        /// <summary>
        /// Gets or sets whether or not the Animation is allowed to loop.
        /// </summary>
        bool Loop { get; set; }

        /// <summary>
        /// Gets or sets whether or not the animation plays audio effects.
        /// </summary>
        bool Mute { get; set; }

        /// <summary>
        /// Gets or sets the multiplier for Animation speed.
        /// </summary>
        double AnimationSpeed { get; set; }

        /// <summary>
        /// Gets or sets the ScaleType for image or animation resizing.
        /// </summary>
        ScaleType ScaleType { get; set; }

        /// <summary>
        /// Gets or sets the Material used to color this QuadObject.
        /// </summary>
        IMaterial Material { get; set; }
    }
}
