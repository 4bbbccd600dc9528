
namespace Shared.JsonFx.Json
{
    /// <summary>
    /// Defines methods so that the object can be fully serialized without reflection.
    /// </summary>
    public interface IJsonSerializable

    {
        #region Methods

        /// <summary>
        /// Implementing class should deserialize itself using the passed JsonReader.
        /// </summary>
        /// <param name="reader">JsonReader to read the serialized object from</param>
        void ReadJson(JsonReader reader);

        /// <summary>
        /// Implementing class should serialize itself using the passed JsonWriter.
        /// </summary>
        /// <param name="writer">JsonWriter to recieve serialized object</param>
        void WriteJson(JsonWriter writer);
        #endregion

    }
}
