using System.Collections.Generic;

namespace Sybefen.GraphicSDK
{
    /// <summary>
    /// Represents an animation.
    /// </summary>
    public interface IAnimation
    {
        /// <summary>
        /// Gets or sets the animation's unique identifier.
        /// </summary>
        long Id { get; set; }

        /// <summary>
        /// Gets or sets the Name of this animation.
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// Gets or sets the time at which this animation will start playing.
        /// </summary>
        double StartTime { get; set; }

        /// <summary>
        /// Gets or sets the condition this animation is subject to.
        /// </summary>
        string Condition { get; set; }

        /// <summary>
        /// Gets an IEnumerable of animated objects.
        /// </summary>
        IEnumerable<IAnimatedObject> AnimatedObjects { get; }
    }
}
