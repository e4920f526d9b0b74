namespace UltimateCore
{
    /// <summary>
    /// A string param that overrides another setting: OverrideEnabled says whether its value is in
    /// force.
    /// </summary>
    public class ParamStringOverride : ParamString
    {
        public ParamStringOverride(ControllablesSet set, string id, string type, string displayName, string value, string groupName)
            : base(set, id, type, displayName, value, groupName)
        {
        }

        public override int ValueType => ParamValueType.StringOverride;
    }
}
