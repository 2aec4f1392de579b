using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using IALib;
using ILib;
using InstagramApiSharp.Classes;
using MLib;
using Newtonsoft.Json.Linq;
using Xunit;

namespace InstagramAuto.Tests
{
    // IA as the program calls it, against the Instagram stand-in's world file in a temp folder.
    public class IATests : IDisposable
    {
        /// <summary>
        /// A fresh random folder per instance keeps sessions, uploads and world files of one test
        /// away from every other.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        string WorldPath => Path.Combine(dir, "world.json");

        /// <summary>
        /// The order matters: the folder must exist and INSTAGRAM_STANDIN must name world.json
        /// before IA.Initialize(dir) runs. world.json itself is created only by the test's own
        /// Write call.
        /// </summary>
        public IATests()
        {
            Directory.CreateDirectory(dir);
            Environment.SetEnvironmentVariable("INSTAGRAM_STANDIN", WorldPath);
            IA.Initialize(dir);
        }

        /// <summary>
        /// Clears the variable and deletes the folder recursively. This also removes the session
        /// files and the ffmpeg video that the tests leave behind.
        /// </summary>
        public void Dispose()
        {
            Environment.SetEnvironmentVariable("INSTAGRAM_STANDIN", null);
            Directory.Delete(dir, true);
        }

        #region World file

        // An account whose password is "pw-<name>", following the given pks.
        static JObject Account(long pk, string name, params long[] following) => new JObject
        {
            ["pk"] = pk, ["username"] = name, ["password"] = "pw-" + name,
            ["fullName"] = name.ToUpper(), ["picture"] = "http://pics/" + name,
            ["following"] = new JArray(following.Select(f => new JObject { ["pk"] = f, ["at"] = 100 + pk }))
        };

        /// <summary>
        /// type defaults to 1, a photo. takenAt comes back as TakenAtUnix, so Media(112, 1, 1012)
        /// is read as 1012.
        /// </summary>
        static JObject Media(long pk, long owner, long takenAt, string caption = "", int type = 1) =>
            new JObject { ["pk"] = pk, ["owner"] = owner, ["type"] = type, ["takenAt"] = takenAt, ["caption"] = caption };

        /// <summary>
        /// Replaces the whole file each time, so a second Write in mid-test swaps the world under a
        /// client that is already signed in. Media defaults to an empty array.
        /// </summary>
        void Write(IEnumerable<JObject> accounts, IEnumerable<JObject> media = null) =>
            File.WriteAllText(WorldPath, new JObject { ["accounts"] = new JArray(accounts), ["media"] = new JArray(media ?? new JObject[0]) }.ToString());

        JObject Read() => JObject.Parse(File.ReadAllText(WorldPath));

        /// <summary>
        /// Sessions are keyed by the stored lowercase username, so signing in as "ALICE" is
        /// expected to leave alice.bin.
        /// </summary>
        string Session(string name) => Path.Combine(dir, "sessions", name + ".bin");

        /// <summary>
        /// Lowercases the name for the password, so SignIn("ALICE") still matches the "pw-alice"
        /// that Account gives. InitInstaApi must first report false, because no session exists yet.
        /// </summary>
        static async Task<IA> SignIn(string name)
        {
            var ia = new IA { Username = name, Password = "pw-" + name.ToLower() };
            Assert.False(ia.InitInstaApi());
            Assert.Equal((int)InstaLoginResult.Success, await ia.Login());
            return ia;
        }

        // Every page of a list, following the cursors until null.
        static async Task<List<List<T>>> Pages<T>(Func<string, Task<Tuple<List<T>, string>>> page)
        {
            var pages = new List<List<T>>();
            string next = null;
            // The first call gets a null cursor, and at least one page is always added, even an
            // empty one. A cursor that never becomes null keeps this looping.
            do
            {
                var result = await page(next);
                pages.Add(result.Item1);
                next = result.Item2;
            } while (next != null);
            return pages;
        }

        #endregion

        #region Sign-in

