namespace Sybefen.GraphicSDK
{
    /// <summary>
    /// Represents an IBaseObject capable of containing an Sybefen embedded graphics.
    /// </summary>
    public interface IEmbeddedObject : IBaseObject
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
        /// Gets or sets the location to a seg file to embed.
        /// </summary>
        string Location { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether or not this embedded graphics is muted.
        /// </summary>
        bool Mute { get; set; }
    }
}
