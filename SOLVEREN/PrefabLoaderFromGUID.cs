/*
 * Supplies the guid string as the addressable key for the prefab.
 */
namespace SOLVEREN
{
	public class PrefabLoaderFromGUID : PrefabLoader
	{
		public string guid;

		protected override object GetKey()
		{
			return guid;
		}
	}
}
