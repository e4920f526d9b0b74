namespace UltimateCore
{
    /// <summary>
    /// A colour param that overrides another setting (a volume parameter): OverrideEnabled says
    /// whether its value is in force.
    /// </summary>
    public class ParamColorOverride : ParamColor
    {
        public ParamColorOverride(ControllablesSet set, string id, string type, string displayName, UnityEngine.Color value, string groupName, LevelOption level = LevelOption.Simple)
            : base(set, id, type, displayName, value, groupName, level)
        {
        }

        public override int ValueType => ParamValueType.ColorOverride;
    }
}
