/*
 * Loads graphic plugins, reads and writes projects, turns a graphic into XML text, imports a
 * simple XML graphic file into a project, and builds unique default names. Import reads each
 * object element of type text or quad onto a newly added graphic, and adds a font or material to
 * the project only when none with that exact name exists. Most naming helpers end in
 * BruteForceNamer, which counts up from a start index until the formatted name is absent from a
 * list, compared case-insensitively under the current culture. The per-graphic helpers first
 * narrow that list to names sharing the prefix; the project-level ones check every name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;

using Sybefen.GraphicSDK.Serialization;

using MineRia;

using NormeVex.Reflection;
using NormeVex.Xml;

using Graphic = Sybefen.GraphicSDK.Serialization.Graphic;
using Project = Sybefen.GraphicSDK.Serialization.Project;

namespace Sybefen.GraphicSDK {
    /// <summary>
    ///     The graphic manager.
    /// </summary>
    /// <remarks>
    ///     <para>
    ///         The manager has many utility functions used by the editor and more importantly will
    ///         load all <see cref="IGraphicManager" /> plugin's and create objects.
    ///     </para>
    ///     <para>
    ///         The graphic manager looks for plugins defined with the pattern of 'Sybefen.*.dll' where
    ///         the plugin implements the <see cref="IGraphicManager" /> interface.
    ///     </para>
    /// </remarks>
    public static class GraphicManager {
        /// <summary>
        ///     Loads the graphics.
        /// </summary>
        /// <param name="fileLocation">The file location.</param>
        /// <returns>The loaded graphic managers.</returns>
        public static List<IGraphicManager> LoadGraphics(string fileLocation = null) {
            // Plugins are looked up only next to this assembly, never in fileLocation, and only
            // files matching Sybefen.*.dll are scanned.
            var result =
                Reflection.LoadPlugins<IGraphicManager>(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),
                                                        "Sybefen.*.dll");

            // Each plugin is initialized in the order LoadPlugins returned it; an exception from
            // one Initialize call stops the loop and propagates, so later plugins stay
            // uninitialized and no list is returned.
            result.ForEach(x => x.Initialize());

            return result;
        }

        /// <summary>
        /// Reading and validating the file is left entirely to Project.Deserialize.
        /// </summary>
        public static Project LoadProject(string filename) {
            return Project.Deserialize(filename);
        }

        public static bool SaveProject(IProject project, string filename) {
            // GetDirectoryName gives null for a root path or a null filename; nothing is written
            // then and false is returned.
            var directory = Path.GetDirectoryName(filename);
            if (directory == null) {
                return false;
            }

            // The target folder is created first, so saving into a new folder works; the call does
            // nothing if it already exists. A bare file name has an empty folder and saves into
            // the current one.
            if (directory.Length > 0) {
                Directory.CreateDirectory(directory);
            }

            // The live project is first copied into its serialization form; the result of
            // Serialize becomes this method's result.
            var serialized = new Project(project);
            return serialized.Serialize(filename);
        }

        public static string SerializeGraphic(IGraphic graphic) {
            var serialized = new Graphic(graphic);
            using (var stream = new MemoryStream()) {
                if (XmlHelper.SerializeToStream(serialized, stream, true)) {
                    // The bytes are read from a fresh stream so reading starts at the beginning,
                    // not at the end where writing left the position; StreamReader uses a byte
                    // order mark to pick the encoding if one is present.
                    using (var reader = new StreamReader(new MemoryStream(stream.ToArray()))) {
                        return reader.ReadToEnd();
                    }
                }
            }

            // An empty string, not null, tells the caller that serialization failed.
            return string.Empty;
        }

        public static IGraphic ImportGraphic(IProject project, string filename) {
            // With DTDs ignored and no resolver, doctype declarations are skipped and no external
            // resource is fetched while loading.
            var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
            XElement root;
            using (var xmlReader = XmlReader.Create(filename, settings)) {
                // A file without a root graphic element leaves root null; nothing is imported then.
                root = XDocument.Load(xmlReader).Element("graphic");
            }

            if (root == null) {
                return null;
            }

            // The graphic is added before any object is read, so a root with no usable objects
            // still leaves a new empty graphic in the project.
            var graphic = project.AddGraphic();
            foreach (var element in root.Elements("object")) {
                IBaseObject obj = null;
                // The type is compared ordinally and case-sensitively; a missing or other type
                // leaves obj null, so that element's name, position and material are skipped too.
                var type = XmlUtils.ReadAttribute(element, "type", default(string));
                if (string.Equals(type, "text")) {
                    var text = graphic.CreateText();
                    text.Text = XmlUtils.ReadAttribute(element, "text", string.Empty);
                    obj = text;

                    var fontElement = element.Element("font");
                    if (fontElement != null) {
                        var fontName = XmlUtils.ReadAttribute(fontElement, "name", default(string));
                        if (!string.IsNullOrEmpty(fontName)) {
                            // An existing font with the same exact name is reused as is; the size
                            // and family in the file are then ignored.
                            var font = project.Fonts.FirstOrDefault(x => string.Equals(x.Name, fontName));
                            if (font == null) {
                                font = project.AddFont();
                                font.Name = fontName;
                                // A missing size or family attribute keeps the value the newly
                                // added font already has.
                                font.Size = XmlUtils.ReadAttribute(fontElement, "size", font.Size);
                                font.FontFamily = XmlUtils.ReadAttribute(fontElement, "family", font.FontFamily);
                            }
                        }
                    }
                } else if (string.Equals(type, "quad")) {
                    var quad = graphic.CreateQuad();
                    // A quad without width or height attributes gets 10 by 10.
                    quad.Width = XmlUtils.ReadAttribute(element, "width", 10.0);
                    quad.Height = XmlUtils.ReadAttribute(element, "height", 10.0);
                    obj = quad;
                }

                if (obj != null) {
                    // Without a name attribute the object keeps the name it got when created; a
                    // missing x, y or z gives 0.
                    obj.Name = XmlUtils.ReadAttribute(element, "name", obj.Name.ToString());
                    obj.X = XmlUtils.ReadAttribute(element, "x", 0.0);
                    obj.Y = XmlUtils.ReadAttribute(element, "y", 0.0);
                    obj.Z = XmlUtils.ReadAttribute(element, "z", 0.0);

                    var materialElement = element.Element("material");
                    if (materialElement != null) {
                        var materialName = XmlUtils.ReadAttribute(materialElement, "name", default(string));
                        if (!string.IsNullOrEmpty(materialName)) {
                            var material = project.Materials.FirstOrDefault(x => string.Equals(x.Name, materialName));
                            if (material == null) {
                                material = project.AddMaterial();
                                material.Name = materialName;
                                // When the color attribute yields no value the new material keeps
                                // its created color.
                                var color = XmlUtils.ReadAttribute(materialElement, "color", default(string));
                                if (color != null) {
                                    material.Color = Tools.StringToColor(color);
                                }

                                material.Filename = XmlUtils.ReadAttribute(materialElement, "filename", material.Filename);
                            }
                        }
                    }
                }
            }

            return graphic;
        }

        /// <summary>
        /// Every graphic name in the project is checked; for example existing "Graphic1" and
        /// "graphic2" give "Graphic3".
        /// </summary>
        public static string GetDefaultGraphicName(IProject project) {
            return BruteForceNamer(project.Graphics.Select(x => x.Name).ToList(), "Graphic{0}");
        }

        public static string GetDefaultFontName(IProject project) {
            return BruteForceNamer(project.Fonts.Select(x => x.Name).ToList(), "Font{0}");
        }

        public static string GetDefaultMaterialName(IProject project) {
            return BruteForceNamer(project.Materials.Select(x => x.Name).ToList(), "Material{0}");
        }

        public static string GetDefaultTextName(IGraphic graphic) {
            // Only names with this prefix, in any case, can clash with the generated names, so
            // filtering them first makes the list shorter without changing the result.
            return BruteForceNamer(graphic.Objects.Where(x => x.Name.StartsWith("Text", StringComparison.CurrentCultureIgnoreCase)).Select(x => x.Name).ToList(),
                                   "Text{0}");
        }

        public static string GetDefaultQuadName(IGraphic graphic) {
            return BruteForceNamer(graphic.Objects.Where(x => x.Name.StartsWith("Quad", StringComparison.CurrentCultureIgnoreCase)).Select(x => x.Name).ToList(),
                                   "Quad{0}");
        }

        public static string GetDefaultEmbeddedName(IGraphic graphic) {
            return BruteForceNamer(graphic.Objects.Where(x => x.Name.StartsWith("Embedded", StringComparison.CurrentCultureIgnoreCase)).Select(x => x.Name).ToList(),
                                   "Embedded{0}");
        }

        public static string GetDefaultTextureName(IGraphic graphic) {
            return BruteForceNamer(graphic.Objects.Where(x => x.Name.StartsWith("Texture", StringComparison.CurrentCultureIgnoreCase)).Select(x => x.Name).ToList(),
                                   "Texture{0}");
        }

        public static string GetDefaultGroupName(IGraphic graphic) {
            return BruteForceNamer(graphic.Objects.Where(x => x.Name.StartsWith("Group", StringComparison.CurrentCultureIgnoreCase)).Select(x => x.Name).ToList(),
                                   "Group{0}");
        }

        public static string GetDefaultTimelineName(IGraphic graphic) {
            return BruteForceNamer(graphic.Timelines.Where(x => x.Name.StartsWith("Timeline", StringComparison.CurrentCultureIgnoreCase)).Select(x => x.Name).ToList(),
                                   "Timeline{0}");
        }

        public static string GetDefaultAnimationName(ITimeline timeline) {
            return BruteForceNamer(timeline.Animations.Where(x => x.Name.StartsWith("Animation", StringComparison.CurrentCultureIgnoreCase)).Select(x => x.Name).ToList(),
                                   "Animation{0}");
        }

        /// <summary>
        /// The trailing number is taken off and counting restarts one above it: "Quad7" tries
        /// "Quad8", "Quad9" and so on; "Box" has no digits, so it starts at "Box2".
        /// </summary>
        public static string IncrementObjectName(IGraphic graphic, string name) {
            var index = 2;
            var match = Regex.Match(name, @"\d+$");
            if (match.Success && match.Groups.Count > 0) {
                string number = match.Groups[0].Value;
                // If the digits exceed the int range, TryParse fails and sets index to 0, so the
                // whole name is kept and "0", "1" and so on are appended to it.
                if (int.TryParse(number, out index)) {
                    index++;

                    name = name.Substring(0, name.Length - number.Length);
                }
            }

            return BruteForceNamer(graphic, name, index);
        }

        /// <summary>
        /// The id is produced by the project itself; the overload below asks the graphic instead.
        /// </summary>
        public static long GetDefaultObjectId(IProject project) {
            return project.GenerateUniqueId();
        }

        public static long GetDefaultObjectId(IGraphic graphic) {
            return graphic.GenerateUniqueId();
        }

        /// <summary>
        /// Any object name starting with tagName, in any case, triggers the copy form: with "Title"
        /// and "TitleCopy(1)" present, tag "Title" gives "TitleCopy(2)".
        /// </summary>
        public static string GetDefaultTagName(IGraphic graphic, string tagName) {
            var list = graphic.Objects.Where(x => x.Name.StartsWith(tagName, StringComparison.CurrentCultureIgnoreCase)).Select(x => x.Name).ToList();
            if (list.Count == 0) {
                return tagName;
            }

            return BruteForceNamer(list, tagName + "Copy({0})");
        }

        /// <summary>
        /// The prefix both filters the object names and starts the format; prefix "Quad" with
        /// "Quad1" and "quad2" present gives "Quad3".
        /// </summary>
        public static string BruteForceNamer(IGraphic graphic, string prefix, int index = 1) {
            return
                BruteForceNamer(
                                graphic.Objects.Where(x => x.Name.StartsWith(prefix, StringComparison.CurrentCultureIgnoreCase))
                                       .Select(x => x.Name)
                                       .ToList(), prefix + "{0}", index);
        }

        /// <summary>
        /// Each try scans the whole list, so the cost grows with the list size times the number of
        /// taken names; existing must not be null.
        /// </summary>
        public static string BruteForceNamer(List<string> existing, string format, int index = 1) {
            string result;
            do {
                // The post-increment formats the current index and moves to the next one; with
                // format "Text{0}", index 1 and existing "text1", the first try fails and "Text2"
                // is returned.
                result = string.Format(format, index++);
            } while (existing.Contains(result, StringComparer.CurrentCultureIgnoreCase));

            return result;
        }
    }
}
