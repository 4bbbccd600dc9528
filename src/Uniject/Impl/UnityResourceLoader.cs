/*
 * Loads a named text resource as a string and holds a static JSON string, which starts as null.
 */
namespace Uniject.Impl {
		using UnityEngine;
		
		public class UnityResourceLoader : IResourceLoader
		{
				public string LoadJson(string name) {
						return System.Text.Encoding.Default.GetString((Resources.Load(name) as TextAsset).bytes);
				}

				/// <summary>
				/// UniBillProvider.LoadProductList writes the generated inventory JSON into this
				/// field.
				/// </summary>
				public static string HackJsonBucket = null;
		}
}
