namespace UltimateCore
{
    /// <summary>
    /// The root of the application's own (system) sets, a tree beside the scene's root.
    /// </summary>
    public class SystemRootControllablesSetContainer : ControllablesSetContainer
    {
        public SystemRootControllablesSetContainer()
        {
            isRoot = true;
        }
    }
}
