/*
 * Test container whose MoveToContainer sets its Container to moveToContainer when that is
 * non-null, and whose RequestNewUid assigns Uid directly.
 */
namespace UltimateCore
{
    public class TestControllablesSetContainer : ControllablesSetContainer
    {
        public ControllablesSetContainer moveToContainer;

        public void MoveToContainer()
        {
            if (moveToContainer != null)
                Container = moveToContainer;
        }

        public void RequestNewUid(string newUid)
        {
            Uid = newUid;
        }
    }
}