        [Fact]
        public async Task SignInSavesASessionThatANewClientRestoresAndLogoutDeletes()
        {
            Write(new[] { Account(1, "alice") });

            var ia = await SignIn("ALICE");
            Assert.Equal(1, ia.AccountInfo.Pk);
            Assert.Equal("alice", ia.AccountInfo.Username);
            Assert.Equal("ALICE", ia.AccountInfo.FullName);
            Assert.Equal("http://pics/alice", ia.AccountInfo.ProfilePicture);
            Assert.True(ia.AccountInfo.IsAuthenticated);
            Assert.True(File.Exists(Session("alice")));

            // No password is set here, so only the session file saved by the first sign-in can
            // make InitInstaApi succeed.
            var again = new IA { Username = "alice" };
            Assert.True(again.InitInstaApi());
            Assert.Equal(1, again.AccountInfo.Pk);
            Assert.True((await again.GetCurrentUser()).Result);

            // Logging out deletes the session file, so GetCurrentUser fails with "Login required"
            // and a new IA can no longer restore it.
            Assert.True((await again.Logout()).Result);
            Assert.False(File.Exists(Session("alice")));
            var after = await again.GetCurrentUser();
            Assert.False(after.Result);
            Assert.Equal("Login required", after.Error);
            Assert.False(new IA { Username = "alice" }.InitInstaApi());
        }

        [Fact]
        public async Task WrongPasswordAndUnknownUserAreRefused()
        {
            Write(new[] { Account(1, "alice") });

            var ia = new IA { Username = "alice", Password = "nope" };
            Assert.False(ia.InitInstaApi());
            Assert.Equal((int)InstaLoginResult.BadPassword, await ia.Login());
            Assert.False(ia.AccountInfo.IsAuthenticated);
            Assert.False(File.Exists(Session("alice")));
            // The failed login leaves no signed-in user, so UpdateCurrentUser fails before asking
            // anything.
            Assert.Equal("LoggedInUser is null", (await ia.UpdateCurrentUser()).Error);

            var nobody = new IA { Username = "bob", Password = "pw-bob" };
            nobody.InitInstaApi();
            Assert.Equal((int)InstaLoginResult.InvalidUser, await nobody.Login());
        }

        [Fact]
        public async Task ChallengeIsPassedWithTheCodeSentByEmail()
        {
            var account = Account(1, "alice");
            account["challenge"] = true;
            account["email"] = "alice@example.com";
            Write(new[] { account });

            var ia = new IA { Username = "alice", Password = "pw-alice" };
            ia.InitInstaApi();
            Assert.Equal((int)InstaLoginResult.ChallengeRequired, await ia.Login());
            var method = await ia.GetChallengeRequireVerifyMethod();
            Assert.Equal("alice@example.com", method.Result.Email);
            Assert.False(method.Result.SubmitPhoneRequired);
            // With only an email on the account, the SMS request is expected to fail.
            Assert.False((await ia.RequestVerifyCodeToSMSForChallengeRequire()).Result);
            Assert.True((await ia.RequestVerifyCodeToEmailForChallengeRequire()).Result);

            var sent = Read()["codes"].Single();
            Assert.Equal("email", (string)sent["via"]);
            Assert.Equal("alice@example.com", (string)sent["to"]);
            // A wrong code leaves the challenge open rather than failing the login.
            Assert.Equal((int)InstaLoginResult.ChallengeRequired, (await ia.VerifyCodeForChallengeRequire("wrong")).Result);
            Assert.Equal((int)InstaLoginResult.Success, (await ia.VerifyCodeForChallengeRequire((string)sent["code"])).Result);
            Assert.Equal(1, ia.AccountInfo.Pk);
            Assert.True(ia.AccountInfo.IsAuthenticated);
            Assert.True(File.Exists(Session("alice")));
        }

        [Fact]
        public async Task TwoStepLoginIsPassedWithTheTextedCode()
        {
            var account = Account(1, "alice");
            account["twoFactor"] = true;
            account["phone"] = "+81 90 0000 0000";
            Write(new[] { account });

            var ia = new IA { Username = "alice", Password = "pw-alice" };
            ia.InitInstaApi();
            Assert.Equal((int)InstaLoginResult.TwoFactorRequired, await ia.Login());
            // For two-step login the code is texted during Login itself, with no separate request
            // call. Exactly one entry is expected.
            var sent = Read()["codes"].Single();
            Assert.Equal("sms", (string)sent["via"]);
            Assert.Equal((int)InstaLoginTwoFactorResult.InvalidCode, (await ia.TwoFactorLogin("wrong")).Result);
            Assert.Equal((int)InstaLoginTwoFactorResult.Success, (await ia.TwoFactorLogin((string)sent["code"])).Result);
            Assert.True(ia.AccountInfo.IsAuthenticated);
            Assert.True(File.Exists(Session("alice")));
        }

