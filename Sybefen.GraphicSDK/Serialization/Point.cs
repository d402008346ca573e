using System.Windows.Media.Media3D;
using System.Xml.Serialization;

namespace Sybefen.GraphicSDK.Serialization
{
    /// <summary>
    /// Represents a 3D point in space.
    /// </summary>
    public class Point
    {
        /// <summary>
        /// Initializes a new instance of a Point class.
        /// </summary>
        public Point()
        {
        }

        /// <summary>
        /// Initializes a new instance of a Point class.
        /// </summary>
        /// <param name="x">X coordinate.</param>
        /// <param name="y">Y coordinate.</param>
        /// <param name="z">Z coordinate.</param>
        public Point(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        /// <summary>
        /// Initializes a new instance of a Point class.
        /// </summary>
        /// <param name="p">An existing point from which to copy.</param>
        public Point(Point3D p)
        {
            // The parameterless constructor is kept because XmlSerializer needs it to create
            // instances on load.
            X = p.X;
            Y = p.Y;
            Z = p.Z;
        }

        /// <summary>
        /// Gets or sets the X coordinate.
        /// </summary>
        [XmlAttribute("x")]
        public double X { get; set; }

        /// <summary>
        /// Gets or sets the Y coordinate.
        /// </summary>
        [XmlAttribute("y")]
        public double Y { get; set; }

        /// <summary>
        /// Gets or sets the Z coordinate.
        /// </summary>
        [XmlAttribute("z")]
        public double Z { get; set; }

        /// <summary>
        /// Converts a Serializable Point into a Point3D object.
        /// </summary>
        /// <param name="p">A Point instance.</param>
        public static implicit operator Point3D(Point p)
        {
            // This lets a serialized Point be assigned straight to a Point3D such as
            // IBaseObject.Position. p must not be null, since its members are read directly.
            return new Point3D(p.X, p.Y, p.Z);
        }
    }
}
