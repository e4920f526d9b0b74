/*
 * Loads scenes by a GUID string that can be set with each call. Unloading clears that GUID.
 */
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace SOLVEREN
{
	public class SceneLoaderFromGUID : SceneLoader
	{
		[SerializeField]
		protected string guid;
		public string GUID { get { return guid; } }


		/// <summary>
		/// The GUID is stored before the busy check, so it changes even when the load request is
		/// dropped.
		/// </summary>
		public void LoadScene(string guid, OnSceneLoaded sceneLoadedCallback = null)
		{
			this.guid = guid;
			LoadScene(sceneLoadedCallback);
		}

		public override void UnloadScene(OnSceneUnloaded sceneUnloadedCallback = null)
		{
			// Cleared first, so after an unload GetKey returns null until a new GUID is given.
			guid = null;
			base.UnloadScene(sceneUnloadedCallback);
		}

		protected override object GetKey()
		{
			return guid;
		}
	}
}