        /// <summary>
        /// UpdateCurrentUser reports true only when the counts changed. After sign-in, bob follows
        /// alice and alice follows bob, giving 1 and 1. A second call with nothing changed gives
        /// false. The rewrite makes alice follow 2 and 3, and carol follow 1, giving 2 and 2.
        /// </summary>
        [Fact]
        public async Task UpdateCurrentUserReportsChangedCounts()
        {
            Write(new[] { Account(1, "alice", 2), Account(2, "bob", 1), Account(3, "carol") });
            var ia = await SignIn("alice");

            Assert.True((await ia.UpdateCurrentUser()).Result);
            Assert.Equal(1, ia.AccountInfo.FollowersCount);
            Assert.Equal(1, ia.AccountInfo.FollowingCount);
            Assert.False((await ia.UpdateCurrentUser()).Result);

            Write(new[] { Account(1, "alice", 2, 3), Account(2, "bob", 1), Account(3, "carol", 1) });
            Assert.True((await ia.UpdateCurrentUser()).Result);
            Assert.Equal(2, ia.AccountInfo.FollowersCount);
            Assert.Equal(2, ia.AccountInfo.FollowingCount);
        }

        #endregion

        #region Lists

        /// <summary>
        /// Account stores each follow with at = 100 + follower pk, so account 16 followed at 116,
        /// the latest. Newest first is therefore pks 16 down to 2. Fifteen followers give pages of
        /// 10 and 5.
        /// </summary>
        [Fact]
        public async Task FollowersAndUserMediaComeNewestFirstInPagesOfTen()
        {
            // Accounts 2..16 follow alice, the higher pk the later; alice has 12 posts.
            var accounts = new[] { Account(1, "alice", 2) }.Concat(Enumerable.Range(2, 15).Select(pk => Account(pk, "user" + pk, 1)));
            Write(accounts, Enumerable.Range(1, 12).Select(i => Media(100 + i, 1, 1000 + i)));
            var ia = await SignIn("alice");

            var followers = await Pages<UserModel>(next => ia.GetCurrentUserFollowers(next));
            Assert.Equal(new[] { 10, 5 }, followers.Select(p => p.Count));
            Assert.Equal(Enumerable.Range(2, 15).Reverse().Select(pk => (long)pk), followers.SelectMany(p => p).Select(u => u.Pk));

            var media = await Pages<MediaModel>(async next =>
            {
                // GetUserMedia answers with Result and Result2 rather than a tuple, so it is
                // adapted to the shape Pages expects.
                var page = await ia.GetUserMedia("alice", next);
                return Tuple.Create(page.Result, page.Result2);
            });
            // Posts 101..112 were taken at 1001..1012, so newest first runs from 112 down to 101.
            // MediaModel keeps its Pk as a string.
            Assert.Equal(new[] { 10, 2 }, media.Select(p => p.Count));
            Assert.Equal(Enumerable.Range(101, 12).Reverse().Select(pk => pk.ToString()), media.SelectMany(p => p).Select(m => m.Pk));
            Assert.Equal(1012, media[0][0].TakenAtUnix);
        }

        [Fact]
        public async Task TagFeedCarriesEachAuthorsFriendship()
        {
            var dave = Account(4, "dave");
            dave["isPrivate"] = true;
            Write(new[] { Account(1, "alice", 2), Account(2, "bob", 1), Account(3, "carol"), dave },
                new[] { Media(10, 2, 500, "sunny #cats"), Media(11, 3, 600, "#Cats again"), Media(12, 4, 700, "#cats"), Media(13, 3, 800, "#dogs") });
            var ia = await SignIn("alice");

            // Only one page is expected, since the cursor is null.
            var feed = await ia.GetTagFeed("cats", null);
            Assert.Null(feed.Item2);
            // "#Cats" matches "cats" as well, and "#dogs" does not. Dave's private post 12 is not
            // expected in the feed. Carol's post at 600 comes before bob's at 500.
            Assert.Equal(new[] { "11", "10" }, feed.Item1.Select(m => m.Pk));
            var carol = feed.Item1[0].User;
            Assert.Equal("carol", carol.Username);
            Assert.False(carol.Friendship.Following);
            var bob = feed.Item1[1].User;
            Assert.Equal(2, bob.Friendship.Pk);
            // Alice follows bob (pk 2) in the world file, so his friendship reads Following, while
            // carol's does not.
            Assert.True(bob.Friendship.Following);
        }

