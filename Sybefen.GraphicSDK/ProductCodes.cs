namespace Sybefen.GraphicSDK
{
    /// <summary>
    /// Represents known product codes between former systems and current systems.
    /// </summary>
    public static class ProductCodes
    {
        /// <summary>
        /// Represents a SuperTicker 2.5 volume.
        /// </summary>
        public const string SuperTicker_2_5 = "ST 2.5";

        /// <summary>
        /// Represents a SuperTicker 3.0 volume.
        /// </summary>
        public const string SuperTicker_3_0 = "ST 3.0";

        /// <summary>
        /// Represents a Chameleon volume.
        /// </summary>
        public const string Chameleon_1_0 = "CHAM 1.0";
    }
}
