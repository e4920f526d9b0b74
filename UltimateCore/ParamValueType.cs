namespace UltimateCore
{
    /// <summary>
    /// The value types of the core params (Param.ValueType), as int constants so that UIs can switch
    /// on them and other parts can add their own (007 uses 1000). Param.ValueTypeEnum repeats them
    /// under the names the detail panel uses.
    /// </summary>
    public static class ParamValueType
    {
        public const int Int = 10;
        public const int IntOverride = 11;
        public const int Float = 20;
        public const int FloatOverride = 21;
        public const int FloatAdjuster = 22;
        public const int Angle = 25;
        public const int Bool = 30;
        public const int BoolOverride = 31;
        public const int String = 40;
        public const int StringOverride = 41;
        public const int StringChooser = 45;
        public const int StringChooserOverride = 46;
        public const int Vector2 = 50;
        public const int Vector3 = 60;
        public const int Vector3Relative = 61;
        public const int Vector4 = 70;
        public const int Quaternion = 80;
        public const int Color = 90;
        public const int ColorOverride = 91;
        public const int FilePath = 100;
        public const int Texture = 110;
        public const int TextureOverride = 111;
    }
}
