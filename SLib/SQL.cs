/*
 * Persists per-account data in one SQLite file through a static API of create, read, check,
 * insert, update and delete calls for each table. Initialize must run first: it fixes the database
 * path, creates the file if absent and makes every table with CREATE TABLE IF NOT EXISTS, so it
 * can run on every start. After that, each call opens its own connection, runs one statement and
 * closes it, and no connection or transaction spans two calls. Rows are tied to an account through
 * a column filled from AccountModel.Pk. Config tables are meant to hold one row per account: a
 * Check call decides between Insert and Update. Most statement errors are passed to LOG.AppendLog
 * and not rethrown.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using MLib;
using ULib;
using Environment = System.Environment;

namespace SLib
{
    /// <summary>
    /// Holds only static state. The path fields and table names below are read by every method, so
    /// when Initialize changes DataPath, all later calls are redirected at once. Methods share no
    /// open handles, so once Initialize has run they can be called in any order.
    /// </summary>
    public static class SQL
    {
        // File, Directory paths

        private static string WorkDirectory = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), REG.Settings.AppName);
        /// <summary>
        /// Subfolder under WorkDirectory that holds the database. Initialize creates it because
        /// SQLite can create a missing file but not a missing directory.
        /// </summary>
        private static string DataSubDir = "data";
        /// <summary>
        /// File name of the single database; every table lives in this one file.
        /// </summary>
        private static string DataFile = "data.sqlite";
        /// <summary>
        /// Full path used in every connection string; for a work folder "C:\Work" it becomes
        /// "C:\Work\data\data.sqlite". Static initializers run in declaration order, so this one
        /// must stay below WorkDirectory, which it reads. Initialize recomputes it, because this
        /// initializer only saw the default WorkDirectory.
        /// </summary>
        private static string DataPath = Path.Combine(WorkDirectory, DataSubDir, DataFile);

        // TABLE name

        private static string Accounts_TableName = "accounts_table";
        /// <summary>
        /// Table names are spliced into the SQL text rather than bound as parameters, because
        /// SQLite parameters can only stand for values. Numeric suffixes are part of the names.
        /// Changing a name points the code at a new, empty table, which Initialize then creates,
        /// and the rows in the old table are no longer read.
        /// </summary>
        private static string PostConfigs_TableName = "post_configs_table";
        private static string Schedules_TableName = "schedules_table_1";
        private static string Posts_TableName = "posts_table";
        private static string DelPostConfigs_TableName = "del_post_configs_table";
        private static string DMMonitorConfigs_TableName = "dm_monitor_configs_table";
        private static string Followers_TableName = "followers_table";
        private static string NewFollowers_TableName = "new_followers_table";
        private static string DMFollowerConfigs_TableName = "dm_follower_configs_table_2";
        private static string DMFollowerSent_TableName = "dm_follower_sent_table";
        private static string FollowConfigs_TableName = "follow_configs_table_1";
        private static string Followed_TableName = "followed_table";
        private static string UnfollowConfigs_TableName = "unfollow_configs_table_1";
        private static string CommentConfigs_TableName = "comment_configs_table";
        private static string Comments_TableName = "comments_table";
        private static string CommentUserPostConfigs_TableName = "comment_user_post_configs_table";
        private static string CommentUserPosts_TableName = "comment_user_posts_table";
        private static string LikeConfigs_TableName = "like_configs_table_3";

        /// <summary>
        /// Must be called before any other member. It creates the data folder, rebuilds DataPath
        /// from workDir, creates the database file only when it is missing, then makes each table.
        /// Every CREATE uses IF NOT EXISTS, so existing tables and rows are kept when this runs
        /// again. It never alters the columns of a table that already exists.
        /// </summary>
        public static void Initialize(string workDir)
        {
            // Set first, because both the folder and DataPath below are derived from it.
            WorkDirectory = workDir;
            // Directory.CreateDirectory also creates any missing parent folders and does nothing
            // when the folder already exists.
            Directory.CreateDirectory(Path.Combine(WorkDirectory, DataSubDir));

            // Recomputed here. The static initializer captured the default WorkDirectory, so
            // without this line every call would keep using the default file.
            DataPath = Path.Combine(WorkDirectory, DataSubDir, DataFile);
            // The existence test keeps CreateFile, which writes a zero-byte file, from running
            // against a database that already holds data.
            if (!File.Exists(DataPath))
            {
                SQLiteConnection.CreateFile(DataPath);
                // Opens and closes a connection once on the new file. CreateConnection has no try,
                // so a file that cannot be opened stops Initialize with an exception instead of
                // being logged.
                CreateConnection();
            }

            // The tables have no foreign keys between them, so the order of these calls does not
            // matter. ExecuteCommand only logs a failure, so one bad CREATE does not stop the
            // rest.
            CreateAccountsTable();
            CreatePostConfigsTable();
            CreateSchedulesTable();
            CreatePostsTable();
            CreateDelPostConfigsTable();
            CreateDMMonitorConfigsTable();
            CreateFollowersTable();
            CreateNewFollowersTable();
            CreateDMFollowerConfigsTable();
            CreateDMFollowerSentTable();
            CreateLikeConfigsTable();
            CreateFollowConfigsTable();
            CreateFollowedTable();
            CreateUnfollowConfigsTable();
            CreateCommentConfigsTable();
            CreateCommentsTable();
            CreateCommentUserPostConfigsTable();
            CreateCommentUserPostsTable();
        }

        #region Base

        /// <summary>
        /// Opens and immediately closes a connection without catching anything, so unlike
        /// OpenConnection it lets an open failure propagate to Initialize.
        /// </summary>
        private static void CreateConnection()
        {
            // "Version=3" selects the SQLite 3 format. OpenConnection builds the same string, and
            // both read DataPath at the moment of the call.
            var sqlConnection = new SQLiteConnection("Data Source=" + DataPath + ";Version=3;");
            sqlConnection.Open();
            sqlConnection.Close();
        }

        /// <summary>
        /// Returns a new connection for a single call. A failed Open is swallowed and the
        /// connection comes back closed. The command run on it then throws: the callers' try blocks
        /// log that, and the exist checks, which have no try, let it escape. Every caller wraps the
        /// result in using.
        /// </summary>
        private static SQLiteConnection OpenConnection()
        {
            var sqlConnection = new SQLiteConnection("Data Source=" + DataPath + ";Version=3;");
            try
            {
                sqlConnection.Open();
            }
            catch
            {
            }

            return sqlConnection;
        }

        /// <summary>
        /// Closes without letting errors escape. Callers invoke it inside using, whose Dispose
        /// closes again; closing an already closed connection raises no error.
        /// </summary>
        private static void CloseConnection(SQLiteConnection sqlConnection)
        {
            try
            {
                sqlConnection.Close();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Runs one statement that returns no rows (CREATE, INSERT, UPDATE or DELETE) on its own
        /// connection. Any execution error is caught, the statement text and the message are handed
        /// to LOG.AppendLog, and the method returns normally. Callers therefore cannot tell a
        /// failed write from a successful one.
        /// </summary>
        private static void ExecuteCommand(string commandText, params SQLiteParameter[] parameters)
        {
            using (SQLiteConnection sqlConnection = OpenConnection())
            {
                var command = new SQLiteCommand(commandText, sqlConnection);
                // When no parameters are passed, the params array is empty and AddRange adds
                // nothing. Every @-name in the text must match a parameter name here exactly.
                command.Parameters.AddRange(parameters);
                try
                {
                    command.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    // The full statement is passed before the message so a failure can be matched
                    // to its command; that text includes any values inlined into it.
                    LOG.AppendLog(commandText);
                    LOG.AppendLog(ex.Message);
                }

                CloseConnection(sqlConnection);
            }
        }

        /// <summary>
        /// Doubles each single quote so a value can sit inside a '...' SQL literal; "it's" becomes
        /// "it''s", which SQLite stores as it's. Null stays null, and string interpolation turns
        /// null into an empty string, so a null field is stored as ''. Only quotes are changed.
        /// </summary>
        private static string Escape(string value)
        {
            return value?.Replace("'", "''");
        }

        #endregion

        #region Accounts Table

        /// <summary>
        /// Stores the row ID, the account's numeric id in UserID, and four text fields.
        /// ReadAccountsTable reads by column position, so any new column must go at the end.
        /// </summary>
        private static void CreateAccountsTable()
        {
            string commandText = "CREATE TABLE IF NOT EXISTS " + Accounts_TableName +
                                 " ([ID] INTEGER PRIMARY KEY UNIQUE, [UserID] INTEGER, [Username] TEXT, [Password] TEXT, [FullName] TEXT, [ProfilePicture] TEXT)";
            ExecuteCommand(commandText);
        }

        /// <summary>
        /// Appends every stored account to list without clearing it, mapping column 1 to Pk and
        /// columns 2 to 5 to the text fields. If a row fails to read, the error is logged and the
        /// rows already added stay in list. A null list makes list.Add throw inside the try, and
        /// that exception is logged too.
        /// </summary>
        public static void ReadAccountsTable(ref List<AccountModel> list)
        {
            string commandText = "SELECT * FROM " + Accounts_TableName;
            using (SQLiteConnection sqlConnection = OpenConnection())
            {
                var command = new SQLiteCommand(commandText, sqlConnection);
                try
                {
                    // GetString throws on a NULL column. InsertAccount and UpdateAccount store
                    // empty strings instead of null, which keeps these reads working.
                    SQLiteDataReader sqlReader = command.ExecuteReader();
                    while (sqlReader.Read())
                    {
                        var value = new AccountModel
                        {
                            Pk = sqlReader.GetInt64(1),
                            Username = sqlReader.GetString(2),
                            Password = sqlReader.GetString(3),
                            FullName = sqlReader.GetString(4),
                            ProfilePicture = sqlReader.GetString(5)
                        };
                        list.Add(value);
                    }
                }
                catch (Exception ex)
                {
                    LOG.AppendLog("ReadAccountsTable() - " + ex.Message);
                }

                CloseConnection(sqlConnection);
            }
        }

        /// <summary>
        /// Counts the rows whose UserID equals account.Pk; callers use the result to choose between
        /// InsertAccount and UpdateAccount. There is no try here, so an open or query failure
        /// throws to the caller.
        /// </summary>
        public static bool CheckAccountExist(AccountModel account)
        {
            // Pk is written as a quoted literal. The column's INTEGER affinity converts '42' to
            // the number 42 before comparing, so the quotes do not prevent a match. The same
            // pattern is used throughout.
            string commandText = string.Format("SELECT count(*) FROM {0} WHERE UserID='{1}'", Accounts_TableName, account.Pk);
            var count = 0;
            using (SQLiteConnection sqlConnection = OpenConnection())
            {
                count = Convert.ToInt32(new SQLiteCommand(commandText, sqlConnection).ExecuteScalar());
                CloseConnection(sqlConnection);
            }

            return count > 0;
        }

        /// <summary>
        /// Adds a row without checking for an existing one. Calling it twice with the same Pk
        /// stores two rows, and ReadAccountsTable then returns both.
        /// </summary>
        public static void InsertAccount(AccountModel account)
        {
            // Only the numeric Pk is inlined. The four text values are bound as @-parameters, with
            // null replaced by an empty string, so quotes inside them need no escaping.
            string commandText = "INSERT INTO " + Accounts_TableName + "(UserID, Username, Password, FullName, ProfilePicture) VALUES(" +
                $"'{account.Pk}', @Username, @Password, @FullName, @ProfilePicture)";

            ExecuteCommand(commandText,
                new SQLiteParameter("@Username", account.Username ?? string.Empty),
                new SQLiteParameter("@Password", account.Password ?? string.Empty),
                new SQLiteParameter("@FullName", account.FullName ?? string.Empty),
                new SQLiteParameter("@ProfilePicture", account.ProfilePicture ?? string.Empty));
        }

        /// <summary>
        /// Rewrites all four text fields of every row with this UserID. If no row matches, nothing
        /// changes and no error is raised, so a new account must be inserted first.
        /// </summary>
        public static void UpdateAccount(AccountModel account)
        {
            string commandText = $"UPDATE {Accounts_TableName} SET Username=@Username, Password=@Password, " +
                                 $"FullName=@FullName, ProfilePicture=@ProfilePicture WHERE UserID='{account.Pk}'";
            ExecuteCommand(commandText,
                new SQLiteParameter("@Username", account.Username ?? string.Empty),
                new SQLiteParameter("@Password", account.Password ?? string.Empty),
                new SQLiteParameter("@FullName", account.FullName ?? string.Empty),
                new SQLiteParameter("@ProfilePicture", account.ProfilePicture ?? string.Empty));
        }

        /// <summary>
        /// Removes only the account row. Configs, posts, followers and other rows keyed by the same
        /// Pk stay in their own tables.
        /// </summary>
        public static void DeleteAccount(AccountModel account)
        {
            string commandText = string.Format("DELETE FROM {0} WHERE UserID='{1}'", Accounts_TableName, account.Pk);
            ExecuteCommand(commandText);
        }

        #endregion

        #region PostConfigs Table

        /// <summary>
        /// Holds one row of posting settings per account: two 0/1 flags, a TimeType code and an
        /// interval range. GetPostConfig reads columns 2 to 6 by position, so the order here must
        /// match.
        /// </summary>
        private static void CreatePostConfigsTable()
        {
            string commandText = "CREATE TABLE IF NOT EXISTS " + PostConfigs_TableName +
                                 " ([ID] INTEGER PRIMARY KEY UNIQUE, [AccountID] INTEGER, [Shuff] INTEGER, [LOOP] Loop, [TimeType] INTEGER, [IntervalMin] INTEGER, [IntervalMax] INTEGER)";
            ExecuteCommand(commandText);
        }

        /// <summary>
        /// Returns a new PostConfigModel filled from the first matching row. If no row exists or
        /// the read fails, it returns the model's defaults. The break stops after one row, so extra
        /// rows for the same account are ignored.
        /// </summary>
        public static PostConfigModel GetPostConfig(AccountModel account)
        {
            string commandText = $"SELECT * FROM {PostConfigs_TableName} WHERE AccountID='{account.Pk}'";

            var config = new PostConfigModel();

            using (SQLiteConnection sqlConnection = OpenConnection())
            {
                var command = new SQLiteCommand(commandText, sqlConnection);
                try
                {
                    SQLiteDataReader sqlReader = command.ExecuteReader();
                    while (sqlReader.Read())
                    {
                        // The insert and update below store flags as 0 or 1; any nonzero value
                        // reads as true.
                        config.Shuff = sqlReader.GetInt32(2) != 0;
                        config.Loop = sqlReader.GetInt32(3) != 0;
                        config.TimeType = sqlReader.GetInt32(4);
                        config.IntervalMin = sqlReader.GetInt32(5);
                        config.IntervalMax = sqlReader.GetInt32(6);
                        sqlReader.Close();
                        break;
                    }
                }
                catch (Exception ex)
                {
                    LOG.AppendLog("GetPostConfig() - " + ex.Message);
                }

                CloseConnection(sqlConnection);
            }

            return config;
        }

        /// <summary>
        /// Counts this account's rows to decide between InsertPostConfig and UpdatePostConfig.
        /// There is no try, so failures throw.
        /// </summary>
        public static bool CheckPostConfigExist(AccountModel account)
        {
            string commandText = $"SELECT count(*) FROM {PostConfigs_TableName} WHERE AccountID='{account.Pk}'";
            var count = 0;
            using (SQLiteConnection sqlConnection = OpenConnection())
            {
                count = Convert.ToInt32(new SQLiteCommand(commandText, sqlConnection).ExecuteScalar());
                CloseConnection(sqlConnection);
            }

            return count > 0;
        }

        /// <summary>
        /// Writes a new settings row, with booleans turned into 1 or 0. It does not look for an
        /// existing row, so callers check first to keep one row per account.
        /// </summary>
        public static void InsertPostConfig(PostConfigModel config, AccountModel account)
        {
            string commandText = "INSERT INTO " + PostConfigs_TableName + "(AccountID, Shuff, Loop, TimeType, IntervalMin, IntervalMax) VALUES(" +
                $"'{account.Pk}', '{(config.Shuff ? 1 : 0)}', '{(config.Loop ? 1 : 0)}', '{config.TimeType}', '{config.IntervalMin}', '{config.IntervalMax}')";

            ExecuteCommand(commandText);
        }

        /// <summary>
        /// Overwrites all settings for the account. With no existing row, the UPDATE matches
        /// nothing and nothing is stored.
        /// </summary>
        public static void UpdatePostConfig(PostConfigModel config, AccountModel account)
        {
            string commandText =
                $"UPDATE {PostConfigs_TableName} SET Shuff='{(config.Shuff ? 1 : 0)}', Loop='{(config.Loop ? 1 : 0)}', TimeType='{config.TimeType}', " +
                $"IntervalMin='{config.IntervalMin}', IntervalMax='{config.IntervalMax}' WHERE AccountID='{account.Pk}'";
            ExecuteCommand(commandText);
        }

        public static void DeletePostConfig(AccountModel account)
        {
            string commandText = $"DELETE FROM {PostConfigs_TableName} WHERE AccountID='{account.Pk}'";
            ExecuteCommand(commandText);
        }

        #endregion

        #region Schedules Table

        /// <summary>
        /// Each schedule is identified by its own Timestamp together with AccountID. Time holds the
        /// scheduled moment as a number from Utilities.GetLongTimestamp.
        /// </summary>
        private static void CreateSchedulesTable()
        {
            string commandText = "CREATE TABLE IF NOT EXISTS " + Schedules_TableName +
                                 " ([ID] INTEGER PRIMARY KEY UNIQUE, [Timestamp] INTEGER, [AccountID] INTEGER, [Time] INTEGER)";
            ExecuteCommand(commandText);
        }

        /// <summary>
        /// Appends this account's schedules to list, converting the stored Time back with
        /// Utilities.GetLocalTimeFromLongTimestamp. Rows come in whatever order SQLite returns,
        /// because no ORDER BY is given.
        /// </summary>
        public static void ReadSchedulesTable(ref List<ScheduleModel> list, AccountModel account)
        {
            string commandText = $"SELECT * FROM {Schedules_TableName} WHERE AccountID='{account.Pk}'";

            using (SQLiteConnection sqlConnection = OpenConnection())
            {
                var command = new SQLiteCommand(commandText, sqlConnection);
                try
                {
                    SQLiteDataReader sqlReader = command.ExecuteReader();
                    while (sqlReader.Read())
                    {
                        var value = new ScheduleModel
                        {
                            Timestamp = sqlReader.GetInt64(1),
                            Time = Utilities.GetLocalTimeFromLongTimestamp(sqlReader.GetInt64(3))
                        };
                        list.Add(value);
                    }
                }
                catch (Exception ex)
                {
                    LOG.AppendLog("ReadSchedulesTable() - " + ex.Message);
                }

                CloseConnection(sqlConnection);
            }
        }

        /// <summary>
        /// Matches on both Timestamp and AccountID, so the same Timestamp under two accounts counts
        /// as two separate schedules.
        /// </summary>
        public static bool CheckScheduleExist(ScheduleModel schedule, AccountModel account)
        {
            string commandText = $"SELECT count(*) FROM {Schedules_TableName} WHERE Timestamp='{schedule.Timestamp}' AND AccountID='{account.Pk}'";
            var count = 0;
            using (SQLiteConnection sqlConnection = OpenConnection())
            {
                count = Convert.ToInt32(new SQLiteCommand(commandText, sqlConnection).ExecuteScalar());
                CloseConnection(sqlConnection);
            }

            return count > 0;
        }

        /// <summary>
        /// Converts schedule.Time with Utilities.GetLongTimestamp before storing it.
        /// ReadSchedulesTable applies the reverse conversion, so the two must stay paired.
        /// </summary>
        public static void InsertSchedule(ScheduleModel schedule, AccountModel account)
        {
            string commandText = "INSERT INTO " + Schedules_TableName + "(Timestamp, AccountID, Time) VALUES(" +
                $"'{schedule.Timestamp}', '{account.Pk}', '{Utilities.GetLongTimestamp(schedule.Time)}')";

            ExecuteCommand(commandText);
        }

        /// <summary>
        /// Changes only Time. Timestamp is the key and cannot be edited through this call.
        /// </summary>
        public static void UpdateSchedule(ScheduleModel schedule, AccountModel account)
        {
            string commandText = $"UPDATE {Schedules_TableName} SET Time='{Utilities.GetLongTimestamp(schedule.Time)}' WHERE Timestamp='{schedule.Timestamp}' AND AccountID='{account.Pk}'";
            ExecuteCommand(commandText);
        }

        public static void DeleteSchedule(ScheduleModel schedule, AccountModel account)
        {
            string commandText = $"DELETE FROM {Schedules_TableName} WHERE Timestamp='{schedule.Timestamp}' AND AccountID='{account.Pk}'";
            ExecuteCommand(commandText);
        }

        #endregion

        #region Posts Table

        /// <summary>
        /// Posts are keyed by Timestamp and AccountID. Each row holds the text and a Medias string,
        /// both stored exactly as given.
        /// </summary>
        private static void CreatePostsTable()
        {
            string commandText = "CREATE TABLE IF NOT EXISTS " + Posts_TableName +
                                 " ([ID] INTEGER PRIMARY KEY UNIQUE, [Timestamp] INTEGER, [AccountID] INTEGER, [Text] TEXT, [Medias] TEXT)";
            ExecuteCommand(commandText);
        }

        /// <summary>
        /// Appends this account's posts. Index is the 1-based position in list at the moment of
        /// adding, counting items already there: if list held 2 entries, the first row read gets
        /// Index 3. Index is not stored; it is recomputed on every read.
        /// </summary>
        public static void ReadPostsTable(ref List<PostModel> list, AccountModel account)
        {
            string commandText = $"SELECT * FROM {Posts_TableName} WHERE AccountID='{account.Pk}'";

            using (SQLiteConnection sqlConnection = OpenConnection())
            {
                var command = new SQLiteCommand(commandText, sqlConnection);
                try
                {
                    SQLiteDataReader sqlReader = command.ExecuteReader();
                    while (sqlReader.Read())
                    {
                        var value = new PostModel
                        {
                            Index = list.Count + 1,
                            Timestamp = sqlReader.GetInt64(1),
                            Text = sqlReader.GetString(3),
                            Medias = sqlReader.GetString(4)
                        };
                        list.Add(value);
                    }
                }
                catch (Exception ex)
                {
                    LOG.AppendLog("ReadPostsTable() - " + ex.Message);
                }

                CloseConnection(sqlConnection);
            }
        }

        /// <summary>
        /// Uses the same key as the other post calls: Timestamp plus AccountID.
        /// </summary>
        public static bool CheckPostExist(PostModel post, AccountModel account)
        {
            string commandText = $"SELECT count(*) FROM {Posts_TableName} WHERE Timestamp='{post.Timestamp}' AND AccountID='{account.Pk}'";
            var count = 0;
            using (SQLiteConnection sqlConnection = OpenConnection())
            {
                count = Convert.ToInt32(new SQLiteCommand(commandText, sqlConnection).ExecuteScalar());
                CloseConnection(sqlConnection);
            }

            return count > 0;
        }

        /// <summary>
        /// Text and Medias are escaped and inlined as literals; the other values are numbers.
        /// </summary>
        public static void InsertPost(PostModel post, AccountModel account)
        {
            string commandText = "INSERT INTO " + Posts_TableName + "(Timestamp, AccountID, Text, Medias) VALUES(" +
                $"'{post.Timestamp}', '{account.Pk}', '{Escape(post.Text)}', '{Escape(post.Medias)}')";

            ExecuteCommand(commandText);
        }

        /// <summary>
        /// Builds one INSERT with a tuple per post; two posts give "VALUES ('t1', '100', 'a', 'm'),
        /// ('t2', '100', 'b', 'm')". As a single statement, it succeeds or fails as a whole. An
        /// empty list leaves nothing after VALUES, SQLite rejects the statement, and ExecuteCommand
        /// only logs it.
        /// </summary>
        public static void InsertPosts(List<PostModel> list, AccountModel account)
        {
            var valuesList = new List<string>();
            foreach (PostModel post in list)
            {
                valuesList.Add($"('{post.Timestamp}', '{account.Pk}', '{Escape(post.Text)}', '{Escape(post.Medias)}')");
            }

            string commandText = "INSERT INTO " + Posts_TableName + $"(Timestamp, AccountID, Text, Medias) VALUES {string.Join(", ", valuesList)}";
            ExecuteCommand(commandText);
        }

        /// <summary>
        /// Replaces the text and media of the post with this Timestamp under the account.
        /// </summary>
        public static void UpdatePost(PostModel post, AccountModel account)
        {
            string commandText = $"UPDATE {Posts_TableName} SET Text='{Escape(post.Text)}', Medias='{Escape(post.Medias)}' WHERE Timestamp='{post.Timestamp}' AND AccountID='{account.Pk}'";
            ExecuteCommand(commandText);
        }

        public static void DeletePost(PostModel post, AccountModel account)
        {
            string commandText = $"DELETE FROM {Posts_TableName} WHERE Timestamp='{post.Timestamp}' AND AccountID='{account.Pk}'";
            ExecuteCommand(commandText);
        }

        /// <summary>
        /// Clears every post of the account, whereas DeletePost removes a single Timestamp.
        /// </summary>
        public static void DeleteAllPosts(AccountModel account)
        {
            string commandText = $"DELETE FROM {Posts_TableName} WHERE AccountID='{account.Pk}'";
            ExecuteCommand(commandText);
        }

        #endregion

        #region DelPostConfigs Table

        /// <summary>
        /// Settings for deleting posts. Limit is bracketed because LIMIT is an SQL keyword, and
        /// every statement that names the column needs the same brackets.
        /// </summary>
        private static void CreateDelPostConfigsTable()
        {
            string commandText = "CREATE TABLE IF NOT EXISTS " + DelPostConfigs_TableName +
                                 " ([ID] INTEGER PRIMARY KEY UNIQUE, [AccountID] INTEGER, [Limit] INTEGER, [IntervalMin] INTEGER, [IntervalMax] INTEGER, [Loop] INTEGER, [LoopDelayMin] INTEGER, [LoopDelayMax] INTEGER)";
            ExecuteCommand(commandText);
        }

        /// <summary>
        /// Reads the first matching row into a new model, taking columns 2 to 7 in order. If there
        /// is no row, or the read fails, the model keeps its defaults.
        /// </summary>
        public static DelPostConfigModel GetDelPostConfig(AccountModel account)
        {
            string commandText = $"SELECT * FROM {DelPostConfigs_TableName} WHERE AccountID='{account.Pk}'";

            var config = new DelPostConfigModel();

            using (SQLiteConnection sqlConnection = OpenConnection())
            {
                var command = new SQLiteCommand(commandText, sqlConnection);
                try
                {
                    SQLiteDataReader sqlReader = command.ExecuteReader();
                    while (sqlReader.Read())
                    {
                        config.Limit = sqlReader.GetInt32(2);
                        config.IntervalMin = sqlReader.GetInt32(3);
                        config.IntervalMax = sqlReader.GetInt32(4);
                        config.Loop = sqlReader.GetInt32(5) != 0;
                        config.LoopDelayMin = sqlReader.GetInt32(6);
                        config.LoopDelayMax = sqlReader.GetInt32(7);
                        sqlReader.Close();
                        break;
                    }
                }
                catch (Exception ex)
                {
                    LOG.AppendLog("GetDelPostConfig() - " + ex.Message);
                }

                CloseConnection(sqlConnection);
            }

            return config;
        }

        public static bool CheckDelPostConfigExist(AccountModel account)
        {
            string commandText = $"SELECT count(*) FROM {DelPostConfigs_TableName} WHERE AccountID='{account.Pk}'";
            var count = 0;
            using (SQLiteConnection sqlConnection = OpenConnection())
            {
                count = Convert.ToInt32(new SQLiteCommand(commandText, sqlConnection).ExecuteScalar());
                CloseConnection(sqlConnection);
            }

            return count > 0;
        }

        /// <summary>
        /// Limit and the range values are written as quoted numbers, and the INTEGER columns store
        /// them as integers.
        /// </summary>
        public static void InsertDelPostConfig(DelPostConfigModel config, AccountModel account)
        {
            string commandText = "INSERT INTO " + DelPostConfigs_TableName + "(AccountID, [Limit], IntervalMin, IntervalMax, Loop, LoopDelayMin, LoopDelayMax) VALUES(" +
                $"'{account.Pk}', '{config.Limit}', '{config.IntervalMin}', '{config.IntervalMax}', '{(config.Loop ? 1 : 0)}', '{config.LoopDelayMin}', '{config.LoopDelayMax}')";

            ExecuteCommand(commandText);
        }

        /// <summary>
        /// Overwrites all six settings. If the account has no row, nothing changes.
        /// </summary>
        public static void UpdateDelPostConfig(DelPostConfigModel config, AccountModel account)
        {
            string commandText =
                $"UPDATE {DelPostConfigs_TableName} SET [Limit]='{config.Limit}', IntervalMin='{config.IntervalMin}', IntervalMax='{config.IntervalMax}', " +
                $"Loop='{(config.Loop ? 1 : 0)}', LoopDelayMin='{config.LoopDelayMin}', LoopDelayMax='{config.LoopDelayMax}' WHERE AccountID='{account.Pk}'";
            ExecuteCommand(commandText);
        }

        public static void DeleteDelPostConfig(AccountModel account)
        {
            string commandText = $"DELETE FROM {DelPostConfigs_TableName} WHERE AccountID='{account.Pk}'";
            ExecuteCommand(commandText);
        }

        #endregion

        #region DMMonitorConfigs Table

        /// <summary>
        /// DM monitor settings per account: SendAfterFollow and CheckInterval as integers, plus the
        /// message text.
        /// </summary>
        private static void CreateDMMonitorConfigsTable()
        {
            string commandText = "CREATE TABLE IF NOT EXISTS " + DMMonitorConfigs_TableName +
                                 " ([ID] INTEGER PRIMARY KEY UNIQUE, [AccountID] INTEGER, [SendAfterFollow] INTEGER, [CheckInterval] INTEGER, [Message] TEXT)";
            ExecuteCommand(commandText);
        }

        /// <summary>
        /// Fills a new model from the first row. If the read fails partway, the fields already
        /// assigned keep their values and the rest stay at their defaults.
        /// </summary>
        public static DMMonitorConfigModel GetDMMonitorConfig(AccountModel account)
        {
            string commandText = $"SELECT * FROM {DMMonitorConfigs_TableName} WHERE AccountID='{account.Pk}'";

            var config = new DMMonitorConfigModel();

            using (SQLiteConnection sqlConnection = OpenConnection())
            {
                var command = new SQLiteCommand(commandText, sqlConnection);
                try
                {
                    SQLiteDataReader sqlReader = command.ExecuteReader();
                    while (sqlReader.Read())
                    {
                        config.SendAfterFollow = sqlReader.GetInt32(2);
                        config.CheckInterval = sqlReader.GetInt32(3);
                        config.Message = sqlReader.GetString(4);
                        sqlReader.Close();
                        break;
                    }
                }
                catch (Exception ex)
                {
                    LOG.AppendLog("GetDMMonitorConfig() - " + ex.Message);
                }

                CloseConnection(sqlConnection);
            }

            return config;
        }

        public static bool CheckDMMonitorConfigExist(AccountModel account)
        {
            string commandText = $"SELECT count(*) FROM {DMMonitorConfigs_TableName} WHERE AccountID='{account.Pk}'";
            var count = 0;
            using (SQLiteConnection sqlConnection = OpenConnection())
            {
                count = Convert.ToInt32(new SQLiteCommand(commandText, sqlConnection).ExecuteScalar());
                CloseConnection(sqlConnection);
            }

            return count > 0;
        }

        /// <summary>
        /// Message is escaped and inlined. A null message is stored as an empty string, because
        /// interpolation turns null into ''.
        /// </summary>
        public static void InsertDMMonitorConfig(DMMonitorConfigModel config, AccountModel account)
        {
            string commandText = "INSERT INTO " + DMMonitorConfigs_TableName + "(AccountID, SendAfterFollow, CheckInterval, Message) VALUES(" +
                $"'{account.Pk}', '{config.SendAfterFollow}', '{config.CheckInterval}', '{Escape(config.Message)}')";

            ExecuteCommand(commandText);
        }

        public static void UpdateDMMonitorConfig(DMMonitorConfigModel config, AccountModel account)
        {
            string commandText =
                    $"UPDATE {DMMonitorConfigs_TableName} SET SendAfterFollow='{config.SendAfterFollow}', CheckInterval='{config.CheckInterval}', Message='{Escape(config.Message)}' WHERE AccountID='{account.Pk}'";
            ExecuteCommand(commandText);
        }

        public static void DeleteDMMonitorConfig(AccountModel account)
        {
            string commandText = $"DELETE FROM {DMMonitorConfigs_TableName} WHERE AccountID='{account.Pk}'";
            ExecuteCommand(commandText);
        }

        #endregion

        #region Followers Table

        /// <summary>
        /// One row per (account, follower) pair. Nothing blocks duplicates, so inserting the same
        /// follower twice stores two rows.
        /// </summary>
        private static void CreateFollowersTable()
        {
            string commandText = "CREATE TABLE IF NOT EXISTS " + Followers_TableName + " ([ID] INTEGER PRIMARY KEY UNIQUE, [AccountID] INTEGER, [FollowerID] INTEGER)";
            ExecuteCommand(commandText);
        }

        /// <summary>
        /// Appends a UserModel for each row, carrying only Pk from column 2; this table stores no
        /// other user fields.
        /// </summary>
        public static void ReadFollowersTable(ref List<UserModel> list, AccountModel account)
        {
            string commandText = $"SELECT * FROM {Followers_TableName} WHERE AccountID='{account.Pk}'";

            using (SQLiteConnection sqlConnection = OpenConnection())
            {
                var command = new SQLiteCommand(commandText, sqlConnection);
                try
                {
                    SQLiteDataReader sqlReader = command.ExecuteReader();
                    while (sqlReader.Read())
                    {
                        long userId = sqlReader.GetInt64(2);
                        list.Add(new UserModel { Pk = userId });
                    }
                }
                catch (Exception ex)
                {
                    LOG.AppendLog("ReadFollowersTable() - " + ex.Message);
                }

                CloseConnection(sqlConnection);
            }
        }

        public static void InsertFollower(UserModel user, AccountModel account)
        {
            string commandText = $"INSERT INTO {Followers_TableName}(AccountID, FollowerID) VALUES('{account.Pk}', '{user.Pk}')";
            ExecuteCommand(commandText);
        }

        /// <summary>
        /// Batch insert in one statement; for account 100 and followers 5 and 9 it builds "VALUES
        /// ('100', '5'), ('100', '9')". An empty list leaves nothing after VALUES, SQLite rejects
        /// the statement, and the error is only logged.
        /// </summary>
        public static void InsertFollowers(List<UserModel> users, AccountModel account)
        {
            var valuesList = new List<string>();
            foreach (UserModel user in users)
            {
                valuesList.Add($"('{account.Pk}', '{user.Pk}')");
            }

            string commandText = "INSERT INTO " + Followers_TableName + $"(AccountID, FollowerID) VALUES {string.Join(", ", valuesList)}";
            ExecuteCommand(commandText);
        }

        /// <summary>
        /// Removes every row for this follower under the account, duplicates included.
        /// </summary>
        public static void DeleteFollower(UserModel user, AccountModel account)
        {
            string commandText = $"DELETE FROM {Followers_TableName} WHERE FollowerID='{user.Pk}' AND AccountID='{account.Pk}'";
            ExecuteCommand(commandText);
        }

        /// <summary>
        /// Deletes the listed followers in one statement. The Pks are numbers joined without
        /// quotes, so 5 and 9 give "FollowerID IN (5, 9)". SQLite accepts an empty "IN ()", which
        /// matches no rows.
        /// </summary>
        public static void DeleteFollowers(List<UserModel> users, AccountModel account)
        {
            string commandText = $"DELETE FROM {Followers_TableName} WHERE AccountID='{account.Pk}' AND FollowerID IN ({string.Join(", ", users.Select(u => u.Pk))})";
            ExecuteCommand(commandText);
        }

        /// <summary>
        /// This overload takes no list and clears the account's whole follower set.
        /// </summary>
        public static void DeleteFollowers(AccountModel account)
        {
            string commandText = $"DELETE FROM {Followers_TableName} WHERE AccountID='{account.Pk}'";
            ExecuteCommand(commandText);
        }

        #endregion

        #region NewFollowers Table

        /// <summary>
        /// Follower rows with a username and the time the row was recorded. The Timestamp comes
        /// from Utilities.GetLongTimestamp() at insert, not from the caller.
        /// </summary>
        private static void CreateNewFollowersTable()
        {
            string commandText = "CREATE TABLE IF NOT EXISTS " + NewFollowers_TableName + " ([ID] INTEGER PRIMARY KEY UNIQUE, [AccountID] INTEGER, [FollowerID] INTEGER, [Username] TEXT, [Timestamp] INTEGER)";
            ExecuteCommand(commandText);
        }

        /// <summary>
        /// Returns followers recorded at or before timestamp, so timestamp must use the same scale
        /// as Utilities.GetLongTimestamp(). It is inlined unquoted, as a number.
        /// </summary>
        public static void ReadNewFollowersTable(ref List<UserModel> list, AccountModel account, long timestamp)
        {
            string commandText = $"SELECT * FROM {NewFollowers_TableName} WHERE AccountID='{account.Pk}' AND Timestamp <= {timestamp}";

            using (SQLiteConnection sqlConnection = OpenConnection())
            {
                var command = new SQLiteCommand(commandText, sqlConnection);
                try
                {
                    SQLiteDataReader sqlReader = command.ExecuteReader();
                    while (sqlReader.Read())
                    {
                        long userId = sqlReader.GetInt64(2);
                        string username = sqlReader.GetString(3);
                        list.Add(new UserModel { Pk = userId, Username = username });
                    }
                }
                catch (Exception ex)
                {
                    LOG.AppendLog("ReadNewFollowersTable() - " + ex.Message);
                }

                CloseConnection(sqlConnection);
            }
        }

        public static void InsertNewFollower(UserModel user, AccountModel account)
        {
            // Stamps the row with the current value of Utilities.GetLongTimestamp(), which
            // ReadNewFollowersTable later filters on.
            string commandText = $"INSERT INTO {NewFollowers_TableName}(AccountID, FollowerID, Username, Timestamp) VALUES('{account.Pk}', '{user.Pk}', '{Escape(user.Username)}', '{Utilities.GetLongTimestamp()}')";
            ExecuteCommand(commandText);
        }

        /// <summary>
        /// Calls Utilities.GetLongTimestamp() once per user while building the text, so rows in one
        /// batch may carry different times. An empty list produces a statement SQLite rejects, and
        /// the error is only logged.
        /// </summary>
        public static void InsertNewFollowers(List<UserModel> users, AccountModel account)
        {
            var valuesList = new List<string>();
            foreach (UserModel user in users)
            {
                valuesList.Add($"('{account.Pk}', '{user.Pk}', '{Escape(user.Username)}', '{Utilities.GetLongTimestamp()}')");
            }

            string commandText = "INSERT INTO " + NewFollowers_TableName + $"(AccountID, FollowerID, Username, Timestamp) VALUES {string.Join(", ", valuesList)}";
            ExecuteCommand(commandText);
        }

        /// <summary>
        /// Removes all rows for this follower under the account, whatever their Timestamp.
        /// </summary>
        public static void DeleteNewFollower(UserModel user, AccountModel account)
        {
            string commandText = $"DELETE FROM {NewFollowers_TableName} WHERE FollowerID='{user.Pk}' AND AccountID='{account.Pk}'";
            ExecuteCommand(commandText);
        }

        public static void DeleteNewFollowers(AccountModel account)
        {
            string commandText = $"DELETE FROM {NewFollowers_TableName} WHERE AccountID='{account.Pk}'";
            ExecuteCommand(commandText);
        }

        #endregion

        #region DMFollowerConfigs Table

        /// <summary>
        /// Settings for messaging followers: limit, interval and loop delay ranges, the loop and
        /// NotCheckSent flags, and the message. GetDMFollowerConfig reads columns 2 to 9 by
        /// position.
        /// </summary>
        private static void CreateDMFollowerConfigsTable()
        {
            string commandText = "CREATE TABLE IF NOT EXISTS " + DMFollowerConfigs_TableName +
                                 " ([ID] INTEGER PRIMARY KEY UNIQUE, [AccountID] INTEGER, [Limit] INTEGER, [IntervalMin] INTEGER, [IntervalMax] INTEGER, [Loop] INTEGER, [LoopDelayMin] INTEGER, [LoopDelayMax] INTEGER, [NotCheckSent] INTEGER, [Message] TEXT)";
            ExecuteCommand(commandText);
        }

        /// <summary>
        /// Reads only the first row. If there is no row, or the read fails, defaults remain.
        /// NotCheckSent reads as true for any nonzero value.
        /// </summary>
        public static DMFollowerConfigModel GetDMFollowerConfig(AccountModel account)
        {
            string commandText = $"SELECT * FROM {DMFollowerConfigs_TableName} WHERE AccountID='{account.Pk}'";

            var config = new DMFollowerConfigModel();

            using (SQLiteConnection sqlConnection = OpenConnection())
            {
                var command = new SQLiteCommand(commandText, sqlConnection);
                try
                {
                    SQLiteDataReader sqlReader = command.ExecuteReader();
                    while (sqlReader.Read())
                    {
                        config.Limit = sqlReader.GetInt32(2);
                        config.IntervalMin = sqlReader.GetInt32(3);
                        config.IntervalMax = sqlReader.GetInt32(4);
                        config.Loop = sqlReader.GetInt32(5) != 0;
                        config.LoopDelayMin = sqlReader.GetInt32(6);
                        config.LoopDelayMax = sqlReader.GetInt32(7);
                        config.NotCheckSent = sqlReader.GetInt32(8) != 0;
                        config.Message = sqlReader.GetString(9);
                        sqlReader.Close();
                        break;
                    }
                }
                catch (Exception ex)
                {
                    LOG.AppendLog("GetDMFollowerConfig() - " + ex.Message);
                }

                CloseConnection(sqlConnection);
            }

            return config;
        }

        public static bool CheckDMFollowerConfigExist(AccountModel account)
        {
            string commandText = $"SELECT count(*) FROM {DMFollowerConfigs_TableName} WHERE AccountID='{account.Pk}'";
            var count = 0;
            using (SQLiteConnection sqlConnection = OpenConnection())
            {
                count = Convert.ToInt32(new SQLiteCommand(commandText, sqlConnection).ExecuteScalar());
                CloseConnection(sqlConnection);
            }

            return count > 0;
        }

        /// <summary>
        /// Writes all nine values in column order; booleans become 1 or 0 and Message is escaped.
        /// </summary>
        public static void InsertDMFollowerConfig(DMFollowerConfigModel config, AccountModel account)
        {
            string commandText = "INSERT INTO " + DMFollowerConfigs_TableName + "(AccountID, [Limit], IntervalMin, IntervalMax, Loop, LoopDelayMin, LoopDelayMax, NotCheckSent, Message) VALUES(" +
                $"'{account.Pk}', '{config.Limit}', '{config.IntervalMin}', '{config.IntervalMax}', '{(config.Loop ? 1 : 0)}', '{config.LoopDelayMin}', '{config.LoopDelayMax}', '{(config.NotCheckSent ? 1 : 0)}', '{Escape(config.Message)}')";

            ExecuteCommand(commandText);
        }

        public static void UpdateDMFollowerConfig(DMFollowerConfigModel config, AccountModel account)
        {
            string commandText =
                    $"UPDATE {DMFollowerConfigs_TableName} SET [Limit]='{config.Limit}', IntervalMin='{config.IntervalMin}', IntervalMax='{config.IntervalMax}', Loop='{(config.Loop ? 1:0)}', " +
                    $"LoopDelayMin='{config.LoopDelayMin}', LoopDelayMax='{config.LoopDelayMax}', NotCheckSent='{(config.NotCheckSent ? 1 : 0)}', Message='{Escape(config.Message)}' WHERE AccountID='{account.Pk}'";
            ExecuteCommand(commandText);
        }

        public static void DeleteDMFollowerConfig(AccountModel account)
        {
            string commandText = $"DELETE FROM {DMFollowerConfigs_TableName} WHERE AccountID='{account.Pk}'";
            ExecuteCommand(commandText);
        }
        
        #endregion

        #region DMFollowerSent Table

        /// <summary>
        /// Records which users each account has messaged. AccountID is TEXT here, so Pk is stored
        /// and compared as text. The insert and the check quote it the same way, so they match.
        /// </summary>
        private static void CreateDMFollowerSentTable()
        {
            string commandText = "CREATE TABLE IF NOT EXISTS " + DMFollowerSent_TableName + " ([ID] INTEGER PRIMARY KEY UNIQUE, [AccountID] TEXT, [UserID] INTEGER)";
            ExecuteCommand(commandText);
        }

        /// <summary>
        /// Returns true when InsertDMFollowerSentUser has recorded this user id for the account.
        /// There is no try, so failures throw.
        /// </summary>
        public static bool CheckDMFollowerSentUserExist(long userId, AccountModel account)
        {
            string commandText = $"SELECT count(*) FROM {DMFollowerSent_TableName} WHERE AccountID='{account.Pk}' AND UserID='{userId}'";
            var count = 0;
            using (SQLiteConnection sqlConnection = OpenConnection())
            {
                count = Convert.ToInt32(new SQLiteCommand(commandText, sqlConnection).ExecuteScalar());
                CloseConnection(sqlConnection);
            }

            return count > 0;
        }

        /// <summary>
        /// Does not check for an existing row. Duplicates only raise the count, and
        /// CheckDMFollowerSentUserExist still returns true.
        /// </summary>
        public static void InsertDMFollowerSentUser(long userId, AccountModel account)
        {
            string commandText = $"INSERT INTO {DMFollowerSent_TableName}(AccountID, UserID) VALUES('{account.Pk}', '{userId}')";
            ExecuteCommand(commandText);
        }

        #endregion

        #region FollowConfigs Table

        /// <summary>
        /// Follow settings: a Type code, a hashtag, a user list stored as one newline-joined text,
        /// a URL, the limit and ranges, and three flags. Columns 2 to 13 are read by position.
        /// </summary>
        private static void CreateFollowConfigsTable()
        {
            string commandText = "CREATE TABLE IF NOT EXISTS " + FollowConfigs_TableName +
                                 " ([ID] INTEGER PRIMARY KEY UNIQUE, [AccountID] INTEGER, [Type] INTEGER, [Hashtag] TEXT, [Users] TEXT, [URL] TEXT, [Limit] INTEGER, [IntervalMin] INTEGER, [IntervalMax] INTEGER, [SkipFollowed] INTEGER, [SkipPrivate] INTEGER, [Loop] INTEGER, [LoopDelayMin] INTEGER, [LoopDelayMax] INTEGER)";
            ExecuteCommand(commandText);
        }

        public static FollowConfigModel GetFollowConfig(AccountModel account)
        {
            string commandText = $"SELECT * FROM {FollowConfigs_TableName} WHERE AccountID='{account.Pk}'";

            var config = new FollowConfigModel();

            using (SQLiteConnection sqlConnection = OpenConnection())
            {
                var command = new SQLiteCommand(commandText, sqlConnection);
                try
                {
                    SQLiteDataReader sqlReader = command.ExecuteReader();
                    while (sqlReader.Read())
                    {
                        config.Type = sqlReader.GetInt32(2);
                        config.Hashtag = sqlReader.GetString(3);
                        // Splits on Environment.NewLine and drops empty entries, reversing the
                        // join used on write. On Windows, a stored "a\r\n\r\nb" reads back as "a"
                        // and "b".
                        config.Users = sqlReader.GetString(4).Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries).ToList();
                        config.URL = sqlReader.GetString(5);
                        config.Limit = sqlReader.GetInt32(6);
                        config.IntervalMin = sqlReader.GetInt32(7);
                        config.IntervalMax = sqlReader.GetInt32(8);
                        config.SkipFollowed = sqlReader.GetInt32(9) != 0;
                        config.SkipPrivate = sqlReader.GetInt32(10) != 0;
                        config.Loop = sqlReader.GetInt32(11) != 0;
                        config.LoopDelayMin = sqlReader.GetInt32(12);
                        config.LoopDelayMax = sqlReader.GetInt32(13);
                        sqlReader.Close();
                        break;
                    }
                }
                catch (Exception ex)
                {
                    LOG.AppendLog("GetFollowConfig() - " + ex.Message);
                }

                CloseConnection(sqlConnection);
            }

            return config;
        }

        public static bool CheckFollowConfigExist(AccountModel account)
        {
            string commandText = $"SELECT count(*) FROM {FollowConfigs_TableName} WHERE AccountID='{account.Pk}'";
            var count = 0;
            using (SQLiteConnection sqlConnection = OpenConnection())
            {
                count = Convert.ToInt32(new SQLiteCommand(commandText, sqlConnection).ExecuteScalar());
                CloseConnection(sqlConnection);
            }

            return count > 0;
        }

        /// <summary>
        /// config.Users must not be null. string.Join throws on a null list while the text is being
        /// built, before ExecuteCommand's try, so the exception reaches the caller. A user entry
        /// that itself contains a newline is read back as two entries.
        /// </summary>
        public static void InsertFollowConfig(FollowConfigModel config, AccountModel account)
        {
            string commandText = "INSERT INTO " + FollowConfigs_TableName + "(AccountID, Type, Hashtag, Users, URL, [Limit], IntervalMin, IntervalMax, SkipFollowed, SkipPrivate, Loop, LoopDelayMin, LoopDelayMax) VALUES(" +
                $"'{account.Pk}', '{config.Type}', '{Escape(config.Hashtag)}', '{Escape(string.Join(Environment.NewLine, config.Users))}', '{Escape(config.URL)}', '{config.Limit}', '{config.IntervalMin}', '{config.IntervalMax}', '{(config.SkipFollowed ? 1 : 0)}', '{(config.SkipPrivate ? 1 : 0)}', '{(config.Loop ? 1 : 0)}', '{config.LoopDelayMin}', '{config.LoopDelayMax}')";

            ExecuteCommand(commandText);
        }

        /// <summary>
        /// Rewrites all thirteen settings for the account, with the same non-null requirement on
        /// config.Users.
        /// </summary>
        public static void UpdateFollowConfig(FollowConfigModel config, AccountModel account)
        {
            string commandText =
                $"UPDATE {FollowConfigs_TableName} SET Type='{config.Type}', Hashtag='{Escape(config.Hashtag)}', Users='{Escape(string.Join(Environment.NewLine, config.Users))}', URL='{Escape(config.URL)}', " +
                $"[Limit]='{config.Limit}', IntervalMin='{config.IntervalMin}', IntervalMax='{config.IntervalMax}', SkipFollowed='{(config.SkipFollowed ? 1 : 0)}', SkipPrivate='{(config.SkipPrivate ? 1 : 0)}', " +
                $"Loop='{(config.Loop ? 1 : 0)}', LoopDelayMin='{config.LoopDelayMin}', LoopDelayMax='{config.LoopDelayMax}' WHERE AccountID='{account.Pk}'";
            ExecuteCommand(commandText);
        }

        public static void DeleteFollowConfig(AccountModel account)
        {
            string commandText = $"DELETE FROM {FollowConfigs_TableName} WHERE AccountID='{account.Pk}'";
            ExecuteCommand(commandText);
        }

        #endregion

        #region Followed Table

        /// <summary>
        /// Users each account has already followed, one row per pair.
        /// </summary>
        private static void CreateFollowedTable()
        {
            string commandText = "CREATE TABLE IF NOT EXISTS " + Followed_TableName + " ([ID] INTEGER PRIMARY KEY UNIQUE, [AccountID] INTEGER, [UserID] INTEGER)";
            ExecuteCommand(commandText);
        }

        /// <summary>
        /// Returns true when InsertFollowedUser has recorded this user for the account.
        /// </summary>
        public static bool CheckFollowedUserExist(UserModel user, AccountModel account)
        {
            string commandText = $"SELECT count(*) FROM {Followed_TableName} WHERE AccountID='{account.Pk}' AND UserID='{user.Pk}'";
            var count = 0;
            using (SQLiteConnection sqlConnection = OpenConnection())
            {
                count = Convert.ToInt32(new SQLiteCommand(commandText, sqlConnection).ExecuteScalar());
                CloseConnection(sqlConnection);
            }

            return count > 0;
        }

        /// <summary>
        /// Appends the pair without checking. Duplicates are possible, and the check above still
        /// returns true for them.
        /// </summary>
        public static void InsertFollowedUser(UserModel user, AccountModel account)
        {
            string commandText = $"INSERT INTO {Followed_TableName}(AccountID, UserID) VALUES('{account.Pk}', '{user.Pk}')";
            ExecuteCommand(commandText);
        }

        #endregion

        #region UnfollowConfigs Table

        /// <summary>
        /// Unfollow settings: limit, interval and loop delay ranges, the loop flag, and SortOldest
        /// in column 8.
        /// </summary>
        private static void CreateUnfollowConfigsTable()
        {
            string commandText = "CREATE TABLE IF NOT EXISTS " + UnfollowConfigs_TableName +
                                 " ([ID] INTEGER PRIMARY KEY UNIQUE, [AccountID] INTEGER, [Limit] INTEGER, [IntervalMin] INTEGER, [IntervalMax] INTEGER, [Loop] INTEGER, [LoopDelayMin] INTEGER, [LoopDelayMax] INTEGER, [SortOldest] INTEGER)";
            ExecuteCommand(commandText);
        }

        /// <summary>
        /// Reads the first row, columns 2 to 8, into a new model. If there is no row, or a read
        /// fails partway, the fields not yet set keep their defaults.
        /// </summary>
        public static UnfollowConfigModel GetUnfollowConfig(AccountModel account)
        {
            string commandText = $"SELECT * FROM {UnfollowConfigs_TableName} WHERE AccountID='{account.Pk}'";

            var config = new UnfollowConfigModel();

            using (SQLiteConnection sqlConnection = OpenConnection())
            {
                var command = new SQLiteCommand(commandText, sqlConnection);
                try
                {
                    SQLiteDataReader sqlReader = command.ExecuteReader();
                    while (sqlReader.Read())
                    {
                        config.Limit = sqlReader.GetInt32(2);
                        config.IntervalMin = sqlReader.GetInt32(3);
                        config.IntervalMax = sqlReader.GetInt32(4);
                        config.Loop = sqlReader.GetInt32(5) != 0;
                        config.LoopDelayMin = sqlReader.GetInt32(6);
                        config.LoopDelayMax = sqlReader.GetInt32(7);
                        config.SortOldest = sqlReader.GetInt32(8) != 0;
                        sqlReader.Close();
                        break;
                    }
                }
                catch (Exception ex)
                {
                    LOG.AppendLog("GetUnfollowConfig() - " + ex.Message);
                }

                CloseConnection(sqlConnection);
            }

            return config;
        }

        public static bool CheckUnfollowConfigExist(AccountModel account)
        {
            string commandText = $"SELECT count(*) FROM {UnfollowConfigs_TableName} WHERE AccountID='{account.Pk}'";
            var count = 0;
            using (SQLiteConnection sqlConnection = OpenConnection())
            {
                count = Convert.ToInt32(new SQLiteCommand(commandText, sqlConnection).ExecuteScalar());
                CloseConnection(sqlConnection);
            }

            return count > 0;
        }

        /// <summary>
        /// Writes the limit, the ranges, the loop flag and SortOldest in column order, with the flags
        /// as 1 or 0.
        /// </summary>
        public static void InsertUnfollowConfig(UnfollowConfigModel config, AccountModel account)
        {
            string commandText = "INSERT INTO " + UnfollowConfigs_TableName + "(AccountID, [Limit], IntervalMin, IntervalMax, Loop, LoopDelayMin, LoopDelayMax, SortOldest) VALUES(" +
                $"'{account.Pk}', '{config.Limit}', '{config.IntervalMin}', '{config.IntervalMax}', '{(config.Loop ? 1 : 0)}', '{config.LoopDelayMin}', '{config.LoopDelayMax}', @SortOldest)";

            ExecuteCommand(commandText, new SQLiteParameter("@SortOldest", config.SortOldest ? 1 : 0));
        }

        /// <summary>
        /// Overwrites the same seven values that InsertUnfollowConfig writes.
        /// </summary>
        public static void UpdateUnfollowConfig(UnfollowConfigModel config, AccountModel account)
        {
            string commandText =
                $"UPDATE {UnfollowConfigs_TableName} SET [Limit]='{config.Limit}', IntervalMin='{config.IntervalMin}', IntervalMax='{config.IntervalMax}', " +
                $"Loop='{(config.Loop ? 1 : 0)}', LoopDelayMin='{config.LoopDelayMin}', LoopDelayMax='{config.LoopDelayMax}', SortOldest=@SortOldest WHERE AccountID='{account.Pk}'";
            ExecuteCommand(commandText, new SQLiteParameter("@SortOldest", config.SortOldest ? 1 : 0));
        }

        public static void DeleteUnfollowConfig(AccountModel account)
        {
            string commandText = $"DELETE FROM {UnfollowConfigs_TableName} WHERE AccountID='{account.Pk}'";
            ExecuteCommand(commandText);
        }

        #endregion

        #region CommentConfigs Table

        /// <summary>
        /// Comment settings: hashtag text, limit, interval range, shuffle and loop flags, and a
        /// loop delay range. They are read by position from columns 2 to 9.
        /// </summary>
        private static void CreateCommentConfigsTable()
        {
            string commandText = "CREATE TABLE IF NOT EXISTS " + CommentConfigs_TableName +
                                 " ([ID] INTEGER PRIMARY KEY UNIQUE, [AccountID] INTEGER, [Hashtag] TEXT, [Limit] INTEGER, [IntervalMin] INTEGER, [IntervalMax] INTEGER, [Shuff] INTEGER, [Loop] INTEGER, [LoopDelayMin] INTEGER, [LoopDelayMax] INTEGER)";
            ExecuteCommand(commandText);
        }

        /// <summary>
        /// Takes only the first row; otherwise the model's defaults are returned.
        /// </summary>
        public static CommentConfigModel GetCommentConfig(AccountModel account)
        {
            string commandText = $"SELECT * FROM {CommentConfigs_TableName} WHERE AccountID='{account.Pk}'";

            var config = new CommentConfigModel();

            using (SQLiteConnection sqlConnection = OpenConnection())
            {
                var command = new SQLiteCommand(commandText, sqlConnection);
                try
                {
                    SQLiteDataReader sqlReader = command.ExecuteReader();
                    while (sqlReader.Read())
                    {
                        config.Hashtag = sqlReader.GetString(2);
                        config.Limit = sqlReader.GetInt32(3);
                        config.IntervalMin = sqlReader.GetInt32(4);
                        config.IntervalMax = sqlReader.GetInt32(5);
                        config.Shuff = sqlReader.GetInt32(6) != 0;
                        config.Loop = sqlReader.GetInt32(7) != 0;
                        config.LoopDelayMin = sqlReader.GetInt32(8);
                        config.LoopDelayMax = sqlReader.GetInt32(9);
                        sqlReader.Close();
                        break;
                    }
                }
                catch (Exception ex)
                {
                    LOG.AppendLog("GetCommentConfig() - " + ex.Message);
                }

                CloseConnection(sqlConnection);
            }

            return config;
        }

        /// <summary>
        /// Counts this account's rows to choose between InsertCommentConfig and
        /// UpdateCommentConfig. It throws on failure.
        /// </summary>
        public static bool CheckCommentConfigExist(AccountModel account)
        {
            string commandText = $"SELECT count(*) FROM {CommentConfigs_TableName} WHERE AccountID='{account.Pk}'";
            var count = 0;
            using (SQLiteConnection sqlConnection = OpenConnection())
            {
                count = Convert.ToInt32(new SQLiteCommand(commandText, sqlConnection).ExecuteScalar());
                CloseConnection(sqlConnection);
            }

            return count > 0;
        }

        /// <summary>
        /// Hashtag is escaped and the two flags become 1 or 0.
        /// </summary>
        public static void InsertCommentConfig(CommentConfigModel config, AccountModel account)
        {
            string commandText = "INSERT INTO " + CommentConfigs_TableName + "(AccountID, Hashtag, [Limit], IntervalMin, IntervalMax, Shuff, Loop, LoopDelayMin, LoopDelayMax) VALUES(" +
                $"'{account.Pk}', '{Escape(config.Hashtag)}', '{config.Limit}', '{config.IntervalMin}', '{config.IntervalMax}', '{(config.Shuff ? 1 : 0)}', '{(config.Loop ? 1 : 0)}', '{config.LoopDelayMin}', '{config.LoopDelayMax}')";

            ExecuteCommand(commandText);
        }

        public static void UpdateCommentConfig(CommentConfigModel config, AccountModel account)
        {
            string commandText =
                $"UPDATE {CommentConfigs_TableName} SET Hashtag='{Escape(config.Hashtag)}', [Limit]='{config.Limit}', IntervalMin='{config.IntervalMin}', IntervalMax='{config.IntervalMax}', " +
                $"Shuff='{(config.Shuff ? 1 : 0)}', Loop='{(config.Loop ? 1 : 0)}', LoopDelayMin='{config.LoopDelayMin}', LoopDelayMax='{config.LoopDelayMax}' WHERE AccountID='{account.Pk}'";
            ExecuteCommand(commandText);
        }

        public static void DeleteCommentConfig(AccountModel account)
        {
            string commandText = $"DELETE FROM {CommentConfigs_TableName} WHERE AccountID='{account.Pk}'";
            ExecuteCommand(commandText);
        }

        #endregion

        #region Comments Table

        /// <summary>
        /// Comment texts keyed by Timestamp and AccountID; it has the same shape as the posts
        /// table, without media.
        /// </summary>
        private static void CreateCommentsTable()
        {
            string commandText = "CREATE TABLE IF NOT EXISTS " + Comments_TableName +
                                 " ([ID] INTEGER PRIMARY KEY UNIQUE, [Timestamp] INTEGER, [AccountID] INTEGER, [Text] TEXT)";
            ExecuteCommand(commandText);
        }

        /// <summary>
        /// Appends comments with a 1-based Index counted from the current size of list. The value
        /// is not stored, so reading into a fresh list always numbers from 1.
        /// </summary>
        public static void ReadCommentsTable(ref List<CommentModel> list, AccountModel account)
        {
            string commandText = $"SELECT * FROM {Comments_TableName} WHERE AccountID='{account.Pk}'";

            using (SQLiteConnection sqlConnection = OpenConnection())
            {
                var command = new SQLiteCommand(commandText, sqlConnection);
                try
                {
                    SQLiteDataReader sqlReader = command.ExecuteReader();
                    while (sqlReader.Read())
                    {
                        var value = new CommentModel
                        {
                            Index = list.Count + 1,
                            Timestamp = sqlReader.GetInt64(1),
                            Text = sqlReader.GetString(3)
                        };
                        list.Add(value);
                    }
                }
                catch (Exception ex)
                {
                    LOG.AppendLog("ReadCommentsTable() - " + ex.Message);
                }

                CloseConnection(sqlConnection);
            }
        }

        public static bool CheckCommentExist(CommentModel comment, AccountModel account)
        {
            string commandText = $"SELECT count(*) FROM {Comments_TableName} WHERE Timestamp='{comment.Timestamp}' AND AccountID='{account.Pk}'";
            var count = 0;
            using (SQLiteConnection sqlConnection = OpenConnection())
            {
                count = Convert.ToInt32(new SQLiteCommand(commandText, sqlConnection).ExecuteScalar());
                CloseConnection(sqlConnection);
            }

            return count > 0;
        }

        /// <summary>
        /// A single insert that does not consult CheckCommentExist. A repeated Timestamp stores two
        /// rows, and later updates or deletes by that key affect both.
        /// </summary>
        public static void InsertComment(CommentModel comment, AccountModel account)
        {
            string commandText = "INSERT INTO " + Comments_TableName + "(Timestamp, AccountID, Text) VALUES(" +
                $"'{comment.Timestamp}', '{account.Pk}', '{Escape(comment.Text)}')";

            ExecuteCommand(commandText);
        }

        /// <summary>
        /// One multi-row INSERT that succeeds or fails as a whole. An empty list gives a statement
        /// SQLite rejects, and the error is only logged.
        /// </summary>
        public static void InsertComments(List<CommentModel> list, AccountModel account)
        {
            var valuesList = new List<string>();
            foreach (CommentModel comment in list)
            {
                valuesList.Add($"('{comment.Timestamp}', '{account.Pk}', '{Escape(comment.Text)}')");
            }

            string commandText = "INSERT INTO " + Comments_TableName + $"(Timestamp, AccountID, Text) VALUES {string.Join(", ", valuesList)}";
            ExecuteCommand(commandText);
        }

        public static void UpdateComment(CommentModel comment, AccountModel account)
        {
            string commandText = $"UPDATE {Comments_TableName} SET Text='{Escape(comment.Text)}' WHERE Timestamp='{comment.Timestamp}' AND AccountID='{account.Pk}'";
            ExecuteCommand(commandText);
        }

        public static void DeleteComment(CommentModel comment, AccountModel account)
        {
            string commandText = $"DELETE FROM {Comments_TableName} WHERE Timestamp='{comment.Timestamp}' AND AccountID='{account.Pk}'";
            ExecuteCommand(commandText);
        }

        /// <summary>
        /// Removes all comments of the account.
        /// </summary>
        public static void DeleteAllComments(AccountModel account)
        {
            string commandText = $"DELETE FROM {Comments_TableName} WHERE AccountID='{account.Pk}'";
            ExecuteCommand(commandText);
        }

        #endregion

        #region CommentUserPostConfigs Table

        /// <summary>
        /// Settings for commenting on watched users' posts: a user list as text, a monitoring
        /// interval, a limit and range, and three flags. They are read by position from columns 2
        /// to 9.
        /// </summary>
        private static void CreateCommentUserPostConfigsTable()
        {
            string commandText = "CREATE TABLE IF NOT EXISTS " + CommentUserPostConfigs_TableName +
                                 " ([ID] INTEGER PRIMARY KEY UNIQUE, [AccountID] INTEGER, [Users] TEXT, [MonitoringInterval] INTEGER, [Limit] INTEGER, [IntervalMin] INTEGER, [IntervalMax] INTEGER, [IncludeLike] INTEGER, [IncludeSave] INTEGER, [Shuff] INTEGER)";
            ExecuteCommand(commandText);
        }

        public static CommentUserPostConfigModel GetCommentUserPostConfig(AccountModel account)
        {
            string commandText = $"SELECT * FROM {CommentUserPostConfigs_TableName} WHERE AccountID='{account.Pk}'";

            var config = new CommentUserPostConfigModel();

            using (SQLiteConnection sqlConnection = OpenConnection())
            {
                var command = new SQLiteCommand(commandText, sqlConnection);
                try
                {
                    SQLiteDataReader sqlReader = command.ExecuteReader();
                    while (sqlReader.Read())
                    {
                        // Splits on both newlines and commas and drops empty pieces. An entry
                        // saved as "a,b" therefore comes back as two entries, "a" and "b".
                        config.Users = sqlReader.GetString(2).Split(new[] { Environment.NewLine, "," }, StringSplitOptions.RemoveEmptyEntries).ToList();
                        config.MonitoringInterval = sqlReader.GetInt32(3);
                        config.Limit = sqlReader.GetInt32(4);
                        config.IntervalMin = sqlReader.GetInt32(5);
                        config.IntervalMax = sqlReader.GetInt32(6);
                        config.IncludeLike = sqlReader.GetInt32(7) != 0;
                        config.IncludeSave = sqlReader.GetInt32(8) != 0;
                        config.Shuff = sqlReader.GetInt32(9) != 0;
                        sqlReader.Close();
                        break;
                    }
                }
                catch (Exception ex)
                {
                    LOG.AppendLog("GetCommentUserPostConfig() - " + ex.Message);
                }

                CloseConnection(sqlConnection);
            }

            return config;
        }

        /// <summary>
        /// Counts this account's rows to choose between insert and update. It throws on failure.
        /// </summary>
        public static bool CheckCommentUserPostConfigExist(AccountModel account)
        {
            string commandText = $"SELECT count(*) FROM {CommentUserPostConfigs_TableName} WHERE AccountID='{account.Pk}'";
            var count = 0;
            using (SQLiteConnection sqlConnection = OpenConnection())
            {
                count = Convert.ToInt32(new SQLiteCommand(commandText, sqlConnection).ExecuteScalar());
                CloseConnection(sqlConnection);
            }

            return count > 0;
        }

        /// <summary>
        /// Users is joined with newlines and escaped. A null list throws in string.Join before the
        /// statement runs.
        /// </summary>
        public static void InsertCommentUserPostConfig(CommentUserPostConfigModel config, AccountModel account)
        {
            string commandText = "INSERT INTO " + CommentUserPostConfigs_TableName + "(AccountID, Users, MonitoringInterval, [Limit], IntervalMin, IntervalMax, IncludeLike, IncludeSave, Shuff) VALUES(" +
                $"'{account.Pk}', '{Escape(string.Join(Environment.NewLine, config.Users))}', '{config.MonitoringInterval}', '{config.Limit}', '{config.IntervalMin}', '{config.IntervalMax}', '{(config.IncludeLike ? 1 : 0)}', '{(config.IncludeSave ? 1 : 0)}', '{(config.Shuff ? 1 : 0)}')";

            ExecuteCommand(commandText);
        }

        /// <summary>
        /// Uses the same layout as the insert. MonitoringInterval is bracketed here even though it
        /// is not a keyword; SQLite accepts brackets around any name.
        /// </summary>
        public static void UpdateCommentUserPostConfig(CommentUserPostConfigModel config, AccountModel account)
        {
            string commandText =
                $"UPDATE {CommentUserPostConfigs_TableName} SET Users='{Escape(string.Join(Environment.NewLine, config.Users))}', [MonitoringInterval]='{config.MonitoringInterval}', " +
                $"[Limit]='{config.Limit}', IntervalMin='{config.IntervalMin}', IntervalMax='{config.IntervalMax}', " +
                $"IncludeLike='{(config.IncludeLike ? 1 : 0)}', IncludeSave='{(config.IncludeSave ? 1 : 0)}', Shuff='{(config.Shuff ? 1 : 0)}' WHERE AccountID='{account.Pk}'";
            ExecuteCommand(commandText);
        }

        public static void DeleteCommentUserPostConfig(AccountModel account)
        {
            string commandText = $"DELETE FROM {CommentUserPostConfigs_TableName} WHERE AccountID='{account.Pk}'";
            ExecuteCommand(commandText);
        }

        #endregion

        #region CommentUserPosts Table

        /// <summary>
        /// Same columns as the comments table but a separate store; its rows are also read into
        /// CommentModel.
        /// </summary>
        private static void CreateCommentUserPostsTable()
        {
            string commandText = "CREATE TABLE IF NOT EXISTS " + CommentUserPosts_TableName +
                                 " ([ID] INTEGER PRIMARY KEY UNIQUE, [Timestamp] INTEGER, [AccountID] INTEGER, [Text] TEXT)";
            ExecuteCommand(commandText);
        }

        /// <summary>
        /// Index numbering works as in ReadCommentsTable: it is 1-based and continues from the
        /// current count of list.
        /// </summary>
        public static void ReadCommentUserPostsTable(ref List<CommentModel> list, AccountModel account)
        {
            string commandText = $"SELECT * FROM {CommentUserPosts_TableName} WHERE AccountID='{account.Pk}'";

            using (SQLiteConnection sqlConnection = OpenConnection())
            {
                var command = new SQLiteCommand(commandText, sqlConnection);
                try
                {
                    SQLiteDataReader sqlReader = command.ExecuteReader();
                    while (sqlReader.Read())
                    {
                        var value = new CommentModel
                        {
                            Index = list.Count + 1,
                            Timestamp = sqlReader.GetInt64(1),
                            Text = sqlReader.GetString(3)
                        };
                        list.Add(value);
                    }
                }
                catch (Exception ex)
                {
                    LOG.AppendLog("ReadCommentUserPostsTable() - " + ex.Message);
                }

                CloseConnection(sqlConnection);
            }
        }

        /// <summary>
        /// The key is Timestamp plus AccountID, checked against this table only, not the comments
        /// table.
        /// </summary>
        public static bool CheckCommentUserPostExist(CommentModel comment, AccountModel account)
        {
            string commandText = $"SELECT count(*) FROM {CommentUserPosts_TableName} WHERE Timestamp='{comment.Timestamp}' AND AccountID='{account.Pk}'";
            var count = 0;
            using (SQLiteConnection sqlConnection = OpenConnection())
            {
                count = Convert.ToInt32(new SQLiteCommand(commandText, sqlConnection).ExecuteScalar());
                CloseConnection(sqlConnection);
            }

            return count > 0;
        }

        public static void InsertCommentUserPost(CommentModel comment, AccountModel account)
        {
            string commandText = "INSERT INTO " + CommentUserPosts_TableName + "(Timestamp, AccountID, Text) VALUES(" +
                $"'{comment.Timestamp}', '{account.Pk}', '{Escape(comment.Text)}')";

            ExecuteCommand(commandText);
        }

        /// <summary>
        /// Batch insert in one statement. An empty list is rejected by SQLite, and the error is
        /// only logged.
        /// </summary>
        public static void InsertCommentUserPosts(List<CommentModel> list, AccountModel account)
        {
            var valuesList = new List<string>();
            foreach (CommentModel comment in list)
            {
                valuesList.Add($"('{comment.Timestamp}', '{account.Pk}', '{Escape(comment.Text)}')");
            }

            string commandText = "INSERT INTO " + CommentUserPosts_TableName + $"(Timestamp, AccountID, Text) VALUES {string.Join(", ", valuesList)}";
            ExecuteCommand(commandText);
        }

        public static void UpdateCommentUserPost(CommentModel comment, AccountModel account)
        {
            string commandText = $"UPDATE {CommentUserPosts_TableName} SET Text='{Escape(comment.Text)}' WHERE Timestamp='{comment.Timestamp}' AND AccountID='{account.Pk}'";
            ExecuteCommand(commandText);
        }

        public static void DeleteCommentUserPost(CommentModel comment, AccountModel account)
        {
            string commandText = $"DELETE FROM {CommentUserPosts_TableName} WHERE Timestamp='{comment.Timestamp}' AND AccountID='{account.Pk}'";
            ExecuteCommand(commandText);
        }

        /// <summary>
        /// Removes all of this table's rows for the account and leaves the comments table
        /// untouched.
        /// </summary>
        public static void DeleteAllCommentUserPosts(AccountModel account)
        {
            string commandText = $"DELETE FROM {CommentUserPosts_TableName} WHERE AccountID='{account.Pk}'";
            ExecuteCommand(commandText);
        }

        #endregion

        #region LikeConfigs Table

        /// <summary>
        /// Like settings: a Type code, two hashtag fields, likes per user, a URL, a LikerPosts list
        /// as text, the limit and interval range, the loop flag and a loop delay range. They are
        /// read by position from columns 2 to 13.
        /// </summary>
        private static void CreateLikeConfigsTable()
        {
            string commandText = "CREATE TABLE IF NOT EXISTS " + LikeConfigs_TableName +
                                 " ([ID] INTEGER PRIMARY KEY UNIQUE, [AccountID] INTEGER, [Type] INTEGER, [Hashtag] TEXT, [UserHashtag] TEXT, [LikesPerUser] INTEGER, [URL] TEXT, [LikerPosts] TEXT, [Limit] INTEGER, [IntervalMin] INTEGER, [IntervalMax] INTEGER, [Loop] INTEGER, [LoopDelayMin] INTEGER, [LoopDelayMax] INTEGER)";
            ExecuteCommand(commandText);
        }

        public static LikeConfigModel GetLikeConfig(AccountModel account)
        {
            string commandText = $"SELECT * FROM {LikeConfigs_TableName} WHERE AccountID='{account.Pk}'";

            var config = new LikeConfigModel();

            using (SQLiteConnection sqlConnection = OpenConnection())
            {
                var command = new SQLiteCommand(commandText, sqlConnection);
                try
                {
                    SQLiteDataReader sqlReader = command.ExecuteReader();
                    while (sqlReader.Read())
                    {
                        config.Type = sqlReader.GetInt32(2);
                        config.Hashtag = sqlReader.GetString(3);
                        config.UserHashtag = sqlReader.GetString(4);
                        config.LikesPerUser = sqlReader.GetInt32(5);
                        config.URL = sqlReader.GetString(6);
                        // Splits on newlines and commas, dropping only empty pieces. Pieces are
                        // not trimmed, so "x, y" reads back as "x" and " y".
                        config.LikerPosts = sqlReader.GetString(7).Split(new[] { Environment.NewLine, "," }, StringSplitOptions.RemoveEmptyEntries).ToList();
                        config.Limit = sqlReader.GetInt32(8);
                        config.IntervalMin = sqlReader.GetInt32(9);
                        config.IntervalMax = sqlReader.GetInt32(10);
                        config.Loop = sqlReader.GetInt32(11) != 0;
                        config.LoopDelayMin = sqlReader.GetInt32(12);
                        config.LoopDelayMax = sqlReader.GetInt32(13);
                        sqlReader.Close();
                        break;
                    }
                }
                catch (Exception ex)
                {
                    LOG.AppendLog("GetLikeConfig() - " + ex.Message);
                }

                CloseConnection(sqlConnection);
            }

            return config;
        }

        /// <summary>
        /// Counts this account's rows to choose between InsertLikeConfig and UpdateLikeConfig. It
        /// throws on failure.
        /// </summary>
        public static bool CheckLikeConfigExist(AccountModel account)
        {
            string commandText = $"SELECT count(*) FROM {LikeConfigs_TableName} WHERE AccountID='{account.Pk}'";
            var count = 0;
            using (SQLiteConnection sqlConnection = OpenConnection())
            {
                count = Convert.ToInt32(new SQLiteCommand(commandText, sqlConnection).ExecuteScalar());
                CloseConnection(sqlConnection);
            }

            return count > 0;
        }

        /// <summary>
        /// LikerPosts is newline-joined and escaped. It must not be null, since string.Join throws
        /// before ExecuteCommand's try.
        /// </summary>
        public static void InsertLikeConfig(LikeConfigModel config, AccountModel account)
        {
            string commandText = "INSERT INTO " + LikeConfigs_TableName + "(AccountID, Type, Hashtag, UserHashtag, LikesPerUser, URL, LikerPosts, [Limit], IntervalMin, IntervalMax, Loop, LoopDelayMin, LoopDelayMax) VALUES(" +
                $"'{account.Pk}', '{config.Type}', '{Escape(config.Hashtag)}', '{Escape(config.UserHashtag)}', '{config.LikesPerUser}', '{Escape(config.URL)}', '{Escape(string.Join(Environment.NewLine, config.LikerPosts))}', '{config.Limit}', '{config.IntervalMin}', '{config.IntervalMax}', '{(config.Loop ? 1:0)}', '{config.LoopDelayMin}', '{config.LoopDelayMax}')";

            ExecuteCommand(commandText);
        }

        /// <summary>
        /// Overwrites all twelve settings for the account. If no row exists, nothing is stored.
        /// </summary>
        public static void UpdateLikeConfig(LikeConfigModel config, AccountModel account)
        {
            string commandText =
                $"UPDATE {LikeConfigs_TableName} SET Type='{config.Type}', Hashtag='{Escape(config.Hashtag)}', UserHashtag='{Escape(config.UserHashtag)}', LikesPerUser='{config.LikesPerUser}', " +
                $"URL='{Escape(config.URL)}', LikerPosts='{Escape(string.Join(Environment.NewLine, config.LikerPosts))}', [Limit]='{config.Limit}', IntervalMin='{config.IntervalMin}', IntervalMax='{config.IntervalMax}', " +
                $"Loop='{(config.Loop ? 1 : 0)}', LoopDelayMin='{config.LoopDelayMin}', LoopDelayMax='{config.LoopDelayMax}' WHERE AccountID='{account.Pk}'";
            ExecuteCommand(commandText);
        }

        /// <summary>
        /// Removes the account's like settings, after which GetLikeConfig returns a default model.
        /// </summary>
        public static void DeleteLikeConfig(AccountModel account)
        {
            string commandText = $"DELETE FROM {LikeConfigs_TableName} WHERE AccountID='{account.Pk}'";
            ExecuteCommand(commandText);
        }

        #endregion
    }
}
