/*
 * Holds a timeline for XML: id, name, duration, time scale and its animations, each copied into a
 * serializable Animation.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

using NormeVex.Xml;

namespace Sybefen.GraphicSDK.Serialization {
    /// <summary>
    /// Serialization object used to save/load timelines on a graphic.
    /// </summary>
    public class Timeline {
        /// <summary>
        /// A file without a timeScale attribute loads with a scale of 1.
        /// </summary>
        public Timeline() {
            TimeScale = 1;
        }

        public Timeline(ITimeline initialObj) {
            Id = initialObj.Id;
            Name = initialObj.Name;
            TimeScale = initialObj.TimeScale;
            // A missing duration is stored as -1, which Graphic's timeline filter treats as having
            // no duration.
            Duration = initialObj.Duration ?? -1;

            // A null animation list gives an empty list, and null entries are skipped.
            Animations = initialObj.Animations?.Where(x => x != null).Select(x => new Animation(x)).ToList() ?? new List<Animation>();
        }

        [XmlAttribute("id")]
        public long Id { get; set; }

        [XmlAttribute("name")]
        public string Name { get; set; }

        [XmlAttribute("duration")]
        public double Duration { get; set; }

        [XmlAttribute("timeScale")]
        public double TimeScale { get; set; }

        [XmlArray("animations")]
        [XmlArrayItem("animation")]
        public List<Animation> Animations { get; set; }
    }
}
