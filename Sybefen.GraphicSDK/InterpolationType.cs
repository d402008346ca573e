namespace Sybefen.GraphicSDK
{
    /// <summary>
    /// Represents an interpolation type.
    /// </summary>
    public enum InterpolationType
    {
        /// <summary>
        /// Linear interpolation.
        /// </summary>
        Linear,

        /// <summary>
        /// Quadratic interpolation.
        /// </summary>
        Quadratic,

        /// <summary>
        /// Bezier interpolation.
        /// </summary>
        Bezier
    }
}
