using System.IO;
using System.Text;

namespace Shared.JsonFx.Json
{
    /// <summary>
    /// Data Writer interface.
    /// </summary>
    public interface IDataWriter
    {
        #region Properties

        /// <summary>
        /// Gets the character encoding this writer handles.
        /// </summary>
        Encoding ContentEncoding
        {
            // This is typed as Encoding rather than a name string, so it can be handed straight to
            // a writer or stream constructor.
            get;
        }

        /// <summary>
        /// Gets the Mime content type this writer handles.
        /// </summary>
        string ContentType
        {
            get;
        }

        /// <summary>
        /// Gets the file extension this writer handles.
        /// </summary>
        string FileExtension
        {
            // One IDataWriterProvider.Find overload selects writers by file extension and the other
            // by Accept and Content-Type headers.
            get;
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Serializes values to a TextWriter.
        /// </summary>
        /// <param name="output">Stream for the serialized value</param>
        /// <param name="data">Value to serialize</param>
        void Serialize(TextWriter output, object data);

        #endregion Methods
    }
}
