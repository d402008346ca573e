namespace Sybefen.GraphicSDK
{
    /// <summary>
    /// Represents an Sybefen graphic object type.
    /// </summary>
    public enum ObjectType
    {
        /// <summary>
        /// A text object.
        /// </summary>
        Text = 1,

        /// <summary>
        /// A quad object.
        /// </summary>
        Quad = 2,

        /// <summary>
        /// A group object.
        /// </summary>
        Group = 3,

        /// <summary>
        /// A base object.
        /// </summary>
        Object = 0,

        /// <summary>
        /// An embedded object.
        /// </summary>
        Embedded = 4,

        /// <summary>
        /// An unknown object.
        /// </summary>
        Unknown = 5,

        /// <summary>
        /// An object of a type not listed above.
        /// </summary>
        Other,

        /// <summary>
        /// An image object.
        /// </summary>
        Image,

        /// <summary>
        /// A changer text object.
        /// </summary>
        ChangerText
    }
}
