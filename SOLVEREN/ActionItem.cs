/*
 * Holds an action's three auxiliary strings and a texture, and keeps registered TMP_Text and
 * RawImage elements showing them through UIUtils. The texture comes either directly from a
 * constructor or lazily from an Addressables key. Registering a RawImage while no texture is set
 * starts a coroutine that checks the key resolves to a Texture2D, loads it, stores it and pushes
 * it to every registered RawImage. Dispose releases the Addressables handle when one was created,
 * then disposes the base.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.AddressableAssets;
using UnityEngine.UI;
using TMPro;
using UltimateCore;
using Action = UltimateCore.Action;

namespace SOLVEREN
{
    public class ActionItem : Action
	{
		protected string _auxText1;

		/// <summary>
		/// Passed by ref to UIUtils.RegisterText, which may assign it; nothing in this class
		/// creates it, so it can be null before the first registration.
		/// </summary>
		protected HashSet<TMP_Text> _auxText1Texts;

		protected string _auxText2;

		protected HashSet<TMP_Text> _auxText2Texts;

		protected string _auxText3;

		protected HashSet<TMP_Text> _auxText3Texts;

		protected string _textureGUID;

		protected Texture2D _texture;

		/// <summary>
		/// Default until LoadTexture starts a load; its IsValid result decides whether
		/// LoadTextureFromGUID reuses a load and whether Dispose releases anything.
		/// </summary>
		protected AsyncOperationHandle<Texture2D> textureLoadHandle;

		protected HashSet<RawImage> _textureRawImages;

		public string AuxText1 => _auxText1;

		/// <summary>
		/// Passes the current _auxText1 value with the element; this class sets the aux strings
		/// only in Init, so no later sync of them is done here.
		/// </summary>
		public virtual void RegisterAuxText1Text(TMP_Text text)
		{
			UIUtils.RegisterText(ref _auxText1Texts, text, _auxText1);
		}

		public virtual void DeregisterAuxText1Text(TMP_Text text)
		{
			UIUtils.DeregisterText(_auxText1Texts, text);
		}

		public string AuxText2 => _auxText2;

		public virtual void RegisterAuxText2Text(TMP_Text text)
		{
			UIUtils.RegisterText(ref _auxText2Texts, text, _auxText2);
		}

		public virtual void DeregisterAuxText2Text(TMP_Text text)
		{
			UIUtils.DeregisterText(_auxText2Texts, text);
		}

		public string AuxText3 => _auxText3;

		public virtual void RegisterAuxText3Text(TMP_Text text)
		{
			UIUtils.RegisterText(ref _auxText3Texts, text, _auxText3);
		}

		public virtual void DeregisterAuxText3Text(TMP_Text text)
		{
			UIUtils.DeregisterText(_auxText3Texts, text);
		}

		public string TextureGUID => _textureGUID;

		public Texture2D Texture => _texture;

        protected IEnumerator LoadTexture(string textureGUID)
		{
			// Yielding null first delays the load to the next frame, after the registering call
			// has returned.
			yield return null;

			// Resolving locations first separates a bad key, logged below, from a load; a key with
			// no Texture2D location yields zero results and takes the error branch.
			AsyncOperationHandle<IList<UnityEngine.ResourceManagement.ResourceLocations.IResourceLocation>> validateAddress = Addressables.LoadResourceLocationsAsync(textureGUID, typeof(Texture2D));
			yield return validateAddress;
			if(validateAddress.Status == AsyncOperationStatus.Succeeded && validateAddress.Result.Count > 0)
            {
                textureLoadHandle = Addressables.LoadAssetAsync<Texture2D>(textureGUID);
                yield return textureLoadHandle;
                // Reached after the handle has completed; the result goes into _texture and out to
                // every RawImage registered meanwhile, including the one whose registration
                // started the load.
                if(textureLoadHandle.IsValid())
                {
                    _texture = textureLoadHandle.Result;
					SyncTextureRawImages();
                }
            }
			else
            {
                Debug.LogError("Invalid texture address " + textureGUID);
            }
		}

		protected void LoadTextureFromGUID()
		{
			// A valid handle means a load was already started, so its result is reused instead of
			// loading again; with no GUID nothing is loaded and images keep a null texture.
			if(textureLoadHandle.IsValid())
			{
				_texture = textureLoadHandle.Result;
			}
			else
			{
				if(!string.IsNullOrEmpty(_textureGUID))
				{
					// The coroutine is run through Set.
					Set.StartCoroutine(LoadTexture(_textureGUID));
				}
			}
		}

		public virtual void RegisterTextureRawImage(RawImage rawImage)
		{
			// A null texture triggers the load, but the image is registered straight away with the
			// current, possibly null, texture and gets the real one from SyncTextureRawImages when
			// the coroutine finishes.
			if(_texture == null)
			{
				LoadTextureFromGUID();
			}
			UIUtils.RegisterRawImage(ref _textureRawImages, rawImage, _texture);
		}

		public virtual void DeregisterTextureRawImage(RawImage rawImage)
		{
			UIUtils.DeregisterRawImage(_textureRawImages, rawImage);
		}

		protected virtual void SyncTextureRawImages()
		{
			UIUtils.SetRawImagesTexture(_textureRawImages, _texture);
		}

        protected override void Init()
        {
            base.Init();
            // Base setup runs first, then the tag marks the action as an ActionItem.
            AddTag("ActionItem");
        }

        /// <summary>
        /// Stores the display data; constructors given a Texture2D pass a null GUID, so such items
        /// never start an Addressables load and Dispose releases nothing for them.
        /// </summary>
        protected void Init(string auxText1, string auxText2, string auxText3, string textureGUID = null, Texture2D texture = null)
		{
			_auxText1 = auxText1;
			_auxText2 = auxText2;
			_auxText3 = auxText3;
			_textureGUID = textureGUID;
			_texture = texture;
		}

        public ActionItem(ControllablesSet set, string id, string type, string displayName, string auxText1, string auxText2, string auxText3, string textureGUID, string groupName = "", Controllable.LevelOption level = Controllable.LevelOption.Beginner) : base(set, id, type, displayName, groupName, level)
        {
           Init(auxText1, auxText2, auxText3, textureGUID);
        }

        public ActionItem(ControllablesSet set, string id, string type, string displayName, string auxText1, string auxText2, string auxText3, string textureGUID, string groupName, List<string> altGroupNames, bool alsoAddToSet = true, Controllable.LevelOption level = Controllable.LevelOption.Beginner) : base(set, id, type, displayName, groupName, altGroupNames, alsoAddToSet, level)
        {
           Init(auxText1, auxText2, auxText3, textureGUID);
        }

        public ActionItem(ControllablesSet set, string id, string type, string displayName, string auxText1, string auxText2, string auxText3, Texture2D texture, string groupName = "", Controllable.LevelOption level = Controllable.LevelOption.Beginner) : base(set, id, type, displayName, groupName, level)
        {
           Init(auxText1, auxText2, auxText3, null, texture);
        }

        public ActionItem(string id, string type, string displayName, string auxText1, string auxText2, string auxText3, Texture2D texture, Controllable.LevelOption level = Controllable.LevelOption.Beginner) : base(id, type, displayName, level)
        {
           Init(auxText1, auxText2, auxText3, null, texture);
        }

		public override void Dispose()
		{
			// Only a handle created by LoadTexture is released; a texture passed to a constructor
			// is not released here.
			if(textureLoadHandle.IsValid())
			{
				Addressables.Release(textureLoadHandle);
			}
			base.Dispose();
		}
	}
}
