/*
 * Measures memory held by loaded Unity objects of a fixed list of types and keeps high-watermark
 * totals that other code reads and shows. Once CoroutineInitialise enables the profiler, each
 * TakeSample call runs Sample to refresh the per-type totals and a ranked list of the largest
 * single objects. UpdateWatermark then folds those totals into running maxima and sends a one-time
 * overflow event. ReportToTelemetry sends a summary and an offender list whenever the loaded scene
 * differs from the last one reported. The debug menu section can trigger manual samples and an
 * atlas sprite scan, and it draws the same shared static arrays.
 */
using Belviro.Core;
using Belviro.Network.Analytics;
using RsDebugMenu;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Belviro
{
	public class DebugAssetProfiler : SingletonBehaviour
	{
		/// <summary>
		/// One entry per tracked type in AssetMetrics and one per ranked object in WorstMetrics;
		/// because it is a struct, foreach loops read copies, so writes go through a ref to the
		/// array element.
		/// </summary>
		struct AssetMetric
		{
			public Type   Type;
			public string Name;
			public int    Size;
			public int    Count;
			public bool   AddPaths;
		}

		private const int HDMaxWatermarkLevelInBytes = 83886080; //(1024x1024x4)x20 = 80 MB HD textures (x4 bytes per pixel)
		private const int SDMaxWatermarkLevelInBytes = 41943040; // (512x512x4)x20 = 40 MB SD textures (x4 bytes per pixel)

		/// <summary>
		/// Latches true on the first overflow and is never reset, so the WatermarkOverflow event is
		/// logged at most once per instance.
		/// </summary>
		private bool m_hasReachedMaximumWatermark = false;
		/// <summary>
		/// Re-read from AtlasManager only while checking a new byte high and only before the first
		/// overflow.
		/// </summary>
		private bool m_isUsingHDTextures          = false;

		#region Public Properties
		private bool m_shouldDisplay = false;
		/// <summary>
		/// Set only in CoroutineInitialise: true just for the Test profile in a debug build; it
		/// gates TakeSample and the debug menu registration.
		/// </summary>
		private bool m_isEnabled     = false;

		public bool  IsEnabled                 { get { return m_isEnabled; } }
		public bool  ShouldDisplay             { get { return m_shouldDisplay; } set { m_shouldDisplay = value; } }
		public int   HighWatermarkTotalObjects { get { return m_highWatermarkTotalObjects; } }
		public int   HighWatermarkTotalBytes   { get { return m_highWatermarkTotalBytes; } }
		public bool  HasReachedMaximumWatermark { get { return m_hasReachedMaximumWatermark; } }
		#endregion


		#region Private Properties
		/// <summary>
		/// Scene last reported to telemetry; it starts as string.Empty, so the first TakeSample in
		/// a named scene reports.
		/// </summary>
		private string m_sceneName               = string.Empty;
		/// <summary>
		/// Both high watermarks are updated only through TakeSample; the menu's manual sample
		/// buttons change the totals but not these maxima.
		/// </summary>
		private int    m_highWatermarkTotalObjects   = 0;
		private int    m_highWatermarkTotalBytes     = 0;
		/// <summary>
		/// Number of reports sent so far; it goes out with each report before being incremented, so
		/// the first report carries 0.
		/// </summary>
		private int    m_sceneChange                 = 0;
		#endregion

		#region Constants
		/// <summary>
		/// Indexed by floor(log base 1024 of a byte count); int sizes stay below 2^31, so the index
		/// stays within 0..3.
		/// </summary>
		public static readonly string[] ByteSuffix = { "B", "KB", "MB", "GB" };

		private static readonly AssetMetric[] AssetMetrics = new AssetMetric[]
		{
			new AssetMetric(){Name="Texture",   Type=typeof(Texture), AddPaths=true},
			new AssetMetric(){Name="Sound",     Type=typeof(AudioClip)},
			new AssetMetric(){Name="Material",  Type=typeof(Material)},
			new AssetMetric(){Name="Animation", Type=typeof(AnimationClip)},
			new AssetMetric(){Name="Mesh",      Type=typeof(Mesh)},
			new AssetMetric(){Name="Shader",    Type=typeof(Shader)},
			new AssetMetric(){Name="GameObjects", Type=typeof(GameObject)},
			new AssetMetric(){Name="Components",  Type=typeof(Component)}
		};

		/// <summary>
		/// Thirty slots ranked by Size, largest first, across all types in one list; unused slots
		/// keep a null Type, which readers check to skip them.
		/// </summary>
		private static readonly AssetMetric[] WorstMetrics = new AssetMetric[30];

		/// <summary>
		/// Atlas name, then sprite name, then the distinct scene paths of the sprites using it.
		/// </summary>
		private static readonly Dictionary<string, Dictionary<string, List<string>>> AtlasSprites = new Dictionary<string, Dictionary<string, List<string>>>();
		#endregion

		#region Unity
		protected override void OnDestroy()
		{
			// Deregisters only under the same flag that guarded registration in
			// CoroutineInitialise.
			if (m_isEnabled)
				DebugMenuSubscribers.Deregister(new DebugMenuEventRouter.EventHandler(OnDisplay));
		}
		#endregion

		#region Public Methods
		/// <summary>
		/// Order matters: Sample refreshes the totals that UpdateWatermark sums, and
		/// ReportToTelemetry then reports on the same pass, resampling only on a scene change.
		/// </summary>
		public void TakeSample()
		{
			if (!m_isEnabled)
				return;

			Sample(true);

			UpdateWatermark();

			ReportToTelemetry();
		}
		#endregion

		#region Private Methods
		/// <summary>
		/// Sums every tracked type into one object count and one byte total, then raises each
		/// maximum independently.
		/// </summary>
		private void UpdateWatermark()
		{
			int count = 0;
			int size = 0;
			foreach (AssetMetric metric in AssetMetrics)
			{
				count += metric.Count;
				size += metric.Size;
			}

			if (m_highWatermarkTotalBytes < size)
			{
				m_highWatermarkTotalBytes = size;

				if (!m_hasReachedMaximumWatermark)
				{
					// For example, with HD textures a total of 90,000,000 bytes exceeds 83,886,080
					// and logs the overflow; the same total with SD textures is checked against
					// 41,943,040.
					int maximum = SDMaxWatermarkLevelInBytes;
					m_isUsingHDTextures = SingletonManager.Get<AtlasManager>().IsUsingHDTextures;
					if (m_isUsingHDTextures)
					{
						maximum = HDMaxWatermarkLevelInBytes;
					}

					if (m_highWatermarkTotalBytes > maximum)
					{
						m_hasReachedMaximumWatermark = true;

						TelemetryParams parms = new TelemetryParams("WatermarkBytesMax", maximum.ToString());
						parms.Add("WatermarkBytesReached", m_highWatermarkTotalBytes.ToString());
						parms.Add("IsUsingHDTextures", m_isUsingHDTextures.ToString());

						SingletonManager.Get<TelemetryManager>().LogEvent("WatermarkOverflow", parms);
					}
				}
			}

			if (m_highWatermarkTotalObjects < count)
			{
				m_highWatermarkTotalObjects = count;
			}
		}

		/// <summary>
		/// Sends two events only when the loaded scene name differs from m_sceneName: per-type byte
		/// sizes keyed by type name, and the ranked offenders as Name0/Type0/Size0 and onward for
		/// each filled slot.
		/// </summary>
		private void ReportToTelemetry()
		{
			if (m_sceneName != Application.loadedLevelName)
			{
				TelemetryManager manager = SingletonManager.Get<TelemetryManager>();

				TelemetryParams summary = new TelemetryParams("#Scene", Application.loadedLevelName);
				TelemetryParams sample = new TelemetryParams("#Scene", Application.loadedLevelName);

				// Do another sample before we report
				Sample(true);

				foreach (AssetMetric metric in AssetMetrics)
				{
					summary.Add(metric.Type.Name, metric.Size.ToString());
				}

				for (int i = 0; i < WorstMetrics.Length; ++i)
				{
					AssetMetric metric = WorstMetrics[i];
					if (metric.Type != null)
					{
						sample.Add("Name" + i, metric.Name);
						sample.Add("Type" + i, metric.Type.Name);
						sample.Add("Size" + i, metric.Size.ToString());
					}
				}

				summary.Add("#LastScene", m_sceneName);
				sample.Add("#LastScene", m_sceneName);

				summary.Add("#SceneChange", m_sceneChange.ToString());
				sample.Add("#SceneChange", m_sceneChange.ToString());

				manager.LogEvent("AssetSummary", summary);
				manager.LogEvent("AssetSample", sample);

				// Updated only after both events are logged, so #LastScene carries the previous
				// scene.
				m_sceneName = Application.loadedLevelName;
				m_sceneChange++;
			}
		}

		#endregion

		#region CoroutineInitialise
		/// <summary>
		/// Called so that this SingletonBehaviour can be used with SingletonManager.CoreBehaviours
		/// You must call IsReady = true at the end of CoroutineInitialise()
		/// </summary>
		public override IEnumerator CoroutineInitialise()
		{
			// Wait until ApplicationSettings is ready
			while (!SingletonManager.Get<ApplicationSettingsBehaviour>().IsReady)
			{
				yield return null;
			}

			// Read only after the settings object is ready, because friendlyProfileName comes from
			// its loaded ApplicationSettings.
			ProfileFriendlyName profilename = SingletonManager.Get<ApplicationSettingsBehaviour>().ApplicationSettings.friendlyProfileName;
	
			// Configure based on the friendly profile name
			if (profilename == ProfileFriendlyName.Test)
			{
				m_isEnabled = true;
			}

			// DEV-28507 - 2. Only active in internal debug builds
			if (!Debug.isDebugBuild)
			{
				m_isEnabled = false;
			}

			if (m_isEnabled)
				DebugMenuSubscribers.Register(new DebugMenuEventRouter.EventHandler(OnDisplay));

			IsReady = true;
			yield return null;
		}
		#endregion

		#region Profiling
		/// <summary>
		/// dynamicAssets, if true, takes the worst 'dynamically loaded assets' too. an asset is on in-memory in a scene
		/// and has the default name because its a run-time only object.
		/// </summary>
		private void Sample(bool dynamicAssets)
		{
			// Clears the ranking on every pass so it reflects only this sample, not earlier ones.
			for (int i = 0; i < WorstMetrics.Length; i++)
			{
				WorstMetrics[i] = new AssetMetric();
			}

			for (int i = 0; i < AssetMetrics.Length; i++)
			{
				// Passed by ref so the totals land in the static array element itself.
				Sample(ref AssetMetrics[i], dynamicAssets);
			}
		}

		private void Sample(ref AssetMetric metric, bool dynamicAssets)
		{
			// Resources.FindObjectsOfTypeAll also returns inactive objects and loaded assets, and
			// a base type such as Component matches every derived component.
			UnityEngine.Object[] assets = Resources.FindObjectsOfTypeAll(metric.Type);
			metric.Size = 0;
			metric.Count = 0;

			for (int i = 0; i < assets.Length; ++i)
			{
				var asset = assets[i];

				// Skip unnamed (run-time created, non-static assets, ignore them)
				if (string.IsNullOrEmpty(asset.name) == false || dynamicAssets)
				{
					int length = Profiler.GetRuntimeMemorySize(asset);

					// Handle worst offenders
					int k = 0, j = 1;
					// Scans from the top for the first slot smaller than this object; e.g. sizes
					// [500, 300, 0, …] with a length of 400 stop at k=1, shift slots 1..28 down
					// one, drop the last, and write 400 at slot 1.
					while (k < WorstMetrics.Length)
					{
						// Only slots ranked above the insertion point are compared, by name alone
						// and across types; a match skips ranking but still counts toward the
						// totals.
						if (asset.name == WorstMetrics[k].Name)
						{
							break; // Filter duplicates
						}

						if (length > WorstMetrics[k].Size)
						{
							Array.Copy(WorstMetrics, k, WorstMetrics, j, WorstMetrics.Length - j);
							WorstMetrics[k].Name = asset.name;
							WorstMetrics[k].Type = metric.Type;
							WorstMetrics[k].Size = length;
							break;
						}
						++k;
						++j;
					}

					// Update totals
					metric.Size += length;
					metric.Count += 1;
				}
			}
		}

		/// <summary>
		/// Rebuilds the map from scratch, keeping only UISprites whose atlas name ends in "_Ref";
		/// sprites on other atlases leave list null and are ignored.
		/// </summary>
		private static void SampleRefSprites()
		{
			AtlasSprites.Clear();

			var refsprites = Resources.FindObjectsOfTypeAll(typeof(UISprite));
			foreach (UISprite item in refsprites)
			{
				if (item.atlas != null)
				{
					Dictionary<string, List<string>> list = null;
					if (item.atlas.name.EndsWith("_Ref"))
					{
						if (AtlasSprites.ContainsKey(item.atlas.name))
						{
							list = AtlasSprites[item.atlas.name];
						}
						else
						{
							list = new Dictionary<string, List<string>>();
							AtlasSprites.Add(item.atlas.name, list);
						}
					}

					if (list != null)
					{
						List<string> atlases;
						if (list.ContainsKey(item.spriteName))
						{
							atlases = list[item.spriteName];
						}
						else
						{
							atlases = new List<string>();
							list.Add(item.spriteName, atlases);
						}

						// The same path is stored once per sprite, even if several sprites share
						// it.
						string atlasPath = GetPath(item.transform);
						if (!atlases.Contains(atlasPath))
						{
							atlases.Add(atlasPath);
						}
					}
				}
			}
		}

		/// <summary>
		/// Collects names from the object up to the root, then reverses them, giving e.g.
		/// "Root/Panel/Icon".
		/// </summary>
		private static string GetPath(Transform objectInScene)
		{
			List<string> list = new List<string>();
			while (objectInScene != null)
			{
				list.Add(objectInScene.name);
				objectInScene = objectInScene.transform.parent;
			}

			list.Reverse();
			return string.Join("/", list.ToArray());
		}

		#endregion

		#region UI
		/// <summary>
		/// Debug menu callback; it draws the metrics only while the "Asset Metrics" section is
		/// expanded.
		/// </summary>
		private void OnDisplay(Enum type, GameObject sender, object[] arguments)
		{
			using (new Helpers.SectionBlock())
			{
				if (Helpers.SectionOpened("Asset Metrics"))
				{
					DrawAssetMetrics();
				}
			}
		}

		/// <summary>
		/// Button clicks run their sampling right away, during the GUI pass; per-type and total
		/// figures are recomputed from AssetMetrics on every draw.
		/// </summary>
		public void DrawAssetMetrics()
		{
			GUILayout.Space(10);
			GUILayout.Label("[Asset Metrics, v2.0]", Visuals.Style_Header, GUILayout.ExpandWidth(true));

			GUILayout.BeginHorizontal();
			GUILayout.Label("Current Scene:", Visuals.Style_Column, GUILayout.Width(200));
			GUILayout.Label(Application.loadedLevelName, Visuals.Style_Normal, GUILayout.ExpandWidth(false));
			GUILayout.EndHorizontal();

			GUILayout.Space(20);

			int count = 0;
			int size = 0;

			GUILayout.BeginVertical();
			if (GUILayout.Button("Sample (-Dynamic Assets)", GUI.skin.button, GUILayout.Width(400), GUILayout.Height(40)))
			{
				Sample(false);
			}

			if (GUILayout.Button("Sample (+Dynamic Assets)", GUILayout.Width(400), GUILayout.Height(40)))
			{
				Sample(true);
			}

			if (GUILayout.Button("Sample Sprites", GUILayout.Width(400), GUILayout.Height(40)))
			{
				SampleRefSprites();
			}

			if (GUILayout.Button("Clear Sprites", GUILayout.Width(400), GUILayout.Height(40)))
			{
				AtlasSprites.Clear();
			}
			GUILayout.EndVertical();

			GUILayout.Space(10);
			GUILayout.Label("[Grouped by Type]", Visuals.Style_Header, GUILayout.ExpandWidth(true));

			foreach (AssetMetric metric in AssetMetrics)
			{
				PrintGroup(metric.Type.Name, metric.Count, metric.Size);
				count += metric.Count;
				size += metric.Size;
			}

			PrintGroup("Total", count, size);

			if (WorstMetrics.Length > 10)
			{
				GUILayout.Space(10);
				GUILayout.Label("[Worst Offenders]", Visuals.Style_Header, GUILayout.ExpandWidth(true));

				foreach (AssetMetric metric in WorstMetrics)
				{
					if (metric.Type != null)
						PrintAsset(metric.Name, metric.Type.Name, metric.Size);
				}

			}

			if (AtlasSprites.Count > 0)
			{
				GUILayout.Space(10);
				GUILayout.Label("[Sprites]", Visuals.Style_Header, GUILayout.ExpandWidth(true));

				foreach (var item in AtlasSprites)
				{
					string atlas = item.Key;
					foreach (var item1 in item.Value)
					{
						string sprite = item1.Key;
						// An empty or null sprite name is shown as "(null)".
						if (string.IsNullOrEmpty(sprite))
						{
							sprite = "(null)";
						}

						foreach (var path in item1.Value)
						{
							GUILayout.BeginHorizontal();
							GUILayout.Label(atlas, Visuals.Style_Column, GUILayout.Width(300));
							GUILayout.Label(sprite, Visuals.Style_Normal, GUILayout.Width(250));
							GUILayout.Label(path, Visuals.Style_Normal, GUILayout.ExpandWidth(true));
							GUILayout.EndHorizontal();
						}
					}
				}

			}
		}

		/// <summary>
		/// Scales bytes to the largest suffix at or below them, e.g. 3,500,000 gives log1024 ≈
		/// 2.17, so index 2, and 3,500,000 / 1,048,576 = 3.33, floored to "3MB".
		/// </summary>
		private void PrintGroup(string name, int count, int length)
		{
			if (length > 0)
			{
				int index = Mathf.FloorToInt(Mathf.Log(length, 1024.0f));
				int chars = Mathf.FloorToInt(length / Mathf.Pow(1024.0f, index));

				GUILayout.BeginHorizontal();
				GUILayout.Label(chars + ByteSuffix[index], Visuals.Style_Column, GUILayout.Width(100));
				GUILayout.Label("(x" + count + ")", Visuals.Style_Normal, GUILayout.Width(100));
				GUILayout.Label(name, Visuals.Style_Normal, GUILayout.ExpandWidth(true));
				GUILayout.EndHorizontal();
			}
			else
			{
				GUILayout.BeginHorizontal();
				GUILayout.Label("0" + "(0B)", Visuals.Style_Column, GUILayout.Width(100));
				GUILayout.Label("(x" + count + ")", Visuals.Style_Normal, GUILayout.Width(100));
				GUILayout.Label(name, Visuals.Style_Normal, GUILayout.ExpandWidth(true));
				GUILayout.EndHorizontal();
			}
		}

		/// <summary>
		/// Same size scaling as PrintGroup, with the type in the middle column and wider columns.
		/// </summary>
		private void PrintAsset(string name, string type, int length)
		{
			if (length > 0)
			{
				int index = Mathf.FloorToInt(Mathf.Log(length, 1024.0f));
				int chars = Mathf.FloorToInt(length / Mathf.Pow(1024.0f, index));

				GUILayout.BeginHorizontal();
				GUILayout.Label(chars + ByteSuffix[index], Visuals.Style_Column, GUILayout.Width(250));
				GUILayout.Label(type, Visuals.Style_Normal, GUILayout.Width(250));
				GUILayout.Label(name, Visuals.Style_Normal, GUILayout.ExpandWidth(true));
				GUILayout.EndHorizontal();
			}
			else
			{
				GUILayout.BeginHorizontal();
				GUILayout.Label("0" + "(0B)", Visuals.Style_Column, GUILayout.Width(250));
				GUILayout.Label(type, Visuals.Style_Normal, GUILayout.Width(250));
				GUILayout.Label(name, Visuals.Style_Normal, GUILayout.ExpandWidth(true));
				GUILayout.EndHorizontal();
			}
		}
		#endregion

	}

}
