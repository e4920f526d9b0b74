using UnityEngine;

namespace UltimateCore
{
    /// <summary>
    /// A texture shown with the controllables (display only: a stored texture is not read back).
    /// </summary>
    public class ParamTexture : ParamValue<ParamTexture, Texture>
    {
        public ParamTexture(ControllablesSet set, string id, string type, string displayName, Texture value, string groupName = "")
            : base(set, id, type, displayName, groupName, null, true, LevelOption.Simple)
        {
            InitValue(value);
        }

        public override int ValueType => ParamValueType.Texture;

        protected override string ValueToJSON() => _value != null ? _value.name : "";

        protected override bool ValueFromJSON(string text) => true;
    }
}
