/*
 * Defines the contract for an object shown on a graphic: its identity, visibility and lock flags,
 * opacity, position, rotation and scale, its parent and children, a mask file and a read-only
 * object type.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Media.Imaging;
using System.Windows.Media.Media3D;

namespace Sybefen.GraphicSDK
{
    /// <summary>
    /// Through INotifyPropertyChanged, implementers can report property changes with the
    /// PropertyChanged event.
    /// </summary>
    public interface IObject : System.ComponentModel.INotifyPropertyChanged
    {
        //現在畫面(根物件)
        IGraphic Graphic { get; }

        // 物件在畫面上的ID
        long Id { get; set; }

        //物件名稱
        string Name { get; set; }

        //物件是否可見
        Boolean Visible { get; set; }

        //模板使用
        Boolean Published { get; set; }

        //物件是否可被選中
        Boolean Locked { get; set; }


        //物件透明度
        double Alpha { get; set; }

        //物件在畫面上的定位
        Point3D Position { get; set; }

        //物件在畫面上的旋轉
        Point3D Rotation { get; set; }

        //物件在畫面上的尺寸
        Point3D Scale { get; set; }

        //X軸 定位
        double X { get; set; }

        //Y軸 定位
        double Y { get; set; }

        //Z軸 定位
        double Z { get; set; }


        /// <summary>
        /// Takes offsets only for X and Y, with no Z offset.
        /// </summary>
        void MoveBy(double x, double y);
        /// <summary>
        /// Parent can be set, but Children is only an enumerable, so this interface has no member
        /// to add or remove children directly.
        /// </summary>
        IObject Parent { get;  set; }
        System.Collections.Generic.IEnumerable<IObject> Children { get; }
        string MaskFile { get; set; }
        ObjectType Type { get; }
    }
}
