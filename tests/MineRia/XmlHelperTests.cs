/*
 * Round-trips a small class through XmlHelper.Serialize and Deserialize using a temp file, and
 * checks that both properties come back unchanged.
 */
using System.IO;
using MineRia;
using Xunit;

namespace SuperTicker.Tests.MineRia
{
    public class XmlHelperTests
    {
        public class Sample
        {
            public string Name { get; set; }
            public int Count { get; set; }
        }

        [Fact]
        public void SerializeThenDeserializeGivesTheSameValues()
        {
            var file = Path.GetTempFileName();
            // Serialize returns true once the object has been written to the file.
            Assert.True(XmlHelper.Serialize(new Sample { Name = "News", Count = 3 }, file, true));
            var read = XmlHelper.Deserialize<Sample>(file);
            Assert.Equal("News", read.Name);
            Assert.Equal(3, read.Count);
        }
    }
}
