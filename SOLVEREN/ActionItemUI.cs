/*
 * UI component that binds its optional aux text and raw image fields to the ActionItem it shows.
 * Register hooks each assigned field up after the base registration, and Deregister unhooks the
 * same fields, so the fields should stay unchanged between the two calls.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UltimateCore;

namespace SOLVEREN
{
    public class ActionItemUI : ActionUI
    {
		public TMP_Text auxText1Text;

		public TMP_Text auxText2Text;

		public TMP_Text auxText3Text;

		public RawImage textureRawImage;

		protected override void Register()
        {
            base.Register();
            ActionItem ai = ActionItem;
            if(auxText1Text != null)
            {
                ai.RegisterAuxText1Text(auxText1Text);
            }
            if(auxText2Text != null)
            {
                ai.RegisterAuxText2Text(auxText2Text);
            }
            if(auxText3Text != null)
            {
                ai.RegisterAuxText3Text(auxText3Text);
            }
            if(textureRawImage != null)
            {
                // Registering the raw image may start the item's texture load, so the image can
                // first show a null texture.
                ai.RegisterTextureRawImage(textureRawImage);
            }
        }

        protected override void Deregister()
        {
            base.Deregister();
            ActionItem ai = ActionItem;
            if(auxText1Text != null)
            {
                ai.DeregisterAuxText1Text(auxText1Text);
            }
            if(auxText2Text != null)
            {
                ai.DeregisterAuxText2Text(auxText2Text);
            }
            if(auxText3Text != null)
            {
                ai.DeregisterAuxText3Text(auxText3Text);
            }
            if(textureRawImage != null)
            {
                ai.DeregisterTextureRawImage(textureRawImage);
            }
        }

        /// <summary>
        /// Views Controllable as an ActionItem; the getter's explicit cast throws if Controllable
        /// holds another type and passes null through.
        /// </summary>
        public virtual ActionItem ActionItem
        {
            set {
                Controllable = value;
            }
            get {
                return (ActionItem)Controllable;
            }
        }
    }
}
