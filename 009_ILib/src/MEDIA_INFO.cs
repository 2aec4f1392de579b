namespace ILib
{
    /// <summary>
    /// A photo has only ImagePath; a video has VideoPath and a thumbnail in ImagePath.
    /// </summary>
    public class MEDIA_INFO
    {
        public string ImagePath;
        public string VideoPath;
    }

    /// <summary>
    /// The ways a sign-in challenge offers to send its code.
    /// </summary>
    public class InstaChallengeStepData
    {
        public string Email;
        public string PhoneNumber;
        public bool SubmitPhoneRequired;
    }
}
