/*
 * Presents one XPression scene of a project as an IGraphic. It keeps only the project, the scene
 * name and an id, and every member fetches the scene again through Project.GetScene instead of
 * holding it. A missing scene therefore shows up as zero sizes, empty lists, the "Invalid" name or
 * false results. Objects and ChildObjects wrap the scene's Text, Quad and Group objects on first
 * read and cache the lists, and CreateQuad and DeleteObject keep the cached Objects list in step.
 * Show, Play and Clear take the scene on or off air with the transitions configured on the scene,
 * while RefreshThumbnail and Render draw frames from the scene into images.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using Sybefen.GraphicSDK;
using Sybefen.GraphicSDK.Serialization;
using System.Windows.Media;
using NormeVex;
using NormeVex.ViewModel;
using XPression;
using ImageSource = System.Windows.Media.ImageSource;

namespace Sybefen.XPression
{
	class Graphic : ModelBase, IGraphic
	{
		Project Project;
		/// <summary>
		/// Scene lookup key passed to Project.GetScene on every access; the Name setter rewrites
		/// sceneName.
		/// </summary>
		string sceneName;
		int id;
		/// <summary>
		/// Cached thumbnail; while it is null, the Thumbnail getter tries the scene's stored
		/// thumbnail on each read.
		/// </summary>
		public ImageSource _Thumbnail;
		ImageSource _Image;
		/// <summary>
		/// Wrapper lists that stay null until first read; CreateQuad can also fill _Objects.
		/// </summary>
		public List<IBaseObject> _Objects;
		public List<IBaseObject> _ChildObjects;

		public Graphic (Project project, string name, int id)
		{
			Project = project;
			sceneName = name;
			this.id = id;
			// The result is discarded, so construction succeeds even when no scene matches;
			// IsValid tells whether one does.
			GetScene ();
		}

		internal xpScene GetScene (bool copy = false)
		{
			return Project.GetScene (sceneName, id, copy);
		}

		internal xpSceneGroup GetSceneGroup ()
		{
			// Looks up with copy set to true and yields null when the scene is not a scene group,
			// which leaves ChildObjects empty.
			return Project.GetScene (sceneName, id, true) as xpSceneGroup;
		}

		// Placement

		public int X
		{
			get
			{
				return 0;
			}
			set
			{
				throw new NotImplementedException ();
			}
		}

		public int Y
		{
			get
			{
				return 0;
			}
			set
			{
				throw new NotImplementedException ();
			}
		}

		public bool IsCrawl
		{
			get { return false; }
			set { throw new NotImplementedException (); }
		}

		public double CrawlSpeed
		{
			get { return 0; }
			set { throw new NotImplementedException (); }
		}

		public bool IsCrawlBackground
		{
			get { return false; }
			set { throw new NotImplementedException (); }
		}

		public int Width
		{
			get
			{
				// Width and Height read 0 when the scene cannot be found.
				var scene = GetScene ();
				return scene == null ? 0 : scene.Width;
			}
			set
			{
				throw new NotImplementedException ();
			}
		}

		public int Height
		{
			get
			{
				var scene = GetScene ();
				return scene == null ? 0 : scene.Height;
			}
			set
			{
				throw new NotImplementedException ();
			}
		}

		/// <summary>
		/// When no thumbnail is cached, the first read converts the scene's stored thumbnail and
		/// caches it; the cached value is kept until set again.
		/// </summary>
		public ImageSource Thumbnail
		{
			get
			{
				if ( _Thumbnail == null )
				{
					// First see if we have a thumbnail
					var scene = GetScene ();
					xpImage thumbnail;
					// When the scene has no stored thumbnail nothing is cached, so the next read
					// tries again.
					if ( scene != null && scene.GetThumbnail (out thumbnail) )
						using ( var bmp = xpTools.xpImageToBitmap (thumbnail) )
							return _Thumbnail = ImageLoader.LoadImage (bmp);
				}

				// Fallback to previous thumbnail
				return _Thumbnail;
			}
			set
			{
				_Thumbnail = value;
				NotifyPropertyChanged ("Thumbnail");
			}
		}

		public ImageSource Image
		{
			get { return _Image; }
			set
			{
				_Image = value;
				NotifyPropertyChanged ("Image");
			}
		}

		// Contents

		public IEnumerable<IBaseObject> Objects
		{
			get
			{
				// Built once from the scene; later changes in the scene reach this list only
				// through CreateQuad and DeleteObject.
				if ( _Objects == null )
					_Objects = RefreshObjects (GetScene ());

				return _Objects;
			}
		}

		public IEnumerable<IBaseObject> ChildObjects
		{
			get
			{
				if ( _ChildObjects == null )
					_ChildObjects = RefreshChildObjects ();

				return _ChildObjects;
			}
		}

		List<IBaseObject> RefreshObjects (xpScene scene)
		{
			// Enumerate objects in current scene into backing collection
			var allObjects = new List<IBaseObject> ();

			if ( scene != null )
			{
				// Walks the scene's objects by index and wraps only those whose TypeName is
				// exactly Text, Quad or Group; other types and indexes GetObject cannot return are
				// skipped, so list positions need not match scene indexes.
				for ( int i = 0; i < scene.ObjectCount; ++i )
				{
					xpBaseObject obj;
					if ( scene.GetObject (i, out obj) )
					{
						string type = obj.TypeName;
						if ( string.Equals (type, "Text") )
							allObjects.Add (new TextObject (scene, obj as xpTextObject));
						else if ( string.Equals (type, "Quad") )
							allObjects.Add (new QuadObject (scene, obj as xpQuadObject));
						else if ( string.Equals (type, "Group") )
							allObjects.Add (new GroupObject (scene, obj));
					}
				}
			}

			return allObjects;
		}

		List<IBaseObject> RefreshChildObjects ()
		{
			// Enumerate objects in current scene into backing collection
			var allObjects = new List<IBaseObject> ();

			var sceneGroup = GetSceneGroup ();
			if ( sceneGroup != null )
			{
				// Concatenates the wrapped objects of each child scene in group order, giving a
				// flat list with no record of which child scene an object came from.
				for ( int i = 0; i < sceneGroup.SceneCount; ++i )
				{
					xpScene child;
					if ( sceneGroup.GetScene (i, out child) )
					{
						allObjects.AddRange (RefreshObjects (child));
					}
				}
			}

			return allObjects;
		}

		public bool IsReadOnly
		{
			get { return false; }
		}

		public string Name
		{
			get
			{
				var scene = GetScene ();
				return scene != null ? scene.Name : "Invalid";
			}

			set
			{
				var scene = GetScene ();
				if ( scene != null )
				{
					// sceneName changes before the scene is renamed so that later GetScene calls
					// pass the new name; Zone is notified too because it is parsed from Name.
					sceneName = value;
					scene.Name = value;
					NotifyPropertyChanged ("Name");
					NotifyPropertyChanged ("Zone");
				}
			}
		}

		public string Id
		{
			get
			{
				var scene = GetScene ();
				if ( scene != null )
				{
					// Prefers the scene's own ID and falls back to the id given to the constructor
					// when the scene is missing.
					return scene.ID.ToString ();
				}

				return id.ToString ();
			}
		}

		public IEnumerable<IAnimation> Animations
		{
			get { return null; }
		}

		public bool IsValid
		{
			get { return GetScene () != null; }
		}

		// Control

		public bool Show ()
		{
			var scene = GetScene ();
			if ( scene != null )
			{
				// Unlike Play, the director is stopped and nothing is played after the scene goes
				// online; framebuffer and layer come from the scene's defaults.
				scene.SceneDirector.Stop ();
				return scene.SetOnline (scene.DefaultFramebufferID, scene.DefaultFramebufferLayer, -1, GetInTransition (scene));
			}

			// False when the scene is missing or did not go online.
			return false;
		}

		public bool Play ()
		{
			var scene = GetScene ();

			// PlayRange runs from the director's current Position to Duration only after SetOnline
			// succeeds; on failure nothing plays and false is returned.
			if ( scene != null && scene.SetOnline (scene.DefaultFramebufferID, scene.DefaultFramebufferLayer, -1, GetInTransition (scene)) )
			{
				scene.SceneDirector.PlayRange (Position, Duration);
				return true;
			}

			return false;
		}

		public bool Clear ()
		{
			var scene = GetScene ();
			// False without a scene; otherwise the result of taking it offline with the scene's
			// out-transition, or with null when none is configured.
			return scene != null && scene.SetOffline (GetOutTransition (scene));
		}

		public bool IsOnline
		{
			get
			{
				var scene = GetScene ();
				return scene != null && scene.IsOnline;
			}
		}

		xpTransition GetInTransition (xpScene scene)
		{
			xpTransitionFactory factory;
			xpTransition transition;
			// Each condition guards the next: a negative factory index skips the engine lookup,
			// and a negative mode skips GetTransition. Any failed step yields null, which Show and
			// Play hand to SetOnline as it is.
			if ( scene.DefaultTransInFactory >= 0 &&
				XPRInstance.Instance.Engine.GetTransitionFactory (scene.DefaultTransInFactory, out factory) &&
				scene.DefaultTransInMode >= 0 &&
				factory.GetTransition (scene.DefaultTransInMode, out transition) )
			{
				// The transition takes the scene's default in-duration and in-offset.
				transition.Duration = scene.DefaultTransInDuration;
				transition.Offset = scene.DefaultTransInOffset;
				return transition;
			}

			return null;
		}

		xpTransition GetOutTransition (xpScene scene)
		{
			xpTransitionFactory factory;
			xpTransition transition;
			// Same chain as GetInTransition, using the scene's out-transition settings.
			if ( scene.DefaultTransOutFactory >= 0 &&
				XPRInstance.Instance.Engine.GetTransitionFactory (scene.DefaultTransOutFactory, out factory) &&
				scene.DefaultTransOutMode >= 0 &&
				factory.GetTransition (scene.DefaultTransOutMode, out transition) )
			{
				transition.Duration = scene.DefaultTransOutDuration;
				transition.Offset = scene.DefaultTransOutOffset;
				return transition;
			}

			return null;
		}

		// Animation
		public double Position
		{
			get
			{
				var scene = GetScene ();
				if ( scene != null )
					return scene.SceneDirector.Position;

				return 0;
			}

			set
			{
				var scene = GetScene ();
				if ( scene != null )
				{
					scene.SceneDirector.Stop ();
					// The director is stopped first, so setting Position moves it while idle and a
					// later Play starts from here.
					scene.SceneDirector.Position = value;
				}
			}
		}

		public int CurrentFrame
		{
			// The cast truncates toward zero, e.g. a director position of 12.9 reads as frame 12.
			get { return (int) GetScene ().SceneDirector.Position; }
			set { GetScene ().SceneDirector.Position = value; }
		}

		public bool IsPlaying
		{
			get { return GetScene ().SceneDirector.PlayState == PlayState.Playing; }
			// Setting true goes through Play, so the scene is also taken online; false only stops
			// the director.
			set { if ( value ) Play (); else GetScene ().SceneDirector.Stop (); }
		}

		// Position in time, double of seconds

		public double Duration
		{
			get
			{
				var scene = GetScene ();
				if ( scene != null  )
					return scene.SceneDirector.Duration;

				return 0;
			}
		}

		private void HandleSceneDirectorState (xpSceneDirector Director, SceneDirectorState State)
		{
			InvokeAction (() =>
			{
				NotifyPropertyChanged ("IsPlaying");
				NotifyPropertyChanged ("CurrentFrame");
			});
		}

		long IGraphic.Id { get; set; }
		public IEnumerable<IBaseObject> SelectedObjects { get; private set; }
		public IEnumerable<ITimeline> Timelines { get; private set; }
		IProject IGraphic.Project
		{
			get;
		}

		public int Z { get; set; }

		/// <summary>
		/// Counters stored as scene metadata under the keys "read", "remove" and "maximum", each
		/// defaulting to 1 when absent.
		/// </summary>
		public int DataCount
		{
			get { return Metadata.GetMetaData (GetScene (), "read", 1); }
			set { Metadata.SetMetaData (GetScene (), "read", value.ToString ()); NotifyPropertyChanged ("DataCount"); }
		}

		public int PopCount
		{
			get { return Metadata.GetMetaData (GetScene (), "remove", 1); }
			set { Metadata.SetMetaData (GetScene (), "remove", value.ToString ()); NotifyPropertyChanged ("PopCount"); }
		}

		public int MaxPerTopic
		{
			get { return Metadata.GetMetaData (GetScene (), "maximum", 1); }
			set { Metadata.SetMetaData (GetScene (), "maximum", value.ToString ()); NotifyPropertyChanged ("MaxPerTopic"); }
		}

		/// <summary>
		/// Zone is saved as the first match of a bracketed portion of the scene name 
		/// </summary>
		public string Zone
		{
			get
			{
				// The match is greedy from the first "(" to the last ")", e.g. "A(B)C(D)" yields
				// "B)C(D"; null when Name has no bracketed part, including the "Invalid" name of a
				// missing scene.
				var match = Regex.Match (Name, @"\((.*)\)");
				return match.Success ? match.Groups [1].Value : null;
			}
			set
			{
				// Replaces only the bracketed part and keeps the text joined to it on either side,
				// e.g. "Lower(Left)A" with value "Right" becomes "Lower(Right)A"; the name is left
				// unchanged when the result is blank or equal to the old one.
				var zoned = Regex.Replace (Name, @"([^ ]*)\(.*\)([^ \.]*)", $"$1({value})$2");
				// When Name has no brackets, Replace returns it unchanged, so the equality check
				// skips the set and a zone cannot be added to such a name.
				if ( !string.IsNullOrWhiteSpace (zoned) && !string.Equals (zoned, Name) )
					Name = zoned;
			}
		}

		public bool Visible { get; set; }
		public bool Locked { get; set; }
		public long NextObjectId { get; set; }
		public ITextObject CreateText ()
		{
			var scene = GetScene ();
			xpBaseObject created = null;
			// The text object is wrapped but neither added to the cached Objects list nor hooked
			// for re-render.
			if ( scene.CreateObject ("Text", out created) )
			{
				return new TextObject (scene, created as xpTextObject);
			}

			return null;
		}

		public IQuadObject CreateQuad ()
		{
			var scene = GetScene ();
			xpBaseObject created = null;
			if ( _Objects == null )
				_Objects = RefreshObjects (scene);
			if ( scene.CreateObject ("Quad", out created) )
			{
				// Unlike other Create methods, only quads are added to the cached list and hooked
				// for re-render. The list is filled above, before the quad exists, if Objects has
				// not been read yet.
				var obj = new QuadObject (scene, created as xpQuadObject);
				obj.PropertyChanged += HandleObjectPropertyChanged;
				_Objects.Add (obj);
				return obj;
			}

			return null;
		}

		public IFont CreateFont ()
		{
			var scene = GetScene ();
			  // Fonts and materials are created on the scene's project, not on the scene itself.
			  return new Font ((scene.Project as xpProject).CreateFont ());
		}

		public IMaterial CreateMaterial ()
		{
			var scene = GetScene ();
			return new Material ((scene.Project as xpProject).CreateMaterial ());
		}

		public void DeleteObject (IBaseObject obj)
		{
			var scene = GetScene ();
			// Deletes the object from the scene and removes its wrapper from the cached list.
			if ( (obj as Object).BackingStore != null )
			{
				scene.DeleteObject ((obj as Object).BackingStore);
				// A null BackingStore leaves everything untouched; the wrapper leaves the cached
				// list only when it is found there.
				if ( _Objects != null && _Objects.Contains (obj) )
					_Objects.Remove (obj);
			}
		}

		/// <summary>
		/// Any property change re-renders, and the rendered bitmap is released; only Filename or
		/// Text changes also rebuild the thumbnail.
		/// </summary>
		private void HandleObjectPropertyChanged (object sender, PropertyChangedEventArgs e)
		{
			Render ()?.Dispose ();
			if ( e.PropertyName.Equals ("Filename") || e.PropertyName.Equals ("Text") )
				RefreshThumbnail ();
		}

		public void RefreshThumbnail (bool @async = true)
		{
			if ( @async )
			{
				// The async path queues this same method with async false, so the rendering below
				// runs in the queued task.
				ModelBase.QueueTask(() => { RefreshThumbnail (false); } );
				return;
			}

			var scene = GetScene ();
			xpImage image;
			// Renders frame -1 at one sixth of the scene size, e.g. 1920x1080 gives 320x180; the
			// Thumbnail setter then raises its change notification inside InvokeAction.
			if ( scene.GetRenderedFrame (-1, scene.Width / 6, scene.Height / 6, out image) )
			{
				using ( var bmp = xpTools.xpImageToBitmap (image) )
				{
					InvokeAction (() =>
					{
						Thumbnail = ImageLoader.LoadImage (bmp);
					});
				}
			}
		}

		public System.Drawing.Bitmap Render ()
		{
			var scene = GetScene ();

			xpImage render;
			// Renders frame 0 at a fixed 320x180 whatever the scene size; the caller owns the
			// returned Bitmap and must dispose it, and gets null when rendering fails.
			if ( scene.GetRenderedFrame (0, 320, 180, out render) )
				return xpTools.xpImageToBitmap (render);

			return null;
		}

		public IBaseObject CreateGroup ()
		{
			var scene = GetScene ();
			xpBaseObject obj = null;
			// As with CreateText, the group is not added to the cached Objects list.
			if ( scene.CreateObject ("Group", out obj) )
			{
				return new GroupObject (scene, obj);
			}

			return null;
		}

		public IBaseObject CreateObject (BaseObject obj)
		{
			throw new NotImplementedException ();
		}

		public IEmbeddedObject CreateEmbedded ()
		{
			throw new NotImplementedException ();
		}

		public ITimeline CreateTimeline ()
		{
			throw new NotImplementedException ();
		}

		public long GenerateUniqueId ()
		{
			throw new NotImplementedException ();
		}

		/// <summary>
		/// XPression uses scenes exclusively
		/// </summary>
		public bool IsAsset
		{
			get { return false; }
			set { throw new NotImplementedException (); }
		}
	}
}
