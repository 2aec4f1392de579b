/*
 * Enum of tab identifiers whose members take values from zero in declaration order.
 */
namespace InstagramAuto
{
    public enum TAB
    {
        POST,
        DEL_POST,
        DM_MONITOR,
        DM_FOLLOWER,
        LIKE,
        FOLLOW,
        UNFOLLOW,
        COMMENT,
        COMMENT_USER_POST,
        LICENSE
    }
}
