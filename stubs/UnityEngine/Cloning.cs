// Stand-in for the Unity engine (UnityEngine): Instantiate's copy of a GameObject hierarchy (a new
// object with new components of the same types and the same serialized field values; references
// inside the copied hierarchy point at the copies) and the engine's field serialization rules that
// it shares with the scene build.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	internal static class Cloning
	{
		internal const int MaxDepth = 7;

		private static readonly Dictionary<Type, FieldInfo[]> s_copiedFields = new Dictionary<Type, FieldInfo[]>();
		private static readonly Dictionary<Type, FieldInfo[]> s_serializedFields = new Dictionary<Type, FieldInfo[]>();

		internal static Object Instantiate(Object original, bool hasPose, Vector3 position, Quaternion rotation)
		{
			if (original == null)
			{
				throw new ArgumentException("The Object you want to instantiate is null.");
			}
			GameObject source = original as GameObject;
			Component sourceComponent = original as Component;
			if (source == null && sourceComponent != null)
			{
				source = sourceComponent.gameObject;
			}
			if (source == null)
			{
				Object copy = original.Internal_CloneAsset();
				copy.name = original.name + "(Clone)";
				return copy;
			}

			Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			List<KeyValuePair<Component, Component>> pairs = new List<KeyValuePair<Component, Component>>();
			GameObject clone = CloneHierarchy(source, null, map, pairs);
			clone.name = source.name + "(Clone)";
			if (hasPose)
			{
				clone.transform.localPosition = position;
				clone.transform.localRotation = rotation;
			}
			else
			{
				clone.transform.localPosition = source.transform.position;
				clone.transform.localRotation = source.transform.rotation;
			}

			foreach (KeyValuePair<Component, Component> pair in pairs)
			{
				foreach (FieldInfo field in CopiedFields(pair.Key.GetType()))
				{
					field.SetValue(pair.Value, CloneValue(field.GetValue(pair.Key), map, 0));
				}
			}

			foreach (KeyValuePair<Component, Component> pair in pairs)
			{
				Component component = pair.Value;
				if (!component.Internal_deferred && !component.Internal_destroyed && component.gameObject.activeInHierarchy)
				{
					EngineRuntime.Activate(component);
				}
			}

			if (sourceComponent != null)
			{
				return (Object)map[sourceComponent];
			}
			return clone;
		}

		private static GameObject CloneHierarchy(GameObject source, GameObject parent, Dictionary<object, object> map, List<KeyValuePair<Component, Component>> pairs)
		{
			GameObject clone = new GameObject(source.name);
			clone.Internal_SetActiveRaw(source.activeSelf || (parent == null && source.Internal_isPrefab));
			clone.layer = source.layer;
			clone.tag = source.tag;
			map[source] = clone;
			map[source.transform] = clone.transform;
			if (parent != null)
			{
				clone.transform.Internal_SetParentRaw(parent.transform);
			}
			clone.transform.localPosition = source.transform.localPosition;
			clone.transform.localRotation = source.transform.localRotation;
			clone.transform.localScale = source.transform.localScale;

			foreach (Component component in source.Internal_components.ToArray())
			{
				if (component is Transform || component.Internal_destroyed)
				{
					continue;
				}
				Component copy = clone.Internal_AddComponentNoActivate(component.GetType());
				if (copy == null)
				{
					continue;
				}
				Behaviour behaviour = component as Behaviour;
				if (behaviour != null)
				{
					((Behaviour)copy).Internal_SetEnabledRaw(behaviour.enabled);
				}
				map[component] = copy;
				pairs.Add(new KeyValuePair<Component, Component>(component, copy));
			}

			// A prefab asset kept under its user (the scene data's nesting) is an asset, not a part.
			foreach (Transform child in source.transform.Internal_children.ToArray())
			{
				if (child.gameObject.Internal_isPrefab)
				{
					continue;
				}
				CloneHierarchy(child.gameObject, clone, map, pairs);
			}
			return clone;
		}

		/// <summary>
		/// A copy of a field value: engine objects of the copied hierarchy become their copies,
		/// others stay shared; arrays, lists, dictionaries and serializable classes are copied.
		/// </summary>
		private static object CloneValue(object value, Dictionary<object, object> map, int depth)
		{
			if (value == null)
			{
				return null;
			}
			Object engineObject = value as Object;
			if (!ReferenceEquals(engineObject, null))
			{
				object mapped;
				return map.TryGetValue(engineObject, out mapped) ? mapped : value;
			}
			Type type = value.GetType();
			// A struct value is kept as it is, so an engine object held in a field of a
			// [Serializable] struct still points at the original. Unity's Instantiate is
			// different: it also maps such references inside the copied hierarchy to their copies.
			if (type.IsValueType || value is string || value is Delegate || value is Type)
			{
				return value;
			}
			object done;
			if (map.TryGetValue(value, out done))
			{
				return done;
			}
			if (depth >= MaxDepth)
			{
				return value;
			}
			Array array = value as Array;
			if (array != null)
			{
				Array copy = (Array)array.Clone();
				map[value] = copy;
				if (array.Rank == 1)
				{
					for (int i = 0; i < copy.Length; i++)
					{
						copy.SetValue(CloneValue(array.GetValue(i), map, depth + 1), i);
					}
				}
				return copy;
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList list = (IList)value;
				IList copy = (IList)Activator.CreateInstance(type);
				map[value] = copy;
				foreach (object item in list)
				{
					copy.Add(CloneValue(item, map, depth + 1));
				}
				return copy;
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Dictionary<,>))
			{
				IDictionary dictionary = (IDictionary)value;
				object comparer = type.GetProperty("Comparer").GetValue(value);
				IDictionary copy = (IDictionary)Activator.CreateInstance(type, comparer);
				map[value] = copy;
				foreach (DictionaryEntry entry in dictionary)
				{
					copy[entry.Key] = CloneValue(entry.Value, map, depth + 1);
				}
				return copy;
			}
			bool engineClass = type.Namespace == "UnityEngine";
			if (engineClass || IsSerializableClass(type))
			{
				object copy = engineClass ? RuntimeHelpers.GetUninitializedObject(type) : CreateSerializable(type);
				map[value] = copy;
				FieldInfo[] fields = engineClass ? AllFields(type, null) : SerializedFields(type);
				foreach (FieldInfo field in fields)
				{
					field.SetValue(copy, CloneValue(field.GetValue(value), map, depth + 1));
				}
				return copy;
			}
			return value;
		}

		/// <summary>
		/// The fields Instantiate copies: the serialized ones (engine rules), and for the engine's
		/// own component classes (namespace UnityEngine) all of their state.
		/// </summary>
		private static FieldInfo[] CopiedFields(Type type)
		{
			lock (s_copiedFields)
			{
				FieldInfo[] fields;
				if (!s_copiedFields.TryGetValue(type, out fields))
				{
					List<FieldInfo> result = new List<FieldInfo>();
					for (Type t = type; t != null && !IsEngineBase(t); t = t.BaseType)
					{
						foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						{
							if (typeof(Delegate).IsAssignableFrom(field.FieldType))
							{
								continue;
							}
							if (t.Namespace == "UnityEngine" || IsSerializedField(field))
							{
								result.Add(field);
							}
						}
					}
					fields = result.ToArray();
					s_copiedFields[type] = fields;
				}
				return fields;
			}
		}

		private static FieldInfo[] AllFields(Type type, Type stop)
		{
			List<FieldInfo> result = new List<FieldInfo>();
			for (Type t = type; t != null && t != typeof(object) && t != stop; t = t.BaseType)
			{
				foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (!typeof(Delegate).IsAssignableFrom(field.FieldType))
					{
						result.Add(field);
					}
				}
			}
			return result.ToArray();
		}

		/// <summary>The engine's own base classes, whose state the stand-in keeps itself.</summary>
		internal static bool IsEngineBase(Type type)
		{
			return type == typeof(MonoBehaviour) || type == typeof(Behaviour) || type == typeof(Component)
				|| type == typeof(ScriptableObject) || type == typeof(Object) || type == typeof(object);
		}

		/// <summary>
		/// The serialized fields of a class (engine rules): instance fields that are public or
		/// [SerializeField], not [NonSerialized], not readonly, of a type the engine serializes.
		/// </summary>
		internal static FieldInfo[] SerializedFields(Type type)
		{
			lock (s_serializedFields)
			{
				FieldInfo[] fields;
				if (!s_serializedFields.TryGetValue(type, out fields))
				{
					List<FieldInfo> result = new List<FieldInfo>();
					for (Type t = type; t != null && !IsEngineBase(t); t = t.BaseType)
					{
						foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						{
							if (IsSerializedField(field))
							{
								result.Add(field);
							}
						}
					}
					fields = result.ToArray();
					s_serializedFields[type] = fields;
				}
				return fields;
			}
		}

		private static bool IsSerializedField(FieldInfo field)
		{
			if (field.IsStatic || field.IsInitOnly || field.IsLiteral || field.IsDefined(typeof(NonSerializedAttribute), false))
			{
				return false;
			}
			if (!field.IsPublic && !field.IsDefined(typeof(SerializeField), true))
			{
				return false;
			}
			return IsSerializableType(field.FieldType, 0);
		}

		private static bool IsSerializableType(Type type, int depth)
		{
			if (type.IsPrimitive || type.IsEnum || type == typeof(string) || typeof(Object).IsAssignableFrom(type))
			{
				return true;
			}
			if (depth > 0)
			{
				// Collections of collections are not serialized.
				if (type.IsArray || (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)))
				{
					return false;
				}
			}
			if (type.IsArray)
			{
				return type.GetArrayRank() == 1 && IsSerializableType(type.GetElementType(), depth + 1);
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				return IsSerializableType(type.GetGenericArguments()[0], depth + 1);
			}
			if (type.IsValueType)
			{
				return type.Namespace == "UnityEngine" || type.IsDefined(typeof(SerializableAttribute), false);
			}
			return IsSerializableClass(type);
		}

		/// <summary>A plain [Serializable] class of the program (not a framework or engine type).</summary>
		internal static bool IsSerializableClass(Type type)
		{
			if (!type.IsClass || type.IsAbstract || type.IsGenericType || typeof(Delegate).IsAssignableFrom(type) || typeof(Object).IsAssignableFrom(type))
			{
				return false;
			}
			if (type.Namespace != null && (type.Namespace == "System" || type.Namespace.StartsWith("System.", StringComparison.Ordinal)))
			{
				return false;
			}
			return type.IsDefined(typeof(SerializableAttribute), false);
		}

		/// <summary>A new instance through its parameterless constructor (so field initialisers run), if it has one.</summary>
		internal static object CreateSerializable(Type type)
		{
			ConstructorInfo constructor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
			if (constructor != null)
			{
				return constructor.Invoke(null);
			}
			return RuntimeHelpers.GetUninitializedObject(type);
		}
	}
}
