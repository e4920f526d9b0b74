namespace UltimateCore
{
    /// <summary>
    /// A container that only groups others, like a folder; controllables report the nearest container above it that is not organizational as their real container.
    /// </summary>
    public class OrganizationalControllablesSetContainer : ControllablesSetContainer
    {
        public OrganizationalControllablesSetContainer()
        {
            isOrganizational = true;
        }
    }
}
