namespace MLib
{
    /// <summary>
    /// MediaType is 1 for an image, 2 for a video and 8 for an album.
    /// </summary>
    public class MediaModel
    {
        public string Pk = "";
        public string Code = "";
        public long TakenAtUnix;
        public int MediaType;
        public bool HasLiked;
        public UserModel User;
    }
}
