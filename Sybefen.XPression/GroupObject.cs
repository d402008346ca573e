using Sybefen.GraphicSDK;
using XPression;

namespace Sybefen.XPression
{
    /// <summary>
    /// Wraps an engine group object.
    /// </summary>
    class GroupObject : Object
    {
        public GroupObject(xpScene scene, xpBaseObject obj = null) : base(scene, obj)
        {
        }

        public override ObjectType ObjectType => ObjectType.Group;
    }
}
