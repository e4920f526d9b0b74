namespace UltimateCore
{
    /// <summary>
    /// A texture that overrides another setting (a volume parameter): OverrideEnabled says whether
    /// it is in force.
    /// </summary>
    public class ParamTextureOverride : ParamTexture
    {
        public ParamTextureOverride(ControllablesSet set, string id, string type, string displayName, UnityEngine.Texture value, string groupName)
            : base(set, id, type, displayName, value, groupName)
        {
        }

        public override int ValueType => ParamValueType.TextureOverride;
    }
}
