using System;
using System.Collections.Generic;
using UnityEngine;

namespace Belviro.Localisation
{
	/// <summary>
	/// A key-to-value map that the engine can serialise: it is stored as a list of keys and a list
	/// of values, and looked up through a dictionary built from them by Initialise (which is done
	/// on first use if not called). Serialisable maps are concrete non-generic subclasses.
	/// </summary>
	[Serializable]
	public class SerializableMap<TKey, TValue>
	{
		[SerializeField]
		private List<TKey> m_keys = new List<TKey>();

		[SerializeField]
		private List<TValue> m_values = new List<TValue>();

		private Dictionary<TKey, TValue> m_map;

		/// <summary>
		/// The values in the order they were added.
		/// </summary>
		public IEnumerable<TValue> Values
		{
			get { return m_values; }
		}

		private Dictionary<TKey, TValue> Map
		{
			get
			{
				if (m_map == null)
				{
					Initialise();
				}
				return m_map;
			}
		}

		/// <summary>
		/// Builds the lookup from the stored lists, as needed after deserialisation; a later
		/// entry for the same key wins.
		/// </summary>
		public void Initialise()
		{
			m_map = new Dictionary<TKey, TValue>();
			int count = Math.Min(m_keys.Count, m_values.Count);
			for (int i = 0; i < count; i++)
			{
				m_map[m_keys[i]] = m_values[i];
			}
		}

		public bool ContainsKey(TKey key)
		{
			return Map.ContainsKey(key);
		}

		/// <summary>
		/// Throws, like a dictionary, if the key is there already.
		/// </summary>
		public void Add(TKey key, TValue value)
		{
			Map.Add(key, value);
			m_keys.Add(key);
			m_values.Add(value);
		}

		/// <summary>
		/// Throws, like a dictionary, for a key that is not there.
		/// </summary>
		public TValue this[TKey key]
		{
			get { return Map[key]; }
		}
	}
}
