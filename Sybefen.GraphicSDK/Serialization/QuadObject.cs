using System;
using System.Xml.Serialization;

namespace Sybefen.GraphicSDK.Serialization
{
    /// <summary>
    /// Represents data necessary to load QuadObject objects.
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(QuadObject))]
    public class QuadObject : BaseObject
    {
        /// <summary>
        /// Initializes a new instance of a QuadObject class.
        /// </summary>
        public QuadObject()
        {
            // -1 means no material, matching the copy constructor. ScaleType is left at its
            // default of None.
            MaterialId = -1;
            Loop = true;
            Mute = false;
            // AnimationSpeed is a multiplier, where 1 plays at normal rate and 2 plays twice as
            // fast.
            AnimationSpeed = 1;
        }

        /// <summary>
        /// Initializes a new instance of a QuadObject class.
        /// </summary>
        /// <param name="initialObj">An existing IQuadObject from which to copy.</param>
        public QuadObject(IQuadObject initialObj) : base(initialObj)
        {
            Width = initialObj.Width;
            Height = initialObj.Height;
            Loop = initialObj.Loop;
            Mute = initialObj.Mute;
            AnimationSpeed = initialObj.AnimationSpeed;
            // The material is saved by its Id rather than by reference. A null Material is written
            // as -1.
            MaterialId = initialObj.Material != null ? initialObj.Material.Id : -1;
            ScaleType = initialObj.ScaleType;
        }

        /// <summary>
        /// Gets or sets the Width dimension.
        /// </summary>
        [XmlAttribute("width")]
        public double Width { get; set; }

        /// <summary>
        /// Gets or sets the Height dimension.
        /// </summary>
        [XmlAttribute("height")]
        public double Height { get; set; }

        /// <summary>
        /// Gets or sets the multiplier for Animation speed.
        /// </summary>
        [XmlAttribute("animationSpeed")]
        public double AnimationSpeed { get; set; }

        /// <summary>
        /// Gets or sets whether or not the Animation is allowed to loop.
        /// </summary>
        [XmlAttribute("loop")]
        public bool Loop { get; set; }

        /// <summary>
        /// Gets or sets whether or not the animation plays audio effects.
        /// </summary>
        [XmlAttribute("muted")]
        public bool Mute { get; set; }

        /// <summary>
        /// Gets or sets the Material used to color this QuadObject.
        /// </summary>
        [XmlAttribute("materialId")]
        public long MaterialId { get; set; }
        
        /// <summary>
        /// Gets or sets the ScaleType for image or animation resizing.
        /// </summary>
        [XmlAttribute("scaleType")]
        public ScaleType ScaleType { get; set; }
    }
}
