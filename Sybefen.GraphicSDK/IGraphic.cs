using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Media;
using Sybefen.GraphicSDK.Serialization;

namespace Sybefen.GraphicSDK
{
    /// <summary>
    /// Represents an Sybefen Graphics object.
    /// </summary>
    public interface IGraphic : INotifyPropertyChanged
    {
        /// <summary>
        /// Gets or sets the name of the graphic.
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// Gets or sets the graphic's unique identifier.
        /// </summary>
        long Id { get; set; }

        /// <summary>
        /// Gets the graphic's thumbnail image
        /// </summary>
        ImageSource Thumbnail { get; }

        /// <summary>
        /// Gets an enumrable list of IBaseObject objects.
        /// </summary>
        IEnumerable<IBaseObject> Objects { get; }

        /// <summary>
        /// Gets an enumerable list of child-only IBaseObject objects.
        /// </summary>
        IEnumerable<IBaseObject> ChildObjects { get; }

        /// <summary>
        /// Gets an enumerable list of selected IBaseObject objects.
        /// </summary>
        IEnumerable<IBaseObject> SelectedObjects { get; }

        /// <summary>
        /// Gets an enumerable list of timelines.
        /// </summary>
        IEnumerable<ITimeline> Timelines { get; }

        /// <summary>
        /// Gets this graphic's parent project container.
        /// </summary>
        IProject Project { get; }

        /// <summary>
        /// Gets or sets the graphic's x coordinate value.
        /// </summary>
        int X { get; set; }

        /// <summary>
        /// Gets or sets the graphic's y coordinate value.
        /// </summary>
        int Y { get; set; }

        /// <summary>
        /// Gets or sets the graphic's z coordinate value.
        /// </summary>
        int Z { get; set; }

        /// <summary>
        /// Gets or sets the graphic's width dimension. (Layer Box Dimension).
        /// </summary>
        int Width { get; set; }

        /// <summary>
        /// Gets or sets the graphic's height dimension. (Layer Box Dimension).
        /// </summary>
        int Height { get; set; }

        /// <summary>
        /// Gets or sets the max expected topics.
        /// </summary>
        int DataCount { get; set; }

        /// <summary>
        /// Gets or sets the max expected entries.
        /// </summary>
        int PopCount { get; set; }

        /// <summary>
        /// Gets or sets the max expected entries per topic.
        /// </summary>
        int MaxPerTopic { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether or not to use crawl expansion.
        /// </summary>
        bool IsCrawl { get; set; }

        /// <summary>
        /// Gets or sets the rate at which the crawl expansion runs.
        /// </summary>
        double CrawlSpeed { get; set; }

        /// <summary>
        /// Gets or sets a value indicatinf whether or not the crawl expansion should expand the background.
        /// </summary>
        bool IsCrawlBackground { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether or not this graphic is visible.
        /// </summary>
        bool Visible { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether or not this graphic is locked.
        /// </summary>
        bool Locked { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether or not this graphic is an asset.
        /// </summary>
        bool IsAsset { get; set; }

        /// <summary>
        /// Create an IBaseObject from the provided BaseObject instance.
        /// </summary>
        /// <param name="obj">The source BaseObject.</param>
        /// <returns>A new IBaseObject object.</returns>
        IBaseObject CreateObject(BaseObject obj);

        /// <summary>
        /// Create a new IBaseObject object.
        /// </summary>
        /// <returns>Return a new IBaseObject object.</returns>
        IBaseObject CreateGroup();

        /// <summary>
        /// Create a new ITextObject object.
        /// </summary>
        /// <returns>Return a new ITextObject object.</returns>
        ITextObject CreateText();

        /// <summary>
        /// Create a new IQuadObject object.
        /// </summary>
        /// <returns>Return a new IQuadObject object.</returns>
        IQuadObject CreateQuad();

        /// <summary>
        /// Create a new IEmbeddedObject object.
        /// </summary>
        /// <returns>Return a new IEmbeddedObject object.</returns>
        IEmbeddedObject CreateEmbedded();

        /// <summary>
        /// Create a new Timeline object.
        /// </summary>
        /// <returns>Return a new timeline object.</returns>
        ITimeline CreateTimeline();

        /// <summary>
        /// Gets or sets this graphic's current frame count.
        /// </summary>
        int CurrentFrame { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether ot not this graphic is playing.
        /// </summary>
        bool IsPlaying { get; set; }

        /// <summary>
        /// Gets or sets the zone of this graphic.
        /// </summary>
        string Zone { get; set; }
        
        /// <summary>
        /// Gets this graphic's next unique object id.
        /// </summary>
        long NextObjectId { get; }

        /// <summary>
        /// Gets a new unique id for this graphic.
        /// </summary>
        /// <returns>Returns a unique id.</returns>
        long GenerateUniqueId();
    }
}
