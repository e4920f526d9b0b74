using System.Collections.Generic;

namespace UltimateCore
{
    /// <summary>
    /// A chooser that overrides another setting (a volume parameter): OverrideEnabled says whether
    /// its value is in force.
    /// </summary>
    public class ParamStringChooserOverride : ParamStringChooser
    {
        public ParamStringChooserOverride(ControllablesSet set, string id, string type, string displayName, string value, List<string> choices, string groupName)
            : base(set, id, type, displayName, value, choices, groupName)
        {
        }

        public override int ValueType => ParamValueType.StringChooserOverride;
    }
}
