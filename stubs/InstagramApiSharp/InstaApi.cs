/*
 * Stand-in for the InstagramApiSharp client library (not served by any registry here), backed by a
 * plain stand-in of Instagram's service (World.cs). The client, its builder and its processors:
 * each call reads the world file, answers from it, and writes it back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using InstagramApiSharp.API.Processors;
using InstagramApiSharp.Classes;
using InstagramApiSharp.Classes.Models;
using InstagramApiSharp.Classes.SessionHandlers;
using InstagramApiSharp.Converters.Json;
using InstagramApiSharp.Logger;
using Newtonsoft.Json.Linq;

namespace InstagramApiSharp.API
{
    public interface IInstaApi
    {
        bool IsUserAuthenticated { get; }
        UserProcessor UserProcessor { get; }
        MediaProcessor MediaProcessor { get; }
        HashtagProcessor HashtagProcessor { get; }
        CommentProcessor CommentProcessor { get; }
        MessagingProcessor MessagingProcessor { get; }
        StoryProcessor StoryProcessor { get; }

        Task<IResult<InstaLoginResult>> LoginAsync(bool isNewLogin);
        Task<IResult<InstaChallengeMethod>> GetChallengeRequireVerifyMethodAsync();
        Task<IResult<bool>> SubmitPhoneNumberForChallengeRequireAsync(string phoneNumber, bool replayChallenge);
        Task<IResult<bool>> RequestVerifyCodeToEmailForChallengeRequireAsync(bool replayChallenge);
        Task<IResult<bool>> RequestVerifyCodeToSMSForChallengeRequireAsync(bool replayChallenge);
        Task<IResult<InstaLoginResult>> VerifyCodeForChallengeRequireAsync(string code);
        Task<IResult<InstaLoginTwoFactorResult>> TwoFactorLoginAsync(string code);
        Task<IResult<bool>> LogoutAsync();
        Task<IResult<InstaUser>> GetCurrentUserAsync();
        UserSessionData GetLoggedUser();
        void SetRequestDelay(IRequestDelay delay);
        Stream GetStateDataAsStream();
        void LoadStateDataFromStream(Stream stream);
    }

    internal class StandInApi : IInstaApi
    {
        private readonly UserSessionData User;
        private readonly DebugLogger Logger;
        internal IRequestDelay Delay;
        private long? SignedIn;
        // "challenge" or "two-factor" while a password sign-in of PendingPk waits for a code.
        private string Pending;
        private long PendingPk;

        public StandInApi(UserSessionData user, DebugLogger logger, IRequestDelay delay)
        {
            User = user ?? new UserSessionData();
            Logger = logger;
            Delay = delay;
            UserProcessor = new UserProcessor(this);
            MediaProcessor = new MediaProcessor(this);
            HashtagProcessor = new HashtagProcessor(this);
            CommentProcessor = new CommentProcessor(this);
            MessagingProcessor = new MessagingProcessor(this);
            StoryProcessor = new StoryProcessor(this);
        }

        public bool IsUserAuthenticated => SignedIn != null;
        public UserProcessor UserProcessor { get; }
        public MediaProcessor MediaProcessor { get; }
        public HashtagProcessor HashtagProcessor { get; }
        public CommentProcessor CommentProcessor { get; }
        public MessagingProcessor MessagingProcessor { get; }
        public StoryProcessor StoryProcessor { get; }

        /// <summary>
        /// Runs one call on the world file: loads it, finds the signed-in account (failing when
        /// needsUser and there is none), runs body and saves the file. Any exception
        /// becomes a failed result carrying failValue.
        /// </summary>
        internal Task<IResult<T>> Call<T>(string name, bool needsUser, Func<World, Account, IResult<T>> body, T failValue = default(T))
        {
            Logger?.Log(name);
            IResult<T> result;
            lock (World.Lock)
            {
                try
                {
                    // In this stub, every call loads and saves a local world file under World.Lock
                    // and returns an already completed Task; the InstagramApiSharp client instead
                    // sends HTTP requests to Instagram and completes asynchronously.
                    var world = World.Load();
                    var viewer = SignedIn == null ? null : world.Account(SignedIn.Value);
                    if (needsUser && viewer == null)
                        result = Result<T>.Fail("Login required", failValue);
                    else
                    {
                        result = body(world, viewer);
                        world.Save();
                    }
                }
                catch (Exception e)
                {
                    result = Result<T>.Fail(e.Message, failValue);
                }
            }
            return Task.FromResult(result);
        }

        private void SignIn(World world, Account account)
        {
            SignedIn = account.Pk;
            Pending = null;
            User.LoggedInUser = world.User(null, account);
        }

        private Account PendingAccount(World world, string kind) =>
            Pending == kind ? world.Account(PendingPk) : null;

        #region Sign-in

        public Task<IResult<InstaLoginResult>> LoginAsync(bool isNewLogin) =>
            Call("LoginAsync", false, (world, viewer) =>
            {
                // This stub checks the user name and password against the accounts in the world
                // file, while the library sends them to Instagram's login endpoint.
                var account = world.Account(User.UserName);
                Pending = null;
                if (account == null)
                    return Result<InstaLoginResult>.Fail("No such user", InstaLoginResult.InvalidUser);
                if (account.Password != User.Password)
                    return Result<InstaLoginResult>.Fail("Wrong password", InstaLoginResult.BadPassword);
                PendingPk = account.Pk;
                if (account.Challenge)
                {
                    Pending = "challenge";
                    return Result<InstaLoginResult>.Fail("Challenge required", InstaLoginResult.ChallengeRequired);
                }
                if (account.TwoFactor)
                {
                    Pending = "two-factor";
                    world.SendCode(account, "sms", account.Phone);
                    return Result<InstaLoginResult>.Fail("Two-factor code required", InstaLoginResult.TwoFactorRequired);
                }
                SignIn(world, account);
                return Result<InstaLoginResult>.Ok(InstaLoginResult.Success);
            }, InstaLoginResult.Exception);

        public Task<IResult<InstaChallengeMethod>> GetChallengeRequireVerifyMethodAsync() =>
            Call("GetChallengeRequireVerifyMethodAsync", false, (world, viewer) =>
            {
                var account = PendingAccount(world, "challenge");
                if (account == null)
                    return Result<InstaChallengeMethod>.Fail("No challenge is pending");
                bool none = string.IsNullOrEmpty(account.Email) && string.IsNullOrEmpty(account.Phone);
                return Result<InstaChallengeMethod>.Ok(new InstaChallengeMethod
                {
                    StepData = none ? null : new InstaChallengeContacts { Email = account.Email, PhoneNumber = account.Phone },
                    SubmitPhoneRequired = none
                });
            });

        public Task<IResult<bool>> SubmitPhoneNumberForChallengeRequireAsync(string phoneNumber, bool replayChallenge) =>
            Call("SubmitPhoneNumberForChallengeRequireAsync", false, (world, viewer) =>
            {
                var account = PendingAccount(world, "challenge");
                if (account == null)
                    return Result<bool>.Fail("No challenge is pending");
                if (string.IsNullOrEmpty(phoneNumber))
                    return Result<bool>.Fail("No phone number");
                account.Phone = phoneNumber;
                world.SendCode(account, "sms", phoneNumber);
                return Result<bool>.Ok(true);
            });

        public Task<IResult<bool>> RequestVerifyCodeToEmailForChallengeRequireAsync(bool replayChallenge) =>
            RequestCode("RequestVerifyCodeToEmailForChallengeRequireAsync", "email");

        public Task<IResult<bool>> RequestVerifyCodeToSMSForChallengeRequireAsync(bool replayChallenge) =>
            RequestCode("RequestVerifyCodeToSMSForChallengeRequireAsync", "sms");

        private Task<IResult<bool>> RequestCode(string name, string via) =>
            Call(name, false, (world, viewer) =>
            {
                var account = PendingAccount(world, "challenge");
                if (account == null)
                    return Result<bool>.Fail("No challenge is pending");
                var to = via == "email" ? account.Email : account.Phone;
                if (string.IsNullOrEmpty(to))
                    return Result<bool>.Fail("The account has no " + (via == "email" ? "e-mail address" : "phone number"));
                world.SendCode(account, via, to);
                return Result<bool>.Ok(true);
            });

        public Task<IResult<InstaLoginResult>> VerifyCodeForChallengeRequireAsync(string code) =>
            Call("VerifyCodeForChallengeRequireAsync", false, (world, viewer) =>
            {
                var account = PendingAccount(world, "challenge");
                if (account == null)
                    return Result<InstaLoginResult>.Fail("No challenge is pending", InstaLoginResult.Exception);
                if (code != world.LastCode(account))
                    return Result<InstaLoginResult>.Fail("Wrong code", InstaLoginResult.ChallengeRequired);
                account.Challenge = false;
                SignIn(world, account);
                return Result<InstaLoginResult>.Ok(InstaLoginResult.Success);
            }, InstaLoginResult.Exception);

        public Task<IResult<InstaLoginTwoFactorResult>> TwoFactorLoginAsync(string code) =>
            Call("TwoFactorLoginAsync", false, (world, viewer) =>
            {
                var account = PendingAccount(world, "two-factor");
                if (account == null)
                    return Result<InstaLoginTwoFactorResult>.Fail("No two-factor sign-in is pending", InstaLoginTwoFactorResult.Exception);
                if (code != world.LastCode(account))
                    return Result<InstaLoginTwoFactorResult>.Fail("Wrong code", InstaLoginTwoFactorResult.InvalidCode);
                SignIn(world, account);
                return Result<InstaLoginTwoFactorResult>.Ok(InstaLoginTwoFactorResult.Success);
            }, InstaLoginTwoFactorResult.Exception);

        public Task<IResult<bool>> LogoutAsync() =>
            Call("LogoutAsync", true, (world, viewer) =>
            {
                SignedIn = null;
                User.LoggedInUser = null;
                return Result<bool>.Ok(true);
            });

        public Task<IResult<InstaUser>> GetCurrentUserAsync() =>
            Call("GetCurrentUserAsync", true, (world, viewer) => Result<InstaUser>.Ok(world.User(null, viewer)));

        public UserSessionData GetLoggedUser() => User;

        #endregion

        #region Session state and delay

        public void SetRequestDelay(IRequestDelay delay)
        {
            Delay = delay;
        }

        /// <summary>
        /// The state is {"userName": ..., "pk": ...}, or {} when no one is signed in.
        /// </summary>
        public Stream GetStateDataAsStream()
        {
            // This stub saves only the user name and pk; the library's state data also carries the
            // device, cookies and the rest of the session.
            var state = new JObject();
            if (SignedIn != null)
            {
                state["userName"] = User.LoggedInUser?.UserName;
                state["pk"] = SignedIn.Value;
            }
            return new MemoryStream(Encoding.UTF8.GetBytes(state.ToString()));
        }

        /// <summary>
        /// Signs in the state's account when the world file still has it; otherwise signs out.
        /// </summary>
        public void LoadStateDataFromStream(Stream stream)
        {
            JObject state;
            using (var reader = new StreamReader(stream))
                state = JObject.Parse(reader.ReadToEnd());
            // This stub signs the account back in only if it still exists in the world file, while
            // the library restores the saved session without asking Instagram.
            SignedIn = null;
            User.LoggedInUser = null;
            var pk = (long?)state["pk"];
            if (pk == null)
                return;
            lock (World.Lock)
            {
                var world = World.Load();
                var account = world.Account(pk.Value);
                if (account != null)
                    SignIn(world, account);
            }
        }

        #endregion
    }
}

namespace InstagramApiSharp.API.Builder
{
    public class InstaApiBuilder
    {
        private UserSessionData User;
        private DebugLogger Logger;
        private IRequestDelay Delay;

        public static InstaApiBuilder CreateBuilder() => new InstaApiBuilder();

        public InstaApiBuilder SetUser(UserSessionData user)
        {
            User = user;
            return this;
        }

        public InstaApiBuilder UseLogger(DebugLogger logger)
        {
            Logger = logger;
            return this;
        }

        public InstaApiBuilder SetRequestDelay(IRequestDelay delay)
        {
            Delay = delay;
            return this;
        }

        public IInstaApi Build() => new StandInApi(User, Logger, Delay);
    }
}

namespace InstagramApiSharp.API.Processors
{
    public class UserProcessor
    {
        private readonly StandInApi Api;
        internal UserProcessor(StandInApi api) { Api = api; }

        public Task<IResult<InstaUserInfo>> GetUserInfoByIdAsync(long userId) =>
            Api.Call("GetUserInfoByIdAsync", true, (world, viewer) =>
            {
                var user = world.Account(userId);
                if (user == null)
                    return Result<InstaUserInfo>.Fail("No such user");
                return Result<InstaUserInfo>.Ok(new InstaUserInfo
                {
                    Pk = user.Pk,
                    Username = user.Username,
                    FullName = user.FullName,
                    ProfilePicUrl = user.Picture,
                    FollowerCount = world.Followers(user.Pk).Count(),
                    FollowingCount = world.FollowingOf(user).Count()
                });
            });

        public Task<IResult<InstaUserList>> GetCurrentUserFollowersAsync(PaginationParameters parameters) =>
            Api.Call("GetCurrentUserFollowersAsync", true, (world, viewer) => Users(world, viewer, viewer, world.Followers(viewer.Pk), parameters));

        public Task<IResult<InstaUserList>> GetUserFollowersAsync(string username, PaginationParameters parameters) =>
            Api.Call("GetUserFollowersAsync", true, (world, viewer) =>
            {
                var user = world.Account(username);
                return Users(world, viewer, user, user == null ? null : world.Followers(user.Pk), parameters);
            });

        public Task<IResult<InstaUserList>> GetUserFollowingByIdAsync(long userId, PaginationParameters parameters) =>
            Api.Call("GetUserFollowingByIdAsync", true, (world, viewer) =>
            {
                var user = world.Account(userId);
                return Users(world, viewer, user, user == null ? null : world.FollowingOf(user), parameters);
            });

        private static IResult<InstaUserList> Users(World world, Account viewer, Account owner, IEnumerable<Account> users, PaginationParameters parameters)
        {
            if (owner == null)
                return Result<InstaUserList>.Fail("No such user");
            if (!World.CanSee(viewer, owner))
                return Result<InstaUserList>.Fail("The account is private");
            string next;
            var list = new InstaUserList();
            list.AddRange(World.Page(users, parameters, out next).Select(u => world.User(viewer, u)));
            list.NextMaxId = next;
            return Result<InstaUserList>.Ok(list);
        }

        public Task<IResult<InstaMediaList>> GetUserMediaAsync(string username, PaginationParameters parameters) =>
            Api.Call("GetUserMediaAsync", true, (world, viewer) => UserMedia(world, viewer, world.Account(username), parameters));

        public Task<IResult<InstaMediaList>> GetUserMediaByIdAsync(long userId, PaginationParameters parameters) =>
            Api.Call("GetUserMediaByIdAsync", true, (world, viewer) => UserMedia(world, viewer, world.Account(userId), parameters));

        private static IResult<InstaMediaList> UserMedia(World world, Account viewer, Account owner, PaginationParameters parameters)
        {
            if (owner == null)
                return Result<InstaMediaList>.Fail("No such user");
            if (!World.CanSee(viewer, owner))
                return Result<InstaMediaList>.Fail("The account is private");
            var media = world.Media.Where(m => m.Owner == owner.Pk).OrderByDescending(m => m.TakenAt).ThenByDescending(m => m.Pk);
            string next;
            var list = new InstaMediaList();
            list.AddRange(World.Page(media, parameters, out next).Select(m => world.ToMedia(viewer, m)));
            list.NextMaxId = next;
            return Result<InstaMediaList>.Ok(list);
        }

        public Task<IResult<InstaFriendship>> GetFriendshipStatusAsync(long userId) =>
            Api.Call("GetFriendshipStatusAsync", true, (world, viewer) =>
            {
                var user = world.Account(userId);
                return user == null ? Result<InstaFriendship>.Fail("No such user") : Result<InstaFriendship>.Ok(world.Friendship(viewer, user));
            });

        /// <summary>
        /// Ids with no account are left out.
        /// </summary>
        public Task<IResult<List<InstaFriendship>>> GetFriendshipStatusesAsync(long[] userIds) =>
            Api.Call("GetFriendshipStatusesAsync", true, (world, viewer) => Result<List<InstaFriendship>>.Ok(
                userIds.Select(id => world.Account(id)).Where(u => u != null).Select(u => world.Friendship(viewer, u)).ToList()));

        public Task<IResult<InstaFriendship>> FollowUserAsync(long userId) =>
            Api.Call("FollowUserAsync", true, (world, viewer) =>
            {
                var user = world.Account(userId);
                if (user == null || user == viewer)
                    return Result<InstaFriendship>.Fail(user == null ? "No such user" : "Cannot follow oneself");
                // In this stub the follow takes effect at once, even for a private account, where
                // Instagram would leave a pending follow request.
                if (!World.Follows(viewer, userId))
                    viewer.Following.Add(new Follow { Pk = userId, At = World.Now });
                return Result<InstaFriendship>.Ok(world.Friendship(viewer, user));
            });

        public Task<IResult<InstaFriendship>> UnFollowUserAsync(long userId) =>
            Api.Call("UnFollowUserAsync", true, (world, viewer) =>
            {
                var user = world.Account(userId);
                if (user == null)
                    return Result<InstaFriendship>.Fail("No such user");
                viewer.Following.RemoveAll(f => f.Pk == userId);
                return Result<InstaFriendship>.Ok(world.Friendship(viewer, user));
            });
    }

    public class MediaProcessor
    {
        private readonly StandInApi Api;
        internal MediaProcessor(StandInApi api) { Api = api; }

        /// <summary>
        /// Finds a media the viewer may see, or gives the failure message.
        /// </summary>
        internal static Media Visible(World world, Account viewer, string mediaId, out string error)
        {
            var media = world.FindMedia(mediaId);
            error = media == null ? "No such media: " + mediaId
                : !World.CanSee(viewer, world.Account(media.Owner)) ? "The account is private" : null;
            return error == null ? media : null;
        }

        /// <summary>
        /// Takes a post link, https://www.instagram.com/p/CODE/, and gives "pk_ownerpk".
        /// </summary>
        public Task<IResult<string>> GetMediaIdFromUrlAsync(Uri uri) =>
            Api.Call("GetMediaIdFromUrlAsync", true, (world, viewer) =>
            {
                var parts = uri.AbsolutePath.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
                if (!uri.Host.EndsWith("instagram.com") || parts.Length != 2 || parts[0] != "p")
                    return Result<string>.Fail("Not a post link: " + uri);
                string error;
                var media = Visible(world, viewer, World.FromCode(parts[1]).ToString(), out error);
                return media == null ? Result<string>.Fail(error) : Result<string>.Ok(media.Pk + "_" + media.Owner);
            });

        public Task<IResult<InstaUserList>> GetMediaLikersAsync(string mediaId) =>
            Api.Call("GetMediaLikersAsync", true, (world, viewer) =>
            {
                string error;
                var media = Visible(world, viewer, mediaId, out error);
                if (media == null)
                    return Result<InstaUserList>.Fail(error);
                var list = new InstaUserList();
                list.AddRange(media.Likers.AsEnumerable().Reverse().Select(pk => world.Account(pk)).Where(a => a != null).Select(a => world.User(viewer, a)));
                return Result<InstaUserList>.Ok(list);
            });

        public Task<IResult<bool>> LikeMediaAsync(string mediaId) => Mark("LikeMediaAsync", mediaId, m => m.Likers);

        public Task<IResult<bool>> SaveMediaAsync(string mediaId) => Mark("SaveMediaAsync", mediaId, m => m.Savers);

        private Task<IResult<bool>> Mark(string name, string mediaId, Func<Media, List<long>> list) =>
            Api.Call(name, true, (world, viewer) =>
            {
                string error;
                var media = Visible(world, viewer, mediaId, out error);
                if (media == null)
                    return Result<bool>.Fail(error);
                if (!list(media).Contains(viewer.Pk))
                    list(media).Add(viewer.Pk);
                return Result<bool>.Ok(true);
            });

        public Task<IResult<InstaMedia>> UploadPhotoAsync(InstaImageUpload image, string caption) =>
            Upload("UploadPhotoAsync", InstaMediaType.Image, caption, image?.Uri);

        public Task<IResult<InstaMedia>> UploadVideoAsync(InstaVideoUpload video, string caption) =>
            Upload("UploadVideoAsync", InstaMediaType.Video, caption, video?.Video?.Uri, video?.VideoThumbnail?.Uri);

        public Task<IResult<InstaMedia>> UploadAlbumAsync(InstaAlbumUpload[] album, string caption) =>
            Upload("UploadAlbumAsync", InstaMediaType.Carousel, caption, (album ?? new InstaAlbumUpload[0]).SelectMany(item =>
                item.VideoToUpload != null ? new[] { item.VideoToUpload.Video?.Uri, item.VideoToUpload.VideoThumbnail?.Uri }
                : new[] { item.ImageToUpload?.Uri }).ToArray());

        /// <summary>
        /// Adds a media of the signed-in account once every file given exists.
        /// </summary>
        private Task<IResult<InstaMedia>> Upload(string name, InstaMediaType type, string caption, params string[] files) =>
            Api.Call(name, true, (world, viewer) =>
            {
                if (files.Length == 0)
                    return Result<InstaMedia>.Fail("Nothing to upload");
                // This stub only checks that each file exists locally and records its path; the
                // library uploads the file contents to Instagram.
                foreach (var file in files)
                    if (string.IsNullOrEmpty(file) || !File.Exists(file))
                        return Result<InstaMedia>.Fail("File not found: " + file);
                var media = new Media
                {
                    Pk = world.Media.Select(m => m.Pk).DefaultIfEmpty(1000).Max() + 1,
                    Owner = viewer.Pk,
                    Type = (int)type,
                    TakenAt = World.Now,
                    Caption = caption ?? "",
                    Files = files.ToList()
                };
                world.Media.Add(media);
                return Result<InstaMedia>.Ok(world.ToMedia(viewer, media));
            });

        public Task<IResult<bool>> DeleteMediaAsync(string mediaId, InstaMediaType mediaType) =>
            Api.Call("DeleteMediaAsync", true, (world, viewer) =>
            {
                var media = world.FindMedia(mediaId);
                if (media == null)
                    return Result<bool>.Fail("No such media: " + mediaId);
                if (media.Owner != viewer.Pk)
                    return Result<bool>.Fail("Not the signed-in account's media");
                if (media.Type != (int)mediaType)
                    return Result<bool>.Fail("The media is not of type " + mediaType);
                world.Media.Remove(media);
                return Result<bool>.Ok(true);
            });
    }

    public class HashtagProcessor
    {
        private readonly StandInApi Api;
        internal HashtagProcessor(StandInApi api) { Api = api; }

        /// <summary>
        /// The media whose caption holds #tag, from accounts the viewer may see, newest first.
        /// </summary>
        public Task<IResult<InstaTagFeed>> GetRecentHashtagMediaListAsync(string tagname, PaginationParameters parameters) =>
            Api.Call("GetRecentHashtagMediaListAsync", true, (world, viewer) =>
            {
                var tag = "#" + (tagname ?? "").TrimStart('#');
                var media = world.Media
                    .Where(m => m.Caption.Split(' ', '\n', '\r', '\t').Contains(tag, StringComparer.OrdinalIgnoreCase))
                    .Where(m => World.CanSee(viewer, world.Account(m.Owner)))
                    .OrderByDescending(m => m.TakenAt).ThenByDescending(m => m.Pk);
                string next;
                var feed = new InstaTagFeed();
                feed.Medias.AddRange(World.Page(media, parameters, out next).Select(m => world.ToMedia(viewer, m)));
                feed.NextMaxId = next;
                return Result<InstaTagFeed>.Ok(feed);
            });
    }

    public class CommentProcessor
    {
        private readonly StandInApi Api;
        internal CommentProcessor(StandInApi api) { Api = api; }

        public Task<IResult<InstaCommentList>> GetMediaCommentsAsync(string mediaId, PaginationParameters parameters) =>
            Api.Call("GetMediaCommentsAsync", true, (world, viewer) =>
            {
                string error;
                var media = MediaProcessor.Visible(world, viewer, mediaId, out error);
                if (media == null)
                    return Result<InstaCommentList>.Fail(error);
                string next;
                var list = new InstaCommentList();
                var comments = media.Comments.AsEnumerable().Reverse().OrderByDescending(c => c.At);
                list.Comments.AddRange(World.Page(comments, parameters, out next).Select(c => world.ToComment(viewer, c)));
                list.NextMaxId = next;
                return Result<InstaCommentList>.Ok(list);
            });

        public Task<IResult<InstaComment>> CommentMediaAsync(string mediaId, string text) =>
            Api.Call("CommentMediaAsync", true, (world, viewer) =>
            {
                string error;
                var media = MediaProcessor.Visible(world, viewer, mediaId, out error);
                if (media == null || string.IsNullOrEmpty(text))
                    return Result<InstaComment>.Fail(error ?? "Empty comment");
                var comment = new Comment
                {
                    Pk = world.Media.SelectMany(m => m.Comments).Select(c => c.Pk).DefaultIfEmpty(5000).Max() + 1,
                    User = viewer.Pk,
                    Text = text,
                    At = World.Now
                };
                media.Comments.Add(comment);
                return Result<InstaComment>.Ok(world.ToComment(viewer, comment));
            });

        public Task<IResult<bool>> LikeCommentAsync(string commentId) =>
            Api.Call("LikeCommentAsync", true, (world, viewer) =>
            {
                long pk;
                long.TryParse(commentId, out pk);
                var media = world.Media.FirstOrDefault(m => m.Comments.Any(c => c.Pk == pk));
                if (media == null || !World.CanSee(viewer, world.Account(media.Owner)))
                    return Result<bool>.Fail(media == null ? "No such comment: " + commentId : "The account is private");
                var comment = media.Comments.First(c => c.Pk == pk);
                if (!comment.Likers.Contains(viewer.Pk))
                    comment.Likers.Add(viewer.Pk);
                return Result<bool>.Ok(true);
            });
    }

    public class MessagingProcessor
    {
        private readonly StandInApi Api;
        internal MessagingProcessor(StandInApi api) { Api = api; }

        /// <summary>
        /// Recipients are user ids separated by commas. The stand-in keeps no threads, so
        /// threadIds is not read.
        /// </summary>
        public Task<IResult<bool>> SendDirectTextAsync(string recipients, string threadIds, string text) =>
            Api.Call("SendDirectTextAsync", true, (world, viewer) =>
            {
                var ids = (recipients ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                if (ids.Length == 0 || string.IsNullOrEmpty(text))
                    return Result<bool>.Fail(ids.Length == 0 ? "No recipients" : "Empty message");
                var pks = new List<long>();
                foreach (var id in ids)
                {
                    long pk;
                    if (!long.TryParse(id.Trim(), out pk) || world.Account(pk) == null)
                        return Result<bool>.Fail("No such user: " + id);
                    pks.Add(pk);
                }
                foreach (var pk in pks)
                    world.Directs.Add(new Direct { From = viewer.Pk, To = pk, Text = text, At = World.Now });
                return Result<bool>.Ok(true);
            });
    }

    public class StoryProcessor
    {
        private readonly StandInApi Api;
        internal StoryProcessor(StandInApi api) { Api = api; }

        /// <summary>
        /// The user's stories that have not expired yet, oldest first.
        /// </summary>
        public Task<IResult<InstaStory>> GetUserStoryAsync(long userId) =>
            Api.Call("GetUserStoryAsync", true, (world, viewer) =>
            {
                var user = world.Account(userId);
                if (user == null || !World.CanSee(viewer, user))
                    return Result<InstaStory>.Fail(user == null ? "No such user" : "The account is private");
                var story = new InstaStory();
                story.Items.AddRange(world.Stories.Where(s => s.Owner == userId && s.ExpiringAt > World.Now).Select(s => new InstaStoryItem
                {
                    ImageList = s.Images.Select(u => new InstaImage { Uri = u }).ToList(),
                    VideoList = s.Videos.Select(u => new InstaVideo { Uri = u }).ToList(),
                    ExpiringAt = DateTimeOffset.FromUnixTimeSeconds(s.ExpiringAt).UtcDateTime
                }));
                return Result<InstaStory>.Ok(story);
            });

        /// <summary>
        /// This stub repeats GetUserStoryAsync and returns the same InstaStory, while the library
        /// makes a separate request for the user's story feed.
        /// </summary>
        public Task<IResult<InstaStory>> GetUserStoryFeedAsync(long userId) => GetUserStoryAsync(userId);
    }
}
