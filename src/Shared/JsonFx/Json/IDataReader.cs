using System.IO;

namespace Shared.JsonFx.Json
{
    /// <summary>
    /// Data Reader interface.
    /// </summary>
    public interface IDataReader
    {
        #region Properties

        /// <summary>
        /// Gets the Mime content type this reader handles.
        /// </summary>
        string ContentType
        {
            // Deserialize below returns object, so callers cast the result to the System.Type they
            // passed.
            get;
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Deserializes a value from a TextReader.
        /// </summary>
        /// <param name="input"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        object Deserialize(TextReader input, System.Type data);

        #endregion
    }
}
