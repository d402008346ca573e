using System;
using System.Xml.Serialization;

namespace Sybefen.GraphicSDK.Serialization
{
    /// <summary>
    /// Represents data necessary to load BaseObject objects.
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(TextObject))]
    [XmlInclude(typeof(QuadObject))]
    [XmlInclude(typeof(EmbeddedObject))]
    public class BaseObject
    {
        /// <summary>
        /// Initializes a new instance of a BaseObject class.
        /// </summary>
        public BaseObject()
        {
            // XmlInclude on this class lets XmlSerializer write and read TextObject, QuadObject
            // and EmbeddedObject where a BaseObject is declared. An Id of -1 marks an object with
            // no id yet, and Project.Deserialize gives negative ids of graphic objects a fresh
            // value on load.
            Id = -1;
            // Parents are stored by id, and -1 means the object has no parent.
            ParentId = -1;
            Alpha = 1;
            Visible = true;
            Locked = false;
            Position = new Point();
            Rotation = new Point();
            // Scale defaults to 1 on every axis so an object keeps its size. Position and Rotation
            // default to the origin, since a new Point holds 0, 0, 0.
            Scale = new Point(1, 1, 1);
            Type = ObjectType.Unknown;
            MaskFile = null;
            // -1 marks a missing mask size, matching the copy constructor's mapping of null.
            MaskRectWidth = -1;
            MaskRectHeight = -1;
            SkipLastCrawlItem = false;
        }

        /// <summary>
        /// Initializes a new instance of a BaseObject class.
        /// </summary>
        /// <param name="initialObj">An existing IBaseObject from which to copy.</param>
        public BaseObject(IBaseObject initialObj)
        {
            Id = initialObj.Id;
            // The hierarchy is saved by parent id rather than by reference so it can round-trip
            // through XML. A null Parent is written as -1.
            ParentId = (initialObj.Parent == null) ? -1 : initialObj.Parent.Id;
            Name = initialObj.Name;
            Visible = initialObj.Visible;
            Locked = initialObj.Locked;
            Alpha = initialObj.Alpha;
            // Position is built from the X, Y and Z members of the source object.
            Position = new Point(initialObj.X, initialObj.Y, initialObj.Z);
            // Rotation and Scale are copied into Point instances, whose x, y and z are written as
            // XML attributes.
            Rotation = new Point(initialObj.Rotation);
            Scale = new Point(initialObj.Scale);
            Type = initialObj.Type;
            MaskFile = initialObj.MaskFile;
            // XmlSerializer cannot write a nullable double as an attribute, so a null width or
            // height is stored as -1.
            MaskRectWidth = initialObj.MaskRectWidth ?? -1;
            MaskRectHeight = initialObj.MaskRectHeight ?? -1;
            SkipLastCrawlItem = initialObj.SkipLastCrawlItem;
        }

        /// <summary>
        /// Gets or sets the object's unique identifier.
        /// </summary>
        [XmlAttribute("id")]
        public long Id { get; set; }

        /// <summary>
        /// Gets or sets the object's parent unique identifier in the object hierarchy.
        /// </summary>
        [XmlAttribute("parentId")]
        public long ParentId { get; set; }

        /// <summary>
        /// Gets or sets the name of the object.
        /// </summary>
        [XmlAttribute("name")]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the value indicating whether or not this object is visible.
        /// </summary>
        [XmlAttribute("visible")]
        public bool Visible { get; set; }

        /// <summary>
        /// Gets or sets the value indicating whether or not this object is locked.
        /// </summary>
        [XmlAttribute("locked")]
        public bool Locked { get; set; }

        /// <summary>
        /// Gets or sets the objects' Alpha channel value from 0.0 (Transparent) to 1.0 (Opaque).
        /// </summary>
        [XmlAttribute("alpha")]
        public double Alpha { get; set; }

        /// <summary>
        /// Gets or sets this object's type.
        /// </summary>
        [XmlAttribute("type")]
        public ObjectType Type { get; set; }

        /// <summary>
        /// Gets or sets the object's mask filename.
        /// </summary>
        [XmlAttribute("mask")]
        public string MaskFile { get; set; }

        /// <summary>
        /// Gets or sets the object's mask's width.
        /// </summary>
        [XmlAttribute("maskRectWidth")]
        public double MaskRectWidth { get; set; }

        /// <summary>
        /// Gets or sets the object's mask's height.
        /// </summary>
        [XmlAttribute("maskRectHeight")]
        public double MaskRectHeight { get; set; }

        /// <summary>
        /// Gets or sets the object's position in 3D space.
        /// </summary>
        [XmlElement("position")]
        public Point Position { get; set; }

        /// <summary>
        /// Gets or sets a object's rotation in 3D space.
        /// </summary>
        [XmlElement("rotation")]
        public Point Rotation { get; set; }

        /// <summary>
        /// Gets or sets the object's scaling in 3D space.
        /// </summary>
        [XmlElement("scale")]
        public Point Scale { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether or not to skip the object during Crawl rendering.
        /// </summary>
        [XmlElement("skipLastCrawlItem")]
        public bool SkipLastCrawlItem { get; set; }
    }
}
