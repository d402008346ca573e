/*
 * Holds the one shared XPression engine and turns scenes, objects, fonts and materials into
 * bitmaps for a caller-supplied callback. The static constructor creates Instance, whose
 * constructor creates the engine. Every render ends in the xpImage overload, which crops a frame
 * to a rectangle. Fonts are placed on a temporary text object, objects are cloned into the static
 * RenderScene, and materials use their thumbnail. RenderScene is created on first need and reused,
 * and renderLock guards the font and object renders that add and delete objects in it.
 */
using NormeVex;
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using XPression;

namespace Sybefen.XPression
{
    class XPRInstance
    {
        public XPRInstance()
        {
            // Engine is null in a freshly built instance, so this always creates an engine.
            if (Engine == null)
                Engine = new xpEngineClass();
        }

        static XPRInstance()
        {
            // Runs once, before the first use of any static member, so Startup and Instance see an
            // instance unless Instance is later set to null.
            Instance = new XPRInstance();
        }

        static public bool Startup()
        {
            // Calling this triggers the static constructor. It returns true unless Instance has
            // been set to null.
            return Instance != null;
        }

        static public XPRInstance Instance { get; set; }

        public xpEngine Engine { get; private set; }

        public xpProject FindProject(string filename)
        {
            // Searches Instance.Engine rather than this instance's Engine, so the search always
            // runs on the shared engine. It returns the first match, ignoring case under the
            // current culture.
            for (int i = 0; i < Instance.Engine.ProjectCount; ++i)
            {
                if (Instance.Engine.GetProject(i, out var project))
                {
                    if (string.Equals(project.FileName, filename, StringComparison.CurrentCultureIgnoreCase))
                        return project;
                }
            }
            return null;
        }

        public bool Render(xpScene scene, Rectangle? bounds, Action<Bitmap> postProcess)
        {
            // Default bounds cover the given scene's own width and height.
            if (!bounds.HasValue) bounds = new Rectangle(0, 0, scene.Width, scene.Height);

            if (RenderScene == null)
            {
                xpScene renderScene = null;
                Engine.CreateScene(false, out renderScene);
                RenderScene = renderScene;
            }

            // Frame 0 is rendered at RenderScene's size, not the given scene's size, and is then
            // cropped to bounds.
            if (scene.GetRenderedFrame(0, RenderScene.Width, RenderScene.Height, out var image, true, true))
                return Render(image, bounds, postProcess);

            return false;
        }

