/*
 * Binds a toggle-item row's extra widgets to its ParamToggleItem. After the base toggle binding,
 * Register hands each assigned text and raw image to the matching param method, and Deregister
 * does the same in reverse. Unassigned widgets are skipped, so a prefab can include any subset of
 * them. Registering the raw image is what can start the param's texture load.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UltimateCore;

namespace SOLVEREN
{
    public class ParamToggleItemUI : ParamBoolUI
    {
        public TMP_Text auxText1Text;
        public TMP_Text auxText2Text;
        public TMP_Text auxText3Text;

        public RawImage textureRawImage;

        protected override void Register()
        {
            base.Register();
            // The cast in ParamToggleItem requires the bound Controllable to be a ParamToggleItem.
            var param = ParamToggleItem;
            if (auxText1Text != null)
            {
                param.RegisterAuxText1Text(auxText1Text);
            }
            if (auxText2Text != null)
            {
                param.RegisterAuxText2Text(auxText2Text);
            }
            if (auxText3Text != null)
            {
                param.RegisterAuxText3Text(auxText3Text);
            }
            if (textureRawImage != null)
            {
                param.RegisterTextureRawImage(textureRawImage);
            }
        }

        protected override void Deregister()
        {
            base.Deregister();
            var param = ParamToggleItem;
            if (auxText1Text != null)
            {
                param.DeregisterAuxText1Text(auxText1Text);
            }
            if (auxText2Text != null)
            {
                param.DeregisterAuxText2Text(auxText2Text);
            }
            if (auxText3Text != null)
            {
                param.DeregisterAuxText3Text(auxText3Text);
            }
            if (textureRawImage != null)
            {
                param.DeregisterTextureRawImage(textureRawImage);
            }
        }

        public virtual ParamToggleItem ParamToggleItem
        {
            get
            {
                // An explicit cast, so any other controllable type throws InvalidCastException
                // here rather than returning null.
                return (ParamToggleItem)Controllable;
            }
            set
            {
                Controllable = value;
            }
        }
    }
}
