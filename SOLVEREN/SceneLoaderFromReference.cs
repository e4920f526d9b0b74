/*
 * Supplies an assigned scene reference as the addressable key.
 */
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace SOLVEREN
{
	public class SceneLoaderFromReference : SceneLoader
	{
		public AssetReference sceneReference;

		protected override object GetKey()
		{
			return sceneReference;
		}
	}
}
