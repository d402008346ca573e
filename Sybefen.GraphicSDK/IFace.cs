namespace Sybefen.GraphicSDK
{
    /// <summary>
    /// Represents the main body of a font.
    /// </summary>
    public interface IFace : IColorable
    {
        /// <summary>
        /// Gets or sets a value indicating whether this parent item is enabled.
        /// </summary>
        bool Enabled { get; set; }
    }
}
