namespace UltimateCore
{
    /// <summary>
    /// An angle in degrees; its slider spans a half turn either way.
    /// </summary>
    public class ParamAngle : ParamFloat
    {
        public ParamAngle(ControllablesSet set, string id, string type, string displayName, float value, int precision, string groupName)
            : base(set, id, type, displayName, value, precision, groupName)
        {
            _min = -180f;
            _max = 180f;
        }

        public override int ValueType => ParamValueType.Angle;
    }
}
