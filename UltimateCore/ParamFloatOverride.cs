namespace UltimateCore
{
    /// <summary>
    /// A float param that overrides another setting (a volume parameter): OverrideEnabled says
    /// whether its value is in force.
    /// </summary>
    public class ParamFloatOverride : ParamFloat
    {
        public ParamFloatOverride(ControllablesSet set, string id, string type, string displayName, float value, int precision, string groupName, LevelOption level = LevelOption.Simple)
            : base(set, id, type, displayName, value, precision, groupName, level)
        {
        }

        public override int ValueType => ParamValueType.FloatOverride;
    }
}
