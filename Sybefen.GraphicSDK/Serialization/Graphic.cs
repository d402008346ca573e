/*
 * Holds a graphic in the flat form written to and read from XML. Copying from a live graphic turns
 * each object into a serializable subtype through CreateObject and drops objects it cannot handle.
 * Timelines are copied and then filtered. When loading, the parameterless constructor supplies the
 * values that stay in place for attributes the file lacks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

using NormeVex.Xml;

namespace Sybefen.GraphicSDK.Serialization {
    /// <summary>
    /// Serialization object used to save/load graphics.
    /// </summary>
    [System.Serializable]
    public class Graphic {
        /// <summary>
        /// XmlSerializer calls this constructor when loading, so these values remain for every
        /// attribute or list missing from the file.
        /// </summary>
        public Graphic() {
            Name = "";
            Id = -1;
            Objects = new List<BaseObject>();
            Timelines = new List<Timeline>();
            Locked = false;
            Visible = true;
            DataCount = 3;
            PopCount = 1;
            MaxPerTopic = 0;
            IsAsset = false;
            IsCrawl = false;
            IsCrawlBackground = false;
        }

        public Graphic(IGraphic source) {
            Name = source.Name;
            Id = source.Id;
            X = source.X;
            Y = source.Y;
            Z = source.Z;
            Width = source.Width;
            Height = source.Height;
            // Objects whose type CreateObject does not handle come back null and are removed, so
            // the list never holds null entries.
            Objects = source.Objects.Select(CreateObject).Where(x => x != null).ToList();
            // Since && binds tighter than ||, a timeline is kept when any animation has animated
            // objects or when Duration is 0 or more; a timeline whose source had no duration
            // (stored as -1) and whose animations have no animated objects is dropped.
            Timelines = source.Timelines.Select(x => new Timeline(x)).Where(x => x.Animations.Count > 0 && x.Animations.Any(y => y.AnimatedObjects.Count > 0) || x.Duration >= 0).ToList();
            Zone = source.Zone;
            Locked = source.Locked;
            Visible = source.Visible;
            NextObjectId = source.NextObjectId;
            DataCount = source.DataCount;
            PopCount = source.PopCount;
            MaxPerTopic = source.MaxPerTopic;
            IsAsset = source.IsAsset;
            IsCrawl = source.IsCrawl;
            CrawlSpeed = source.CrawlSpeed;
            IsCrawlBackground = source.IsCrawlBackground;
        }

        [XmlAttribute("name")]
        public string Name { get; set; }

        [XmlAttribute("id")]
        public long Id { get; set; }

        [XmlArray("objects")]
        [XmlArrayItem("object")]
        public List<BaseObject> Objects { get; set; }

        [XmlArray("timelines")]
        [XmlArrayItem("timeline")]
        public List<Timeline> Timelines { get; set; }

        [XmlAttribute("x")]
        public int X { get; set; }

        [XmlAttribute("y")]
        public int Y { get; set; }

        [XmlAttribute("z")]
        public int Z { get; set; }

        [XmlAttribute("width")]
        public int Width { get; set; }

        [XmlAttribute("height")]
        public int Height { get; set; }

        [XmlAttribute("zone")]
        public string Zone { get; set; }

        [XmlAttribute("visible")]
        public bool Visible { get; set; }

        [XmlAttribute("locked")]
        public bool Locked { get; set; }

        [XmlAttribute("nextObjectId")]
        public long NextObjectId { get; set; }

        [XmlAttribute("dataCount")]
        public int DataCount { get; set; }

        [XmlAttribute("popCount")]
        public int PopCount { get; set; }

        [XmlAttribute("maxPerTopic")]
        public int MaxPerTopic { get; set; }

        [XmlAttribute("isAsset")]
        public bool IsAsset { get; set; }

        [XmlAttribute("isCrawl")]
        public bool IsCrawl { get; set; }

        [XmlAttribute("crawlSpeed")]
        public double CrawlSpeed { get; set; }

        [XmlAttribute("isCrawlBackground")]
        public bool IsCrawlBackground { get; set; }

        /// <summary>
        /// Group, Object and Unknown objects are saved only with the base settings; any other
        /// type not listed gives null.
        /// </summary>
        public static BaseObject CreateObject(IBaseObject obj) {
            // The form is chosen by the Type value the object reports, not by its runtime type.
            switch (obj.Type) {
                case ObjectType.Text: {
                        return new TextObject(obj as ITextObject);
                    }
                case ObjectType.Quad: {
                        return new QuadObject(obj as IQuadObject);
                    }
                // These three types are saved only with the base object settings.
                case ObjectType.Group:
                case ObjectType.Object:
                case ObjectType.Unknown: {
                        return new BaseObject(obj);
                    }
                case ObjectType.Embedded: {
                        return new EmbeddedObject(obj as IEmbeddedObject);
                    }
                default: {
                        return null;
                    }
            }
        }
    }
}