        [Fact]
        public async Task MediaIdFromUrlAgreesWithShortcode()
        {
            Write(new[] { Account(1, "alice"), Account(2, "bob") }, new[] { Media(2876543210987, 2, 500) });
            var ia = await SignIn("alice");

            var code = (await ia.GetUserMedia("bob", null)).Result.Single().Code;
            // ShortcodeToMediaid turns the shortcode of bob's post back into the post's pk.
            Assert.Equal("2876543210987", ia.ShortcodeToMediaid(code));
            // From a /p/ URL the media id is the pk plus "_" and the owner's pk, here bob's 2. A
            // profile URL gives null.
            Assert.Equal(ia.ShortcodeToMediaid(code) + "_2", await ia.GetMediaIdFromUrl($"https://www.instagram.com/p/{code}/"));
            Assert.Null(await ia.GetMediaIdFromUrl("https://www.instagram.com/bob/"));
        }

        #endregion

        #region Actions

        [Fact]
        public async Task FollowAndUnfollowChangeTheFriendship()
        {
            Write(new[] { Account(1, "alice"), Account(2, "bob", 1) });
            var ia = await SignIn("alice");

            Assert.True(await ia.FollowUser(2));
            var status = await ia.GetFriendshipStatus(2);
            Assert.True(status.Following);
            // FollowedBy is already true because bob follows alice in the world written above.
            Assert.True(status.FollowedBy);
            // accounts[0] is alice, the first account written. The follow is stored there with
            // bob's pk.
            Assert.Equal(2, (long)Read()["accounts"][0]["following"][0]["pk"]);
            Assert.True((await ia.GetFriendshipStatuses(new long[] { 2 })).Single().Following);

            Assert.True((await ia.UnfollowUser(2)).Result);
            Assert.False((await ia.GetFriendshipStatus(2)).Following);
            Assert.Empty(Read()["accounts"][0]["following"]);
            // Pk 9 is in no account, so following it fails and it has no story.
            Assert.False(await ia.FollowUser(9));
            Assert.Null(await ia.GetUserStory(9));
        }

        [Fact]
        public async Task LikeSaveCommentLikeCommentAndDirectTextReachTheWorldFile()
        {
            Write(new[] { Account(1, "alice"), Account(2, "bob") }, new[] { Media(10, 2, 500) });
            var ia = await SignIn("alice");

            // LikeMedia takes "<media pk>_<owner pk>". Save and comment take the bare pk.
            Assert.True(await ia.LikeMedia("10_2"));
            Assert.True(await ia.SaveMedia("10"));
            Assert.True(await ia.CommentMedia("10", "nice"));
            var comment = (await ia.GetMediaComments("10", null)).Item1.Single();
            Assert.True(await ia.LikeComment(comment.Pk));
            Assert.True(await ia.SendDirectText(2, "hello"));
            // "10_3" names the wrong owner for media 10, so the like is refused.
            Assert.False(await ia.LikeMedia("10_3"));

            var media = Read()["media"][0];
            Assert.Equal(new long[] { 1 }, media["likers"].Values<long>());
            Assert.Equal(new long[] { 1 }, media["savers"].Values<long>());
            Assert.Equal("nice", (string)media["comments"][0]["text"]);
            Assert.Equal(new long[] { 1 }, media["comments"][0]["likers"].Values<long>());
            var direct = Read()["directs"].Single();
            Assert.Equal(new[] { 1L, 2L }, new[] { (long)direct["from"], (long)direct["to"] });
            Assert.Equal("hello", (string)direct["text"]);
            Assert.Equal("alice", (await ia.GetMediaLikers("10")).Single().Username);
        }

