/*
 * Shows the asset profiler's high-watermark object count and byte total, and turns the text red
 * once the byte limit has been exceeded.
 */
using Belviro.Core;
using UnityEngine;

namespace Belviro
{
	/// <summary>
	/// Shows watermark
	/// </summary>
	public class WatermarkTag : TagBase
	{
		/// <summary>
		/// Latches: once set it never clears, so the text stays red for the rest of the tag's life.
		/// </summary>
		private bool m_watermarkError = false;

		protected override Color ContentColor { get { return (m_watermarkError) ? Color.red : base.ContentColor; } }
		protected override Color BackColor { get { return base.BackColor; } }

		/// <summary>
		/// TagBase override
		/// </summary>
		protected override string GetLabelText()
		{
			DebugAssetProfiler debugAssetProfiler = SingletonManager.Get<DebugAssetProfiler>();
			// Each guard returns empty text, so nothing shows until the profiler exists, has
			// finished initialising and was enabled for a Test debug build.
			if (debugAssetProfiler == null) { return string.Empty; }
			if (!debugAssetProfiler.IsReady) { return string.Empty; }
			if (!debugAssetProfiler.IsEnabled) { return string.Empty; }

			if (debugAssetProfiler.HasReachedMaximumWatermark)
			{
				m_watermarkError = true;
			}

			return ProfileFormatHelper.Format("Watermark", debugAssetProfiler.HighWatermarkTotalObjects, debugAssetProfiler.HighWatermarkTotalBytes);
		}
	}
}
