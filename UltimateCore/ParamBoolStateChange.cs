namespace UltimateCore
{
    /// <summary>
    /// The undo step of a bool param set from beginValue to endValue. Undo and redo set the value
    /// plainly (non-interactive), so they record nothing themselves. A param that was disposed
    /// and made again is found by its path.
    /// </summary>
    public class ParamBoolStateChange : StateChange
    {
        protected ParamBool _param;
        protected readonly string _paramPath;
        protected readonly bool _beginValue;
        protected readonly bool _endValue;

        public ParamBoolStateChange(ParamBool param, bool beginValue, bool endValue)
        {
            _param = param;
            _paramPath = param.FullPath;
            _beginValue = beginValue;
            _endValue = endValue;
        }

        protected ParamBool Param
        {
            get
            {
                if (_param == null || _param.WasDisposed) _param = ControllablesSetContainer.FindControllableAtPath(_paramPath) as ParamBool;
                return _param;
            }
        }

        protected override void DoInternal()
        {
            if (Param != null) Param.Value = _endValue;
        }

        protected override void UndoInternal()
        {
            if (Param != null) Param.Value = _beginValue;
        }

        public override string ToString() => "Param " + _paramPath + ": " + _beginValue + " -> " + _endValue;
    }
}
