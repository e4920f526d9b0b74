using UnityEngine;

namespace UltimateCore
{
    /// <summary>
    /// A wrapper that makes the SystemRootControllablesSetContainer available in the component menu
    /// </summary>
    [AddComponentMenu("UltimateCore/System Root Controllables Set Container")]
    public class SystemRootControllablesSetContainerWrapper : SystemRootControllablesSetContainer
    {
    }
}
