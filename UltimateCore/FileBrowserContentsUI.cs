/*
 * Runs a file browser for picking a file to load or a path to save to, shown as a virtualized list
 * in an OptimizedScrollView. A Request method sets the mode and callback, shows the right widgets
 * and calls SetFolder, which lists the folder's files into fileItems and recomputes row positions.
 * The scroll view then asks this controller for prefabs and binds each created row to its
 * FileBrowserFileItem through FileBrowserFileItemUI. Clicking a file either finishes a load or
 * fills the save field. OK, submit and Cancel close the browser and report a path or null.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;
using System.IO;
using UltimateUtilities;
using TMPro;
using UnityEngine.UI;

namespace UltimateCore
{
    public class FileBrowserContentsUI : GenericOptimizedScrollViewController
    {
        #region Parameters
        /// <summary>
        /// Space before the first row, counted in the same units as the row positions.
        /// </summary>
        public float topPadding = 5;
        /// <summary>
        /// Added after every row, including the last one.
        /// </summary>
        public float itemSpacing = 5;

        // GameObject references
        public OptimizedScrollView scrollView;
        /// <summary>
        /// Its rect height is read once in Awake and sets the height of every row.
        /// </summary>
        public RectTransform fileItemPrefab;

        public RectTransform browserContainer;
        public TMP_InputField fileNameInputField;
        public Button okButton;
        public Button cancelButton;

        /// <summary>
        /// Rebuilt from disk on every SetFolder. An item's index in this list is the row index the
        /// scroll view uses.
        /// </summary>
        protected List<FileBrowserFileItem> fileItems = new List<FileBrowserFileItem>();

        // Data
        protected string folder; // The active folder
        /// <summary>
        /// When this is null, GenerateFileItemsFromFolder lists every file in the folder and save
        /// paths get no extension added.
        /// </summary>
        protected string extension; // If null only return directories. Otherwise restrict files to certain extensions only and the ones chosen in a save file dialog will get the assigned extension
        /// <summary>
        /// Decides how clicks and OK behave. Only the two Request methods set it.
        /// </summary>
        protected RequestType requestType = RequestType.Load;

        /// <summary>
        /// Only one of the two callbacks is kept at a time, because each Request method clears the
        /// other.
        /// </summary>
        protected UnityEngine.Events.UnityAction<string> onFileItemClickedCallback;
        protected UnityEngine.Events.UnityAction<string> onSaveFilePathChosenCallback;

        protected enum RequestType { Load, Save };
        #endregion

        #region Callbacks
        /// <summary>
        /// In Load mode it hides the browser and reports folder + "/" + name, and it keeps the
        /// callback rather than clearing it. In Save mode it only fills the input field, without
        /// firing the field's events, and leaves the decision to OK or submit.
        /// </summary>
        protected void OnFileItemClicked(FileBrowserFileItem fileItem)
        {
            switch (requestType)
            {
                case RequestType.Load:
                    if (browserContainer != null)
                    {
                        browserContainer.gameObject.SetActive(false);
                    }

                    string filePath = folder + "/" + fileItem.Name;
                    onFileItemClickedCallback?.Invoke(filePath);
                    break;
                case RequestType.Save:
                    if (fileNameInputField != null)
                    {
                        string fileName = fileItem.Name;
                        if (extension != null)
                        {
                            if (fileName.EndsWith("." + extension))
                            {
                                // With extension "json", "scene.json" has length 10, so
                                // Substring(0, 10 - 4 - 1) keeps "scene"; the extra 1 removes the
                                // dot.
                                fileName = fileName.Substring(0, fileName.Length - extension.Length - 1);
                            }
                        }
                        fileNameInputField.SetTextWithoutNotify(fileName);
                    }
                    break;
            }
        }

        /// <summary>
        /// Reports null to whichever callback the current mode uses, then clears that callback so a
        /// later event cannot reach the same caller.
        /// </summary>
        protected void OnCancel()
        {
            // Close the browser
            if (browserContainer != null)
            {
                browserContainer.gameObject.SetActive(false);
            }

            switch (requestType)
            {
                case RequestType.Load:
                    onFileItemClickedCallback?.Invoke(null);
                    onFileItemClickedCallback = null;
                    break;
                case RequestType.Save:
                    onSaveFilePathChosenCallback?.Invoke(null);
                    onSaveFilePathChosenCallback = null;
                    break;
            }
        }

        /// <summary>
        /// Called both by OK and by the input field's submit event. Empty text reports null.
        /// Otherwise a matching extension is stripped and then appended: with folder "Saves" and
        /// extension "json", both "scene" and "scene.json" give "Saves/scene.json".
        /// </summary>
        protected void NotifySaveFileChoice(string text)
        {
            // Close the browser
            if (browserContainer != null)
            {
                browserContainer.gameObject.SetActive(false);
            }

            if (!string.IsNullOrEmpty(text))
            {
                if (extension != null)
                {
                    if (text.EndsWith("." + extension))
                    {
                        text = text.Substring(0, text.Length - extension.Length - 1);
                    }
                }
                string filePath = folder + "/" + text;
                if (extension != null)
                {
                    if (!filePath.EndsWith("." + extension))
                    {
                        filePath = filePath + "." + extension;
                    }
                }
                onSaveFilePathChosenCallback?.Invoke(filePath);
                // Cleared after use, so a second submit or OK press finds no callback and reports
                // nothing.
                onSaveFilePathChosenCallback = null;
            }
            else
            {
                onSaveFilePathChosenCallback?.Invoke(null);
                onSaveFilePathChosenCallback = null;
            }
        }


        /// <summary>
        /// Load requests hide the OK button, so only Save mode is expected here. In Load mode the
        /// browser is still hidden before the exception is thrown.
        /// </summary>
        protected void OnOK()
        {
            // Close the browser
            if (browserContainer != null)
            {
                browserContainer.gameObject.SetActive(false);
            }

            switch (requestType)
            {
                case RequestType.Load:
                    // Shouldn't get here
                    throw new System.Exception("OnOK should noly be called for Save request type");
                case RequestType.Save:
                    NotifySaveFileChoice(fileNameInputField.text);
                    break;
            }
        }
        #endregion

        #region File & Browse calls
        /// <summary>
        /// A null, empty or missing folder gives an empty list. RebuildData runs in every case, so
        /// rows from the previous folder are dropped from the scroll view.
        /// </summary>
        protected virtual void GenerateFileItemsFromFolder()
        {
            fileItems.Clear();
            if (!string.IsNullOrEmpty(folder) && Directory.Exists(folder))
            {
                string[] filePaths;
                if (extension == null)
                {
                    filePaths = Directory.GetFiles(folder);
                }
                else
                {
                    filePaths = Directory.GetFiles(folder, "*." + extension);
                }
                foreach (var filePath in filePaths)
                {
                    FileBrowserFileItem fileItem = new FileBrowserFileItem(new FileInfo(filePath));
                    // Each item reports its clicks back here, and the handler reads requestType at
                    // click time rather than at listing time.
                    fileItem.OnSelected.AddListener(OnFileItemClicked);

                    fileItems.Add(fileItem);
                }
            }
            RebuildData();
        }

        /// <summary>
        /// Public entry point for refreshing the listing without changing the mode or the
        /// callbacks.
        /// </summary>
        public void SetFolder(string folder, string extension)
        {
            this.folder = folder;
            this.extension = extension;
            GenerateFileItemsFromFolder();
        }

        /// <summary>
        /// Hides the name field and the OK button, because a load finishes on a file click. The
        /// browser is shown before the listing is built.
        /// </summary>
        public virtual void RequestLoadFileFromFolder(string folder, UnityEngine.Events.UnityAction<string> onFileItemClicked, string fileExtension = null)
        {
            requestType = RequestType.Load;
            onSaveFilePathChosenCallback = null;

            if (fileNameInputField != null)
            {
                fileNameInputField.gameObject.SetActive(false);
            }
            if (okButton != null)
            {
                okButton.gameObject.SetActive(false);
            }
            onFileItemClickedCallback = onFileItemClicked;
            if (browserContainer != null)
            {
                browserContainer.gameObject.SetActive(true);
            }
            SetFolder(folder, fileExtension);
        }

        /// <summary>
        /// Shows the name field filled with suggestedName and focuses it, so the user can type and
        /// submit without clicking.
        /// </summary>
        public virtual void RequestSaveFileToFolder(string folder, UnityEngine.Events.UnityAction<string> onFilePathChosen, string suggestedName = null, string fileExtension = null)
        {
            requestType = RequestType.Save;
            onFileItemClickedCallback = null;
            if (browserContainer != null)
            {
                browserContainer.gameObject.SetActive(true);
            }

            if (fileNameInputField != null)
            {
                fileNameInputField.gameObject.SetActive(true);
                fileNameInputField.text = suggestedName;

                fileNameInputField.ActivateInputField();
            }
            if (okButton != null)
            {
                okButton.gameObject.SetActive(true);
            }

            onSaveFilePathChosenCallback = onFilePathChosen;
            SetFolder(folder, fileExtension);
        }
        #endregion
        #region Item heights
        protected float fileItemHeight = 0;

        /// <summary>
        /// If the prefab is null, fileItemHeight stays 0 and rows are spaced by itemSpacing alone.
        /// </summary>
        protected virtual void SetPrefabHeights()
        {
            if(fileItemPrefab != null)
            {
                fileItemHeight = fileItemPrefab.rect.height;
            }
        }
        protected virtual float GetParamHeightExtension(Param param)
        {
            float heightExtension = 0;
        
            return heightExtension;
        }
        #endregion
        #region Scroll view data
        /// <summary>
        /// Rows are stacked from topPadding with a step of fileItemHeight + itemSpacing, and
        /// _totalSize includes the spacing after the last row. For example, topPadding 5, spacing
        /// 5, height 30 and three files give positions 5, 40 and 75 and a total of 110.
        /// </summary>
        protected virtual void RecalculateIndexToPosition(IEnumerable<FileBrowserFileItem> fileItems)
        {
            _totalSize = topPadding;
            indexToPosition.Clear();

            float pos = topPadding;
            float itemHeight = 0;
            foreach (var fileItem in fileItems)
            {
                indexToPosition.Add(pos);

                itemHeight = fileItemHeight + itemSpacing;
                _totalSize += itemHeight;
                pos += itemHeight;
            }
        }
        #endregion

        /// <summary>
        /// Does nothing when there is no scroll view. Positions are recomputed between Clear and
        /// InvalidateData, so the new count and positions are in place before the scroll view is
        /// invalidated.
        /// </summary>
        protected virtual void RebuildData()
        {
            if (scrollView != null)
            {
                // Clear all data
                scrollView.Clear();

                RecalculateIndexToPosition(fileItems);

                scrollView.InvalidateData();
            }
        }

        /// <summary>
        /// Rows are found by reference, and an item that is not in the current listing is ignored.
        /// </summary>
        public virtual void ScrollToFileItem(FileBrowserFileItem fileItem)
        {
            int itemIndex = fileItems.IndexOf(fileItem);
            if (itemIndex != -1)
            {
                scrollView.MakeItemVisible(itemIndex);
            }
        }

        public override RectTransform GetItemPrefab(int index)
        {
            return fileItemPrefab;
        }

        /// <summary>
        /// The index check skips calls for rows outside the current list. Prefabs without a
        /// FileBrowserFileItemUI are left unbound.
        /// </summary>
        public override void ItemCreated(RectTransform item, int index)
        {
            if (index >= 0 && index < fileItems.Count)
            {
                FileBrowserFileItem fileItem = fileItems[index];

                FileBrowserFileItemUI fileItemUI = item.GetComponent<FileBrowserFileItemUI>();
                if (fileItemUI != null)
                {
                    fileItemUI.FileItem = fileItem;
                }
            }
        }

        /// <summary>
        /// Clearing FileItem runs the row's Deregister, which detaches its widgets from the file
        /// item before the row is destroyed.
        /// </summary>
        public override void ItemWillBeDestroyed(RectTransform item, int index)
        {
            FileBrowserFileItemUI fileItemUI = item.GetComponent<FileBrowserFileItemUI>();
            if (fileItemUI != null)
            {
                fileItemUI.FileItem = null;
            }
        }

        /// <summary>
        /// The setup runs only while awakeCalled is false, after base.Awake. Heights are read
        /// before RebuildData because row positions depend on them, and the browser starts hidden
        /// until a Request call opens it.
        /// </summary>
        public override void Awake()
        {
            if (!awakeCalled)
            {
                base.Awake();
                SetPrefabHeights();

                if (browserContainer != null)
                {
                    browserContainer.gameObject.SetActive(false);
                }
                if(scrollView != null)
                {
                    scrollView.Controller = this;
                }
                if (okButton != null)
                {
                    okButton.onClick.AddListener(OnOK);
                }
                if(cancelButton != null)
                {
                    cancelButton.onClick.AddListener(OnCancel);
                }
                if (fileNameInputField != null)
                {
                    fileNameInputField.onSubmit.AddListener(NotifySaveFileChoice);
                }

                RebuildData();
            }
        }

        /// <summary>
        /// Removes the same listeners that Awake added and detaches this controller from the scroll
        /// view.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();

            if (scrollView != null)
            {
                scrollView.Controller = null;
            }

            if (okButton != null)
            {
                okButton.onClick.RemoveListener(OnOK);
            }
            if (cancelButton != null)
            {
                cancelButton.onClick.RemoveListener(OnCancel);
            }
            if (fileNameInputField != null)
            {
                fileNameInputField.onSubmit.RemoveListener(NotifySaveFileChoice);
            }
        }
    }
}
