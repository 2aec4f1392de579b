/*
 * Stand-in for the InstagramApiSharp client library (not served by any registry here), backed by a
 * plain stand-in of Instagram's service. This file is that service: one JSON file named by the
 * environment variable INSTAGRAM_STANDIN, read and written on every call. Times are Unix seconds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using InstagramApiSharp.Classes.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace InstagramApiSharp.Converters.Json
{
    #region File content

    // The fields the stand-in never writes are filled by the JSON reader.
#pragma warning disable CS0649

    /// <summary>
    /// Challenge marks an account whose next password sign-in asks for a code; TwoFactor one whose
    /// every password sign-in does.
    /// </summary>
    internal class Account
    {
        public long Pk;
        public string Username = "";
        public string Password = "";
        public string FullName = "";
        public string Picture = "";
        public bool IsPrivate;
        public string Email;
        public string Phone;
        public bool Challenge;
        public bool TwoFactor;
        public List<Follow> Following = new List<Follow>();
    }

    internal class Follow
    {
        public long Pk;
        public long At;
    }

    /// <summary>
    /// Type is 1 (image), 2 (video) or 8 (album); Files are the uploaded paths.
    /// </summary>
    internal class Media
    {
        public long Pk;
        public long Owner;
        public int Type;
        public long TakenAt;
        public string Caption = "";
        public List<string> Files = new List<string>();
        public List<long> Likers = new List<long>();
        public List<long> Savers = new List<long>();
        public List<Comment> Comments = new List<Comment>();
    }

    internal class Comment
    {
        public long Pk;
        public long User;
        public string Text = "";
        public long At;
        public List<long> Likers = new List<long>();
    }

    internal class Story
    {
        public long Owner;
        public List<string> Images = new List<string>();
        public List<string> Videos = new List<string>();
        public long ExpiringAt;
    }

    internal class Direct
    {
        public long From;
        public long To;
        public string Text = "";
        public long At;
    }

    /// <summary>
    /// A code "sent" to an account, Via "email" or "sms", To the address or number.
    /// </summary>
    internal class VerificationCode
    {
        public string Username;
        public string Via;
        public string To;
        public string Code;
    }

#pragma warning restore CS0649

    #endregion

    internal class World
    {
        public static readonly object Lock = new object();
        private static readonly Random Random = new Random();
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            ContractResolver = new CamelCasePropertyNamesContractResolver(),
            NullValueHandling = NullValueHandling.Ignore,
            Formatting = Formatting.Indented
        };
        private const string Alphabet = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789-_";
        private const int PageSize = 10;

        public List<Account> Accounts = new List<Account>();
        public List<Media> Media = new List<Media>();
        public List<Story> Stories = new List<Story>();
        public List<Direct> Directs = new List<Direct>();
        public List<VerificationCode> Codes = new List<VerificationCode>();

        #region Load and save

        private static string FilePath()
        {
            var path = Environment.GetEnvironmentVariable("INSTAGRAM_STANDIN");
            if (string.IsNullOrEmpty(path))
                throw new InvalidOperationException("INSTAGRAM_STANDIN is not set");
            return path;
        }

        public static World Load()
        {
            return JsonConvert.DeserializeObject<World>(File.ReadAllText(FilePath()), Settings) ?? new World();
        }

        public void Save()
        {
            File.WriteAllText(FilePath(), JsonConvert.SerializeObject(this, Settings));
        }

        #endregion

        #region Look-ups

        public static long Now => DateTimeOffset.UtcNow.ToUnixTimeSeconds();

        public Account Account(long pk) => Accounts.FirstOrDefault(a => a.Pk == pk);

        public Account Account(string username) =>
            Accounts.FirstOrDefault(a => string.Equals(a.Username, username, StringComparison.OrdinalIgnoreCase));

        /// <summary>
        /// Takes "pk" or "pk_ownerpk"; null when there is no such media.
        /// </summary>
        public Media FindMedia(string mediaId)
        {
            var parts = (mediaId ?? "").Split('_');
            long pk, owner;
            if (parts.Length > 2 || !long.TryParse(parts[0], out pk))
                return null;
            if (parts.Length == 2 && !long.TryParse(parts[1], out owner))
                return null;
            var media = Media.FirstOrDefault(m => m.Pk == pk);
            if (media != null && parts.Length == 2 && media.Owner != long.Parse(parts[1]))
                return null;
            return media;
        }

        public static bool Follows(Account account, long pk) => account.Following.Any(f => f.Pk == pk);

        /// <summary>
        /// The accounts following pk, the newest follow first.
        /// </summary>
        public IEnumerable<Account> Followers(long pk) =>
            Accounts.Where(a => Follows(a, pk)).OrderByDescending(a => a.Following.First(f => f.Pk == pk).At);

        public IEnumerable<Account> FollowingOf(Account account) =>
            account.Following.AsEnumerable().Reverse().OrderByDescending(f => f.At).Select(f => Account(f.Pk)).Where(a => a != null);

        /// <summary>
        /// A private account's media, stories and follow lists are seen by itself and its followers.
        /// </summary>
        public static bool CanSee(Account viewer, Account owner) =>
            !owner.IsPrivate || viewer.Pk == owner.Pk || Follows(viewer, owner.Pk);

        public static string ToCode(long pk)
        {
            var code = "";
            do
            {
                code = Alphabet[(int)(pk % 64)] + code;
                pk /= 64;
            } while (pk > 0);
            return code;
        }

        public static long FromCode(string code)
        {
            long pk = 0;
            foreach (char c in code)
            {
                int digit = Alphabet.IndexOf(c);
                if (digit < 0)
                    throw new FormatException("Invalid media code: " + code);
                pk = pk * 64 + digit;
            }
            return pk;
        }

        /// <summary>
        /// One call's pages of an already ordered list. The cursor is the index of the next item,
        /// null after the last page.
        /// </summary>
        public static List<T> Page<T>(IEnumerable<T> items, PaginationParameters parameters, out string next)
        {
            int start = 0;
            if (!string.IsNullOrEmpty(parameters.NextMaxId) && (!int.TryParse(parameters.NextMaxId, out start) || start < 0))
                throw new FormatException("Invalid cursor: " + parameters.NextMaxId);
            int count = PageSize * Math.Max(1, parameters.MaxPages);
            var all = items.ToList();
            next = start + count < all.Count ? (start + count).ToString() : null;
            return all.Skip(start).Take(count).ToList();
        }

        /// <summary>
        /// "Sends" a new six-digit code by writing it into the file.
        /// </summary>
        public void SendCode(Account account, string via, string to)
        {
            lock (Random)
                Codes.Add(new VerificationCode { Username = account.Username, Via = via, To = to, Code = Random.Next(0, 1000000).ToString("D6") });
        }

        public string LastCode(Account account) =>
            Codes.LastOrDefault(c => string.Equals(c.Username, account.Username, StringComparison.OrdinalIgnoreCase))?.Code;

        #endregion

        #region Answers as the library's models

        public InstaFriendship Friendship(Account viewer, Account user) => new InstaFriendship
        {
            Pk = user.Pk,
            Following = Follows(viewer, user.Pk),
            FollowedBy = Follows(user, viewer.Pk),
            IsPrivate = user.IsPrivate
        };

        public InstaUser User(Account viewer, Account user) => new InstaUser
        {
            Pk = user.Pk,
            UserName = user.Username,
            FullName = user.FullName,
            ProfilePicUrl = user.Picture,
            IsPrivate = user.IsPrivate,
            FriendshipStatus = viewer == null ? null : Friendship(viewer, user)
        };

        public InstaMedia ToMedia(Account viewer, Media media) => new InstaMedia
        {
            Pk = media.Pk.ToString(),
            Code = ToCode(media.Pk),
            TakenAtUnix = media.TakenAt,
            MediaType = (InstaMediaType)media.Type,
            HasLiked = media.Likers.Contains(viewer.Pk),
            User = User(viewer, Account(media.Owner))
        };

        public InstaComment ToComment(Account viewer, Comment comment) => new InstaComment
        {
            Pk = comment.Pk,
            Text = comment.Text,
            HasLikedComment = comment.Likers.Contains(viewer.Pk),
            User = User(viewer, Account(comment.User))
        };

        #endregion
    }
}
