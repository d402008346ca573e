using System.Collections.Generic;
using System.Windows.Media;
using Sybefen.GraphicSDK;
using NormeVex.ViewModel;
using XPression;

namespace Sybefen.XPression
{
    /// <summary>
    /// Wraps an engine material. Name is passed to the engine material; the other settings are
    /// only held here.
    /// </summary>
    class Material : WrappingModelBase<xpMaterial>, IMaterial
    {
        public Material(xpMaterial material) : base(material)
        {
        }

        public string Name
        {
            get { return BackingStore.Name; }
            set { BackingStore.Name = value; }
        }

        public long Id { get; set; }

        public string Filename { get; set; }

        public string AnimationFolderName { get; set; }

        public List<string> AnimationFiles { get; set; }

        public Color Color { get; set; }
    }
}
