using System.Collections.Generic;
using System.Windows.Media;

namespace Sybefen.GraphicSDK
{
    /// <summary>
    /// Represents an animateble system color.
    /// </summary>
    public interface IAnimatedFont
    {
        /// <summary>
        /// Gets the owner Font object.
        /// </summary>
        IFont Font { get; }

        /// <summary>
        /// Gets the Font Color Alpha animation channel;
        /// </summary>
        IEnumerable<IKeyFrame> FaceColorA { get; }

        /// <summary>
        /// Gets the Font Color Red animation channel;
        /// </summary>
        IEnumerable<IKeyFrame> FaceColorR { get; }

        /// <summary>
        /// Gets the Font Color Green animation channel;
        /// </summary>
        IEnumerable<IKeyFrame> FaceColorG { get; }

        /// <summary>
        /// Gets the Font Color Blue animation channel;
        /// </summary>
        IEnumerable<IKeyFrame> FaceColorB { get; }
    }
}
