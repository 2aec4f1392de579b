/*
 * Checks the SQL store's exists, insert, read, update and delete calls for accounts, per-account
 * configs, schedules, posts, followers, DM records and comments. Each test instance first calls
 * SQL.Initialize on a new unique path, so every test starts with an empty store and its opening
 * "not there yet" checks hold. All rows other than accounts are scoped by an AccountModel, here
 * Account with Pk 100. Quotes, apostrophes, line breaks and Japanese text appear in the data to
 * show they are stored and read back unchanged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MLib;
using SLib;
using ULib;
using Xunit;

namespace InstagramAuto.Tests
{
    public class SqlTests
    {
        /// <summary>
        /// Owner passed to every per-account call; only Pk and Username are set.
        /// </summary>
        private readonly AccountModel Account = new AccountModel { Pk = 100, Username = "alice" };

        public SqlTests()
        {
            // SQL is static, so this switches the store for every later call; a GUID in N format
            // keeps tests from sharing data.
            SQL.Initialize(Path.Combine(Path.GetTempPath(), "sql-" + Guid.NewGuid().ToString("N")));
        }

        [Fact]
        public void AccountsInsertExistReadUpdateDelete()
        {
            Assert.False(SQL.CheckAccountExist(Account));
            // An apostrophe in the password and a null full name must both be accepted.
            SQL.InsertAccount(new AccountModel { Pk = 100, Username = "alice", Password = "it's", FullName = null });
            Assert.True(SQL.CheckAccountExist(Account));

            // Same Pk, new username: the one row read back says alice2, so the update finds the
            // row by Pk, not by username.
            SQL.UpdateAccount(new AccountModel { Pk = 100, Username = "alice2", Password = "pw", FullName = "Alice", ProfilePicture = "http://p/a.jpg" });
            var list = new List<AccountModel>();
            SQL.ReadAccountsTable(ref list);
            var account = Assert.Single(list);
            // Pk comes back as a long, so 100L is needed: a boxed int 100 would not equal it.
            Assert.Equal(new object[] { 100L, "alice2", "pw", "Alice", "http://p/a.jpg" },
                new object[] { account.Pk, account.Username, account.Password, account.FullName, account.ProfilePicture });

            SQL.DeleteAccount(Account);
            Assert.False(SQL.CheckAccountExist(Account));
        }

        /// <summary>
        /// Takes one config kind through absent, inserted, present, read equal to first, updated
        /// and read equal to second, all for Account. key reduces a model to the string of fields
        /// under test, so only those fields are compared.
        /// </summary>
        private void RoundTrip<T>(Func<AccountModel, bool> check, Action<T, AccountModel> insert, Action<T, AccountModel> update,
            Func<AccountModel, T> get, T first, T second, Func<T, object> key) where T : class
        {
            Assert.False(check(Account));
            insert(first, Account);
            Assert.True(check(Account));
            Assert.Equal(key(first), key(get(Account)));
            update(second, Account);
            Assert.Equal(key(second), key(get(Account)));
        }

        [Fact]
        public void EachConfigKindIsCheckedInsertedReadAndUpdated()
        {
            // Each second model leaves its booleans false and some strings null, so the reads show
            // an update clears earlier true values; the post config key, for example, goes from
            // True False 1 2 3 to False True 0 4 5.
            RoundTrip(SQL.CheckPostConfigExist, SQL.InsertPostConfig, SQL.UpdatePostConfig, SQL.GetPostConfig,
                new PostConfigModel { Shuff = true, TimeType = 1, IntervalMin = 2, IntervalMax = 3 },
                new PostConfigModel { Loop = true, TimeType = 0, IntervalMin = 4, IntervalMax = 5 },
                c => $"{c.Shuff} {c.Loop} {c.TimeType} {c.IntervalMin} {c.IntervalMax}");
            RoundTrip(SQL.CheckDelPostConfigExist, SQL.InsertDelPostConfig, SQL.UpdateDelPostConfig, SQL.GetDelPostConfig,
                new DelPostConfigModel { Limit = 1, IntervalMin = 2, IntervalMax = 3, Loop = true, LoopDelayMin = 4, LoopDelayMax = 5 },
                new DelPostConfigModel { Limit = 6, IntervalMin = 7, IntervalMax = 8, LoopDelayMin = 9, LoopDelayMax = 10 },
                c => $"{c.Limit} {c.IntervalMin} {c.IntervalMax} {c.Loop} {c.LoopDelayMin} {c.LoopDelayMax}");
            // An apostrophe in the first message and Japanese text in the second must round-trip.
            RoundTrip(SQL.CheckDMMonitorConfigExist, SQL.InsertDMMonitorConfig, SQL.UpdateDMMonitorConfig, SQL.GetDMMonitorConfig,
                new DMMonitorConfigModel { SendAfterFollow = 1, CheckInterval = 2, Message = "it's me" },
                new DMMonitorConfigModel { SendAfterFollow = 3, CheckInterval = 4, Message = "よろしく" },
                c => $"{c.SendAfterFollow} {c.CheckInterval} {c.Message}");
            // NotCheckSent and Loop both return to false on update, and the message changes from a
            // to b.
            RoundTrip(SQL.CheckDMFollowerConfigExist, SQL.InsertDMFollowerConfig, SQL.UpdateDMFollowerConfig, SQL.GetDMFollowerConfig,
                new DMFollowerConfigModel { Limit = 1, IntervalMin = 2, IntervalMax = 3, Loop = true, LoopDelayMin = 4, LoopDelayMax = 5, NotCheckSent = true, Message = "a" },
                new DMFollowerConfigModel { Limit = 6, IntervalMin = 7, IntervalMax = 8, LoopDelayMin = 9, LoopDelayMax = 10, Message = "b" },
                c => $"{c.Limit} {c.IntervalMin} {c.IntervalMax} {c.Loop} {c.LoopDelayMin} {c.LoopDelayMax} {c.NotCheckSent} {c.Message}");
            // Users is compared joined by |, so u1|u2 becoming u3 shows the update replaces the
            // whole list; the null URL of the second model prints as empty text.
            RoundTrip(SQL.CheckFollowConfigExist, SQL.InsertFollowConfig, SQL.UpdateFollowConfig, SQL.GetFollowConfig,
                new FollowConfigModel { Type = 1, Hashtag = "cat", Users = new List<string> { "u1", "u2" }, URL = "http://x", Limit = 2, IntervalMin = 3, IntervalMax = 4, SkipFollowed = true, SkipPrivate = true, Loop = true, LoopDelayMin = 5, LoopDelayMax = 6 },
                new FollowConfigModel { Type = 2, Hashtag = "dog", Users = new List<string> { "u3" }, Limit = 7, IntervalMin = 8, IntervalMax = 9, LoopDelayMin = 10, LoopDelayMax = 11 },
                c => $"{c.Type} {c.Hashtag} {string.Join("|", c.Users)} {c.URL} {c.Limit} {c.IntervalMin} {c.IntervalMax} {c.SkipFollowed} {c.SkipPrivate} {c.Loop} {c.LoopDelayMin} {c.LoopDelayMax}");
            RoundTrip(SQL.CheckUnfollowConfigExist, SQL.InsertUnfollowConfig, SQL.UpdateUnfollowConfig, SQL.GetUnfollowConfig,
                new UnfollowConfigModel { Limit = 1, IntervalMin = 2, IntervalMax = 3, Loop = true, LoopDelayMin = 4, LoopDelayMax = 5, SortOldest = true },
                new UnfollowConfigModel { Limit = 6, IntervalMin = 7, IntervalMax = 8, LoopDelayMin = 9, LoopDelayMax = 10, SortOldest = false },
                c => $"{c.Limit} {c.IntervalMin} {c.IntervalMax} {c.Loop} {c.LoopDelayMin} {c.LoopDelayMax} {c.SortOldest}");
            // The hashtag a'b checks that a quote in a config string is kept.
            RoundTrip(SQL.CheckCommentConfigExist, SQL.InsertCommentConfig, SQL.UpdateCommentConfig, SQL.GetCommentConfig,
                new CommentConfigModel { Hashtag = "a'b", Limit = 1, IntervalMin = 2, IntervalMax = 3, Shuff = true, Loop = true, LoopDelayMin = 4, LoopDelayMax = 5 },
                new CommentConfigModel { Hashtag = "c", Limit = 6, IntervalMin = 7, IntervalMax = 8, LoopDelayMin = 9, LoopDelayMax = 10 },
                c => $"{c.Hashtag} {c.Limit} {c.IntervalMin} {c.IntervalMax} {c.Shuff} {c.Loop} {c.LoopDelayMin} {c.LoopDelayMax}");
            // IncludeLike, IncludeSave and Shuff all drop to false, and the user list shrinks to
            // u3.
            RoundTrip(SQL.CheckCommentUserPostConfigExist, SQL.InsertCommentUserPostConfig, SQL.UpdateCommentUserPostConfig, SQL.GetCommentUserPostConfig,
                new CommentUserPostConfigModel { Users = new List<string> { "u1", "u2" }, MonitoringInterval = 1, Limit = 2, IntervalMin = 3, IntervalMax = 4, IncludeLike = true, IncludeSave = true, Shuff = true },
                new CommentUserPostConfigModel { Users = new List<string> { "u3" }, MonitoringInterval = 5, Limit = 6, IntervalMin = 7, IntervalMax = 8 },
                c => $"{string.Join("|", c.Users)} {c.MonitoringInterval} {c.Limit} {c.IntervalMin} {c.IntervalMax} {c.IncludeLike} {c.IncludeSave} {c.Shuff}");
            // LikerPosts and the null URL are checked as Users and URL are in the follow config.
            RoundTrip(SQL.CheckLikeConfigExist, SQL.InsertLikeConfig, SQL.UpdateLikeConfig, SQL.GetLikeConfig,
                new LikeConfigModel { Type = 1, Hashtag = "a", UserHashtag = "b", LikesPerUser = 2, URL = "http://x", LikerPosts = new List<string> { "p1", "p2" }, Limit = 3, IntervalMin = 4, IntervalMax = 5, Loop = true, LoopDelayMin = 6, LoopDelayMax = 7 },
                new LikeConfigModel { Type = 2, Hashtag = "c", UserHashtag = "d", LikesPerUser = 8, LikerPosts = new List<string> { "p3" }, Limit = 9, IntervalMin = 10, IntervalMax = 11, LoopDelayMin = 12, LoopDelayMax = 13 },
                c => $"{c.Type} {c.Hashtag} {c.UserHashtag} {c.LikesPerUser} {c.URL} {string.Join("|", c.LikerPosts)} {c.Limit} {c.IntervalMin} {c.IntervalMax} {c.Loop} {c.LoopDelayMin} {c.LoopDelayMax}");
        }

        [Fact]
        public void SchedulesKeepHourAndMinute()
        {
            // After reading only hour and minute are compared, so the date part is not checked.
            var schedule = new ScheduleModel { Time = DateTime.Today.AddHours(7).AddMinutes(45) };
            Assert.False(SQL.CheckScheduleExist(schedule, Account));
            SQL.InsertSchedule(schedule, Account);
            Assert.True(SQL.CheckScheduleExist(schedule, Account));
            // Time changes before the update, yet the single row read back holds 21:05, so the row
            // is found by something other than Time; Timestamp is then compared whole.
            schedule.Time = DateTime.Today.AddHours(21).AddMinutes(5);
            SQL.UpdateSchedule(schedule, Account);

            var list = new List<ScheduleModel>();
            SQL.ReadSchedulesTable(ref list, Account);
            var read = Assert.Single(list);
            Assert.Equal(schedule.Timestamp, read.Timestamp);
            Assert.Equal((21, 5), (read.Time.Hour, read.Time.Minute));

            SQL.DeleteSchedule(schedule, Account);
            Assert.False(SQL.CheckScheduleExist(schedule, Account));
        }

        [Fact]
        public void PostsKeepQuotesAndMultiLineMedias()
        {
            // Text holds both a single and a double quote; Medias holds two paths joined by
            // Environment.NewLine and must come back with the break in place.
            var post = new PostModel { Text = "it's \"mine\"", Medias = "/a.jpg" + Environment.NewLine + "/b.mp4" };
            SQL.InsertPost(post, Account);
            Assert.True(SQL.CheckPostExist(post, Account));
            // Text changes before UpdatePost, and the read shows O'Neil, so the post is found by
            // something other than Text.
            post.Text = "O'Neil";
            SQL.UpdatePost(post, Account);
            var more = new List<PostModel> { new PostModel { Text = "x", Medias = "/c.jpg" }, new PostModel { Text = "y'", Medias = "/d.jpg" } };
            // Two posts go in as one batch, yet all three posts must end up with distinct
            // timestamps.
            SQL.InsertPosts(more, Account);

            var list = new List<PostModel>();
            SQL.ReadPostsTable(ref list, Account);
            // Index numbers the posts 1, 2, 3 in insertion order.
            Assert.Equal(new[] { 1, 2, 3 }, list.Select(p => p.Index));
            Assert.Equal(new[] { "O'Neil", "x", "y'" }, list.Select(p => p.Text));
            Assert.Equal(post.Medias, list[0].Medias);
            Assert.Equal(3, list.Select(p => p.Timestamp).Distinct().Count());

            // Deleting through the object given to InsertPosts removes that post.
            SQL.DeletePost(more[0], Account);
            Assert.False(SQL.CheckPostExist(more[0], Account));
            SQL.DeleteAllPosts(Account);
            list.Clear();
            SQL.ReadPostsTable(ref list, Account);
            Assert.Empty(list);
        }

        [Fact]
        public void FollowersAndNewFollowers()
        {
            // Pks 1 to 3 go in as a batch and 4 singly; 1 is deleted singly and 2 by batch,
            // leaving 3 and 4 in insertion order.
            SQL.InsertFollowers(new List<UserModel> { new UserModel { Pk = 1 }, new UserModel { Pk = 2 }, new UserModel { Pk = 3 } }, Account);
            SQL.InsertFollower(new UserModel { Pk = 4 }, Account);
            SQL.DeleteFollower(new UserModel { Pk = 1 }, Account);
            SQL.DeleteFollowers(new List<UserModel> { new UserModel { Pk = 2 } }, Account);
            var followers = new List<UserModel>();
            SQL.ReadFollowersTable(ref followers, Account);
            Assert.Equal(new long[] { 3, 4 }, followers.Select(u => u.Pk));
            // The overload taking only the account removes all its followers.
            SQL.DeleteFollowers(Account);
            followers.Clear();
            SQL.ReadFollowersTable(ref followers, Account);
            Assert.Empty(followers);

            // Minus one puts this cut-off strictly before the inserts below even if they fall in
            // the same timestamp unit.
            var before = Utilities.GetLongTimestamp() - 1;
            SQL.InsertNewFollowers(new List<UserModel> { new UserModel { Pk = 5, Username = "o'brien" } }, Account);
            SQL.InsertNewFollower(new UserModel { Pk = 6, Username = "bob" }, Account);
            var recorded = new List<UserModel>();
            // The third argument is a cut-off: with a time before the inserts nothing comes back,
            // with the current time both rows do, in insertion order and with the apostrophe kept.
            SQL.ReadNewFollowersTable(ref recorded, Account, before);
            Assert.Empty(recorded);
            SQL.ReadNewFollowersTable(ref recorded, Account, Utilities.GetLongTimestamp());
            Assert.Equal(new[] { "o'brien", "bob" }, recorded.Select(u => u.Username));

            // Deleting o'brien leaves only bob, Pk 6.
            SQL.DeleteNewFollower(recorded[0], Account);
            recorded.Clear();
            SQL.ReadNewFollowersTable(ref recorded, Account, Utilities.GetLongTimestamp());
            Assert.Equal(6, Assert.Single(recorded).Pk);
            SQL.DeleteNewFollowers(Account);
            recorded.Clear();
            SQL.ReadNewFollowersTable(ref recorded, Account, Utilities.GetLongTimestamp());
            Assert.Empty(recorded);
        }

        [Fact]
        public void DMSentAndFollowedChecks()
        {
            // Sent-DM records are per account: user 7 recorded for Account is not found under Pk
            // 101.
            Assert.False(SQL.CheckDMFollowerSentUserExist(7, Account));
            SQL.InsertDMFollowerSentUser(7, Account);
            Assert.True(SQL.CheckDMFollowerSentUserExist(7, Account));
            Assert.False(SQL.CheckDMFollowerSentUserExist(7, new AccountModel { Pk = 101 }));

            // Followed users are matched by the user's Pk; each call uses a fresh model.
            Assert.False(SQL.CheckFollowedUserExist(new UserModel { Pk = 8 }, Account));
            SQL.InsertFollowedUser(new UserModel { Pk = 8 }, Account);
            Assert.True(SQL.CheckFollowedUserExist(new UserModel { Pk = 8 }, Account));
        }

        [Fact]
        public void CommentsAndCommentUserPostsAreSeparateStores()
        {
            var comment = new CommentModel { Text = "nice'" };
            SQL.InsertComment(comment, Account);
            SQL.InsertComments(new List<CommentModel> { new CommentModel { Text = "b" } }, Account);
            comment.Text = "great";
            // Text changes before UpdateComment and the read shows great where nice' was, so the
            // comment is found by something other than Text.
            SQL.UpdateComment(comment, Account);
            Assert.True(SQL.CheckCommentExist(comment, Account));
            // A comment in the comments store is not seen by the comment-user-post check, so the
            // two stores are separate.
            Assert.False(SQL.CheckCommentUserPostExist(comment, Account));
            var comments = new List<CommentModel>();
            SQL.ReadCommentsTable(ref comments, Account);
            Assert.Equal(new[] { "great", "b" }, comments.Select(c => c.Text));

            SQL.InsertCommentUserPost(new CommentModel { Text = "u1" }, Account);
            SQL.InsertCommentUserPosts(new List<CommentModel> { new CommentModel { Text = "u2" } }, Account);
            var userPosts = new List<CommentModel>();
            SQL.ReadCommentUserPostsTable(ref userPosts, Account);
            Assert.Equal(new[] { "u1", "u2" }, userPosts.Select(c => c.Text));
            // Update and delete go through models returned by the read.
            userPosts[0].Text = "u1'";
            SQL.UpdateCommentUserPost(userPosts[0], Account);
            SQL.DeleteCommentUserPost(userPosts[1], Account);
            userPosts.Clear();
            SQL.ReadCommentUserPostsTable(ref userPosts, Account);
            Assert.Equal("u1'", Assert.Single(userPosts).Text);

            SQL.DeleteComment(comment, Account);
            SQL.DeleteAllComments(Account);
            SQL.DeleteAllCommentUserPosts(Account);
            comments.Clear();
            SQL.ReadCommentsTable(ref comments, Account);
            // Both reads fill one list, so the empty result shows both stores are empty after the
            // delete-all calls.
            SQL.ReadCommentUserPostsTable(ref comments, Account);
            Assert.Empty(comments);
        }
    }
}
