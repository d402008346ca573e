/*
 * Adapts one XPression scene object to IBaseObject. The wrapped object is BackingStore, and most
 * properties read and write it directly, raising change notifications by property name. The
 * constructor captures the scene size and the summed position of the object's ancestors once. X, Y
 * and Z add that offset on read and subtract it on write, passing through the overridable
 * ConvertTo hooks, so callers see scene-relative values while the object keeps its parent-relative
 * position. Type maps the object's TypeName onto ObjectType, and each subclass supplies
 * ObjectType.
 */
using System;
using System.Collections.Generic;
using Sybefen.GraphicSDK;
using NormeVex.ViewModel;
using XPression;
using System.Windows;
using System.Windows.Media.Media3D;

namespace Sybefen.XPression
{
    abstract class Object : WrappingModelBase<xpBaseObject>, IBaseObject
    {
        /// <summary>
        /// The parent offset is read once here; if an ancestor moves later, X, Y and Z keep using
        /// the old offset until a new wrapper is made.
        /// </summary>
        public Object(xpScene scene, xpBaseObject obj = null)
            : base(obj)
        {
            Scene = scene;
            // Scene size is taken through the IxpScene interface at construction and is not
            // refreshed.
            SceneWidth = (scene as IxpScene).Width;
            SceneHeight = (scene as IxpScene).Height;
            GetParentPosition(BackingStore, out parentX, out parentY, out parentZ);
        }

        #region Unimplimented inside SceneGen
        // Name used as Tag in scene gen
        public string Name
        {
            get { return BackingStore.Name; }
            // Name and TagName read and write the same backing name, and each raises both
            // notifications so bindings to either stay in step.
            set { BackingStore.Name = value; NotifyPropertyChanged("TagName"); NotifyPropertyChanged("Name"); }
            
        }
      
        // Name used as Tag in scene gen
        public string TagName
        {
            get { return BackingStore.Name; }
            set { BackingStore.Name = value; NotifyPropertyChanged("Name"); NotifyPropertyChanged("TagName"); }
        }
                
        public bool IsReadOnly
        {
            get; private set;
        }

        public double Alpha
        {
            get { return BackingStore.Alpha; }
            set { BackingStore.Alpha = value; NotifyPropertyChanged("Alpha"); }
        }
        
        public bool Visible
        { 
            get { return BackingStore.Visible; }
            set { BackingStore.Visible = value; NotifyPropertyChanged("Visible"); }
        }
                
        public bool Published
        {
            get { return BackingStore.IsPublished; }
            set { BackingStore.IsPublished = value; NotifyPropertyChanged("Published"); }
        }

        // XPression only supports 3D objects
        public Point3D Position
        {
            // Position is the raw parent-relative position, with no parent offset, conversion or
            // rounding, unlike X, Y and Z.
            get { return new Point3D () { X = BackingStore.PosX, Y = BackingStore.PosY, Z = BackingStore.PosZ }; }
            set
            {
                BackingStore.PosX = value.X;
                BackingStore.PosY = value.Y;
                BackingStore.PosZ = value.Z;
                NotifyPropertyChanged("Position");
            }
        }

		
        public double X
        {
            // E.g. with PosX 10.004 and a parent offset of 5, X reads 15 (15.004 rounded to two
            // places); setting X to 15 stores PosX 10 while ConvertToPosX is the identity.
            get { return Math.Round(ConvertToX(BackingStore.PosX + parentX),2); }
            set { BackingStore.PosX = ConvertToPosX(value)- parentX; NotifyPropertyChanged("X"); }
        }

        public double Y
        {
            get { return Math.Round(ConvertToY(BackingStore.PosY + parentY),2); }
            set { BackingStore.PosY = ConvertToPosY(value) - parentY; NotifyPropertyChanged("Y"); }
        }

        public double Z
        {
			get { return Math.Round(ConvertToZ(BackingStore.PosZ + parentZ),2); }
			set { BackingStore.PosZ = ConvertToPosZ(value) - parentZ; NotifyPropertyChanged("Z"); }
		}
		
        public Point3D Rotation
        {
            get { return new Point3D() { X = BackingStore.RotX, Y = BackingStore.RotY, Z = BackingStore.RotZ }; }
            set
            {
                BackingStore.RotX = value.X;
                BackingStore.RotY = value.Y;
                BackingStore.RotZ = value.Z;
                NotifyPropertyChanged("Rotation");
            }
        }

        public Point3D Scale // In XPression all assets are sized based on Width and Height
        {
            get { return new Point3D() { X = BackingStore.ScaleX, Y = BackingStore.ScaleY, Z = BackingStore.ScaleZ }; }
            set
            {
                BackingStore.ScaleX = value.X;
                BackingStore.ScaleY = value.Y;
                BackingStore.ScaleZ = value.Z;
                NotifyPropertyChanged("Scale");
            }
        }
        
        public double SceneWidth
        {
            get; private set;
        }

        public double SceneHeight
        {
            get; private set;
        }

