/*
 * Internal token kinds implicitly numbered from 0 in declaration order, End first, so a default
 * JsonToken value is End.
 */
using System;

namespace Shared.JsonFx.Json
{
	/// <summary>
	/// A single JSON token.
	/// </summary>
	internal enum JsonToken
	{
				#region Structural Tokens
		End,

				Undefined,
		Null,

				False,
		True,

				NaN,
				PositiveInfinity,
		NegativeInfinity,

				Number,
		String,

				ArrayStart,
		ArrayEnd,

				ObjectStart,
		ObjectEnd,

				NameDelim,
		ValueDelim,

				UnquotedName,
		#endregion      Structural Tokens
	}
}
