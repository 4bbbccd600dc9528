// Stand-in for the Unity engine (UnityEngine): the engine's part of loading a scene whose art is
// missing. While a scene builder runs, new components wait for Awake/OnEnable. When it returns,
// every component (and ScriptableObject) created during the build gets its unset serialized
// fields filled: an engine object reference gets a blank placeholder (a blank child GameObject,
// holding a new component of the field's type for component fields; a blank asset for asset
// types; abstract and interface types stay null), a null array becomes empty, a null list new, a
// null string "" and a null [Serializable] class a new instance, as the engine's deserialization
// leaves them. Placeholders get placeholders one level deep only. Before that, the scene data's
// value for each serialized field (Engine.SceneValue) takes the field; objects that the scene
// data creates for it are filled like the builder's own. Then Awake and OnEnable run in creation
// order.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class SceneBuild
	{
		private sealed class BuildContext
		{
			public readonly List<Object> Created = new List<Object>();
			public readonly Dictionary<Object, int> Depth = new Dictionary<Object, int>(ReferenceEqualityComparer.Instance);
			public int CurrentDepth;
		}

		// Builder objects are depth 0; placeholders are filled up to this depth.
		private const int MaxFilledDepth = 1;

		private static readonly Stack<BuildContext> s_contexts = new Stack<BuildContext>();

		internal static bool IsBuilding
		{
			get { return s_contexts.Count > 0; }
		}

		internal static void Track(Object created)
		{
			BuildContext context = s_contexts.Peek();
			context.Created.Add(created);
			context.Depth[created] = context.CurrentDepth;
		}

		internal static void Run(Action build)
		{
			BuildContext context = new BuildContext();
			s_contexts.Push(context);
			try
			{
				try
				{
					if (build != null)
					{
						build();
					}
				}
				catch (Exception e)
				{
					Debug.LogException(e);
				}
				Fill(context);
			}
			finally
			{
				s_contexts.Pop();
			}

			foreach (Object created in context.Created)
			{
				Component component = created as Component;
				if (component != null)
				{
					component.Internal_deferred = false;
				}
			}
			foreach (Object created in context.Created)
			{
				Component component = created as Component;
				if (component != null)
				{
					if (!component.Internal_destroyed && component.gameObject != null && component.gameObject.activeInHierarchy)
					{
						EngineRuntime.Activate(component);
					}
					continue;
				}
				ScriptableObject asset = created as ScriptableObject;
				if (asset != null)
				{
					EngineRuntime.AwakeScriptableObject(asset);
				}
			}
		}

		private static void Fill(BuildContext context)
		{
			for (int i = 0; i < context.Created.Count; i++)
			{
				Object owner = context.Created[i];
				int depth = context.Depth[owner];
				if (owner.Internal_destroyed)
				{
					continue;
				}
				foreach (FieldInfo field in Cloning.SerializedFields(owner.GetType()))
				{
					context.CurrentDepth = 0;
					object given = Engine.SceneValue != null ? Engine.SceneValue(owner, field) : null;
					context.CurrentDepth = depth + 1;
					if (given != null)
					{
						field.SetValue(owner, given);
					}
					if (depth > MaxFilledDepth || field.GetValue(owner) != null)
					{
						continue;
					}
					object value = DefaultValue(owner, field);
					if (value != null)
					{
						field.SetValue(owner, value);
					}
				}
			}
		}

		private static object DefaultValue(Object owner, FieldInfo field)
		{
			Type type = field.FieldType;
			if (typeof(Object).IsAssignableFrom(type))
			{
				return Placeholder(owner, field.Name, type);
			}
			return FilledValue(type, 0);
		}

		/// <summary>What the engine's deserialization leaves in a serialized field that holds no data.</summary>
		private static object FilledValue(Type type, int depth)
		{
			if (type == typeof(string))
			{
				return string.Empty;
			}
			if (type.IsArray)
			{
				return Array.CreateInstance(type.GetElementType(), 0);
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				return Activator.CreateInstance(type);
			}
			if (depth < Cloning.MaxDepth && Cloning.IsSerializableClass(type))
			{
				object instance = Cloning.CreateSerializable(type);
				foreach (FieldInfo field in Cloning.SerializedFields(type))
				{
					if (field.GetValue(instance) != null || typeof(Object).IsAssignableFrom(field.FieldType))
					{
						continue;
					}
					object value = FilledValue(field.FieldType, depth + 1);
					if (value != null)
					{
						field.SetValue(instance, value);
					}
				}
				return instance;
			}
			return null;
		}

		private static Object Placeholder(Object owner, string fieldName, Type type)
		{
			if (type.IsAbstract || type.IsInterface || type == typeof(Object))
			{
				return null;
			}
			Component ownerComponent = owner as Component;
			Transform parent = ownerComponent != null ? ownerComponent.transform : null;
			if (type == typeof(GameObject))
			{
				return BlankChild(parent, fieldName);
			}
			if (type == typeof(Transform))
			{
				return BlankChild(parent, fieldName).transform;
			}
			if (typeof(Component).IsAssignableFrom(type))
			{
				return BlankChild(parent, fieldName).AddComponent(type);
			}
			if (typeof(ScriptableObject).IsAssignableFrom(type))
			{
				ScriptableObject asset = ScriptableObject.CreateInstance(type);
				if (asset != null)
				{
					asset.name = fieldName;
				}
				return asset;
			}
			ConstructorInfo constructor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
			if (constructor == null)
			{
				return null;
			}
			Object blank = (Object)constructor.Invoke(null);
			blank.name = fieldName;
			return blank;
		}

		private static GameObject BlankChild(Transform parent, string name)
		{
			GameObject child = new GameObject(name);
			if (parent != null)
			{
				child.transform.Internal_SetParentRaw(parent);
			}
			return child;
		}

		internal static void Clear()
		{
			s_contexts.Clear();
		}
	}
}
