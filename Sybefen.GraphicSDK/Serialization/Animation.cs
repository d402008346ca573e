using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Sybefen.GraphicSDK.Serialization {
    /// <summary>
    ///     Serialization object used for key frames on animated channels.
    /// </summary>
    public class KeyFrame {
        public KeyFrame() {
        }

        /// <summary>
        /// Used when copying live key frames so the saved list holds its own copies.
        /// </summary>
        public KeyFrame(double time, double value) {
            Time = time;
            Value = value;
        }

        /// <summary>
        ///     Gets or sets the time, in seconds.
        /// </summary>
        /// <value>The time, in seconds.</value>
        [XmlAttribute("time")]
        public double Time { get; set; }

        /// <summary>
        ///     Gets or sets the value.
        /// </summary>
        /// <value>The value.</value>
        [XmlAttribute("value")]
        public double Value { get; set; }
    }

    /// <summary>
    ///     Serialization object used to save/load animated objects.
    /// </summary>
    public class AnimatedChannel {
        public AnimatedChannel() {
        }

        /// <summary>
        /// A null key frame list is saved as empty rather than omitted.
        /// </summary>
        public AnimatedChannel(IAnimatedChannel initialObj) {
            IsEnabled = initialObj.IsEnabled;
            Channel = initialObj.Channel;
            // Each key frame is copied into a new object, so later edits to the live channel do
            // not change this snapshot.
            KeyFrames = initialObj.KeyFrames == null ? new List<KeyFrame>() : new List<KeyFrame>(initialObj.KeyFrames.Select(x => new KeyFrame(x.Time, x.Value)));
        }

        /// <summary>
        ///     Gets or sets the channel this animation affects.
        /// </summary>
        /// <value>The channel.</value>
        [XmlAttribute("property")]
        public AnimationChannel Channel { get; set; }

        /// <summary>
        ///     Gets or sets a value indicating whether this animated channel is enabled.
        /// </summary>
        /// <value>
        ///     <c>true</c> if this animated channel is enabled; otherwise, <c>false</c>.
        /// </value>
        [XmlAttribute("enabled")]
        public bool IsEnabled { get; set; }

        /// <summary>
        ///     Gets or sets the key frames.
        /// </summary>
        /// <value>The key frames.</value>
        [XmlArray("KeyFrames")]
        [XmlArrayItem("KeyFrame")]
        public List<KeyFrame> KeyFrames { get; set; }
    }

    /// <summary>
    ///     Serialization object used to save/load animated objects.
    /// </summary>
    public class AnimationTemplate {
        public AnimationTemplate() {
        }

        /// <summary>
        /// Nothing is copied from initialObj, so every property keeps its default.
        /// </summary>
        public AnimationTemplate(IAnimationTemplate initialObj) {
        }

        /// <summary>
        ///     Gets or sets the identifier.
        /// </summary>
        /// <value>The identifier.</value>
        [XmlAttribute("id")]
        public long Id { get; set; }

        /// <summary>
        ///     Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        [XmlAttribute("name")]
        public string Name { get; set; }

        /// <summary>
        ///     Gets or sets the duration.
        /// </summary>
        /// <value>The duration.</value>
        [XmlAttribute("duration")]
        public double Duration { get; set; }

        [XmlAttribute("property")]
        public string Property { get; set; }

        /// <summary>
        ///     Gets or sets the key frames.
        /// </summary>
        /// <value>The key frames.</value>
        [XmlArray("KeyFrames")]
        [XmlArrayItem("KeyFrame")]
        public List<KeyFrame> KeyFrames { get; set; }
    }

    /// <summary>
    ///     Serialization object used to save/load animated objects.
    /// </summary>
    public class AnimatedObject {
        public AnimatedObject() {
        }

        /// <summary>
        /// An animated object without a target keeps ObjectId 0.
        /// </summary>
        public AnimatedObject(IAnimatedObject initialObj) {
            if (initialObj.Object != null) {
                ObjectId = initialObj.Object.Id;
            }

            // Channels with no key frames are left out, which keeps them out of the saved file.
            AnimatedChannels = initialObj.Channels.Where(x => x.KeyFrames.Any()).Select(x => new AnimatedChannel(x)).ToList();
        }

        /// <summary>
        ///     Gets or sets the object id.
        /// </summary>
        /// <value>The object id.</value>
        [XmlAttribute("objectId")]
        public long ObjectId { get; set; }

        /// <summary>
        ///     Gets or sets the animated channels.
        /// </summary>
        /// <value>The animated channels.</value>
        [XmlArray("animatedChannels")]
        [XmlArrayItem("animatedChannel")]
        public List<AnimatedChannel> AnimatedChannels { get; set; }
    }

    /// <summary>
    ///     Serialization object used to save/load animation and its animated objects.
    /// </summary>
    public class Animation {
        public Animation() {
        }

        /// <summary>
        /// Copies a live animation into its serialization form.
        /// </summary>
        public Animation(IAnimation initialObj) {
            Id = initialObj.Id;
            Name = initialObj.Name;
            StartTime = initialObj.StartTime;
            Condition = initialObj.Condition;

            // Animated objects are kept only if at least one channel has key frames; this matches
            // the channel filter in AnimatedObject.
            var objs = initialObj.AnimatedObjects.Where(x => x.Channels.Any(y => y.KeyFrames.Any()));
            AnimatedObjects = objs.Select(x => new AnimatedObject(x)).ToList();
        }

        /// <summary>
        ///     Gets or sets the identifier.
        /// </summary>
        /// <value>The identifier.</value>
        [XmlAttribute("id")]
        public long Id { get; set; }

        /// <summary>
        ///     Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        [XmlAttribute("name")]
        public string Name { get; set; }

        /// <summary>
        ///     Gets or sets the start time, in seconds, for this animation.
        /// </summary>
        /// <value>The time, in seconds, for this animation.</value>
        [XmlAttribute("startTime")]
        public double StartTime { get; set; }

        /// <summary>
        ///     Gets or sets a condition to check for the animation to run.
        /// </summary>
        /// <value>The condition.</value>
        [XmlAttribute("condition")]
        public string Condition { get; set; }

        /// <summary>
        ///     Gets or sets the animated objects.
        /// </summary>
        /// <value>The animated objects.</value>
        [XmlArray("animatedObjects")]
        [XmlArrayItem("animatedObject")]
        public List<AnimatedObject> AnimatedObjects { get; set; }
    }
}
