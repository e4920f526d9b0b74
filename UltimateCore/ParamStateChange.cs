namespace UltimateCore
{
    /// <summary>
    /// The undo step of a user edit of any param: value and override flag before and after. Undo
    /// and redo set them plainly (non-interactive). A param that was disposed and made again is
    /// found by its path.
    /// </summary>
    public class ParamStateChange : StateChange
    {
        protected Param _param;
        protected readonly string _paramPath;
        protected object _beginValue;
        protected object _endValue;
        protected bool _beginOverrideEnabled;
        protected bool _endOverrideEnabled;

        public ParamStateChange(Param param)
        {
            _param = param;
            _paramPath = param.FullPath;
        }

        /// <summary>
        /// Whether the edit changed anything.
        /// </summary>
        public bool HasChange => !Equals(_beginValue, _endValue) || _beginOverrideEnabled != _endOverrideEnabled;

        protected Param Param
        {
            get
            {
                if (_param == null || _param.WasDisposed) _param = ControllablesSetContainer.FindControllableAtPath(_paramPath) as Param;
                return _param;
            }
        }

        protected override void CaptureBeginStateInternal()
        {
            _beginValue = _param.ValueObject;
            _beginOverrideEnabled = _param.OverrideEnabled;
        }

        protected override void CaptureEndStateInternal()
        {
            _endValue = _param.ValueObject;
            _endOverrideEnabled = _param.OverrideEnabled;
        }

        protected void Apply(object value, bool overrideEnabled)
        {
            Param param = Param;
            if (param == null) return;
            param.OverrideEnabled = overrideEnabled;
            param.ValueObject = value;
        }

        protected override void DoInternal() => Apply(_endValue, _endOverrideEnabled);

        protected override void UndoInternal() => Apply(_beginValue, _beginOverrideEnabled);

        public override string ToString() => "Param " + _paramPath + ": " + _beginValue + " -> " + _endValue;
    }
}
