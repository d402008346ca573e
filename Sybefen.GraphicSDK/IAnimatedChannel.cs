using System.Collections.Generic;

namespace Sybefen.GraphicSDK
{
    /// <summary>
    /// Represents a list of animated channels.
    /// </summary>
    public interface IAnimatedChannel
    {
        /// <summary>
        /// Gets the Animation channel of this item.
        /// </summary>
        AnimationChannel Channel { get; }

        /// <summary>
        /// Gets or sets a value indicating whether or not this channel is animated.
        /// </summary>
        bool IsEnabled { get; set; }

        /// <summary>
        /// Gets a list of Keyframes for this channel.
        /// </summary>
        IEnumerable<IKeyFrame> KeyFrames { get; }
    }
}
