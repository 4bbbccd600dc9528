// Stand-in for the Unity engine (UnityEngine): ScriptableObject, a data asset made by script.
// CreateInstance calls Awake and OnEnable as the engine does (during a scene build, when the
// build ends).
using System;

namespace UnityEngine
{
	public class ScriptableObject : Object
	{
		internal bool Internal_awoken;

		public static ScriptableObject CreateInstance(Type type)
		{
			if (type == null || !typeof(ScriptableObject).IsAssignableFrom(type) || type.IsAbstract)
			{
				Debug.LogError("Instance of " + (type == null ? "null" : type.FullName) + " couldn't be created because it is not a ScriptableObject type.");
				return null;
			}
			ScriptableObject instance = (ScriptableObject)Activator.CreateInstance(type, true);
			if (SceneBuild.IsBuilding)
			{
				SceneBuild.Track(instance);
			}
			else
			{
				EngineRuntime.AwakeScriptableObject(instance);
			}
			return instance;
		}

		public static T CreateInstance<T>() where T : ScriptableObject
		{
			return (T)CreateInstance(typeof(T));
		}
	}
}
