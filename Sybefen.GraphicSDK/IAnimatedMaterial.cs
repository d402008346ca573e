using System.Collections.Generic;
using System.Windows.Media;

namespace Sybefen.GraphicSDK
{
    /// <summary>
    /// Represents an animateble system color.
    /// </summary>
    public interface IAnimatedMaterial
    {
        /// <summary>
        /// Gets the owner Material object.
        /// </summary>
        IMaterial Material { get; }

        /// <summary>
        /// Gets the Material Color Alpha animation channel;
        /// </summary>
        IEnumerable<IKeyFrame> ColorA { get; }
        
        /// <summary>
        /// Gets the Material Color Red animation channel;
        /// </summary>
        IEnumerable<IKeyFrame> ColorR { get; }
        
        /// <summary>
        /// Gets the Material Color Green animation channel;
        /// </summary>
        IEnumerable<IKeyFrame> ColorG { get; }
        
        /// <summary>
        /// Gets the Material Color Blue animation channel;
        /// </summary>
        IEnumerable<IKeyFrame> ColorB { get; }
    }
}
