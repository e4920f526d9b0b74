using UnityEngine;

namespace UltimateCore
{
    /// <summary>
    /// A container for a set of RootControllable's.
    /// </summary>
    [AddComponentMenu("UltimateCore/Root Controllables Set Container")]
    public class RootControllablesSetContainerWrapper : RootControllablesSetContainer
    {
    }
}
