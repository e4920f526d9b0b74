namespace UltimateCore
{
    /// <summary>
    /// An int param that overrides another setting (a volume parameter): OverrideEnabled says
    /// whether its value is in force.
    /// </summary>
    public class ParamIntOverride : ParamInt
    {
        public ParamIntOverride(ControllablesSet set, string id, string type, string displayName, int value, string groupName, LevelOption level = LevelOption.Simple)
            : base(set, id, type, displayName, value, groupName, level)
        {
        }

        public override int ValueType => ParamValueType.IntOverride;
    }
}
