using System;
using System.Collections.Generic;

namespace Sybefen.GraphicSDK
{
    /// <summary>
    /// Represents a Timeline containing animations and keyframes.
    /// </summary>
    public interface ITimeline
    {
        /// <summary>
        /// Gets or sets the timeline's unique identifier.
        /// </summary>
        long Id { get; set; }
        
        /// <summary>
        /// Get or sets the Name of the timeline.
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// Gets or sets the time scale for this timeline.
        /// </summary>
        double TimeScale { get; set; }

        /// <summary>
        /// Gets or sets the duration of this timeline.
        /// </summary>
        Nullable<double> Duration { get; set; }
        
        /// <summary>
        /// Gets an enumerable IAnimation list.
        /// </summary>
        IEnumerable<IAnimation> Animations { get; }
    }
}
