// Stand-in for the XPression engine (a renderer that is not rebuilt here). A plain in-memory engine
// with only the members Sybefen.XPression calls: the engine holds projects; a project holds scenes,
// fonts and materials; a scene holds objects, metadata, a scene director and its online state.
// A project file is this stand-in's own plain XML:
//   <project><scene name="..."><object type="Text|Quad|Group" name="..." text="..." /></scene></project>
// Nothing is drawn: rendered frames and thumbnails are blank images, and there are no transitions.
// Scene copies are not made (the copy flag gives the scene itself); other flag arguments are unused.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Xml.Linq;

namespace XPression
{
    static class Items
    {
        /// <summary>
        /// The item at index, false when the index is out of range or the slot is empty.
        /// </summary>
        public static bool Get<T>(List<T> list, int index, out T item) where T : class
        {
            return (item = index >= 0 && index < list.Count ? list[index] : null) != null;
        }
    }

    public class xpEngine
    {
        readonly List<xpProject> projects = new List<xpProject>();
        readonly List<xpFont> fonts = new List<xpFont>();
        readonly List<xpMaterial> materials = new List<xpMaterial>();
        readonly List<xpTransitionFactory> transitionFactories = new List<xpTransitionFactory>();

        public int ProjectCount => projects.Count;

        public bool GetProject(int index, out xpProject project) => Items.Get(projects, index, out project);

        public bool GetProjectByName(string fileName, out xpProject project)
        {
            return (project = projects.FirstOrDefault(x => string.Equals(x.FileName, fileName, StringComparison.OrdinalIgnoreCase))) != null;
        }

        /// <summary>
        /// Adds the project read from the file alongside the loaded ones.
        /// </summary>
        public bool AddProject(string fileName, bool flag)
        {
            var project = xpProject.Read(fileName);
            if (project != null) projects.Add(project);
            return project != null;
        }

        /// <summary>
        /// Replaces the loaded projects with the one read from the file; they stay when reading fails.
        /// </summary>
        public bool LoadProject(string fileName)
        {
            var project = xpProject.Read(fileName);
            if (project == null) return false;
            projects.Clear();
            projects.Add(project);
            return true;
        }

        public void RemoveProject(xpProject project) => projects.Remove(project);

        public bool GetSceneByID(int id, out xpScene scene, bool copy)
        {
            return (scene = projects.SelectMany(x => x.Scenes).FirstOrDefault(x => x.ID == id)) != null;
        }

        /// <summary>
        /// A scene of no project, held by the caller.
        /// </summary>
        public bool CreateScene(bool flag, out xpScene scene)
        {
            scene = new xpScene(null);
            return true;
        }

        /// <summary>
        /// The engine's fonts and materials are its own followed by those of every loaded project.
        /// </summary>
        public int FontCount => fonts.Concat(projects.SelectMany(x => x.Fonts)).Count();

        public bool GetFont(int index, out xpFont font) => Items.Get(fonts.Concat(projects.SelectMany(x => x.Fonts)).ToList(), index, out font);

        public xpFont CreateFont()
        {
            fonts.Add(new xpFont());
            return fonts.Last();
        }

        public int MaterialCount => materials.Concat(projects.SelectMany(x => x.Materials)).Count();

        public bool GetMaterial(int index, out xpMaterial material) => Items.Get(materials.Concat(projects.SelectMany(x => x.Materials)).ToList(), index, out material);

        public xpMaterial CreateMaterial()
        {
            materials.Add(new xpMaterial());
            return materials.Last();
        }

        public bool GetTransitionFactory(int index, out xpTransitionFactory factory) => Items.Get(transitionFactories, index, out factory);
    }

    public class xpEngineClass : xpEngine
    {
    }

    public class xpProject
    {
        internal readonly List<xpScene> Scenes = new List<xpScene>();
        internal readonly List<xpFont> Fonts = new List<xpFont>();
        internal readonly List<xpMaterial> Materials = new List<xpMaterial>();

