using System;
using System.IO.Compression;

namespace Shared.JsonFx.Json
{
    /// <summary>
    /// Delegate for a call to a serializer.
    /// </summary>
    /// <typeparam name="T">the type of value being serialized</typeparam>
    /// <param name="writer">the <see cref="JsonWriter"/> instance writing the data</param>
    /// <param name="value">the value being serialized</param>
    public delegate void WriteDelegate<T>(JsonWriter writer, T value);
}