        public bool Render(xpImage image, Rectangle? bounds, Action<Bitmap> postProcess)
        {
            // The converted Bitmap is disposed when this block ends, whether or not the crop runs.
            using (Bitmap frame = xpTools.xpImageToBitmap(image, false))
            {
                if (!bounds.HasValue)
                    bounds = new Rectangle(0, 0, frame.Width, frame.Height);

                // The origin must lie inside the frame and the size must be positive, otherwise
                // the method returns false without calling postProcess. The size itself is not
                // clipped, so parts outside the frame are left transparent.
                if (bounds.Value.X >= 0 && bounds.Value.X < frame.Width &&
                    bounds.Value.Y >= 0 && bounds.Value.Y < frame.Height &&
                    bounds.Value.Width > 0 && bounds.Value.Height > 0)
                {
                    using (Bitmap cropped = new Bitmap(bounds.Value.Width, bounds.Value.Height, PixelFormat.Format32bppArgb))
                    {
                        using (Graphics graphics = Graphics.FromImage(cropped))
                        {
                            graphics.DrawImage(frame, new Rectangle(0, 0, cropped.Width, cropped.Height), bounds.Value, GraphicsUnit.Pixel);
                        }
                        // cropped is disposed right after postProcess returns, so the callback
                        // must copy the pixels if it needs them later.
                        postProcess(cropped);
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Shared by every instance. It is created on the first render that needs it and kept for
        /// later renders.
        /// </summary>
        public static xpScene RenderScene { get; set; }

        /// <summary>
        /// Renders the sample text "Aa" in the font on a temporary text object in RenderScene,
        /// created here if no render has made it yet. The object is deleted afterwards even if
        /// creating it succeeded but rendering failed.
        /// </summary>
        public bool Render(xpFont font, Action<Bitmap> postProcess)
        {
            bool ret = false;
            lock (renderLock)
            {
                if (RenderScene == null && Engine.CreateScene(false, out var renderScene))
                    RenderScene = renderScene;
                if (RenderScene != null &&
                    RenderScene.CreateObject("Text", out var sample, null) == true)
                {
                    var text = sample as xpTextObject;
                    text.CurrentFont = font;
                    text.Text = "Aa";

                    // This call takes renderLock again, which does not block because C# locks are
                    // reentrant on the same thread. The base-object overload clones the sample
                    // into a second object, renders that clone, and deletes it.
                    ret = Render(sample, postProcess);

                    RenderScene.DeleteObject(sample);
                }
            }

            return ret;
        }

        /// <summary>
        /// A single static lock shared by all instances.
        /// </summary>
        private static object renderLock = new object();

        /// <summary>
        /// Clones the object's type into the centre of RenderScene, copies its materials and the
        /// settings that affect its size, renders the area it covers, and always deletes the clone
        /// in finally. RenderScene is created here if no render has made it yet.
        /// </summary>
        public bool Render(xpBaseObject obj, Action<Bitmap> postProcess)
        {
            if (RenderScene == null && Engine.CreateScene(false, out var renderScene))
                RenderScene = renderScene;
            if (RenderScene != null)
            {
                lock (renderLock)
                {
                    xpBaseObject renderObject = null;
                    try
                    {
                        if (RenderScene.CreateObject(obj.TypeName, out renderObject, null) == true)
                        {
                            // Uses integer division, so a 1920 by 1080 scene places the clone at
                            // 960, 540.
                            renderObject.PosX = RenderScene.Width / 2;
                            renderObject.PosY = RenderScene.Height / 2;

                            // Copy materials
                            for (int i = 0; i < obj.MaterialCount; ++i)
                                if (obj.GetMaterial(i, out xpMaterial mat))
                                    renderObject.SetMaterial(i, mat);

                            // Types other than Text and Quad get only the position and materials.
                            switch (obj.TypeName)
                            {
                                case "Text":
                                    var src = obj as xpTextObject;
                                    var dst = renderObject as xpTextObject;

                                    dst.CurrentFont = src.CurrentFont;
                                    dst.TextWithTags = src.TextWithTags;

                                    dst.AutoScale = src.AutoScale;
                                    dst.AutoScaleMode = src.AutoScaleMode;
                                    dst.AutoScaleTarget = src.AutoScaleTarget;
                                    dst.AutoSqueeze = src.AutoSqueeze;
                                    dst.AutoSqueezeMode = src.AutoSqueezeMode;
                                    dst.AutoSqueezeWidth = src.AutoSqueezeWidth;
                                    break;

                                case "Quad":
                                    var qsrc = obj as xpQuadObject;
                                    var qdst = renderObject as xpQuadObject;
                                    qdst.Width = qsrc.Width;
                                    qdst.Height = qsrc.Height;
                                    break;
                            }

                            // Width and height are capped at the scene size, X and Y are clamped
                            // at 0, and Y flips from the engine's upward axis to bitmap rows. For
                            // example, OnlinePosX 960, OnlinePosY 540, MinX -100, MaxY 50 and a
                            // 200 by 100 box give X 860, Y 1080 - 590 = 490, size 200 by 100.
                            Rectangle bounds = new Rectangle();
                            bounds.Width = Math.Min((int)Math.Ceiling(renderObject.OnlineBoundingBox.Width), RenderScene.Width);
                            bounds.Height = Math.Min((int)Math.Ceiling(renderObject.OnlineBoundingBox.Height), RenderScene.Height);

                            bounds.X = Math.Max((int)Math.Floor(renderObject.OnlinePosX + renderObject.BoundingBox.MinX), 0);
                            bounds.Y = Math.Max(0, RenderScene.Height - (int)Math.Floor(renderObject.OnlinePosY + renderObject.BoundingBox.MaxY));

                            // The clone is removed only after this returns, so it is still in
                            // RenderScene while the frame is rendered and postProcess runs.
                            return Render(RenderScene, bounds, postProcess);
                        }
                    }
                    finally
                    {
                        if (renderObject != null)
                            RenderScene.DeleteObject(renderObject);
                    }
                }
            }

            return false;
        }

        public bool Render(xpMaterial material, Action<Bitmap> postProcess)
        {
            // A material with no shaders returns false without fetching a thumbnail. Null bounds
            // make the whole thumbnail the result.
            if (material.ShaderCount > 0 && material.GetThumbnail(out var image))
            {
                return Render(image, null, postProcess);
            }
            return false;
        }
    }
}
