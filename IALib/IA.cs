/*
 * Wraps one account's InstagramApiSharp client behind simpler results. Each public method checks
 * that the client exists, calls one library processor, writes any failure through LOG.AppendLog,
 * and copies only the fields it needs into plain models or a ResultData that carries the library
 * message. Sign-in must run in order: Initialize sets the session folder once, then Username and
 * Password are assigned, then InitInstaApi builds the client and reloads any saved session. Only
 * if that leaves the user unauthenticated does the caller go on to Login and then to the challenge
 * or two-step methods. Every successful sign-in refreshes AccountInfo and writes a session file
 * named after the lowercased Username, and a successful Logout deletes it. Listing methods fetch a
 * single page and return the next cursor for the caller to pass back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Linq.Expressions;
using InstagramApiSharp;
using InstagramApiSharp.API;
using InstagramApiSharp.API.Builder;
using InstagramApiSharp.Classes;
using InstagramApiSharp.Classes.Models;
using InstagramApiSharp.Helpers;
using InstagramApiSharp.Classes.SessionHandlers;
using InstagramApiSharp.Converters.Json;
using InstagramApiSharp.Logger;
using InstagramApiSharp.API.Processors;
using System.Runtime.InteropServices;
using Newtonsoft.Json.Linq;
using System.Security.Policy;
using System.Threading.Tasks;
using MLib;
using ILib;
using ULib;

namespace IALib
{
    /// <summary>
    /// Holds one account. The credentials, the built client and the default delay belong to each
    /// instance, while the session folder is static and shared by every instance.
    /// </summary>
    public class IA
    {
        /// <summary>
        /// Read when InitInstaApi builds the client and whenever a session file name is formed.
        /// UpdateAccountInfo overwrites it with the name the server reports, so after sign-in the
        /// session file name follows that value.
        /// </summary>
        public string Username = "";
        /// <summary>
        /// Copied into the client by InitInstaApi and into AccountInfo.Password by
        /// UpdateAccountInfo. Changing it after the client is built has no effect on that client.
        /// </summary>
        public string Password = "";

        /// <summary>
        /// Filled by UpdateAccountInfo after each successful sign-in and refreshed field by field
        /// by UpdateCurrentUser. It keeps its defaults until one of those runs.
        /// </summary>
        public AccountModel AccountInfo = new AccountModel();

        //
        /// <summary>
        /// Constructor
        /// </summary>
        public IA() { }

        ////////////////////////////////
        // Fields
        ////////////////////////////////
        private static string SessionDir = "sessions";
        /// <summary>
        /// Null until InitInstaApi runs. Most public methods test for null and return false, null
        /// or a failure result instead of calling it.
        /// </summary>
        private IInstaApi InstaApi;
        /// <summary>
        /// The default delay range set by InitInstaApi. The upload methods swap in a wider range
        /// for their own request and put this one back afterwards.
        /// </summary>
        private IRequestDelay Delay;

        //
        /// <summary>
        /// Initialize
        /// </summary>
        public static void Initialize(
            string dataDir
            )
        {
            // The field is static, so this folder applies to every instance. Call this before any
            // instance loads or saves a session; otherwise the relative "sessions" path is used.
            SessionDir = Path.Combine(dataDir, "sessions");
            // SaveSession opens its file with File.Create, which needs this folder to exist.
            // CreateDirectory does nothing when the folder is already there.
            Directory.CreateDirectory(SessionDir);
        }

        //
        /// <summary>
        /// Initialize InstaAPI
         /// </summary>
        public bool InitInstaApi()
        {
            // The credentials are read from the fields at this moment, so Username and Password
            // must be set before this call.
            UserSessionData User = new UserSessionData
            {
                UserName = this.Username,
                Password = this.Password
            };
            // Allows a pause of 0 to 1 seconds between requests. The range is kept in Delay so
            // that the uploads can restore it.
            Delay = RequestDelay.FromSeconds(0, 1);
            // Logs every request at all levels through the library's debug logger.
            InstaApi = InstaApiBuilder.CreateBuilder()
                .SetUser(User)
                .UseLogger(new DebugLogger(InstagramApiSharp.Logger.LogLevel.All))
                .SetRequestDelay(Delay)
                .Build();
            // Must come after Build because it feeds the saved state into this client. A missing
            // or unreadable file leaves the client unauthenticated and is only logged.
            LoadSession();

            // True when the saved session restored a signed-in state, so the caller can skip Login
            // entirely.
            if (InstaApi.IsUserAuthenticated)
            {
                UpdateAccountInfo();
                return true;
            }
            // False here means the caller still has to call Login.
            return false; // Yet Login
        }

        /// <summary>
        /// Needs a client from InitInstaApi. It returns the library's InstaLoginResult as an int,
        /// so the caller can branch to the challenge methods or to TwoFactorLogin when sign-in
        /// stops at one of those steps.
        /// </summary>
        public async Task<int> Login()
        {
            var logInResult = await InstaApi.LoginAsync(true);
            if (logInResult.Succeeded)
            {
                // UpdateAccountInfo runs first because it also replaces Username with the server's
                // name, and SaveSession builds the file name from Username.
                UpdateAccountInfo();
                SaveSession();
            }

            // The cast happens on both paths, so a failed login also comes back as a result code
            // rather than as an exception.
            return (int)logInResult.Value;
        }

        //
        /// <summary>
        /// Get method for request verify code
        /// </summary>
        /// <returns></returns>
        public async Task<ResultData<InstaChallengeStepData>> GetChallengeRequireVerifyMethod()
        {
            // Every challenge method needs a client from InitInstaApi and a Login that stopped at
            // a challenge. Without a client, each one returns at once without making a request.
            if (InstaApi == null)
                return new ResultData<InstaChallengeStepData>() { Result = null, Error = "InstaApi is null" };

            // Asks which channels, email or phone, the pending challenge offers for sending a
            // code.
            var challengeResult = await InstaApi.GetChallengeRequireVerifyMethodAsync();
            if (!challengeResult.Succeeded)
            {
                LOG.AppendLog(string.Format("GetChallengeRequireVerifyMethod() - {0}", challengeResult.Info.Message));
                return new ResultData<InstaChallengeStepData> { Result = null, Error = challengeResult.Info.Message };
            }

            // StepData can be absent, and then Email and PhoneNumber are null. In that case only
            // SubmitPhoneRequired tells the caller to call SubmitPhoneNumberForChallengeRequire
            // first. Error carries the library message even on success.
            return new ResultData<InstaChallengeStepData>()
            {
                Result = new InstaChallengeStepData()
                {
                    Email = challengeResult.Value.StepData == null ? null : challengeResult.Value.StepData.Email,
                    PhoneNumber = challengeResult.Value.StepData == null ? null : challengeResult.Value.StepData.PhoneNumber,
                    SubmitPhoneRequired = challengeResult.Value.SubmitPhoneRequired
                },
                Error = challengeResult.Info.Message
            };
        }

        //
        /// <summary>
        /// Request to submit phone number  for the code
        /// </summary>
        /// <param name="phone"></param>
        /// <returns></returns>
        public async Task<ResultData<bool>> SubmitPhoneNumberForChallengeRequire(string phone)
        {
            if (InstaApi == null)
                return new ResultData<bool>() { Result = false, Error = "InstaApi is null" };

            // The phone string is passed to the library unchanged, so any formatting it needs must
            // already be applied by the caller.
            var challengeResult = await InstaApi.SubmitPhoneNumberForChallengeRequireAsync(phone, false);
            if (!challengeResult.Succeeded)
            {
                LOG.AppendLog(string.Format("SubmitPhoneNumberForChallengeRequire() - {0}", challengeResult.Info.Message));
                return new ResultData<bool> { Result = false, Error = challengeResult.Info.Message };
            }

            // Result is true only when the library reports success, and the message is returned on
            // both paths.
            return new ResultData<bool>() { Result = true, Error = challengeResult.Info.Message };
        }

        //
        /// <summary>
        /// Request to send a code to the email
        /// </summary>
        /// <param name="replayChallenge"></param>
        /// <returns></returns>
        public async Task<ResultData<bool>> RequestVerifyCodeToEmailForChallengeRequire(bool replayChallenge = false)
        {
            if (InstaApi == null)
                return new ResultData<bool>() { Result = false, Error = "InstaApi is null" };

            // replayChallenge is passed through unchanged. The default of false is used when the
            // caller gives no value.
            var challengeResult = await InstaApi.RequestVerifyCodeToEmailForChallengeRequireAsync(replayChallenge);
            if (!challengeResult.Succeeded)
            {
                LOG.AppendLog(string.Format("RequestVerifyCodeToEmailForChallengeRequire() - {0}", challengeResult.Info.Message));
                return new ResultData<bool>() { Result = false, Error = challengeResult.Info.Message };
            }

            // After this succeeds, the code that arrives by email is handed to
            // VerifyCodeForChallengeRequire.
            return new ResultData<bool> { Result = true, Error = challengeResult.Info.Message };
        }

        //
        /// <summary>
        /// Request to send a code to the Phone
        /// </summary>
        /// <param name="replayChallenge"></param>
        /// <returns></returns>
        public async Task<ResultData<bool>> RequestVerifyCodeToSMSForChallengeRequire(bool replayChallenge = false)
        {
            if (InstaApi == null)
                return new ResultData<bool>() { Result = false, Error = "InstaApi is null" };

            // Follows the same flow as the email request, but the code is sent by SMS.
            var challengeResult = await InstaApi.RequestVerifyCodeToSMSForChallengeRequireAsync(replayChallenge);
            if (!challengeResult.Succeeded)
            {
                LOG.AppendLog(string.Format("RequestVerifyCodeToSMSForChallengeRequire() - {0}", challengeResult.Info.Message));
                return new ResultData<bool>() { Result = false, Error = challengeResult.Info.Message };
            }

            return new ResultData<bool> { Result = true, Error = challengeResult.Info.Message };
        }

        //
        /// <summary>
        /// Request to input the verify code
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        public async Task<ResultData<int>> VerifyCodeForChallengeRequire(string code)
        {
            // Without a client the result is InstaLoginResult.Exception cast to int, so callers
            // read the same set of codes that Login returns.
            if (InstaApi == null)
                return new ResultData<int>() { Result = (int)InstaLoginResult.Exception, Error = "InstaApi is null" };

            var challengeResult = await InstaApi.VerifyCodeForChallengeRequireAsync(code);
            // A failed verification is only logged. The account stays unchanged, and the caller
            // can retry with another code.
            if (!challengeResult.Succeeded)
            {
                LOG.AppendLog(string.Format("VerifyCodeForChallengeRequire() - {0}", challengeResult.Info.Message));
            }
            else
            {
                // A verified challenge completes sign-in, so the account is refreshed and the
                // session saved in the same order Login uses.
                UpdateAccountInfo();
                SaveSession();
            }
            // The value is cast on both paths, so the caller gets the library's result code
            // whether or not verification succeeded.
            return new ResultData<int>() { Result = (int)challengeResult.Value, Error = challengeResult.Info.Message };
        }

        //
        /// <summary>
        /// Request to login by two factor authentication
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        public async Task<ResultData<int>> TwoFactorLogin(string code)
        {
            // The codes here come from InstaLoginTwoFactorResult, a different enum from the one
            // Login uses, so callers must read this int against that enum.
            if (InstaApi == null)
                return new ResultData<int>() { Result = (int)InstaLoginTwoFactorResult.Exception, Error = "InstaApi is null" };

            var twoFactorResult = await InstaApi.TwoFactorLoginAsync(code);
            if (!twoFactorResult.Succeeded)
            {
                LOG.AppendLog(string.Format("TwoFactorLogin() - {0}", twoFactorResult.Info.Message));
            }
            else
            {
                // A two-step sign-in that succeeds refreshes AccountInfo before saving, so the
                // session file is named after the server's username.
                UpdateAccountInfo();
                SaveSession();
            }
            return new ResultData<int>() { Result = (int)twoFactorResult.Value, Error = twoFactorResult.Info.Message };
        }

        //
        /// <summary>
        /// Request to logout
        /// </summary>
        /// <returns></returns>
        public async Task<ResultData<bool>> Logout()
        {
            if (InstaApi == null)
                return new ResultData<bool>() { Result = false, Error = "InstaApi is null" };

            // The client's own signed-in state is ended by the library call. The local session
            // file is handled separately below.
            var result = await InstaApi.LogoutAsync();
            if (result.Succeeded)
            {
                // The file is deleted only when logout succeeds. A failed logout leaves the saved
                // session on disk, and the next InitInstaApi will reload it.
                DeleteSession();
            }

            // Result is the library's own boolean value, not just the success flag.
            return new ResultData<bool>() { Result = result.Value, Error = result.Info.Message };
        }

        //
        /// <summary>
        /// Update current user info
        /// </summary>
        /// <returns>
        /// false - current user info is not updated
        /// true  - current user info is updated
        /// </returns>
        public async Task<ResultData<bool>> UpdateCurrentUser()
        {
            if (InstaApi == null)
                return new ResultData<bool> { Result = false, Error = "InstaApi is null" };

            // GetLoggedUser returns the user the client holds. Without a sign-in, LoggedInUser is
            // null and the method returns before making any request.
            var user = InstaApi.GetLoggedUser();
            if (user.LoggedInUser == null)
                return new ResultData<bool> { Result = false, Error = "LoggedInUser is null" };

            // Fetches fresh profile data by the signed-in user's numeric key, including follower
            // and following counts that sign-in alone does not give.
            var result = await InstaApi.UserProcessor.GetUserInfoByIdAsync(user.LoggedInUser.Pk);
            if (!result.Succeeded)
            {
                LOG.AppendLog(string.Format("UpdateCurrentUser() - {0}", result.Info.Message));
                return new ResultData<bool> { Result = false, Error = result.Info.Message };
            }

            // Stays false unless at least one field below differs from the stored value.
            bool bUpdated = false;

            // Each field is written only when it differs, and every write sets bUpdated. For
            // example, if only the follower count moved from 120 to 121, that one field is written
            // and true is returned.
            if (AccountInfo.Pk != result.Value.Pk) { AccountInfo.Pk = result.Value.Pk; bUpdated = true; }
            if (AccountInfo.Username != result.Value.Username) { AccountInfo.Username = result.Value.Username; bUpdated = true; }
            if (AccountInfo.FullName != result.Value.FullName) { AccountInfo.FullName = result.Value.FullName; bUpdated = true; }
            if (AccountInfo.ProfilePicture != result.Value.ProfilePicUrl) { AccountInfo.ProfilePicture = result.Value.ProfilePicUrl; bUpdated = true; }
            if (AccountInfo.FollowersCount != result.Value.FollowerCount) { AccountInfo.FollowersCount = result.Value.FollowerCount; bUpdated = true; }
            if (AccountInfo.FollowingCount != result.Value.FollowingCount) { AccountInfo.FollowingCount = result.Value.FollowingCount; bUpdated = true; }

            // A successful request that changed nothing returns false, so false alone does not
            // mean the request failed; check Error as well.
            return new ResultData<bool>() { Result = bUpdated, Error = result.Info.Message };
        }

        //
        /// <summary>
        /// Get current user(to test for InstaApi)
        /// </summary>
        /// <returns></returns>
        public async Task<ResultData<bool>> GetCurrentUser()
        {
            if (InstaApi == null)
                return new ResultData<bool> { Result = false, Error = "InstaApi is null" };

            // Only the success flag is kept and the user data is discarded. This makes the call a
            // check that the client and its session still work.
            var result = await InstaApi.GetCurrentUserAsync();

            return new ResultData<bool>() { Result = result.Succeeded, Error = result.Info.Message };
        }

        //
        /// <summary>
        /// Get tag medias
        /// </summary>
        /// <param name="hashtag"></param>
        /// <param name="nextMaxId"></param>
        /// <returns></returns>
        public async Task<Tuple<List<MediaModel>, string>> GetTagFeed(string hashtag, string nextMaxId)
        {
            if (InstaApi == null)
                return new Tuple<List<MediaModel>, string>(null, null);

            // Loads one page starting at the given cursor. The NextMaxId returned with the list is
            // the cursor for the following call.
            var parameters = PaginationParameters.MaxPagesToLoad(1)
                .StartFromMaxId(nextMaxId);
            // Reads the hashtag's recent media list, not its top posts.
            var result = await InstaApi.HashtagProcessor.GetRecentHashtagMediaListAsync(hashtag, parameters);
            if (!result.Succeeded)
            {
                LOG.AppendLog(string.Format("GetTagFeed() - {0}", result.Info.Message));
                // On failure both items are null, so callers must check the list for null before
                // using it or its cursor.
                return new Tuple<List<MediaModel>, string>(null, null);
            }

            var mediaList = new List<MediaModel>();

            // Each post's author and the author's friendship status are copied in. Callers can
            // then decide whether to follow or like without another request per user.
            foreach (var media in result.Value.Medias)
                mediaList.Add(new MediaModel
                {
                    Pk = media.Pk,
                    Code = media.Code,
                    HasLiked = media.HasLiked,
                    User = new UserModel()
                    {
                        Pk = media.User.Pk,
                        Username = media.User.UserName,
                        IsPrivate = media.User.IsPrivate,
                        Friendship = new FriendshipStatus
                        {
                            Pk = media.User.FriendshipStatus.Pk,
                            Following = media.User.FriendshipStatus.Following,
                            IncomingRequest = media.User.FriendshipStatus.IncomingRequest,
                            OutgoingRequest = media.User.FriendshipStatus.OutgoingRequest,
                            IsPrivate = media.User.FriendshipStatus.IsPrivate,
                            IsBestie = media.User.FriendshipStatus.IsBestie
                        }
                    }
                });

            // The cursor comes from the library's media list and is null or empty once there are
            // no more pages.
            return new Tuple<List<MediaModel>, string>(mediaList, result.Value.NextMaxId);
        }

        //
        /// <summary>
        /// Get current followers
        /// </summary>
        /// <param name="nextMaxId"></param>
        /// <returns></returns>
        public async Task<Tuple<List<UserModel>, string>> GetCurrentUserFollowers(string nextMaxId)
        {
            if (InstaApi == null)
                return new Tuple<List<UserModel>, string>(null, null);

            var parameters = PaginationParameters.MaxPagesToLoad(1)
                .StartFromMaxId(nextMaxId);
            // Same single-page cursor scheme as GetTagFeed, applied to the signed-in account's own
            // followers.
            var result = await InstaApi.UserProcessor.GetCurrentUserFollowersAsync(parameters);
            if (!result.Succeeded)
            {
                LOG.AppendLog(string.Format("GetCurrentUserFollowers() - {0}", result.Info.Message));
                return new Tuple<List<UserModel>, string>(null, null);
            }

            var userList = new List<UserModel>();

            // Only the key, name and privacy flag are copied. Friendship is not assigned for these
            // users, so it must be fetched with GetFriendshipStatus or GetFriendshipStatuses.
            foreach (var user in result.Value)
                userList.Add(new UserModel
                {
                    Pk = user.Pk,
                    Username = user.UserName,
                    IsPrivate = user.IsPrivate,
                });

            // result.Value is the library's user list, and it also carries the NextMaxId cursor.
            return new Tuple<List<UserModel>, string>(userList, result.Value.NextMaxId);
        }

        //
        /// <summary>
        /// Get user followers
        /// </summary>
        /// <param name="username"></param>
        /// <param name="nextMaxId"></param>
        /// <returns></returns>
        public async Task<Tuple<List<UserModel>, string>> GetUserFollowers(string username, string nextMaxId)
        {
            if (InstaApi == null)
                return new Tuple<List<UserModel>, string>(null, null);

            var parameters = PaginationParameters.MaxPagesToLoad(1)
                .StartFromMaxId(nextMaxId);
            // Looks the account up by username and pages through its followers one page per call.
            var result = await InstaApi.UserProcessor.GetUserFollowersAsync(username, parameters);
            if (!result.Succeeded)
            {
                LOG.AppendLog(string.Format("GetUserFollowers() - {0}", result.Info.Message));
                return new Tuple<List<UserModel>, string>(null, null);
            }

            var userList = new List<UserModel>();

            foreach (var user in result.Value)
                userList.Add(new UserModel
                {
                    Pk = user.Pk,
                    Username = user.UserName,
                    IsPrivate = user.IsPrivate
                });

            return new Tuple<List<UserModel>, string>(userList, result.Value.NextMaxId);
        }

        /// <summary>
        /// Returns the list, the next cursor and the library message together in one ResultData.
        /// The Tuple-returning follower methods drop the message.
        /// </summary>
        public async Task<ResultData<List<UserModel>, string>> GetUserFollowingById(long userId, string nextMaxId)
        {
            if (InstaApi == null)
                return new ResultData<List<UserModel>, string>(null, null, "InstaApi is null");

            var parameters = PaginationParameters.MaxPagesToLoad(1)
                .StartFromMaxId(nextMaxId);
            var result = await InstaApi.UserProcessor.GetUserFollowingByIdAsync(userId, parameters);
            if (!result.Succeeded)
            {
                LOG.AppendLog(string.Format("GetUserFollowingById() - {0}", result.Info.Message));
                return new ResultData<List<UserModel>, string>(null, null, result.Info.Message);
            }

            var userList = new List<UserModel>();

            foreach (var user in result.Value)
                userList.Add(new UserModel
                {
                    Pk = user.Pk,
                    Username = user.UserName,
                    IsPrivate = user.IsPrivate
                });

            return new ResultData<List<UserModel>, string>(userList, result.Value.NextMaxId, result.Info.Message);
        }

        /// <summary>
        /// Each entry keeps the time taken and the media type as an int. These are the same
        /// integers DeleteMedia accepts, so an entry can be passed straight back to delete it.
        /// </summary>
        public async Task<ResultData<List<MediaModel>, string>> GetUserMedia(string username, string nextMaxId)
        {
            if (InstaApi == null)
                return new ResultData<List<MediaModel>, string>(null, null, "InstaApi is null");

            var parameters = PaginationParameters.MaxPagesToLoad(1)
                .StartFromMaxId(nextMaxId);
            var result = await InstaApi.UserProcessor.GetUserMediaAsync(username, parameters);
            if (!result.Succeeded)
            {
                LOG.AppendLog(string.Format("GetUserMedia() - {0}", result.Info.Message));
                return new ResultData<List<MediaModel>, string>(null, null, result.Info.Message);
            }

            var mediaList = new List<MediaModel>();

            foreach (var media in result.Value)
                mediaList.Add(new MediaModel
                {
                    Pk = media.Pk,
                    Code = media.Code,
                    TakenAtUnix = media.TakenAtUnix,
                    MediaType = (int)media.MediaType,
                    HasLiked = media.HasLiked
                });

            return new ResultData<List<MediaModel>, string>(mediaList, result.Value.NextMaxId, result.Info.Message);
        }

        /// <summary>
        /// Same as GetUserMedia, but the user is given by numeric id instead of by name.
        /// </summary>
        public async Task<ResultData<List<MediaModel>, string>> GetUserMediaById(long userId, string nextMaxId)
        {
            if (InstaApi == null)
                return new ResultData<List<MediaModel>, string>(null, null, "InstaApi is null");

            var parameters = PaginationParameters.MaxPagesToLoad(1)
                .StartFromMaxId(nextMaxId);
            var result = await InstaApi.UserProcessor.GetUserMediaByIdAsync(userId, parameters);
            if (!result.Succeeded)
            {
                LOG.AppendLog(string.Format("GetUserMediaById() - {0}", result.Info.Message));
                return new ResultData<List<MediaModel>, string>(null, null, result.Info.Message);
            }

            var mediaList = new List<MediaModel>();

            foreach (var media in result.Value)
                mediaList.Add(new MediaModel
                {
                    Pk = media.Pk,
                    Code = media.Code,
                    TakenAtUnix = media.TakenAtUnix,
                    MediaType = (int)media.MediaType,
                    HasLiked = media.HasLiked
                });

            return new ResultData<List<MediaModel>, string>(mediaList, result.Value.NextMaxId, result.Info.Message);
        }


        //
        /// <summary>
        /// Get user media id by url
        /// </summary>
        /// <returns></returns>
        public async Task<string> GetMediaIdFromUrl(string url)
        {
            if (InstaApi == null)
                return null;

            // new Uri throws on a malformed or relative string before any request is made, and
            // that exception is not caught here.
            var uri = new Uri(url);
            // Asks the library to turn a post link into its media id string, which LikeMedia,
            // SaveMedia, CommentMedia and GetMediaLikers take.
            var media = await InstaApi.MediaProcessor.GetMediaIdFromUrlAsync(uri);
            if (!media.Succeeded)
            {
                LOG.AppendLog(string.Format("GetMediaIdFromUrl() - {0}", media.Info.Message));
                return null;
            }

            return media.Value;
        }

        //
        /// <summary>
        /// Get user media likers
        /// </summary>
        /// <returns></returns>
        public async Task<List<UserModel>> GetMediaLikers(string mediaId)
        {
            if (InstaApi == null)
                return null;

            // All likers come back in one call, with no cursor to page through.
            var likers = await InstaApi.MediaProcessor.GetMediaLikersAsync(mediaId);
            if (!likers.Succeeded)
            {
                LOG.AppendLog(string.Format("GetMediaLikers() - {0}", likers.Info.Message));
                return null;
            }

            var list = new List<UserModel>();

            foreach (var liker in likers.Value)
                list.Add(new UserModel
                {
                    Pk = liker.Pk,
                    Username = liker.UserName,
                    IsPrivate = liker.IsPrivate
                });

            return list;
        }

        //
        /// <summary>
        /// Get user media comments
        /// </summary>
        /// <returns></returns>
        public async Task<Tuple<List<MediaModel>, string>> GetMediaComments(string mediaId, string nextMaxId)
        {
            if (InstaApi == null)
                return new Tuple<List<MediaModel>, string>(null, null);

            var parameters = PaginationParameters.MaxPagesToLoad(1)
                .StartFromMaxId(nextMaxId);
            // Pages through a post's comments with the same one-page cursor scheme as the feeds.
            var comments = await InstaApi.CommentProcessor.GetMediaCommentsAsync(mediaId, parameters);
            if (!comments.Succeeded)
            {
                LOG.AppendLog(string.Format("GetMediaComments() - {0}", comments.Info.Message));
                return new Tuple<List<MediaModel>, string>(null, null);
            }

            var list = new List<MediaModel>();

            // Comments are returned as MediaModel entries. Pk holds the comment's id as a string,
            // which is the form LikeComment takes, and HasLiked tells whether the current user
            // already liked it.
            foreach (var comment in comments.Value.Comments)
                list.Add(new MediaModel
                {
                    Pk = comment.Pk.ToString(),
                    HasLiked = comment.HasLikedComment,
                    User = new UserModel {
                        Pk = comment.User.Pk,
                        Username = comment.User.UserName,
                        IsPrivate = comment.User.IsPrivate
                    }
                });

            // The comment cursor is returned in the same position as the media cursors, so one
            // paging loop can serve both.
            return new Tuple<List<MediaModel>, string>(list, comments.Value.NextMaxId);
        }

        //
        /// <summary>
        /// Get friendship status of UserId
        /// </summary>
        /// <returns></returns>
        public async Task<FriendshipStatus> GetFriendshipStatus(long userId)
        {
            if (InstaApi == null)
                return null;

            var status = await InstaApi.UserProcessor.GetFriendshipStatusAsync(userId);
            if (!status.Succeeded)
            {
                LOG.AppendLog(string.Format("GetFriendshipStatus() - {0}", status.Info.Message));
                return null;
            }

            // Pk is taken from the argument. Unlike the batch call, this single-user call also
            // fills FollowedBy, Blocking and Muting.
            return new FriendshipStatus
            {
                Pk = userId,
                Following = status.Value.Following,
                FollowedBy = status.Value.FollowedBy,
                Blocking = status.Value.Blocking,
                Muting = status.Value.Muting,
                IsPrivate = status.Value.IsPrivate,
                IncomingRequest = status.Value.IncomingRequest,
                OutgoingRequest = status.Value.OutgoingRequest,
                IsBestie = status.Value.IsBestie
            };
        }

        //
        /// <summary>
        /// Get friendship status of UserIds
        /// </summary>
        /// <returns></returns>
        public async Task<List<FriendshipStatus>> GetFriendshipStatuses(long[] userIds)
        {
            if (InstaApi == null)
                return null;

            // One request returns the statuses for all the given ids.
            var statuses = await InstaApi.UserProcessor.GetFriendshipStatusesAsync(userIds);
            if (!statuses.Succeeded)
            {
                LOG.AppendLog(string.Format("GetFriendshipStatuses() - {0}", statuses.Info.Message));
                return null;
            }

            var list = new List<FriendshipStatus>();

            // Each status carries its own Pk, which is how callers match results to the ids they
            // asked for. FollowedBy, Blocking and Muting are not set here.
            foreach (var friendship in statuses.Value)
                list.Add(new FriendshipStatus
                {
                    Pk = friendship.Pk,
                    Following = friendship.Following,
                    IsPrivate = friendship.IsPrivate,
                    IncomingRequest = friendship.IncomingRequest,
                    OutgoingRequest = friendship.OutgoingRequest,
                    IsBestie = friendship.IsBestie
                });

            return list;
        }

        //
        /// <summary>
        /// Follow user
        /// </summary>
        /// <returns></returns>
        public async Task<bool> FollowUser(long userId)
        {
            if (InstaApi == null)
                return false;

            // Only success is reported. The library message goes to the log and is not returned,
            // unlike in UnfollowUser.
            var result = await InstaApi.UserProcessor.FollowUserAsync(userId);
            if (!result.Succeeded)
            {
                LOG.AppendLog(string.Format("FollowUser() - {0}", result.Info.Message));
                return false;
            }

            return true;
        }

        //
        /// <summary>
        /// Unfollow user
        /// </summary>
        /// <returns></returns>
        public async Task<ResultData<bool>> UnfollowUser(long userId)
        {
            if (InstaApi == null)
                return new ResultData<bool>(false, "InstaApi is null");

            var result = await InstaApi.UserProcessor.UnFollowUserAsync(userId);
            if (!result.Succeeded)
            {
                LOG.AppendLog(string.Format("UnfollowUser() - {0}", result.Info.Message));
            }

            // Returns the success flag and the message on both paths, so the caller can show why
            // an unfollow failed.
            return new ResultData<bool>(result.Succeeded, result.Info.Message);
        }

        //  
        /// <summary>
        /// Like media
        /// </summary>
        /// <returns></returns>
        public async Task<bool> LikeMedia(string mediaId)
        {
            if (InstaApi == null)
                return false;

            // Likes the post with the given media id. Failure is logged and returned as false.
            var result = await InstaApi.MediaProcessor.LikeMediaAsync(mediaId);
            if (!result.Succeeded)
            {
                LOG.AppendLog(string.Format("LikeMedia() - {0}", result.Info.Message));
                return false;
            }

            return true;
        }

        public async Task<bool> SaveMedia(string mediaId)
        {
            if (InstaApi == null)
                return false;

            // Adds the post to the account's saved items, with the same false-on-failure handling
            // as LikeMedia.
            var result = await InstaApi.MediaProcessor.SaveMediaAsync(mediaId);
            if (!result.Succeeded)
            {
                LOG.AppendLog(string.Format("SaveMedia() - {0}", result.Info.Message));
                return false;
            }

            return true;
        }

        //
        /// <summary>
        /// Send direct text
        /// </summary>
        /// <returns></returns>
        public async Task<bool> SendDirectText(long userId, string text)
        {
            if (InstaApi == null)
                return false;
            
            // The user id is sent as the recipients string, with null for the thread ids, so the
            // message is addressed by user rather than by conversation.
            var result = await InstaApi.MessagingProcessor.SendDirectTextAsync(userId.ToString(), null, text);
            if (!result.Succeeded)
            {
                LOG.AppendLog(string.Format("SendDirectText() - {0}", result.Info.Message));
                return false;
            }

            return true;
        }

        //
        /// <summary>
        /// Like a comment
        /// </summary>
        /// <returns></returns>
        public async Task<bool> LikeComment(string commentId)
        {
            if (InstaApi == null)
                return false;

            // Takes the comment id string that GetMediaComments puts in each entry's Pk.
            var result = await InstaApi.CommentProcessor.LikeCommentAsync(commentId);
            if (!result.Succeeded)
            {
                LOG.AppendLog(string.Format("LikeComment() - {0}", result.Info.Message));
                return false;
            }

            return true;
        }

        //
        /// <summary>
        /// Comment to the media
        /// </summary>
        /// <returns></returns>
        public async Task<bool> CommentMedia(string mediaId, string comment)
        {
            if (InstaApi == null)
                return false;

            // Posts the text as a new comment on the given media id.
            var result = await InstaApi.CommentProcessor.CommentMediaAsync(mediaId, comment);
            if (!result.Succeeded)
            {
                LOG.AppendLog(string.Format("CommentMedia() - {0}", result.Info.Message));
                return false;
            }

            return true;
        }

        //
        /// <summary>
        /// Upload photo
        /// </summary>
        /// <param name="text"></param>
        /// <param name="photo"></param>
        /// <returns></returns>
        public async Task<ResultData<bool>> UploadPhoto(string text, string photo)
        {
            if (InstaApi == null)
                return new ResultData<bool> { Result = false, Error = "InstaApi is null" };
            // Width and Height are given as 0, and Uri is the local file path that the library
            // reads the photo from.
            var instaImage = new InstaImageUpload
            {
                Width = 0, Height = 0, Uri = photo
            };
            // The 1 to 5 second range applies only while this upload runs. Delay is restored after
            // the call whether it succeeded or failed.
            InstaApi.SetRequestDelay(RequestDelay.FromSeconds(1, 5));
            var uploadResult = await InstaApi.MediaProcessor.UploadPhotoAsync(instaImage, text);
            if (!uploadResult.Succeeded)
            {
                LOG.AppendLog(string.Format("UploadPhoto() - {0}", uploadResult.Info.Message));
            }
            InstaApi.SetRequestDelay(Delay);

            return new ResultData<bool> { Result = uploadResult.Succeeded, Error = uploadResult.Info.Message };
        }

        //
        /// <summary>
        /// Upload video
        /// </summary>
        /// <param name="text"></param>
        /// <param name="video"></param>
        /// <returns></returns>
        public async Task<ResultData<bool>> UploadVideo(string text, MEDIA_INFO video)
        {
            if (InstaApi == null)
                return new ResultData<bool> { Result = false, Error = "InstaApi is null" };
            // The video and its thumbnail are both local paths taken from MEDIA_INFO, with sizes
            // given as 0.
            var instaVideo = new InstaVideoUpload
            {
                Video = new InstaVideo()
                {
                    Width = 0, Height = 0, Uri = video.VideoPath
                },
                VideoThumbnail = new InstaImage()
                {
                    Width = 0, Height = 0, Uri = video.ImagePath
                }
            };
            // Video uploads take several requests, so the pause between them is widened to 10 to
            // 25 seconds for this call only.
            InstaApi.SetRequestDelay(RequestDelay.FromSeconds(10, 25));
            var uploadResult = await InstaApi.MediaProcessor.UploadVideoAsync(instaVideo, text);
            if (!uploadResult.Succeeded)
            {
                LOG.AppendLog(string.Format("UploadVideo() - {0}", uploadResult.Info.Message));
            }
            InstaApi.SetRequestDelay(Delay);

            return new ResultData<bool> { Result = uploadResult.Succeeded, Error = uploadResult.Info.Message };
        }

        //
        /// <summary>
        /// Upload album
        /// </summary>
        /// <param name="text"></param>
        /// <param name="medias"></param>
        /// <returns></returns>
        public async Task<ResultData<bool>> UploadAlbum(string text, List<MEDIA_INFO> medias)
        {
            if (InstaApi == null)
                return new ResultData<bool> { Result = false, Error = "InstaApi is null" };

            // An empty list returns a failure before any delay change or request is made.
            if (medias.Count == 0)
                return new ResultData<bool> { Result = false, Error = "写真やビデオはありません" };

            var uploadMedias = new List<InstaAlbumUpload>();
            bool bHasVideo = false;

            foreach (MEDIA_INFO media in medias)
            {
                // An item counts as a photo when VideoPath is null or empty; otherwise it is a
                // video whose ImagePath serves as its thumbnail. For example, a photo followed by
                // a video yields an image entry and then a video entry, in list order.
                if (string.IsNullOrEmpty(media.VideoPath))
                {
                    uploadMedias.Add(new InstaAlbumUpload
                    {
                        ImageToUpload = new InstaImageUpload()
                        {
                            Width = 0, Height = 0, Uri = media.ImagePath
                        }
                    });
                }
                else
                {
                    uploadMedias.Add(new InstaAlbumUpload
                    {
                        VideoToUpload = new InstaVideoUpload()
                        {
                            Video = new InstaVideo()
                            {
                                Width = 0, Height = 0, Uri = media.VideoPath
                            },
                            VideoThumbnail = new InstaImage()
                            {
                                Width = 0, Height = 0, Uri = media.ImagePath
                            }
                        }
                    });
                    // A single video is enough to choose the longer delay for the whole album.
                    bHasVideo = true;
                }
            }

            // Uses 10 to 15 seconds when the album holds any video, and 1 to 5 seconds when it
            // holds only photos.
            if (bHasVideo)
                InstaApi.SetRequestDelay(RequestDelay.FromSeconds(10, 15));
            else
                InstaApi.SetRequestDelay(RequestDelay.FromSeconds(1, 5));

            // ToArray keeps the order of medias, which becomes the order of items in the album.
            var uploadResult = await InstaApi.MediaProcessor.UploadAlbumAsync(uploadMedias.ToArray(), text);
            if (!uploadResult.Succeeded)
            {
                LOG.AppendLog(string.Format("UploadAlbum() - {0}", uploadResult.Info.Message));
            }
            // Puts back the default range from InitInstaApi whatever the upload result was.
            InstaApi.SetRequestDelay(Delay);

            return new ResultData<bool> { Result = uploadResult.Succeeded, Error = uploadResult.Info.Message };
        }

        //
        /// <summary>
        /// Delete user media
        /// </summary>
        /// <returns></returns>
        public async Task<ResultData<bool>> DeleteMedia(string mediaId, int mediaType)
        {
            if (InstaApi == null)
                return new ResultData<bool>(false, "InstaApi is null");

            InstaMediaType type;
            // Maps the integer codes 1, 2 and 8 to image, video and carousel. Any other value
            // returns a failure that names it, without making a request.
            if (mediaType == 1)
                type = InstaMediaType.Image;
            else if (mediaType == 2)
                type = InstaMediaType.Video;
            else if (mediaType == 8)
                type = InstaMediaType.Carousel;
            else
                return new ResultData<bool>(false, string.Format("Media type is invalid ({0})",mediaType));
            
            // The type must match the media's real kind, which is why the code from GetUserMedia
            // is passed back in.
            var result = await InstaApi.MediaProcessor.DeleteMediaAsync(mediaId, type);
            if (!result.Succeeded)
            {
                LOG.AppendLog(string.Format("DeleteMedia() - {0}", result.Info.Message));
            }

            return new ResultData<bool>(result.Succeeded, result.Info.Message);
        }
        
        //
        /// <summary>
        /// Get user story items
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        public async Task<JArray> GetUserStory(long userId)
        {
            if (InstaApi == null)
                return null;

            // Fetches the account's current story items by numeric user id.
            var story = await InstaApi.StoryProcessor.GetUserStoryAsync(userId);
            if (!story.Succeeded)
            {
                LOG.AppendLog(string.Format("GetUserStory() - {0}", story.Info.Message));
                return null;
            }

            JArray storyList = new JArray();
            
            // Each story item becomes one JSON object holding its image links, its video links and
            // its expiry time.
            foreach (var item in story.Value.Items)
            {
                JArray imgs = new JArray();
                // Every image URI of the item is kept, not just one.
                foreach (var img in item.ImageList)
                    imgs.Add(img.Uri);
                
                JArray videos = new JArray();
                foreach (var video in item.VideoList)
                    videos.Add(video.Uri);

                // expired_at is converted to the machine's local time and written as
                // year-month-day and 24-hour hours:minutes:seconds.
                JObject obj = new JObject() {
                    { "image", imgs },
                    { "videos", videos },
                    { "expired_at", item.ExpiringAt.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss") },
                };

                storyList.Add(obj);
            }

            return storyList;
        }
        
        //
        /// <summary>
        /// Update account info
        /// </summary>
        private void UpdateAccountInfo()
        {
            // Reached only after a successful sign-in or a restored session, when LoggedInUser is
            // set.
            var user = InstaApi.GetLoggedUser();
            AccountInfo.Pk = user.LoggedInUser.Pk;
            // Username is overwritten with the server's name as well, so later session file names
            // follow it.
            AccountInfo.Username = Username = user.LoggedInUser.UserName;
            AccountInfo.Password = Password;
            AccountInfo.FullName = user.LoggedInUser.FullName;
            AccountInfo.ProfilePicture = user.LoggedInUser.ProfilePicUrl;
            // Records whether the client is signed in at this moment, as the library reports it.
            AccountInfo.IsAuthenticated = InstaApi.IsUserAuthenticated;
        }
        
        //
        /// <summary>
        /// Load session of account from local file
        /// </summary>
        private void LoadSession()
        {
            // The path is the lowercased Username plus .bin inside SessionDir, so names that
            // differ only in case share one session file.
            var path = Path.Combine(SessionDir, $"{Username.ToLower()}.bin");
            try
            {
                if (File.Exists(path))
                {
                    // load session file if exists
                    Console.WriteLine("Loading state from file");
                    using (var fs = File.OpenRead(path))
                    {
                        // Replaces the client's state with the saved one, including whether it is
                        // authenticated.
                        InstaApi.LoadStateDataFromStream(fs);
                    }
                }
            }
            catch (Exception e)
            {
                // A corrupt or unreadable file is only logged and printed, and the client stays as
                // built.
                LOG.AppendLog(string.Format("Failed to load session - {0}",e.Message));
                Console.WriteLine(e);
            }
        }

        //
        /// <summary>
        /// Save session of account to local file
        /// </summary>
        private void SaveSession()
        {
            // Also returns early when no client has been built, so there is no state to write.
            if (InstaApi == null)
                return;

            var path = Path.Combine(SessionDir, $"{Username.ToLower()}.bin");
            // Gets the client's serialized state, including cookies and the signed-in user, as a
            // stream.
            var state = InstaApi.GetStateDataAsStream();
            // File.Create overwrites any earlier session for this name.
            using (var fileStream = File.Create(path))
            {
                // CopyTo copies from the stream's current position, so rewinding to the start
                // makes sure the whole state is written.
                state.Seek(0, SeekOrigin.Begin);
                state.CopyTo(fileStream);
            }
        }

        //
        /// <summary>
        /// Delete session file
        /// </summary>
        private void DeleteSession()
        {
            try
            {
                // File.Delete does nothing when the file is missing, so the catch only sees errors
                // such as a locked file or a missing folder.
                File.Delete(Path.Combine(SessionDir, $"{Username.ToLower()}.bin"));
            }
            catch (Exception e)
            {
                LOG.AppendLog(string.Format("Failed to delete session - {0}", e.Message));
                Console.WriteLine(e);
            }
        }

        //
        /// <summary>
        /// Convert shortcode(from url) to mediaid
        /// </summary>
        /// <param name="shortcode"></param>
        /// <returns></returns>
        public string ShortcodeToMediaid(string shortcode)
        {
            // Each character is a base-64 digit whose value is its position in this alphabet, most
            // significant first. For example, "BC" gives 1 * 64 + 2 = 66.
            string alphabet = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789-_";
            long mediaid = 0;
            foreach (char item in shortcode)
                mediaid = (mediaid * 64) + alphabet.IndexOf(item);

            // Returned as a decimal string, the same form the media methods take as a media id.
            return mediaid.ToString();
        }

        //
        /// <summary>
        /// Test request of a user story feed
        /// </summary>
        /// <returns></returns>
        public async Task Test()
        {
            try
            {
                // Any exception from the request is printed and swallowed, and nothing is returned
                // to the caller.
                await InstaApi.StoryProcessor.GetUserStoryFeedAsync(48930353121);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }
    }
}
