namespace Sybefen.GraphicSDK
{
    /// <summary>
    /// Represents a set of keyframes for 'Name' to animate 'Property' over 'Duration'.
    /// </summary>
    public interface IAnimationTemplate
    {
        /// <summary>
        /// Gets or sets the animation template's unique identifier.
        /// </summary>
        long Id { get; set; }

        /// <summary>
        /// Gets or sets the Template Name.
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// Gets or sets the Animation Duration.
        /// </summary>
        int Duration { get; set; }

        /// <summary>
        /// Gets or sets the Animation Property.
        /// </summary>
        string Property { get; set; }
    }
}
