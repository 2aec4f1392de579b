/*
 * Each tab's settings, one row per account in SQL. The defaults pass the tabs' own checks.
 */
using System.Collections.Generic;

namespace MLib
{
    public class PostConfigModel
    {
        public bool Shuff;
        public bool Loop;
        // 0: random interval, 1: schedule
        public int TimeType;
        /// <summary>
        /// The defaults give a range of 30 to 60, with the minimum below the maximum.
        /// </summary>
        public int IntervalMin = 30;
        public int IntervalMax = 60;
    }

    public class DelPostConfigModel
    {
        /// <summary>
        /// Limit and the interval and loop-delay pairs recur with the same defaults across most of
        /// the tab models below.
        /// </summary>
        public int Limit = 10;
        public int IntervalMin = 30;
        public int IntervalMax = 60;
        public bool Loop;
        /// <summary>
        /// LoopDelayMin and LoopDelayMax default to 60 and 120, twice the interval defaults.
        /// </summary>
        public int LoopDelayMin = 60;
        public int LoopDelayMax = 120;
    }

    public class DMMonitorConfigModel
    {
        /// <summary>
        /// SendAfterFollow and CheckInterval both default to 10.
        /// </summary>
        public int SendAfterFollow = 10;
        public int CheckInterval = 10;
        public string Message = "";
    }

    public class DMFollowerConfigModel
    {
        public int Limit = 10;
        public int IntervalMin = 30;
        public int IntervalMax = 60;
        public bool Loop;
        public int LoopDelayMin = 60;
        public int LoopDelayMax = 120;
        /// <summary>
        /// Defaults to false like every other bool here.
        /// </summary>
        public bool NotCheckSent;
        public string Message = "";
    }

    public class FollowConfigModel
    {
        /// <summary>
        /// Type is a plain int with no named values in this file; Hashtag, Users and URL sit beside
        /// it as separate fields.
        /// </summary>
        public int Type;
        public string Hashtag = "";
        /// <summary>
        /// A new empty list per instance, so two configs never share one list.
        /// </summary>
        public List<string> Users = new List<string>();
        public string URL = "";
        public int Limit = 10;
        public int IntervalMin = 30;
        public int IntervalMax = 60;
        public bool SkipFollowed;
        public bool SkipPrivate;
        public bool Loop;
        public int LoopDelayMin = 60;
        public int LoopDelayMax = 120;
    }

    public class UnfollowConfigModel
    {
        public int Limit = 10;
        public int IntervalMin = 30;
        public int IntervalMax = 60;
        public bool Loop;
        public int LoopDelayMin = 60;
        public int LoopDelayMax = 120;
        /// <summary>
        /// Defaults to false, as does every bool in these models.
        /// </summary>
        public bool SortOldest;
    }

    public class CommentConfigModel
    {
        public string Hashtag = "";
        public int Limit = 10;
        public int IntervalMin = 30;
        public int IntervalMax = 60;
        public bool Shuff;
        public bool Loop;
        public int LoopDelayMin = 60;
        public int LoopDelayMax = 120;
    }

    public class CommentUserPostConfigModel
    {
        /// <summary>
        /// A fresh list per instance, as in FollowConfigModel.Users.
        /// </summary>
        public List<string> Users = new List<string>();
        /// <summary>
        /// Defaults to 10, the same as DMMonitorConfigModel.CheckInterval.
        /// </summary>
        public int MonitoringInterval = 10;
        public int Limit = 10;
        public int IntervalMin = 30;
        public int IntervalMax = 60;
        public bool IncludeLike;
        public bool IncludeSave;
        public bool Shuff;
    }

    public class LikeConfigModel
    {
        public int Type;
        public string Hashtag = "";
        public string UserHashtag = "";
        /// <summary>
        /// Defaults to 1, the only count here that does not default to 10.
        /// </summary>
        public int LikesPerUser = 1;
        public string URL = "";
        /// <summary>
        /// Starts empty and is never shared between instances.
        /// </summary>
        public List<string> LikerPosts = new List<string>();
        public int Limit = 10;
        public int IntervalMin = 30;
        public int IntervalMax = 60;
        public bool Loop;
        public int LoopDelayMin = 60;
        public int LoopDelayMax = 120;
    }
}
