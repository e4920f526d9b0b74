/*
 * Keeps generated textures in a static dictionary keyed by a signature string. The first insert
 * creates a host GameObject, and destroying that object destroys and forgets every cached texture.
 */
using System.Collections.Generic;
using UnityEngine;

namespace UltimateUtilities
{
	/// Caching generated textures for re-use
	public class GeneratedTextureCache : MonoBehaviour
	{
		public static GeneratedTextureCache singleton;
		private static Dictionary<string, Texture2D> cache = new Dictionary<string, Texture2D>();

		/// <summary>
		/// Returns null on a miss and never creates the host.
		/// </summary>
		public static Texture2D GetTexture(string signature)
		{
			if(cache.TryGetValue(signature, out Texture2D texture))
			{
				return texture;
			}
			return null;
		}

		public static void CacheTexture(string signature, Texture2D texture)
		{
			if(singleton == null)
			{
				singleton = new GameObject("GeneratedTextureCache").AddComponent<GeneratedTextureCache>();
			}

			// Storing under a signature that is already taken destroys the texture previously
			// stored there.
			if(cache.TryGetValue(signature, out var existingTexture))
			{
				Object.Destroy(existingTexture);
			}
			cache[signature] = texture;
		}

		public static void ClearCache()
		{
			foreach(var texture in cache.Values)
			{
				Object.Destroy(texture);
			}
			cache.Clear();
		}

		private void OnDestroy()
		{
			if(this == singleton)
			{
				ClearCache();
				singleton = null;
			}
		}
	}
}
