using System.Collections.Generic;
using System.ComponentModel;

namespace Sybefen.GraphicSDK
{
    /// <summary>
    /// Represents a material.
    /// </summary>
    public interface IMaterial : INotifyPropertyChanged, IColorable
    {
        /// <summary>
        /// Gets or sets the material's unique identifier.
        /// </summary>
        long Id { get; set; }
        
        /// <summary>
        /// Gets or sets the material's name.
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// Gets or sets the location of the material's source image to animate.
        /// </summary>
        string Filename { get; set; }

        /// <summary>
        /// Gets or sets the material's animation folder name.
        /// </summary>
        string AnimationFolderName { get; set; }

        /// <summary>
        /// Gets or sets a list of filenames that represent this Material's animation frames.
        /// </summary>
        List<string> AnimationFiles { get; set; }
    }
}
