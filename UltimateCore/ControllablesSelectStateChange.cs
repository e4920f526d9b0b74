/*
 * ControllablesSelectStateChange records, as full path strings, which container, set, group and
 * controllable a ControllablesSetContainerContentsUI had selected at the begin capture and at the
 * end capture. It replays one of those selections on do and undo. DoInternal walks the end paths
 * from most specific to least: controllable, then group, then set, then container. It stops at the
 * first changed level whose path resolves and gets selected, and when a changed path no longer
 * resolves it clears that level's global selection and moves on. UndoInternal follows the same
 * pattern with the begin paths. Objects are looked up again through the static
 * ControllablesSetContainer finders on every do and undo, because only paths are stored.
 */
using UnityEngine;

namespace UltimateCore
{
	public class ControllablesSelectStateChange : StateChange
	{
		/// <summary>
		/// The captures only read the UI's current selections; replay goes through global selection
		/// calls, not through this reference.
		/// </summary>
		protected ControllablesSetContainerContentsUI _controllablesSetContainerContentsUI;
		/// <summary>
		/// A path is written only when that level has a selection, so a level with nothing selected
		/// keeps its earlier value, which is null if it was never set.
		/// </summary>
		protected string _beginSelectedSetContainerPath;
		protected string _beginSelectedSetPath;
		protected string _beginSelectedSetGroupPath;
		protected string _beginSelectedControllablePath;
		protected string _endSelectedSetContainerPath;
		protected string _endSelectedSetPath;
		protected string _endSelectedSetGroupPath;
		protected string _endSelectedControllablePath;

		// ------------------------------------------------------------------

		public ControllablesSelectStateChange(ControllablesSetContainerContentsUI controllablesSetContainerContentsUI) => _controllablesSetContainerContentsUI = controllablesSetContainerContentsUI;

		protected override void CaptureBeginStateInternal()
		{
			if (_controllablesSetContainerContentsUI.SelectedControllablesSetContainer != null) _beginSelectedSetContainerPath = _controllablesSetContainerContentsUI.SelectedControllablesSetContainer.FullPath;
			if (_controllablesSetContainerContentsUI.SelectedControllablesSet != null) _beginSelectedSetPath = _controllablesSetContainerContentsUI.SelectedControllablesSet.FullPath;
			if (_controllablesSetContainerContentsUI.SelectedControllablesSetGroup != null) _beginSelectedSetGroupPath = _controllablesSetContainerContentsUI.SelectedControllablesSetGroup.FullPath;
			if (_controllablesSetContainerContentsUI.SelectedControllable != null) _beginSelectedControllablePath = _controllablesSetContainerContentsUI.SelectedControllable.FullPath;
		}

		protected override void CaptureEndStateInternal()
		{
			if (_controllablesSetContainerContentsUI.SelectedControllablesSetContainer != null) _endSelectedSetContainerPath = _controllablesSetContainerContentsUI.SelectedControllablesSetContainer.FullPath;
			if (_controllablesSetContainerContentsUI.SelectedControllablesSet != null) _endSelectedSetPath = _controllablesSetContainerContentsUI.SelectedControllablesSet.FullPath;
			if (_controllablesSetContainerContentsUI.SelectedControllablesSetGroup != null) _endSelectedSetGroupPath = _controllablesSetContainerContentsUI.SelectedControllablesSetGroup.FullPath;
			if (_controllablesSetContainerContentsUI.SelectedControllable != null) _endSelectedControllablePath = _controllablesSetContainerContentsUI.SelectedControllable.FullPath;
		}

		public override string ToString()
		{
			string result = "Controllables Select State Change";
			// Only levels whose paths differ are listed. A null path concatenates as empty, so a
			// begin of null and an end of "A/B" prints " -> A/B".
			if (_beginSelectedSetContainerPath != _endSelectedSetContainerPath) result += "\n Set Container: " + _beginSelectedSetContainerPath + " -> " + _endSelectedSetContainerPath;
			if (_beginSelectedSetPath != _endSelectedSetPath) result += "\n Set: " + _beginSelectedSetPath + " -> " + _endSelectedSetPath;
			if (_beginSelectedSetGroupPath != _endSelectedSetGroupPath) result += "\n Set Group: " + _beginSelectedSetGroupPath + " -> " + _endSelectedSetGroupPath;
			if (_beginSelectedControllablePath != _endSelectedControllablePath) result += "\n Controllable: " + _beginSelectedControllablePath + " -> " + _endSelectedControllablePath;
			return result;
		}

