using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace MineRia
{
    /// <summary>
    /// Reads and writes objects as XML through the XmlSerializer.
    /// </summary>
    public static class XmlHelper
    {
        /// <summary>
        /// Exceptions reach the caller, unlike Serialize, which logs and returns false.
        /// </summary>
        public static T Deserialize<T>(string filename)
        {
            using (var stream = File.OpenRead(filename))
                return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
        }

        public static bool Serialize<T>(T obj, string filename, bool indent)
        {
            try
            {
                // File.Create truncates an existing file, so a failed write can leave it empty or
                // partial.
                using (var stream = File.Create(filename))
                    return SerializeToStream(obj, stream, indent);
            }
            catch (Exception ex)
            {
                ErrorLog.Log("XmlHelper.Serialize", ex);
                return false;
            }
        }

        public static bool SerializeToStream<T>(T obj, Stream stream, bool indent)
        {
            try
            {
                // CloseOutput is false so the caller's stream stays open. In Serialize, the using
                // block closes it.
                using (var writer = XmlWriter.Create(stream, new XmlWriterSettings { Indent = indent, CloseOutput = false }))
                    new XmlSerializer(typeof(T)).Serialize(writer, obj);
                return true;
            }
            catch (Exception ex)
            {
                ErrorLog.Log("XmlHelper.SerializeToStream", ex);
                return false;
            }
        }
    }
}