        [Fact]
        public async Task UploadsAreListedAndDeletedByType()
        {
            Write(new[] { Account(1, "alice"), Account(2, "bob") }, new[] { Media(10, 2, 500) });
            var ia = await SignIn("alice");
            string photo = Path.Combine(dir, "a.jpg"), video = Path.Combine(dir, "v.mp4");
            File.WriteAllText(photo, "data");
            // Needs ffmpeg on the PATH. It makes a one-second 64x64 test-pattern video.
            System.Diagnostics.Process.Start("ffmpeg", $"-loglevel error -f lavfi -i testsrc=duration=1:size=64x64:rate=1 \"{video}\"").WaitForExit();
            // The post job's way: a photo as it is, a video with a JPEG of its first frame by ffmpeg.
            Assert.Null(MEDIA_INFO.FromFile(photo).VideoPath);
            var clip = MEDIA_INFO.FromFile(video);
            Assert.Equal(video, clip.VideoPath);
            // FF D8 is the JPEG start-of-image marker, so the extracted frame is a JPEG.
            Assert.Equal(new byte[] { 0xFF, 0xD8 }, File.ReadAllBytes(clip.ImagePath).Take(2));

            // The photo file holds only the text "data", and the upload is still expected to
            // succeed.
            Assert.True((await ia.UploadPhoto("photo", photo)).Result);
            Assert.True((await ia.UploadVideo("video", clip)).Result);
            Assert.True((await ia.UploadAlbum("album", new List<MEDIA_INFO> { new MEDIA_INFO { ImagePath = photo }, clip })).Result);
            var missing = await ia.UploadPhoto("gone", Path.Combine(dir, "gone.jpg"));
            Assert.False(missing.Result);
            Assert.StartsWith("File not found", missing.Error);

            var media = (await ia.GetUserMedia("alice", null)).Result;
            // Newest first: the album (8), the video (2), then the photo (1).
            Assert.Equal(new[] { 8, 2, 1 }, media.Select(m => m.MediaType));
            // Deleting the video with photo type 1 fails. Only the matching type 2 deletes it.
            Assert.False((await ia.DeleteMedia(media[1].Pk, 1)).Result);
            Assert.True((await ia.DeleteMedia(media[1].Pk, 2)).Result);
            Assert.Equal(new[] { 8, 1 }, (await ia.GetUserMediaById(1, null)).Result.Select(m => m.MediaType));
            // Media 10 belongs to bob, so alice cannot delete it.
            Assert.False((await ia.DeleteMedia("10", 1)).Result);
            Assert.Equal("Media type is invalid (3)", (await ia.DeleteMedia(media[0].Pk, 3)).Error);
        }

        /// <summary>
        /// No InitInstaApi call and no world file here. Each call is expected to fail in its own
        /// way: an error text, an Exception result, false, or null.
        /// </summary>
        [Fact]
        public async Task CallsOnAnIAWithoutClientFailWithoutRequest()
        {
            var ia = new IA();

            Assert.Equal("InstaApi is null", (await ia.GetChallengeRequireVerifyMethod()).Error);
            Assert.Equal((int)InstaLoginResult.Exception, (await ia.VerifyCodeForChallengeRequire("1")).Result);
            Assert.Equal((int)InstaLoginTwoFactorResult.Exception, (await ia.TwoFactorLogin("1")).Result);
            Assert.False((await ia.Logout()).Result);
            Assert.False((await ia.UpdateCurrentUser()).Result);
            Assert.Null((await ia.GetTagFeed("cats", null)).Item1);
            Assert.Null((await ia.GetCurrentUserFollowers(null)).Item1);
            Assert.Null((await ia.GetUserFollowingById(1, null)).Result);
            Assert.Null((await ia.GetUserMediaById(1, null)).Result);
            Assert.Null(await ia.GetMediaIdFromUrl("https://www.instagram.com/p/B/"));
            Assert.Null(await ia.GetFriendshipStatus(1));
            Assert.False(await ia.FollowUser(1));
            Assert.False(await ia.LikeMedia("1"));
            Assert.False(await ia.SendDirectText(1, "hi"));
            Assert.False((await ia.UploadPhoto("x", "x.jpg")).Result);
            Assert.False((await ia.DeleteMedia("1", 1)).Result);
            Assert.Null(await ia.GetUserStory(1));
        }

        #endregion
    }
}
