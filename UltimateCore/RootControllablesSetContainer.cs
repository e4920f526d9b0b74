namespace UltimateCore
{
    /// <summary>
    /// The root of the scene's controllables tree: it has no parent and heads the scene's store.
    /// </summary>
    public class RootControllablesSetContainer : ControllablesSetContainer
    {
        public RootControllablesSetContainer()
        {
            isRoot = true;
        }
    }
}
