/*
 * Records a pose being added to or removed from a physics rig controllables set, so the change can
 * be undone and redone. DoInternal repeats the recorded operation and UndoInternal performs the
 * opposite one. Before either runs, the set is looked up again by its full path if the cached
 * reference is null. Neither capture method stores anything, because the pose, index and operation
 * given to the constructor are all that Do and Undo use.
 */
using UltimateCore;
using UltimateSkin;
using UnityEngine;

namespace UltimateControl
{
    public class PhysicsRigAddRemovePoseStateChange : StateChange
    {
        /// <summary>
        /// Kept so the set can be found again through ControllablesSetContainer when the cached
        /// reference is null.
        /// </summary>
        string _controllablesSetPath;
        PhysicsRigControllablesSet _controllablesSet;
        BonePoseManager.Pose _pose;
        int _index;
        bool _wasAdded;

        void ValidateControllablesSet()
        {
            if(_controllablesSet == null)
            {
                _controllablesSet = (PhysicsRigControllablesSet)ControllablesSetContainer.FindControllablesSetAtPath(_controllablesSetPath);
            }
        }


        /// <summary>
        /// wasAdded names the operation being recorded; index is the position passed whenever the
        /// pose is added.
        /// </summary>
        public PhysicsRigAddRemovePoseStateChange(PhysicsRigControllablesSet controllablesSet, BonePoseManager.Pose pose, bool wasAdded, int index)
        {
            _controllablesSetPath = controllablesSet.FullPath;
            _controllablesSet = controllablesSet;
            _pose = pose;
            _index = index;
            _wasAdded = wasAdded;
        }

        protected override void CaptureBeginStateInternal()
        {
            //Do nothing
        }

        protected override void CaptureEndStateInternal()
        {
            //Do nothing
        }

        public override string ToString()
        {
            string op = _wasAdded ? "Add" : "Remove";
            return $"PhysicsRig {op} Pose State Change: {_pose.name} Index: {_index}";
        }

        protected override void DoInternal()
        {
            // Resolves the set first, since the cached reference may be null by the time this
            // change is redone.
            ValidateControllablesSet();

            if(_wasAdded)
            {
                _controllablesSet.AddPoseAction(_pose, null, _index, false);
            }
            else
            {
                // Redoing a removal needs only the pose, so the stored index is not used on this
                // path.
                _controllablesSet.RemovePose(_pose);
            }
        }

        protected override void UndoInternal()
        {
            ValidateControllablesSet();

            if (_wasAdded)
            {
                _controllablesSet.RemovePose(_pose);
            }
            else
            {
                // Undoing a removal adds the pose with the stored index, using the same arguments
                // as redoing an addition.
                _controllablesSet.AddPoseAction(_pose, null, _index, false);
            }
        }
    }
}
