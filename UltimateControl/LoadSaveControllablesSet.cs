#if ULTIMATE_CONTROL_INCLUDED
using UltimateUtilities;
using UltimateCore;
using UnityEngine;
using System.Collections.Generic;

namespace UltimateControl
{
	public class LoadSaveControllablesSet : ControllablesSet
	{
		public FileBrowserContentsUI fileBrowserContentsUI;

		// If left empty, will use the container referenced by our parent ControllablesSetContainer.
		public ControllablesSetContainer containerForLoadSave;

		public string loadPathOnStart;

		protected ParamFilePath loadedPathParam;
		protected ParamBool forceStoreNonDefaultParam;

		protected string basePath;

		public ControllablesSetContainer ContainerToUse
		{
			get
			{
				if (containerForLoadSave == null)
				{
					return Container;
				}
				else
				{
					return containerForLoadSave;
				}

			}
		}

		public virtual void Load(string path)
		{
			if (path != null)
			{
				if (path.StartsWith(basePath))
				{
					// Strip base path for reporting purposes in param and in file.
					path = path.Substring(basePath.Length);
					if (path.StartsWith("/"))
					{
						path = path.Substring(1);
					}

					loadedPathParam.Value = path;

					Reload();
				}
				else
				{
					Debug.LogError("Path does not start with basePath: " + path);
				}
            }
		}

		public virtual void Save(string path)
		{
			if (path != null)
			{
				// Strip base path for reporting purposes in param and in file.
				string tempPath = path;
				if (tempPath.StartsWith(basePath))
				{
					tempPath = tempPath.Substring(basePath.Length);
					if (tempPath.StartsWith("/"))
					{
						tempPath = tempPath.Substring(1);
					}

					JSONClass json = new JSONClass();
					JSONArray containersJSON = ContainerToUse.StoreJSON(null, forceStoreNonDefaultParam.Value, true);
					json["containers"] = containersJSON;

					System.Text.StringBuilder sb = new System.Text.StringBuilder();
					json.ToString("", sb);
					string jsonString = sb.ToString();

					System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path));
					using (System.IO.StreamWriter streamWriter = new System.IO.StreamWriter(path))
					{
						streamWriter.Write(jsonString);
					}

					// Don't report back basePath.
					loadedPathParam.Value = tempPath;
				}
				else
				{
					Debug.LogError("Path does not start with basePath: " + path);
				}
			}
		}

		public virtual void Overwrite()
		{
			Save(loadedPathParam.FilePath);
		}

		// Reloads from loaded path.
		public virtual void Reload()
		{
			string path = loadedPathParam.FilePath;
			if (System.IO.File.Exists(path))
			{
				UndoManager.ClearStateChanges();

				string jsonString = "";
				using (System.IO.StreamReader streamReader = new System.IO.StreamReader(path))
				{
					jsonString = streamReader.ReadToEnd();
				}
				JSONArray containersJSON = JSONNode.Parse(jsonString)["containers"].AsArray;
				ContainerToUse.RestoreJSON(containersJSON);
			}
			else
			{
				Debug.LogError("File does not exist: " + path);
            }
        }

		public virtual void NewScene()
		{
            UndoManager.ClearStateChanges();
            ContainerToUse.RestoreJSON(null);
			loadedPathParam.Value = "";
        }

		protected virtual void RequestLoadFileFromFolder()
		{
			fileBrowserContentsUI.RequestLoadFileFromFolder(basePath, Load, "json");
		}

		protected override List<Controllable> InitControllables()
		{
			ContainerToUse.Awake();

			List<Controllable> controllables = new List<Controllable>();

			if (ContainerToUse.IsRoot)
			{ 
				basePath = "Saves/Scene";
			}
			else
			{
				basePath = "Saves/Container";
            }

            if (ContainerToUse.IsRoot)
			{
				Action newSceneAction = new Action(this, "NewScene", "New Scene", "New Scene", "");
				newSceneAction.undoEnabled = false;
				newSceneAction.OnTriggered.AddListener((action) =>
				{
					NewScene();
				});
				controllables.Add(newSceneAction);
			}

			forceStoreNonDefaultParam = new ParamBool(this, "forceStoreNonDefault", "ForceStoreNonDefault", "Force Store Non Default Params", false, "", Controllable.LevelOption.Advanced);
			forceStoreNonDefaultParam.isStorable = false;
			forceStoreNonDefaultParam.isRestorable = false;
			controllables.Add(forceStoreNonDefaultParam);
			
			Action loadFromAction = new Action(this, "LoadFrom", "LoadFrom", "Load From ...", "");
			loadFromAction.undoEnabled = false;
			loadFromAction.OnTriggered.AddListener((action) =>
			{
				RequestLoadFileFromFolder();
			});
			controllables.Add(loadFromAction);

			Action saveToAction = new Action(this, "SaveTo", "SaveTo", "Save To ...", "");
			saveToAction.undoEnabled = false;
			saveToAction.OnTriggered.AddListener((action) =>
			{
				// Suggest unix time as file name.
				System.TimeSpan t = System.DateTime.UtcNow - new System.DateTime(1970, 1, 1);
				int secondsSinceEpoch = (int)t.TotalSeconds;
				string suggestedFileName = secondsSinceEpoch.ToString();

				fileBrowserContentsUI.RequestSaveFileToFolder(basePath, Save, suggestedFileName, "json");
			});
			controllables.Add(saveToAction);

			loadedPathParam = new ParamFilePath(this, "loadedPath", "LoadedPath", "Loaded Path", basePath);
			loadedPathParam.BrowseButtonsAlwaysInteractable = true;
			loadedPathParam.SetNeverInteractable();
			loadedPathParam.isStorable = false;
			loadedPathParam.isRestorable = false;
			loadedPathParam.OnBeginBrowseRequested.AddListener((param) =>
			{
				RequestLoadFileFromFolder();
			});
			controllables.Add(loadedPathParam);

			Action overwriteAction = new Action(this, "Overwrite", "Overwrite", "Overwrite", "");
			overwriteAction.undoEnabled = false;
			overwriteAction.OnTriggered.AddListener((action) =>
			{
				Overwrite();
			});
			controllables.Add(overwriteAction);

			Action reloadAction = new Action(this, "Reload", "Reload", "Reload", "");
			reloadAction.undoEnabled = false;
			reloadAction.OnTriggered.AddListener((action) =>
			{
				Reload();
			});
			controllables.Add(reloadAction);

			return controllables;
		}

		// Loads specific file on start
		protected virtual void Start()
		{
			if (!string.IsNullOrEmpty(loadPathOnStart))
			{
				if (System.IO.File.Exists(basePath + "/" + loadPathOnStart))
				{
					loadedPathParam.Value = loadPathOnStart;
					Reload();
                }
			}
		}
	}
}
#endif
