/*
 * Pairs the user-sync switch with the criterion to sync by, both set through the constructor.
 */
namespace HandPunchServiceManager.Model
{
    public class SyncUser
    {
        public SyncUsersBy SyncUsersBy { get; set; }
        public bool SyncUsers { get; set; }

        public SyncUser(bool syncUsers, SyncUsersBy syncUsersBy)
        {
            SyncUsers = syncUsers;
            SyncUsersBy = syncUsersBy;
        }
    }
}
