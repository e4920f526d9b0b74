/*
 * Drives one GUID-based scene loader from a list of GUIDs, a given GUID, or an unload request.
 */
using UnityEngine;

namespace SOLVEREN
{
	public class SceneLoaderMaster : MonoBehaviour
	{
		public SceneLoaderFromGUID sceneLoader;
		public string[] sceneGuids;

		public void LoadSceneAtIndex(int i)
		{
			// Indices at or past the end of the list are ignored.
			if (sceneLoader != null && i < sceneGuids.Length)
			{
				sceneLoader.LoadScene(sceneGuids[i]);
			}
		}

		public void LoadSceneWithGUID(string guid)
		{
			if (sceneLoader != null)
			{
				sceneLoader.LoadScene(guid);
			}
		}

		public void UnloadCurrentScene()
		{
			if (sceneLoader != null)
			{
				sceneLoader.UnloadScene();
			}
		}
	}
}
