namespace UltimateCore
{
    /// <summary>
    /// A container the user may rename and remove (DisposeInteractive).
    /// </summary>
    public class ModifiableControllablesSetContainer : ControllablesSetContainer
    {
        public ModifiableControllablesSetContainer()
        {
            canBeModified = true;
        }
    }
}
