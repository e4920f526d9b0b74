namespace UltimateCore
{
    /// <summary>
    /// A bool param that overrides another setting (a volume parameter): OverrideEnabled says
    /// whether its value is in force.
    /// </summary>
    public class ParamBoolOverride : ParamBool
    {
        public ParamBoolOverride(ControllablesSet set, string id, string type, string displayName, bool value, string groupName)
            : base(set, id, type, displayName, value, groupName)
        {
        }

        public override int ValueType => ParamValueType.BoolOverride;
    }
}
