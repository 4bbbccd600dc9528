namespace Shared.JsonFx.Json
{
	/// <summary>
	/// Data Reader Provider interface.
	/// </summary>
	public interface IDataReaderProvider
	{
        #region Methods
        
        /// <summary>
        /// Gets the first available IDataReader matching the content-type header.
        /// </summary>
        /// <param name="contentTypeHeader">the value of the Content-Type header</param>
        /// <returns>in IDataReader instance or null</returns>
        IDataReader Find(string contentTypeHeader);
        
        #endregion Methods
    }
}
