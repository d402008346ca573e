/*
 * Wraps an engine quad object and exposes its size, material and texture file. Width and Height
 * read and write the quad directly, while Material goes through the base object's BackingStore.
 * Filename swaps the texture shader on material slot 0 and resizes the quad to the image. The four
 * Convert overrides translate between the caller's coordinates and the engine position, using the
 * quad size and SceneHeight.
 */
using Sybefen.GraphicSDK;
using System;
using XPression;

namespace Sybefen.XPression
{
    class QuadObject : Object, IQuadObject
    {
        private xpQuadObject quad;

        public QuadObject(xpScene scene, xpQuadObject obj = null) : base(scene, obj as xpBaseObject)
        {
            quad = obj;
        }

        public override ObjectType ObjectType => ObjectType.Quad;

        public double Width
        {
            get { return quad.Width; }
            set
            {
                // The value is rounded to a whole number before it is stored, so 99.6 becomes 100.
                // Math.Round sends halves to the even neighbour, so 12.5 becomes 12.
                quad.Width = (float)(int)Math.Round(value);
            }
        }

        /// <summary>
        /// Loop, Mute, AnimationSpeed and ScaleType are held only in this wrapper; nothing here
        /// passes them to the engine.
        /// </summary>
        public bool Loop { get; set; }

        public bool Mute { get; set; }

        public double AnimationSpeed { get; set; }

        public ScaleType ScaleType { get; set; }

        public IMaterial Material
        {
            get
            {
                var textured = BackingStore as xpTexturedObject;
                if (textured != null)
                {
                    xpMaterial material;
                    // Returns the first material slot that yields a material, or null when the
                    // object is not textured or has none.
                    for (int i = 0; i < textured.MaterialCount; ++i)
                    {
                        if (textured.GetMaterial(i, out material))
                        {
                            return new Material(material);
                        }
                    }
                }
                return null;
            }
            set
            {
                var textured = BackingStore as xpTexturedObject;
                if (textured != null)
                {
                    // The setter always writes slot 0, whichever slot the getter found.
                    textured.SetMaterial(0, (value as Material).BackingStore);
                }
            }
        }

        public double Height
        {
            get { return quad.Height; }
            set
            {
                quad.Height = (float)(int)Math.Round(value);
            }
        }

        public string Filename
        {
            get
            {
                return GetTexture();
            }
            set
            {
                SetTexture(value);
            }
        }

        /// <summary>
        /// Takes the file of the first shader on material 0 whose type is Texture2D or Texture.
        /// Returns null when slot 0 is empty or no such shader exists.
        /// </summary>
        private string GetTexture()
        {
            string filename = null;

            xpMaterial material;
            if (quad.GetMaterial(0, out material))
            {
                xpBaseShader shader;
                for (int i = 0; i < material.ShaderCount; ++i)
                {
                    if (material.GetShader(i, out shader))
                    {
                        if (shader.TypeName == "Texture2D" || string.Equals(shader.TypeName, "Texture"))
                        {
                            filename = shader.FileName;
                            break;
                        }
                    }
                }
            }

            return filename;
        }

        /// <summary>
        /// Returns false and changes nothing for an empty name or a missing file. Otherwise it
        /// creates a material if slot 0 is empty, removes every shader, and adds a single Texture2D
        /// shader. It then loads the file and sets the quad to the image's pixel size.
        /// </summary>
        private bool SetTexture(string filename)
        {
            bool ret = false;
            if (!string.IsNullOrEmpty(filename) && System.IO.File.Exists(filename))
            {
                if (!quad.GetMaterial(0, out var material))
                {
                    material = XPRInstance.Instance.Engine.CreateMaterial();
                    quad.SetMaterial(0, material);
                }

                // Deleting index 0 each time empties the list, and the loop ends once ShaderCount
                // reaches 0.
                while (material.ShaderCount > 0)
                    material.DeleteShaderByIndex(0);

                if (material.AddShader("Texture2D", 0, out var shader))
                {
                    shader.SetFileName(filename);
                    shader.ReloadFile();
                    quad.Width = (float)shader.Width;
                    quad.Height = (float)shader.Height;
                    ret = true;
                }
            }

            return ret;
        }

        /// <summary>
        /// The engine position is offset by half the quad's width from x, and ConvertToX subtracts
        /// the same half width again.
        /// </summary>
        protected override double ConvertToPosX(double x)
        {
            return x + Width / 2.0;
        }

        protected override double ConvertToPosY(double y)
        {
            // Flips the axis and offsets by half the height. With SceneHeight 1080, y 100 and
            // Height 200, this gives 1080 - 100 - 100 = 880, and ConvertToY turns 880 back into
            // 100.
            return SceneHeight - y - Height / 2.0;
        }

        protected override double ConvertToX(double posX)
        {
            return posX - Width / 2.0;
        }

        protected override double ConvertToY(double posY)
        {
            return SceneHeight - posY - Height / 2.0;
        }
    }
}
