/*
 * A user by account id, with a privacy flag and a FriendshipStatus holding follow, block, mute and
 * request flags.
 */
namespace MLib
{
    public class UserModel
    {
        public long Pk;
        public string Username = "";
        public bool IsPrivate;
        public FriendshipStatus Friendship;
    }

    public class FriendshipStatus
    {
        public long Pk;
        public bool Following;
        public bool FollowedBy;
        public bool Blocking;
        public bool Muting;
        public bool IsPrivate;
        public bool IncomingRequest;
        public bool OutgoingRequest;
        public bool IsBestie;
    }
}
