using System.Collections.Generic;

namespace Sybefen.GraphicSDK
{
    /// <summary>
    /// Represents a list of animated objects.
    /// </summary>
    public interface IAnimatedObject
    {
        /// <summary>
        /// Gets the object to be animated.
        /// </summary>
        IBaseObject Object { get; }

        /// <summary>
        /// Gets a list of animated channels for this object.
        /// </summary>
        IEnumerable<IAnimatedChannel> Channels { get; }
    }
}
