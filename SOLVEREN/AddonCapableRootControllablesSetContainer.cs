/*
 * Unless awakeCalled is set, marks the container as a non-modifiable root, then runs base Awake.
 */
using UnityEngine;

namespace SOLVEREN
{
	public class AddonCapableRootControllablesSetContainer : AddonGameObjectControllablesSetContainer
	{
		public override void Awake()
		{
			if (!awakeCalled)
			{
				canBeModified = false;
				isRoot = true;
				base.Awake();
			}
		}

	}
}
