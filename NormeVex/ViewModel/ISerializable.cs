using System;
using System.IO;

namespace NormeVex.ViewModel {
    /// <summary>
    /// Interface used to serialize (and deserialize) a view model for a potentially changeable model class.
    /// </summary>
    public interface ISerializable {

        /// <summary>
        /// Serializes the model within the view model to a file
        /// </summary>
        /// <param name="filename">file to serialize to</param>
        void Serialize(string filename);

        /// <summary>
        /// Serializes the model within the view model to a stream
        /// </summary>
        /// <param name="stream">stream to serialize to</param>
        void Serialize(Stream stream);

        /// <summary>
        /// Returns the serialized object - the model
        /// </summary>
        Object SerializedObject { get; }

    }

}
