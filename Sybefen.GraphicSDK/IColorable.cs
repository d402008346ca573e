using System.Windows.Media;

namespace Sybefen.GraphicSDK
{
    /// <summary>
    /// Indicates that a derived class contains a system color.
    /// </summary>
    public interface IColorable
    {
        /// <summary>
        /// Gets or sets the system Color used to render faces.
        /// </summary>
        Color Color { get; set; }
    }
}
