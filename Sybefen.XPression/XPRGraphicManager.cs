/*
 * Exposes the single shared XPression engine held by XPRInstance through IGraphicManager. Project,
 * font and material lists are rebuilt on each read from the engine's indexed collections, and
 * projects are wrapped by file name only. Load, save and remove find projects through the engine
 * or XPRInstance.FindProject, logging through a Logger that is disposed at the end of each call.
 * The Render overloads cast the interface object to its wrapper class and hand its engine object
 * to the matching XPRInstance.Render overload.
 */
using Sybefen.GraphicSDK;
using NormeVex;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Interop;
using System.Windows.Markup;
using XPression;

namespace Sybefen.XPression
{
    public class XPRGraphicManager : IGraphicManager
    {
        public XPRGraphicManager()
        {
        }

        public bool Initialize()
        {
            // Touching XPRInstance runs its static constructor, which creates the engine. The
            // result is true once the shared instance exists.
            return XPRInstance.Startup();
        }

        public void Terminate()
        {
        }

        public string Name => "XPression";

        public List<IProject> Projects
        {
            get
            {
                var projects = new List<IProject>();

                for(int i = 0; i < XPRInstance.Instance.Engine.ProjectCount; ++i)
                {
                    xpProject project;
                    if(XPRInstance.Instance.Engine.GetProject(i, out project))
                    {
                        // Each entry is a new Project keyed by the engine file name, so later
                        // calls on it find the same engine project through FindProject.
                        projects.Add(new Project(project.FileName));
                    }
                }

                return projects;
            }
        }

        public List<IFont> Fonts
        {
            get
            {
                var fonts = new List<IFont>();

                for (int i = 0; i < XPRInstance.Instance.Engine.FontCount; ++i)
                {
                    xpFont font;
                    if (XPRInstance.Instance.Engine.GetFont(i, out font))
                    {
                        fonts.Add(new Font(font));
                    }
                }

                return fonts;
            }
        }

        public List<IMaterial> Materials
        {
            get
            {
                var materials = new List<IMaterial>();

                for (int i = 0; i < XPRInstance.Instance.Engine.MaterialCount; ++i)
                {
                    xpMaterial material;
                    if (XPRInstance.Instance.Engine.GetMaterial(i, out material))
                    {
                        materials.Add(new Material(material));
                    }
                }

                return materials;
            }
        }

        /// <summary>
        /// Holds pairs of description and pattern separated by |, as Windows file dialogs expect.
        /// </summary>
        public string ProjectFilter => "XPression Project |*.xpf|All Files|*.*";

        public string ProjectFormat => "ST 3.0";

        public IProject CreateProject(string name, int width, int height)
        {
            return null;
        }

        /// <summary>
        /// Returns null when the engine already has a project under this name, and also when
        /// loading fails. With append, the file is added through AddProject; otherwise the engine's
        /// LoadProject is used.
        /// </summary>
        public IProject LoadProject(string filename, bool append)
        {
            IProject project = null;
            using (var logger = new Logger())
            {
                if (XPRInstance.Instance.Engine.GetProjectByName(filename, out var item) == false)
                {
                    if (append)
                    {
                        logger.Info("Loading project: {0}", filename);
                        if (XPRInstance.Instance.Engine.AddProject(filename, false))
                        {
                            project = new Project(filename);
                        }
                    }
                    else
                    {
                        logger.Info("Loading project: {0}", filename);
                        if (XPRInstance.Instance.Engine.LoadProject(filename))
                        {
                            project = new Project(filename);
                        }
                    }
                }
            }
            return project;
        }

        public bool SaveProject(IProject project, string filename = null)
        {
            using (var logger = new Logger())
            {
                // Looked up by project.Filename, as FindProject compares full engine file names.
                xpProject item = XPRInstance.Instance.FindProject(project.Filename);
                if (item != null)
                    if (item.SaveAs(filename))
                    {
                        logger.Info("Project {0} saved.", item.FileName);
                        return true;
                    }
            }

            return false;
        }

        public bool RemoveProject(string filename)
        {
            using (var logger = new Logger())
            {
                // The lookup is case-insensitive. The method returns false and logs nothing when
                // no loaded project matches.
                var project = XPRInstance.Instance.FindProject(filename);
                if (project != null)
                {
                    XPRInstance.Instance.Engine.RemoveProject(project);
                    logger.Info("Project {0} removed.", filename);
                    return true;
                }
            }
            return false;
        }

        public bool RemoveProject(IProject project)
        {
            // Same lookup by Filename as in SaveProject.
            return project != null && RemoveProject(project.Filename);
        }

        public IFont CreateFont(string name)
        {
            // A null name leaves the new font's name as the engine set it.
            var font = new Font(XPRInstance.Instance.Engine.CreateFont());
            if (name != null) font.Name = name;
            return font;
        }

        public bool Render(IFont obj, Action<Bitmap> postProcess)
        {
            // The cast expects this assembly's Font class. XPRInstance renders the engine font as
            // sample text.
            return XPRInstance.Instance.Render((obj as Font).BackingStore, postProcess);
        }

        public bool Render(IBaseObject obj, Action<Bitmap> postProcess)
        {
            return XPRInstance.Instance.Render((obj as Object).BackingStore, postProcess);
        }

        public bool Render(IGraphic obj, Action<Bitmap> postProcess)
        {
            // Passes no bounds, so XPRInstance crops to the scene's own width and height.
            return XPRInstance.Instance.Render((obj as Graphic).GetScene(false), null, postProcess);
        }

        public IMaterial CreateMaterial(string name)
        {
            var material = new Material(XPRInstance.Instance.Engine.CreateMaterial());
            if (name != null) material.Name = name;
            return material;
        }

        public bool Render(IMaterial obj, Action<Bitmap> postProcess)
        {
            // Renders the material's thumbnail rather than a scene.
            return XPRInstance.Instance.Render((obj as Material).BackingStore, postProcess);
        }
    }
}
