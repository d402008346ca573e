using System.IO;
using Xunit;
using XmlHelper = MineRia.XmlHelper;
using Font = Sybefen.GraphicSDK.Serialization.Font;

namespace SuperTicker.Tests.GraphicSDK
{
    // A whole project file, ImportGraphic and SaveProject touch WPF types (Point3D, Color), which Mono
    // cannot load; a saved font is read here with the serializer Project.Deserialize uses.
    public class GraphicManagerTests
    {
        [Fact]
        public void FontWithoutFaceEdgeOrShadowKeepsTheirDefaults()
        {
            var file = Path.GetTempFileName();
            try
            {
                File.WriteAllText(file, "<Font name=\"Plain\" size=\"20\" />");
                var font = XmlHelper.Deserialize<Font>(file);
                Assert.True(font.Face.Enabled);
                Assert.False(font.Edge.Enabled);
                Assert.Equal(45, font.Shadow.Angle);
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
