/*
 * Holds one account's sign-in details, profile id, follower counts and authentication flag;
 * ToString gives the username for display.
 */
namespace MLib
{
    public class AccountModel
    {
        public long Pk;
        public string Username = "";
        public string Password = "";
        public string FullName = "";
        public string ProfilePicture = "";
        public long FollowersCount;
        public long FollowingCount;
        public bool IsAuthenticated;

        // AccountSelect's list shows each account through {Binding}.
        public override string ToString() => Username;
    }
}
