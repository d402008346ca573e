using XPression;

namespace Sybefen.XPression
{
    /// <summary>
    /// Reads and writes string metadata of engine scenes and objects.
    /// </summary>
    static class Metadata
    {
        /// <summary>
        /// Gives defaultValue when the key is absent or its value is not a whole number.
        /// </summary>
        public static int GetMetaData(xpScene scene, string key, int defaultValue)
        {
            return scene.MetaData.TryGetValue(key, out var value) && int.TryParse(value, out var number) ? number : defaultValue;
        }

        /// <summary>
        /// Gives null when the key is absent.
        /// </summary>
        public static string GetMetaData(xpBaseObject obj, string key)
        {
            return obj.MetaData.TryGetValue(key, out var value) ? value : null;
        }

        public static void SetMetaData(xpScene scene, string key, string value)
        {
            scene.MetaData[key] = value;
        }

        public static void SetMetaData(xpBaseObject obj, string key, string value)
        {
            obj.MetaData[key] = value;
        }
    }
}
