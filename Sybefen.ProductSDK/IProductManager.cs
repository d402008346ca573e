using System.Collections.Generic;

namespace Sybefen.ProductSDK
{
    /// <summary>
    /// A product plug-in as its publishers see it.
    /// </summary>
    public interface IProductManager
    {
        /// <summary>
        /// The product's templates, matched against a project's graphics.
        /// </summary>
        List<Template> Templates { get; }
    }
}