        xpProject(string fileName)
        {
            FileName = fileName;
        }

        public string FileName { get; }

        /// <summary>
        /// Null when the file is missing, unreadable or not a project file. Objects of other types
        /// than Text, Quad and Group are left out.
        /// </summary>
        internal static xpProject Read(string fileName)
        {
            XElement root;
            try
            {
                root = XElement.Load(fileName);
            }
            catch (Exception)
            {
                return null;
            }
            if (root.Name != "project") return null;

            var project = new xpProject(fileName);
            foreach (var element in root.Elements("scene"))
            {
                project.CreateScene(true, out var scene);
                scene.Name = (string)element.Attribute("name");
                foreach (var item in element.Elements("object"))
                {
                    if (scene.CreateObject((string)item.Attribute("type"), out var obj))
                    {
                        obj.Name = (string)item.Attribute("name");
                        if (obj is xpTextObject text) text.Text = (string)item.Attribute("text");
                    }
                }
            }
            return project;
        }

        /// <summary>
        /// Writes the scenes and their objects to the file; false when it cannot be written. The
        /// project keeps its own file name.
        /// </summary>
        public bool SaveAs(string fileName)
        {
            var root = new XElement("project", Scenes.Select(x => new XElement("scene", Attribute("name", x.Name),
                x.Objects.Select(o => new XElement("object", Attribute("type", o.TypeName), Attribute("name", o.Name), Attribute("text", (o as xpTextObject)?.Text))))));
            try
            {
                root.Save(fileName);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        static XAttribute Attribute(string name, string value) => value == null ? null : new XAttribute(name, value);

        public int SceneCount => Scenes.Count;

        public bool GetScene(int index, out xpScene scene) => Items.Get(Scenes, index, out scene);

        public bool GetSceneByName(string name, out xpScene scene, bool copy) => (scene = Scenes.FirstOrDefault(x => x.Name == name)) != null;

        public bool CreateScene(bool flag, out xpScene scene)
        {
            Scenes.Add(scene = new xpScene(this));
            return true;
        }

        public bool DeleteSceneByName(string name) => Scenes.Remove(Scenes.FirstOrDefault(x => x.Name == name));

        public int FontCount => Fonts.Count;

        public bool GetFont(int index, out xpFont font) => Items.Get(Fonts, index, out font);

        public bool FontExistsByName(string name) => Fonts.Any(x => x.Name == name);

        public bool GetFontByName(string name, out xpFont font) => (font = Fonts.FirstOrDefault(x => x.Name == name)) != null;

        public xpFont CreateFont()
        {
            Fonts.Add(new xpFont());
            return Fonts.Last();
        }

        public bool DeleteFont(xpFont font) => Fonts.Remove(font);

        public int MaterialCount => Materials.Count;

        public bool GetMaterial(int index, out xpMaterial material) => Items.Get(Materials, index, out material);

        public bool MaterialExistsByName(string name) => Materials.Any(x => x.Name == name);

        public bool GetMaterialByName(string name, out xpMaterial material) => (material = Materials.FirstOrDefault(x => x.Name == name)) != null;

        public xpMaterial CreateMaterial()
        {
            Materials.Add(new xpMaterial());
            return Materials.Last();
        }

        public bool DeleteMaterial(xpMaterial material) => Materials.Remove(material);
    }

    public interface IxpScene
    {
        int Width { get; }

        int Height { get; }
    }

    public class xpScene : IxpScene
    {
        static int lastID;
        internal readonly List<xpBaseObject> Objects = new List<xpBaseObject>();

        internal xpScene(xpProject project)
        {
            Project = project;
            Name = "Scene " + ID;
        }

        public xpProject Project { get; }

        public int ID { get; } = ++lastID;

        public string Name { get; set; }

        public int Width { get; } = 1920;

        public int Height { get; } = 1080;

        public Dictionary<string, string> MetaData { get; } = new Dictionary<string, string>();

        public xpSceneDirector SceneDirector { get; } = new xpSceneDirector();

        public int ObjectCount => Objects.Count;

        public bool GetObject(int index, out xpBaseObject obj) => Items.Get(Objects, index, out obj);

        /// <summary>
        /// Types other than Text, Quad and Group are not made and give false.
        /// </summary>
        public bool CreateObject(string typeName, out xpBaseObject obj, xpBaseObject parent = null)
        {
            obj = typeName switch { "Text" => new xpTextObject(), "Quad" => new xpQuadObject(), "Group" => new xpBaseObject(), _ => null };
            if (obj == null) return false;
            obj.TypeName = typeName;
            obj.Parent = parent;
            Objects.Add(obj);
            return true;
        }

        public bool DeleteObject(xpBaseObject obj) => Objects.Remove(obj);

        public bool GetRenderedFrame(int frame, int width, int height, out xpImage image, bool flag1 = false, bool flag2 = false)
        {
            image = new xpImage(width, height);
            return true;
        }

        public bool GetThumbnail(out xpImage image) => GetRenderedFrame(0, Width, Height, out image);

        public bool IsOnline { get; private set; }

        public int DefaultFramebufferID { get; }

        public int DefaultFramebufferLayer { get; }

        public bool SetOnline(int framebufferID, int layer, int frame, xpTransition transition)
        {
            IsOnline = true;
            return true;
        }

        public bool SetOffline(xpTransition transition)
        {
            IsOnline = false;
            return true;
        }

        public int DefaultTransInFactory { get; }

        public int DefaultTransInMode { get; }

        public double DefaultTransInDuration { get; }

        public double DefaultTransInOffset { get; }

        public int DefaultTransOutFactory { get; }

        public int DefaultTransOutMode { get; }

        public double DefaultTransOutDuration { get; }

        public double DefaultTransOutOffset { get; }
    }

    public class xpSceneGroup : xpScene
    {
        internal readonly List<xpScene> Scenes = new List<xpScene>();

        internal xpSceneGroup(xpProject project) : base(project)
        {
        }

        public int SceneCount => Scenes.Count;

        public bool GetScene(int index, out xpScene scene) => Items.Get(Scenes, index, out scene);
    }

    public enum PlayState
    {
        Stopped,
        Playing
    }

    public enum SceneDirectorState
    {
    }

    /// <summary>
    /// Holds the play state and position; nothing is animated, so a scene lasts 0.
    /// </summary>
    public class xpSceneDirector
    {
        public double Position { get; set; }

        public double Duration { get; }

        public PlayState PlayState { get; private set; }

        public void Stop() => PlayState = PlayState.Stopped;

        public void PlayRange(double start, double length)
        {
            Position = start;
            PlayState = PlayState.Playing;
        }
    }

    public class xpTransitionFactory
    {
        readonly List<xpTransition> transitions = new List<xpTransition>();

        public bool GetTransition(int index, out xpTransition transition) => Items.Get(transitions, index, out transition);
    }

    public class xpTransition
    {
        public double Duration { get; set; }

        public double Offset { get; set; }
    }

    public class xpBoundingBox
    {
        public double MinX { get; set; }

        public double MaxY { get; set; }

        public double Width { get; set; }

        public double Height { get; set; }
    }

    public class xpBaseObject
    {
        readonly List<xpMaterial> materials = new List<xpMaterial>();

        public string TypeName { get; internal set; }

        public string Name { get; set; }

        internal xpBaseObject Parent { get; set; }

        public bool GetParent(out xpBaseObject parent) => (parent = Parent) != null;

        public Dictionary<string, string> MetaData { get; } = new Dictionary<string, string>();

        public double Alpha { get; set; } = 1;

        public bool Visible { get; set; } = true;

        public bool IsPublished { get; set; }

        public double PosX { get; set; }

        public double PosY { get; set; }

        public double PosZ { get; set; }

        public double RotX { get; set; }

        public double RotY { get; set; }

        public double RotZ { get; set; }

        public double ScaleX { get; set; } = 1;

        public double ScaleY { get; set; } = 1;

        public double ScaleZ { get; set; } = 1;

        /// <summary>
        /// Centred on the object's position; empty but for a quad, as text is not measured.
        /// </summary>
        public virtual xpBoundingBox BoundingBox => new xpBoundingBox();

        public xpBoundingBox OnlineBoundingBox => BoundingBox;

        public double OnlinePosX => PosX + (Parent?.OnlinePosX ?? 0);

        public double OnlinePosY => PosY + (Parent?.OnlinePosY ?? 0);

        public int MaterialCount => materials.Count;

        public bool GetMaterial(int index, out xpMaterial material) => Items.Get(materials, index, out material);

        /// <summary>
        /// Setting a slot past the last one adds empty slots up to it.
        /// </summary>
        public void SetMaterial(int index, xpMaterial material)
        {
            while (materials.Count <= index) materials.Add(null);
            materials[index] = material;
        }
    }

    public class xpTexturedObject : xpBaseObject
    {
    }

    public class xpTextObject : xpTexturedObject
    {
        public string Text { get; set; }

        /// <summary>
        /// The stand-in has no text tags, so this is the text itself.
        /// </summary>
        public string TextWithTags
        {
            get { return Text; }
            set { Text = value; }
        }

        public xpFont CurrentFont { get; set; } = new xpFont();

        public bool AutoScale { get; set; }

        public int AutoScaleMode { get; set; }

        public double AutoScaleTarget { get; set; }

        public bool AutoSqueeze { get; set; }

        public int AutoSqueezeMode { get; set; }

        public double AutoSqueezeWidth { get; set; }
    }

    public class xpQuadObject : xpTexturedObject
    {
        public float Width { get; set; }

        public float Height { get; set; }

        public override xpBoundingBox BoundingBox => new xpBoundingBox { MinX = -Width / 2, MaxY = Height / 2, Width = Width, Height = Height };
    }

    public class xpFont
    {
        static int count;

        public string Name { get; set; } = "Font " + ++count;

        public int SmallCaps { get; set; }
    }

    public class xpMaterial
    {
        static int count;
        readonly List<xpBaseShader> shaders = new List<xpBaseShader>();

        public string Name { get; set; } = "Material " + ++count;

        public int ShaderCount => shaders.Count;

        public bool GetShader(int index, out xpBaseShader shader) => Items.Get(shaders, index, out shader);

        public bool AddShader(string typeName, int index, out xpBaseShader shader)
        {
            shaders.Insert(index, shader = new xpBaseShader { TypeName = typeName });
            return true;
        }

        public void DeleteShaderByIndex(int index) => shaders.RemoveAt(index);

        /// <summary>
        /// A blank 64 by 64 image.
        /// </summary>
        public bool GetThumbnail(out xpImage image)
        {
            image = new xpImage(64, 64);
            return true;
        }
    }

    public class xpBaseShader
    {
        public string TypeName { get; internal set; }

        public string FileName { get; private set; }

        public int Width { get; private set; }

        public int Height { get; private set; }

        public void SetFileName(string fileName) => FileName = fileName;

        /// <summary>
        /// Reads the image file for its pixel size.
        /// </summary>
        public void ReloadFile()
        {
            using (var image = Image.FromFile(FileName))
            {
                Width = image.Width;
                Height = image.Height;
            }
        }
    }

    public class xpImage
    {
        internal xpImage(int width, int height)
        {
            Width = width;
            Height = height;
        }

        internal int Width { get; }

        internal int Height { get; }
    }

    public static class xpTools
    {
        /// <summary>
        /// A blank (transparent) bitmap of the image's size.
        /// </summary>
        public static Bitmap xpImageToBitmap(xpImage image, bool flag = false) => new Bitmap(image.Width, image.Height);
    }
}
