using System.Collections.Generic;
using System.ComponentModel;

namespace Sybefen.GraphicSDK
{
    /// <summary>
    /// Represents an Sybefen Project container.
    /// </summary>
    public interface IProject : INotifyPropertyChanged
    {
        /// <summary>
        /// Gets the name of the project.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Gets the full path of the project file.
        /// </summary>
        string Filename { get; }

        /// <summary>
        /// Gets the project resource folder
        /// </summary>
        string ResourceFolderName { get; }

        /// <summary>
        /// Gets the width of the project
        /// </summary>
        int Width { get; }

        /// <summary>
        /// Gets the height of the project
        /// </summary>
        int Height { get; }

        /// <summary>
        /// Gets the zoom level of the project.
        /// </summary>
        int Zoom { get; }

        /// <summary>
        /// Gets an enumerable containing IGraphic objects.
        /// </summary>
        IEnumerable<IGraphic> Graphics { get; }

        /// <summary>
        /// Gets an enumerable containing IFont objects.
        /// </summary>
        IEnumerable<IFont> Fonts { get; }

        /// <summary>
        /// Gets an enumerable containing IMaterial objects.
        /// </summary>
        IEnumerable<IMaterial> Materials { get; } 

        /// <summary>
        /// Adds a new Graphic to this container.
        /// </summary>
        /// <returns>A new IGraphic instance.</returns>
        IGraphic AddGraphic();

        /// <summary>
        /// Adds a new Font to this container.
        /// </summary>
        /// <returns>A new IFont instance.</returns>
        IFont AddFont();

        /// <summary>
        /// Adds a new Material to this container.
        /// </summary>
        /// <returns>A new IMaterial instance.</returns>
        IMaterial AddMaterial();

        /// <summary>
        /// Gets the selected default font.
        /// </summary>
        IFont DefaultFont { get; }

        /// <summary>
        /// Gets the selected graphics.
        /// </summary>
        IGraphic SelectedGraphic { get; }

        /// <summary>
        /// Gets the selected font object.
        /// </summary>
        IFont SelectedFont { get; }

        /// <summary>
        /// Gets the selected material object.
        /// </summary>
        IMaterial SelectedMaterial { get; }

        /// <summary>
        /// Gets the next unique object id.
        /// </summary>
        long NextObjectId { get; }

        /// <summary>
        /// Gets a new unique id for this object.
        /// </summary>
        /// <returns>Returns a unique id.</returns>
        long GenerateUniqueId();
    }
}
