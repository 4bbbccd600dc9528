using System;
using UnityEngine;

namespace Belviro.Core
{
	public static class NetworkHelper
	{
		/// <summary>
		/// A description of the device sent along with server requests, e.g.
		/// "Model=...;OS=...;Memory=2048;Graphics=...".
		/// </summary>
		public static string GetSysInfo()
		{
			return string.Format("Model={0};OS={1};Memory={2};Graphics={3}",
				SystemInfo.deviceModel,
				SystemInfo.operatingSystem,
				SystemInfo.systemMemorySize,
				SystemInfo.graphicsDeviceName);
		}

		public static Guid NewGuid()
		{
			return Guid.NewGuid();
		}
	}
}
