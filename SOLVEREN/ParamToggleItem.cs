/*
 * A boolean param that also carries three extra strings and an image, and reports the toggle-item
 * value type so UI classes pick its dedicated prefabs. Text and RawImage widgets register with it
 * through UIUtils and are kept in one set per field. The texture is either given directly or named
 * by an Addressables key. With a key, the texture is loaded the first time a RawImage registers
 * and has no texture yet, by a coroutine on the owning set, and every registered image is updated
 * when the load finishes. Dispose releases the Addressables handle if a load was started.
 */
using System.Collections;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Events;
using UnityEngine.AddressableAssets;
using UltimateCore;

namespace SOLVEREN
{
    public class ParamToggleItem : ParamBool
    {
        /// <summary>
        /// Each extra string is paired with the set of texts registered for it; since there are
        /// only getters, the values are fixed by the constructor's Init.
        /// </summary>
        protected string _auxText1;
        protected HashSet<TMP_Text> _auxText1Texts;
        protected string _auxText2;
        protected HashSet<TMP_Text> _auxText2Texts;
        protected string _auxText3;
        protected HashSet<TMP_Text> _auxText3Texts;
        protected string _textureGUID;
        protected Texture2D _texture;
        /// <summary>
        /// This is the default, invalid handle until LoadTexture starts a load; IsValid checks on
        /// it tell whether a load has begun.
        /// </summary>
        protected UnityEngine.ResourceManagement.AsyncOperations.AsyncOperationHandle<Texture2D> textureLoadHandle;
        protected HashSet<RawImage> _textureRawImages;

        /// <summary>
        /// The UI classes pick toggle-item prefabs by this value.
        /// </summary>
        public override int ValueType
        {
            get
            {
                return ParamValueTypeConsts.ValueTypeToggleItem;
            }
        }

        public string AuxText1
        {
            get
            {
                return _auxText1;
            }
        }

        public virtual void RegisterAuxText1Text(TMP_Text text)
        {
            UIUtils.RegisterText(ref _auxText1Texts, text, _auxText1);
        }

        public virtual void DeregisterAuxText1Text(TMP_Text text)
        {
            UIUtils.DeregisterText(_auxText1Texts, text);
        }

        public string AuxText2
        {
            get
            {
                return _auxText2;
            }
        }

        public virtual void RegisterAuxText2Text(TMP_Text text)
        {
            UIUtils.RegisterText(ref _auxText2Texts, text, _auxText2);
        }

        public virtual void DeregisterAuxText2Text(TMP_Text text)
        {
            UIUtils.DeregisterText(_auxText2Texts, text);
        }

        public string AuxText3
        {
            get
            {
                return _auxText3;
            }
        }

        public virtual void RegisterAuxText3Text(TMP_Text text)
        {
            UIUtils.RegisterText(ref _auxText3Texts, text, _auxText3);
        }

        public virtual void DeregisterAuxText3Text(TMP_Text text)
        {
            UIUtils.DeregisterText(_auxText3Texts, text);
        }

        public string TextureGUID
        {
            get
            {
                return _textureGUID;
            }
        }

        public Texture2D Texture
        {
            get
            {
                return _texture;
            }
        }

        protected IEnumerator LoadTexture(string textureGUID)
        {
            // Waits one frame before looking up the key.
            yield return null;
            // Checks that the key resolves to a Texture2D location before loading, so an unknown
            // key logs an error instead of starting a load.
            var validateAddress = Addressables.LoadResourceLocationsAsync(textureGUID, typeof(Texture2D));
            yield return validateAddress;
            if (validateAddress.Status == UnityEngine.ResourceManagement.AsyncOperations.AsyncOperationStatus.Succeeded
                && validateAddress.Result.Count > 0)
            {
                textureLoadHandle = Addressables.LoadAssetAsync<Texture2D>(textureGUID);
                yield return textureLoadHandle;
                if (textureLoadHandle.IsValid())
                {
                    _texture = textureLoadHandle.Result;
                    // Pushes the loaded texture to the images that registered while it was still
                    // null.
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
            // An invalid handle means no load has started, so one is begun if a key exists;
            // otherwise the handle's current result is reused.
            if (!textureLoadHandle.IsValid())
            {
                if (!string.IsNullOrEmpty(_textureGUID))
                {
                    // The owning set hosts the coroutine; the constructor without a set takes a
                    // Texture2D and no key, so this path never runs for it.
                    Set.StartCoroutine(LoadTexture(_textureGUID));
                }
            }
            else
            {
                _texture = textureLoadHandle.Result;
            }
        }

        public virtual void RegisterTextureRawImage(RawImage rawImage)
        {
            if(_texture == null)
            {
                LoadTextureFromGUID();
            }
            // The image is registered with whatever texture is on hand now, possibly null; a
            // key-based load fills it in later through SyncTextureRawImages.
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
            // Adds this tag on top of those set by the base Init.
            this.AddTag("ParamToggleItem");
        }

        /// <summary>
        /// A separate overload from the parameterless Init above; the constructors call it after
        /// the base constructor to store the extra fields.
        /// </summary>
        protected void Init(string auxText1, string auxText2, string auxText3, string textureGUID = null, Texture2D texture = null)
        {
            this._auxText1 = auxText1;
            this._auxText2 = auxText2;
            this._auxText3 = auxText3;
            this._textureGUID = textureGUID;
            this._texture = texture;
        }

        /// <summary>
        /// Two constructors take an Addressables key and leave the texture null until a load
        /// finishes; the other two take a texture directly and no key.
        /// </summary>
        public ParamToggleItem(ControllablesSet set, string id, string type, string displayName, bool value, string auxText1, string auxText2, string auxText3, string textureGUID, string groupName = "", Controllable.LevelOption level = Controllable.LevelOption.Simple) : base(set, id, type, displayName, value, groupName, level)
        {
            Init(auxText1, auxText2, auxText3, textureGUID);
        }

        public ParamToggleItem(ControllablesSet set, string id, string type, string displayName, bool value, string auxText1, string auxText2, string auxText3, string textureGUID, string groupName, List<string> altGroupNames, bool alsoAddToSet = true, Controllable.LevelOption level = Controllable.LevelOption.Simple) : base(set, id, type, displayName, value, groupName, altGroupNames, alsoAddToSet, level)
        {
            Init(auxText1, auxText2, auxText3, textureGUID);
        }

        public ParamToggleItem(ControllablesSet set, string id, string type, string displayName, bool value, string auxText1, string auxText2, string auxText3, Texture2D texture, string groupName = "", Controllable.LevelOption level = Controllable.LevelOption.Simple) : base(set, id, type, displayName, value, groupName, level)
        {
            Init(auxText1, auxText2, auxText3, null, texture);
        }

        public ParamToggleItem(string id, string type, string displayName, bool value, string auxText1, string auxText2, string auxText3, Texture2D texture, Controllable.LevelOption level = Controllable.LevelOption.Simple) : base(id, type, displayName, value, level)
        {
            Init(auxText1, auxText2, auxText3, null, texture);
        }

        public override void Dispose()
        {
            // The handle is released only if a load was started, so params built with a direct
            // texture release nothing.
            if (textureLoadHandle.IsValid())
            {
                Addressables.Release<Texture2D>(textureLoadHandle);
            }
            base.Dispose();
        }
    }
}
