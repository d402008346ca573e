using System.Collections.Generic;
using System.IO;
using System.Windows.Controls;
using MineRia;

namespace Sybefen.ProductSDK
{
    /// <summary>
    /// Base of a product plug-in: its tag-name rules, its publish control and its templates.
    /// </summary>
    public abstract class ProductManager : IProductManager
    {
        public abstract string ProductName { get; }

        public abstract bool UsesConditionalData { get; }

        public abstract bool UsesZones { get; }

        public abstract string FormatTagName(string baseName, int? index);

        public abstract bool ParseTagName(string name, out string baseName, out int? index);

        public abstract UserControl GetPublishControl();

        public List<Template> Templates { get; private set; }

        /// <summary>
        /// Reads the templates from the data file beside the product's assembly, named after the
        /// product, e.g. Chameleon.xml beside Sybefen.Chameleon.dll.
        /// </summary>
        public void LoadTemplates()
        {
            var folder = Path.GetDirectoryName(GetType().Assembly.Location);
            Templates = XmlHelper.Deserialize<List<Template>>(Path.Combine(folder, ProductName + ".xml"));
        }
    }
}
