/*
 * Supplies an assigned prefab reference as the addressable key.
 */
using UnityEngine.AddressableAssets;

namespace SOLVEREN
{
	public class PrefabLoaderFromReference : PrefabLoader
	{
		public AssetReferenceGameObject prefabReference;

		protected override object GetKey()
		{
			return prefabReference;
		}
	}
}
