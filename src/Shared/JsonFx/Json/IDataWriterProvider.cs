namespace Shared.JsonFx.Json
{
    /// <summary>
    /// Data Writer Provider interface.
    /// </summary>
    public interface IDataWriterProvider
    {
        #region Properties
        /// <summary>
        /// Gets the default writer if no Accepts/Content-Type headers found.
        /// </summary>
        IDataWriter DefaultDataWriter
        {
            // Both Find overloads return only the first matching writer when several
            // match.
            get;
        }
        #endregion Properties

        #region Methods
        /// <summary>
        /// Gets the first available IDataWriter matching the file extension.
        /// </summary>
        /// <param name="extension">the extension of the requested resource</param>
        /// <returns>the first available IDataWriter filterd if extensions specified</returns>
        IDataWriter Find(string extension);
        /// <summary>
        /// Gets the first available IDataWriter matching the Content-Type header.
        /// </summary>
        /// <param name="acceptHeader">the value of the Accept header</param>
        /// <param name="contentTypeHeader">the value of the Content-Type header</param>
        /// <returns>the first available IDataWriter filterd by Accepts/Content-Type headers</returns>
        IDataWriter Find(string acceptHeader, string contentTypeHeader);
        #endregion Methods
    }
}
