using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using MineRia;

namespace Sybefen.GraphicSDK.Serialization
{
    /// <summary>
    /// Represents data necessary to load IGraphic objects.
    /// </summary>
    [Serializable]
    public class Project
    {
        /// <summary>
        /// Deserializes a serialized project.
        /// </summary>
        /// <param name="source">Serialized string.</param>
        /// <returns>A Deserialized Project instance.</returns>
        public static Project Deserialize(string source)
        {
            // Load serialized project
            var serializable = XmlHelper.Deserialize<Project>(source);

            // Fix ids
            serializable.Graphics.ForEach(x =>
            {
                // A negative Id marks an entry without an id. It takes the project counter's
                // current value, and the counter then advances. For example, with NextObjectId 7,
                // two graphics at -1 become 7 and 8, and the counter ends at 9.
                if (x.Id < 0)
                {
                    x.Id = serializable.NextObjectId++;
                }

                // Objects draw ids from their own graphic's NextObjectId, not the project counter,
                // so their ids are numbered per graphic.
                x.Objects.ForEach(y =>
                {
                    if (y.Id < 0)
                    {
                        y.Id = x.NextObjectId++;
                    }
                });
            });
            // Fonts and materials share the project counter with graphics, so the order of these
            // passes decides the numbers. Graphics are numbered first, then fonts, then materials.
            serializable.Fonts.ForEach(x =>
            {
                if (x.Id < 0)
                {
                    x.Id = serializable.NextObjectId++;
                }
            });
            serializable.Materials.ForEach(x =>
            {
                if (x.Id < 0)
                {
                    x.Id = serializable.NextObjectId++;
                }
            });

            return serializable;
        }

        /// <summary>
        /// Serializes a project.
        /// </summary>
        /// <param name="dest">The destination of the serialized project.</param>
        /// <returns>Value indicating whether or not the operation was successful.</returns>
        public bool Serialize(string dest)
        {
            return XmlHelper.Serialize(this, dest, true);
        }

        /// <summary>
        /// Gets or sets the Name of the project.
        /// </summary>
        [XmlAttribute("name")]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the width of the project.
        /// </summary>
        [XmlAttribute("width")]
        public int Width { get; set; }

        /// <summary>
        /// Gets or sets the height of the project.
        /// </summary>
        [XmlAttribute("height")]
        public int Height { get; set; }

        /// <summary>
        /// Gets or sets the zoom of the project.
        /// </summary>
        [XmlAttribute("zoom")]
        public int Zoom { get; set; }

        /// <summary>
        /// Gets or sets the Graphics in the project.
        /// </summary>
        [XmlArray("graphics"), XmlArrayItem("graphic")]
        public List<Graphic> Graphics { get; set; }

        /// <summary>
        /// Gets or sets the Fonts in the project.
        /// </summary>
        [XmlArray("fonts"), XmlArrayItem("font")]
        public List<Font> Fonts { get; set; }

        /// <summary>
        /// Gets or sets the Materials in the project.
        /// </summary>
        [XmlArray("materials"), XmlArrayItem("material")]
        public List<Material> Materials { get; set; }

        /// <summary>
        /// Gets or sets the SelectedGraphic of the project.
        /// </summary>
        [XmlAttribute("selectedGraphic")]
        public long SelectedGraphic { get; set; }

        /// <summary>
        /// Gets or sets the SelectedFont of the project.
        /// </summary>
        [XmlAttribute("selectedFont")]
        public long SelectedFont { get; set; }

        /// <summary>
        /// Gets or sets the SelectedMaterial of the project.
        /// </summary>
        [XmlAttribute("selectedMaterial")]
        public long SelectedMaterial { get; set; }

        /// <summary>
        /// Gets or sets the value used to generate unique ObjectId values.
        /// </summary>
        [XmlAttribute("nextObjectId")]
        public long NextObjectId { get; set; }

        /// <summary>
        /// Gets or sets the optional Resource Folder Name.
        /// </summary>
        [XmlAttribute("resourceFolderName")]
        public string ResourceFolderName { get; set; }

        /// <summary>
        /// Initializes a new instance of a new Project class.
        /// </summary>
        public Project()
        {
            // XmlSerializer uses this constructor, so the lists start empty rather than null.
            // Counting starts at 1, so ids issued from it differ from the 0 that stands for no
            // selection.
            Graphics = new List<Graphic>();
            Fonts = new List<Font>();
            Materials = new List<Material>();
            NextObjectId = 1;
        }

        /// <summary>
        /// Initializes a new instance of an existing Project class.
        /// </summary>
        /// <param name="source">A Project instance from wich to initialize this instance.</param>
        public Project(IProject source)
        {
            Name = source.Name;
            ResourceFolderName = source.ResourceFolderName;
            Width = source.Width;
            Height = source.Height;
            Zoom = source.Zoom;
            // Each live graphic, font and material is copied into its serializable counterpart.
            Graphics = (source.Graphics.Select(x => new Graphic(x)).ToList());
            Fonts = (source.Fonts.Select(x => new Font(x)).ToList());
            Materials = (source.Materials.Select(x => new Material(x)).ToList());
            // 0 means nothing is selected.
            SelectedFont = source.SelectedFont != null ? source.SelectedFont.Id : 0;
            SelectedGraphic = source.SelectedGraphic != null ? source.SelectedGraphic.Id : 0;
            SelectedMaterial = source.SelectedMaterial != null ? source.SelectedMaterial.Id : 0;
            // The counter is saved so that ids handed out after reload continue from this value.
            NextObjectId = source.NextObjectId;
        }
    }
}
