/*
 * Stand-in for the InstagramApiSharp client library (not served by any registry here), backed by a
 * plain stand-in of Instagram's service (World.cs). Written from the calls IA.cs makes and holding
 * only those: the results, the sign-in data, the models the processors return, the request delay
 * and the logger.
 */
using System;
using System.Collections.Generic;
using InstagramApiSharp.Classes.Models;

namespace InstagramApiSharp
{
    public class ResultInfo
    {
        public string Message;
    }

    public interface IResult<out T>
    {
        bool Succeeded { get; }
        T Value { get; }
        ResultInfo Info { get; }
    }

    internal class Result<T> : IResult<T>
    {
        public bool Succeeded { get; set; }
        public T Value { get; set; }
        public ResultInfo Info { get; set; }

        public static Result<T> Ok(T value) => new Result<T> { Succeeded = true, Value = value, Info = new ResultInfo { Message = "" } };
        public static Result<T> Fail(string message, T value = default(T)) => new Result<T> { Value = value, Info = new ResultInfo { Message = message } };
    }

    /// <summary>
    /// A list call loads MaxPages pages of 10 items starting at NextMaxId (null for the first).
    /// </summary>
    public class PaginationParameters
    {
        public int MaxPages;
        public string NextMaxId;

        public static PaginationParameters MaxPagesToLoad(int maxPages) => new PaginationParameters { MaxPages = maxPages };

        public PaginationParameters StartFromMaxId(string maxId)
        {
            NextMaxId = maxId;
            return this;
        }
    }
}

namespace InstagramApiSharp.Classes
{
    public enum InstaLoginResult
    {
        Success,
        BadPassword,
        InvalidUser,
        TwoFactorRequired,
        ChallengeRequired,
        Exception
    }

    public enum InstaLoginTwoFactorResult
    {
        Success,
        InvalidCode,
        Exception
    }

    public interface IRequestDelay { }
}

namespace InstagramApiSharp.Classes.SessionHandlers
{
    /// <summary>
    /// The credentials given to the builder; LoggedInUser is set while someone is signed in.
    /// </summary>
    public class UserSessionData
    {
        public string UserName;
        public string Password;
        public InstaUser LoggedInUser;
    }
}

namespace InstagramApiSharp.Classes.Models
{
    public enum InstaMediaType
    {
        Image = 1,
        Video = 2,
        Carousel = 8
    }

    public class InstaUser
    {
        public long Pk;
        public string UserName;
        public string FullName;
        public string ProfilePicUrl;
        public bool IsPrivate;
        public InstaFriendship FriendshipStatus;
    }

    public class InstaUserInfo
    {
        public long Pk;
        public string Username;
        public string FullName;
        public string ProfilePicUrl;
        public long FollowerCount;
        public long FollowingCount;
    }

    /// <summary>
    /// How the signed-in account stands with user Pk. Blocking, muting, requests and close friends
    /// are not kept by the stand-in and stay false.
    /// </summary>
    public class InstaFriendship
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

    public class InstaUserList : List<InstaUser>
    {
        public string NextMaxId;
    }

    public class InstaMedia
    {
        public string Pk;
        public string Code;
        public long TakenAtUnix;
        public InstaMediaType MediaType;
        public bool HasLiked;
        public InstaUser User;
    }

    public class InstaMediaList : List<InstaMedia>
    {
        public string NextMaxId;
    }

    public class InstaTagFeed
    {
        public List<InstaMedia> Medias = new List<InstaMedia>();
        public string NextMaxId;
    }

    public class InstaComment
    {
        public long Pk;
        public string Text;
        public bool HasLikedComment;
        public InstaUser User;
    }

    public class InstaCommentList
    {
        public List<InstaComment> Comments = new List<InstaComment>();
        public string NextMaxId;
    }

    public class InstaImage
    {
        public int Width;
        public int Height;
        public string Uri;
    }

    public class InstaVideo
    {
        public int Width;
        public int Height;
        public string Uri;
    }

    public class InstaImageUpload : InstaImage { }

    public class InstaVideoUpload
    {
        public InstaVideo Video;
        public InstaImage VideoThumbnail;
    }

    /// <summary>
    /// One album item: either ImageToUpload or VideoToUpload is set.
    /// </summary>
    public class InstaAlbumUpload
    {
        public InstaImageUpload ImageToUpload;
        public InstaVideoUpload VideoToUpload;
    }

    public class InstaStoryItem
    {
        public List<InstaImage> ImageList = new List<InstaImage>();
        public List<InstaVideo> VideoList = new List<InstaVideo>();
        public DateTime ExpiringAt;
    }

    public class InstaStory
    {
        public List<InstaStoryItem> Items = new List<InstaStoryItem>();
    }

    /// <summary>
    /// Where a challenge can send its code. StepData is null when the account has neither an
    /// e-mail address nor a phone number, and then SubmitPhoneRequired is true.
    /// </summary>
    public class InstaChallengeMethod
    {
        public InstaChallengeContacts StepData;
        public bool SubmitPhoneRequired;
    }

    public class InstaChallengeContacts
    {
        public string Email;
        public string PhoneNumber;
    }
}

namespace InstagramApiSharp.Helpers
{
    using InstagramApiSharp.Classes;

    /// <summary>
    /// The pause range between requests. The stand-in keeps it but never sleeps.
    /// </summary>
    public class RequestDelay : IRequestDelay
    {
        public int MinSeconds { get; private set; }
        public int MaxSeconds { get; private set; }

        public static IRequestDelay FromSeconds(int min, int max) => new RequestDelay { MinSeconds = min, MaxSeconds = max };
    }
}

namespace InstagramApiSharp.Logger
{
    public enum LogLevel
    {
        None,
        All
    }

    /// <summary>
    /// Writes each call's name to the debug output when the level is All.
    /// </summary>
    public class DebugLogger
    {
        private readonly LogLevel Level;

        public DebugLogger(LogLevel level)
        {
            Level = level;
        }

        internal void Log(string call)
        {
            if (Level == LogLevel.All)
                System.Diagnostics.Debug.WriteLine("InstagramApiSharp stand-in: " + call);
        }
    }
}
