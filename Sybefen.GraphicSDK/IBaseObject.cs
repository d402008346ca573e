using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Media.Media3D;

namespace Sybefen.GraphicSDK
{
    /// <summary>
    /// Represents an Sybefen graphic object.
    /// </summary>
    public interface IBaseObject : INotifyPropertyChanged
    {
        /// <summary>
        /// Gets the parent IGraphic.
        /// </summary>
        IGraphic Graphic { get; }

        /// <summary>
        /// Gets or sets the object's unique identifier.
        /// </summary>
        long Id { get; set; }

        /// <summary>
        /// Gets or sets the objects name.
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether or not the object is visible.
        /// </summary>
        bool Visible { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether or not the object is published.
        /// </summary>
        bool Published { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether or not the object is locked.
        /// </summary>
        bool Locked { get; set; }

        /// <summary>
        /// Gets or sets the objects' Alpha channel value from 0.0 (Transparent) to 1.0 (Opaque).
        /// </summary>
        double Alpha { get; set; }

        /// <summary>
        /// Gets or sets the object's position in 3D space.
        /// </summary>
        Point3D Position { get; set; }

        /// <summary>
        /// Gets or sets a object's rotation in 3D space.
        /// </summary>
        Point3D Rotation { get; set; }

        /// <summary>
        /// Gets or sets the object's scaling in 3D space.
        /// </summary>
        Point3D Scale { get; set; }

        /// <summary>
        /// Gets or sets the X coordinate in 3D space.
        /// </summary>
        double X { get; set; }

        /// <summary>
        /// Gets or sets the Y coordinate in 3D space.
        /// </summary>
        double Y { get; set; }

        /// <summary>
        /// Gets or sets the Z coordinate in 3D space.
        /// </summary>
        double Z { get; set; }

        /// <summary>
        /// Relatively moved this object by the x and y values.
        /// </summary>
        /// <param name="x">Horizontal distance to move this object.</param>
        /// <param name="y">Vertical distance to move this object.</param>
        void MoveBy(double x, double y);

        /// <summary>
        /// Gets or sets this object's parent.
        /// </summary>
        IBaseObject Parent { get; set; }

        /// <summary>
        /// Gets a list of child objects that are parented to this object.
        /// </summary>
        IEnumerable<IBaseObject> Children { get; }

        /// <summary>
        /// Gets the object's mask filename.
        /// </summary>
        string MaskFile { get; set; }

        /// <summary>
        /// Gets the object's mask's width.
        /// </summary>
        double? MaskRectWidth { get; set; }

        /// <summary>
        /// Gets the object's mask's height.
        /// </summary>
        double? MaskRectHeight { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether or not to skip the object during Crawl rendering.
        /// </summary>
        bool SkipLastCrawlItem { get; set; }

        /// <summary>
        /// Gets the Type of graphic object.
        /// </summary>
        ObjectType Type { get; }
    }
}