		protected override void DoInternal()
		{
			bool selectedSomething = false;
			// An unchanged controllable path skips this level entirely.
			if (_endSelectedControllablePath != _beginSelectedControllablePath)
			{
				var finalControllable = ControllablesSetContainer.FindControllableAtPath(_endSelectedControllablePath);
				// If the path no longer resolves, the current global controllable selection is
				// cleared and the coarser levels below are still tried.
				if (finalControllable != null)
				{
					finalControllable.GlobalSelect();
					selectedSomething = true;
				}
				else if (Controllable.GlobalSelectedControllable != null) Controllable.GlobalSelectedControllable.GlobalSelected = false;
			}
			// This level is reached only when no controllable was selected above. For example,
			// with the controllable path unchanged and the group path changed from X to Y, group Y
			// is selected here.
			if (!selectedSomething && _endSelectedSetGroupPath != _beginSelectedSetGroupPath)
			{
				var finalControllablesSetGroup = ControllablesSetContainer.FindControllablesSetGroupAtPath(_endSelectedSetGroupPath);
				if (finalControllablesSetGroup != null)
				{
					finalControllablesSetGroup.GlobalSelect();
					selectedSomething = true;
				}
				else if (ControllablesSetGroup.GlobalSelectedControllablesSetGroup != null) ControllablesSetGroup.GlobalSelectedControllablesSetGroup.GlobalSelected = false;
			}
			// Sets come after groups in the fallback order.
			if (!selectedSomething && _endSelectedSetPath != _beginSelectedSetPath)
			{
				var finalControllablesSet = ControllablesSetContainer.FindControllablesSetAtPath(_endSelectedSetPath);
				if (finalControllablesSet != null)
				{
					finalControllablesSet.GlobalSelect();
					selectedSomething = true;
				}
				else if (ControllablesSet.GlobalSelectedControllablesSet != null) ControllablesSet.GlobalSelectedControllablesSet.GlobalSelected = false;
			}
			// The container is the last fallback; if its path does not resolve either, its global
			// selection is cleared and nothing is selected.
			if (!selectedSomething && _endSelectedSetContainerPath != _beginSelectedSetContainerPath)
			{
				var finalControllablesSetContainer = ControllablesSetContainer.FindControllablesSetContainerAtPath(_endSelectedSetContainerPath);
				if (finalControllablesSetContainer != null)
				{
					finalControllablesSetContainer.GlobalSelect();
					selectedSomething = true;
				}
				else if (ControllablesSetContainer.GlobalSelectedControllablesSetContainer != null) ControllablesSetContainer.GlobalSelectedControllablesSetContainer.GlobalSelected = false;
			}
		}

		protected override void UndoInternal()
		{
			bool selectedSomething = false;
			// Undo applies the same most-specific-first fallback, targeting the begin paths
			// instead of the end paths.
			if (_beginSelectedControllablePath != _endSelectedControllablePath)
			{
				var beginControllable = ControllablesSetContainer.FindControllableAtPath(_beginSelectedControllablePath);
				if (beginControllable != null)
				{
					beginControllable.GlobalSelect();
					selectedSomething = true;
				}
				else if (Controllable.GlobalSelectedControllable != null) Controllable.GlobalSelectedControllable.GlobalSelected = false;
			}
			if (!selectedSomething && _beginSelectedSetGroupPath != _endSelectedSetGroupPath)
			{
				var beginControllablesSetGroup = ControllablesSetContainer.FindControllablesSetGroupAtPath(_beginSelectedSetGroupPath);
				if (beginControllablesSetGroup != null)
				{
					beginControllablesSetGroup.GlobalSelect();
					selectedSomething = true;
				}
				else if (ControllablesSetGroup.GlobalSelectedControllablesSetGroup != null) ControllablesSetGroup.GlobalSelectedControllablesSetGroup.GlobalSelected = false;
			}
			// Like each level above, this one runs only when nothing finer was reselected.
			if (!selectedSomething && _beginSelectedSetPath != _endSelectedSetPath)
			{
				var beginControllablesSet = ControllablesSetContainer.FindControllablesSetAtPath(_beginSelectedSetPath);
				if (beginControllablesSet != null)
				{
					beginControllablesSet.GlobalSelect();
					selectedSomething = true;
				}
				else if (ControllablesSet.GlobalSelectedControllablesSet != null) ControllablesSet.GlobalSelectedControllablesSet.GlobalSelected = false;
			}
			// If this path does not resolve either, undo ends with the container's global
			// selection cleared and nothing selected.
			if (!selectedSomething && _beginSelectedSetContainerPath != _endSelectedSetContainerPath)
			{
				var beginControllablesSetContainer = ControllablesSetContainer.FindControllablesSetContainerAtPath(_beginSelectedSetContainerPath);
				if (beginControllablesSetContainer != null)
				{
					beginControllablesSetContainer.GlobalSelect();
					selectedSomething = true;
				}
				else if (ControllablesSetContainer.GlobalSelectedControllablesSetContainer != null) ControllablesSetContainer.GlobalSelectedControllablesSetContainer.GlobalSelected = false;
			}
		}
	}
}
