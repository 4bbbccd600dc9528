/*
 * Builds one-line text summaries of a byte count, scaled to the largest 1024-based suffix,
 * optionally with an object count; WatermarkTag uses the counted form.
 */
using UnityEngine;

namespace Belviro
{
	public static class ProfileFormatHelper
	{
		/// <summary>
		/// E.g. ("Watermark", 1200, 45000000) gives 45,000,000 / 1,048,576 = 42.9, floored to
		/// "Watermark(1200) = 42MB"; a zero or negative length prints a count of 0.
		/// </summary>
		public static string Format(string name, int count, int length)
		{
			if (length > 0)
			{
				int index = Mathf.FloorToInt(Mathf.Log(length, 1024.0f));
				int chars = Mathf.FloorToInt(length / Mathf.Pow(1024.0f, index));

				return string.Format("{0}({1}) = {2}{3}", name, count, chars, DebugAssetProfiler.ByteSuffix[index]);
			}

			return string.Format("{0}(0) = 0B", name);
		}

		public static string Format(string name, int length)
		{
			if (length > 0)
			{
				int index = Mathf.FloorToInt(Mathf.Log(length, 1024.0f));
				int chars = Mathf.FloorToInt(length / Mathf.Pow(1024.0f, index));

				return string.Format("{0} = {1}{2}", name, chars, DebugAssetProfiler.ByteSuffix[index]);
			}

			// The count-less overload still prints "(0)" on the zero path.
			return string.Format("{0}(0) = 0B", name);
		}
	}
}