        public IGraphic Graphic
        {
            get { throw new NotImplementedException(); }
        }

		public long Id
		{
			get
			{
				throw new NotImplementedException ();
			}
			set
			{
				throw new NotImplementedException ();
			}
		}

		public bool Locked
		{
			get
			{
				throw new NotImplementedException ();
			}
			set
			{
				throw new NotImplementedException ();
			}
		}

		public IBaseObject Parent
		{
			get
			{
				throw new NotImplementedException ();
			}
			set
			{
				throw new NotImplementedException ();
			}
		}
        #endregion

        #region MRBS expecting but aren't present for sceneGen
        private double? _MaskRectWidth;
        public double? MaskRectWidth
        {
            get { return _MaskRectWidth; }
            // Held only in this wrapper; the backing object is not changed.
            set { _MaskRectWidth = value; NotifyPropertyChanged("MaskRectWidth"); }
        }

        private double? _MaskRectHeight;
        public double? MaskRectHeight
        {
            get { return _MaskRectHeight; }
            set { _MaskRectHeight = value; NotifyPropertyChanged("MaskRectHeight"); }
        }
        public string MaskFile
        {
            get
            {
                throw new NotImplementedException();
            }

            set
            {
                throw new NotImplementedException();
            }
        }
        // Aka layers. generally any transformation API of this presenter (layers, children, parent, siblings etc..) should be adjusted to fit the data present in these collections.
        public IEnumerable<IBaseObject> Children
        {
            get
            {
                throw new NotImplementedException();
            }
        }
		

		public ObjectType Type
        {
            get
            {
                // Sphere, Cube and Quad all report Quad; any type name not listed reports Other.
                switch (BackingStore.TypeName)
                {
                    case "Text":
                        return Sybefen.GraphicSDK.ObjectType.Text;

                    case "Sphere":
                    case "Cube":
                    case "Quad":
                        return Sybefen.GraphicSDK.ObjectType.Quad;

                    case "Group":
                        return Sybefen.GraphicSDK.ObjectType.Group;

                    default:
                        return Sybefen.GraphicSDK.ObjectType.Other;
                }
            }
        }

		public bool SkipLastCrawlItem
		{
			get
			{
				throw new NotImplementedException ();
			}
			set
			{
				throw new NotImplementedException ();
			}
		}
        #endregion

        #region Abstract members
        private xpScene Scene { get; set; }
        public abstract ObjectType ObjectType { get; }
        #endregion
        #region xPression unique
        
		/// <summary>
		/// Hooks between scene-relative values and backing positions: each ConvertToPos method runs
		/// in a setter of X, Y or Z and each ConvertTo method in the matching getter, so an
		/// overriding pair must undo each other for a written value to read back the same. Here all
		/// six are the identity.
		/// </summary>
		protected virtual double ConvertToPosX (double x)
		{
			return x;
		}

		protected virtual double ConvertToPosY (double y)
		{
			return y;
		}

		protected virtual double ConvertToPosZ (double z)
		{
			return z;
		}

		protected virtual double ConvertToX (double posX)
		{
			return posX;
		}

		protected virtual double ConvertToY (double posY)
		{
			return posY;
		}

		protected virtual double ConvertToZ (double posZ)
		{
			return posZ;
		}

		public void MoveBy (double x, double y)
        {
            // Shifts the backing position directly: x is added to PosX and y subtracted from PosY,
            // e.g. MoveBy(10, 5) from (0, 0) gives (10, -5). No change notification is raised and
            // PosZ is untouched.
            BackingStore.PosX += x;
            BackingStore.PosY -= y;  
        }


        #endregion
        /// <summary>
        /// Ancestor offset set by the constructor and applied by X, Y and Z.
        /// </summary>
        protected double parentX = 0;
        protected double parentY = 0;
        protected double parentZ = 0;
        private bool GetParentPosition(xpBaseObject baseObj, out double x, out double y, out double z)
        {
            xpBaseObject parent;
            // Starts from the parent rather than the object, so the offset is the sum of all
            // ancestors' positions, e.g. a parent at (20, 10, 0) under a grandparent at (100, 0,
            // 0) gives (120, 10, 0); with no parent it is zero.
            if (baseObj.GetParent(out parent))
            {
                GetPosition(parent, out x, out y, out z);
            }
            else
            {
                x = 0;
                y = 0;
                z = 0;
            }
            return true;
        }

        private bool GetPosition(xpBaseObject baseObj, out double x, out double y, out double z)
        {
            xpBaseObject parent;
            // Recurses up the parent chain and adds each level's own position on the way back, so
            // the result is the object's position plus every ancestor's.
            if (baseObj.GetParent(out parent))
            {
                GetPosition(parent, out x, out y, out z);
                x += baseObj.PosX;
                y += baseObj.PosY;
                z += baseObj.PosZ;
            }
            else
            {
                x = baseObj.PosX;
                y = baseObj.PosY;
                z = baseObj.PosZ;
            }
            return true;
        }
    }
}
