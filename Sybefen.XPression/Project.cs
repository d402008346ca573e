/*
 * Wraps one engine project, identified only by its file name, behind the IProject interface. The
 * class keeps no engine reference: each member calls GetProject, which asks XPRInstance for the
 * loaded project whose file name matches Filename, so changing Name or Filename re-targets all
 * later calls. The Graphics, Fonts and Materials getters build new wrapper lists on each read from
 * the engine's indexed collections. The Add, Find and Remove methods act on whichever project
 * matches at call time. Width and Height are fixed, and object ids come from a counter held in
 * this instance.
 */
using Sybefen.GraphicSDK;
using NormeVex;
using NormeVex.ViewModel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Drawing;
using System.Windows;
using System.Windows.Media;
using XPression;

namespace Sybefen.XPression
{
    class Project : ModelBase, IProject
    {
        public Project(string filename)
        {
            Filename = filename;
        }

        public string ResourceFolderName { get; set; }

        public EventHandler ProjectClosed { get; set; }

        public IEnumerable<IGraphic> Graphics
        {
            get
            {
                List<IGraphic> graphics = new List<IGraphic>();

                // Returns an empty list when no loaded project matches Filename. Each scene
                // becomes a Graphic holding only the scene's name and id, not the engine scene
                // itself.
                xpProject project = GetProject();
                if (project != null)
                {
                    xpScene scene;
                    for (int i = 0; i < project.SceneCount; ++i)
                    {
                        // Indices whose lookup fails are skipped, so the list can hold fewer
                        // entries than SceneCount.
                        if (project.GetScene(i, out scene))
                        {
                            graphics.Add(new Graphic(this, scene.Name, scene.ID));
                        }
                    }
                }

                return graphics;
            }
        }

        public IEnumerable<IFont> Fonts
        {
            get
            {
                List<IFont> fonts = new List<IFont>();

                xpProject project = GetProject();
                if (project != null)
                {
                    xpFont font;
                    for (int i = 0; i < project.FontCount; ++i)
                    {
                        if (project.GetFont(i, out font))
                        {
                            fonts.Add(new Font(font));
                        }
                    }
                }

                return fonts;
            }
        }

        public IEnumerable<IMaterial> Materials
        {
            get
            {

                List<IMaterial> materials = new List<IMaterial>();

                xpProject project = GetProject();
                if (project != null)
                {
                    xpMaterial material;
                    for (int i = 0; i < project.MaterialCount; ++i)
                    {
                        if (project.GetMaterial(i, out material))
                        {
                            // A material whose wrapper constructor throws is left out of the list,
                            // and the read goes on with the next index.
                            try
                            {
                                materials.Add(new Material(material));
                            }
                            catch
                            {

                            }
                        }
                    }
                }

                return materials;
            }
        }

        public bool IsReadOnly { get { return false; } }

        /// <summary>
        /// Reads only the last path part, so a Filename of C:\Shows\News.xpf reads as News.xpf, and
        /// reads Untitled when Filename is null. Setting Name replaces the whole Filename, and the
        /// engine lookup compares full file names.
        /// </summary>
        public string Name
        {
            get
            {
                if (Filename == null)
                    return "Untitled";

                return Path.GetFileName(Filename);
            }
            set
            {
                Filename = value;
            }
        }

        public string Filename { get; set; }

        public bool IsValid
        {
            get
            {
                // Any exception raised while looking up the project is reported as not valid
                // rather than passed on.
                try
                {
                    return GetProject() != null;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        public xpProject GetProject()
        {
            // Compares Filename case-insensitively with the file names of the projects loaded in
            // the engine, and returns null when none matches.
            return XPRInstance.Instance.FindProject(Filename);
        }

        /// <summary>
        /// Looks the scene up by name in this project first, and searches the whole engine by id
        /// only if that fails. If no project matches Filename, it returns null without trying the
        /// id. copy is passed unchanged to both lookups.
        /// </summary>
        public xpScene GetScene(string name, int id, bool copy = false)
        {
            xpScene scene = null;

            var project = GetProject();
            if (project != null && !project.GetSceneByName(name, out scene, copy))
            {
                XPRInstance.Instance.Engine.GetSceneByID(id, out scene, copy);
            }

            return scene;
        }

        public IGraphic AddGraphic()
        {
            // Precondition: a loaded project must match Filename, since the result of GetProject
            // is used directly. Returns null when the engine does not create the scene.
            if (GetProject().CreateScene(true, out xpScene scene))
            {
                return new Graphic(this, scene.Name, scene.ID);
            }

            return null;
        }

        public bool RemoveGraphic(string name)
        {
            return GetProject().DeleteSceneByName(name);
        }

        public IFont AddFont()
        {
            return new Font(GetProject().CreateFont());
        }

        public IFont FindFont(string name)
        {
            var font = FindFont(GetProject(), name);
            return font != null ? new Font(font) : null;
        }

        private static xpFont FindFont(xpProject project, string name)
        {
            // Checks that the name exists before fetching it, and returns null if either step
            // fails.
            if (project.FontExistsByName(name) && project.GetFontByName(name, out var font))
            {
                return font;
            }
            return null;
        }

        public bool RemoveFont(string name)
        {
            var project = GetProject();
            var font = FindFont(project, name);
            // Returns false without calling DeleteFont when no font has that name.
            return font != null && project.DeleteFont(font);
        }

        public IMaterial AddMaterial()
        {
            return new Material(GetProject().CreateMaterial());
        }

        public IMaterial FindMaterial(string name)
        {
            var material = FindMaterial(GetProject(), name);
            return material != null ? new Material(material) : null;
        }

        private static xpMaterial FindMaterial(xpProject project, string name)
        {
            if (project.MaterialExistsByName(name) && project.GetMaterialByName(name, out var material))
            {
                return material;
            }
            return null;
        }

        public bool RemoveMaterial(string name)
        {
            var project = GetProject();
            var material = FindMaterial(project, name);
            return material != null && project.DeleteMaterial(material);
        }

        public int Width
        {
            get
            {
                // Width and Height are fixed at 1920 by 1080 and are not read from the engine
                // project.
                return 1920;
            }
        }

        public int Height
        {
            get
            {
                return 1080;
            }
        }

        /// <summary>
        /// The default is the font at index 0 of the project, or null if the project has nothing at
        /// that index.
        /// </summary>
        public IFont DefaultFont => GetProject().GetFont(0, out var font) ? new Font(font) : null;

        public IMaterial DefaultMaterial => GetProject().GetMaterial(0, out var material) ? new Material(material) : null;

        public IGraphic SelectedGraphic { get; private set; }

        public IFont SelectedFont { get; private set; }

        public IMaterial SelectedMaterial { get; private set; }

        public long NextObjectId { get; private set; }

        public int Zoom { get; private set; }

        /// <summary>
        /// Returns the current counter and then increments it. Starting from 0, the first call
        /// gives 0 and the next gives 1. Each new Project instance starts again at 0.
        /// </summary>
        public long GenerateUniqueId()
        {
            return NextObjectId++;
        }
    }
}
