using System;
using System.Collections.Generic;
using System.Xml.Serialization;

using NormeVex.Xml;

namespace Sybefen.GraphicSDK.Serialization {
    /// <summary>
    /// Serialization object used to save/load materials on a project.
    /// </summary>
    [System.Serializable]
    public class Material {
        public Material() {
        }

        public Material(IMaterial initialObj) {
            Id = initialObj.Id;
            Name = initialObj.Name;
            Filename = initialObj.Filename;
            Color = Tools.ColorToString(initialObj.Color);
            AnimationFolderName = initialObj.AnimationFolderName;
            // The list itself is shared, not copied, so later changes to the live material's list
            // also show up here.
            AnimationFiles = initialObj.AnimationFiles;
        }

        [XmlAttribute("id")]
        public long Id { get; set; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        [XmlAttribute("name")]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the filename.
        /// </summary>
        /// <value>The filename.</value>
        [XmlAttribute("filename")]
        public string Filename { get; set; }

        /// <summary>
        /// Gets or sets the animation folder name.
        /// </summary>
        /// <value>The animation folder name.</value>
        [XmlAttribute("animationFolderName")]
        public string AnimationFolderName { get; set; }

        /// <summary>
        /// Gets or sets the animation files.
        /// </summary>
        /// <value>The animation files.</value>
        [XmlAttribute("animationFiles")]
        public List<string> AnimationFiles { get; set; }

        /// <summary>
        /// Gets or sets the color.
        /// </summary>
        /// <value>The color.</value>
        [XmlAttribute("color")]
        public string Color { get; set; }
    }
}
