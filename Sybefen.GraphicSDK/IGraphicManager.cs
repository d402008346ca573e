using System;
using System.Collections.Generic;
using System.Drawing;

namespace Sybefen.GraphicSDK
{
    /// <summary>
    /// Represents an Sybefen Graphic Manager
    /// </summary>
    public interface IGraphicManager
    {
        /// <summary>
        /// Gets the name of the Graphic Manager.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Initializes the Graphic Manager API.
        /// </summary>
        /// <returns>Value indicating whether or not the operation was successful or not.</returns>
        bool Initialize();

        /// <summary>
        /// Terminate the Graphic Manager.
        /// </summary>
        void Terminate();

        /// <summary>
        /// Gets a list of IProject (containter) objects.
        /// </summary>
        List<IProject> Projects { get; }
        
        /// <summary>
        /// Gest a project file format supported by this Graphic Manager.
        /// </summary>
        string ProjectFormat { get; }

        /// <summary>
        /// Creates an IProject instance that represents a new project.
        /// </summary>
        /// <param name="name">Project Name</param>
        /// <param name="width">Project Width</param>
        /// <param name="height">Project Height</param>
        /// <returns>An IProject instance.</returns>
        IProject CreateProject(string name, int width, int height);

        /// <summary>
        /// Load an existing project file.
        /// </summary>
        /// <param name="filename">Source Filename</param>
        /// <param name="append">Append to the Projects collection.</param>
        /// <returns>An IProject instance.</returns>
        IProject LoadProject(string filename, bool append);

        /// <summary>
        /// Save the selected project.
        /// </summary>
        /// <param name="project">The project to save.</param>
        /// <param name="filename">The destination filename.</param>
        /// <returns>Value indicating whether or not the operation was successful or not.</returns>
        bool SaveProject(IProject project, string filename = null);

        /// <summary>
        /// Remove a project from the volume container.
        /// </summary>
        /// <param name="project">The project to remove.</param>
        /// <returns>Value indicating whether or not the operation was successful or not.</returns>
        bool RemoveProject(IProject project);

        /// <summary>
        /// Remove a project from the volume container.
        /// </summary>
        /// <param name="filename">The project to remove.</param>
        /// <returns>Value indicating whether or not the operation was successful or not.</returns>
        bool RemoveProject(string filename);
        
        /// <summary>
        /// Render a new Font associated with the Graphic Manager.
        /// </summary>
        /// <param name="obj">The IFont object.</param>
        /// <param name="postProcess">Post-Process method handle.</param>
        /// <returns>Value indicating whether or not the Render was successful.</returns>
        bool Render(IFont obj, Action<Bitmap> postProcess);

        /// <summary>
        /// Render an IBaseObject associated with the Graphic Manager.
        /// </summary>
        /// <param name="obj">The IBaseObject.</param>
        /// <param name="postProcess">Post-Process method handle.</param>
        /// <returns>Value indicating whether or not the Render was successful.</returns>
        bool Render(IBaseObject obj, Action<Bitmap> postProcess);
        
        /// <summary>
        /// Render an IGraphic associated with the Graphic Manager.
        /// </summary>
        /// <param name="obj">The IGraphic.</param>
        /// <param name="postProcess">Post-Process method handle.</param>
        /// <returns>Value indicating whether or not the Render was successful.</returns>
        bool Render(IGraphic obj, Action<Bitmap> postProcess);
        
        /// <summary>
        /// Render an IMaterial associated with the Graphic Manager.
        /// </summary>
        /// <param name="obj">The IMaterial.</param>
        /// <param name="postProcess">Post-Process method handle.</param>
        /// <returns>Value indicating whether or not the Render was successful.</returns>
        bool Render(IMaterial obj, Action<Bitmap> postProcess);
    }
}
