/*
 * Joins the parts. On start it opens storage and the session folder, checks the licence and shows
 * the ads, then opens the account pop-up. Accounts sign in through the pop-up or the login panel,
 * whose code box serves challenges and two-step sign-in. Every tab event is saved through SQL, and
 * each tab's job runs on its ActionTimer: AutoReset is false, so each step sets the next Interval
 * and starts the timer again while the tab runs. Post intervals, DM delays and loop delays are in
 * minutes; deletion and unfollow intervals in seconds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using IALib;
using ILib;
using InstagramApiSharp.Classes;
using LLib;
using MLib;
using SLib;
using ULib;
using MessageBox = System.Windows.MessageBox;

namespace InstagramAuto
{
    public partial class MainWindow : Window
    {
        #region private変数
        /// <summary>
        /// SignIn replaces this instance, and Account always reads the current instance's
        /// AccountInfo.
        /// </summary>
        private IA Insta = new IA();
        /// <summary>
        /// Filled on a background thread at load; every licence call sends it.
        /// </summary>
        private string DeviceId = "";
        /// <summary>
        /// No job starts until the licence or the trial is confirmed.
        /// </summary>
        private LICENSE_STATUS LicenseStatus = LICENSE_STATUS.EXPIRED;
        /// <summary>
        /// Set by ShowCode; BtnSubmitCode_Click uses it to choose between two-step login and
        /// challenge verification.
        /// </summary>
        private bool IsTwoFactor;
        /// <summary>
        /// Timer steps of several tabs use this, so RandomInterval and NextPost draw from it under
        /// a lock.
        /// </summary>
        private readonly Random Rand = new Random();
        /// <summary>
        /// The day each schedule (by Timestamp) last posted, so it posts once a day.
        /// </summary>
        private readonly Dictionary<long, DateTime> PostedSchedules = new Dictionary<long, DateTime>();
        #endregion

        #region Constructor
        public MainWindow()
        {
            InitializeComponent();
        }
        #endregion

        private AccountModel Account => Insta.AccountInfo;

        #region 初期化
        /// <summary>
        /// Storage and the session folder are set up under the user's Personal folder before any
        /// tab initializes. The tabs then load with the signed-out state.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            var workDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), REG.Settings.AppName);
            SQL.Initialize(workDir);
            IA.Initialize(workDir);

            UCPostTab.Initialize();
            UCDelPostTab.Initialize();
            UCDMMonitorTab.Initialize();
            UCUnfollowTab.Initialize();
            UpdateConfigs(false);
            TbxLicenseKey.Text = REG.LicenseKey;

            UCAccountSelect.AccountSelected += UCAccountSelect_AccountSelected;
            UCAccountSelect.NewAccountSelected += (s, args) => ShowLogin();
            // All four tabs share one header control type, so login, change, logout and refresh
            // behave the same from any tab.
            foreach (var uc in new[] { UCPostTab.UCCustom, UCDelPostTab.UCCustom, UCDMMonitorTab.UCCustom, UCUnfollowTab.UCCustom })
            {
                uc.BtnLogin.Click += (s, args) => ShowLogin();
                uc.BtnChange.Click += BtnChange_Click;
                uc.BtnLogout.Click += BtnLogout_Click;
                uc.BtnUpdateFriend.Click += BtnUpdateFriend_Click;
            }

            // Each config change is written at once as an insert or update for the current
            // account.
            UCPostTab.ConfigUpdated += (s, args) => SaveConfig(UCPostTab.Config, SQL.CheckPostConfigExist, SQL.InsertPostConfig, SQL.UpdatePostConfig);
            UCPostTab.ScheduleUpdated += PostTab_ScheduleUpdated;
            UCPostTab.ScheduleDeleted += (s, schedule) => SQL.DeleteSchedule(schedule, Account);
            UCPostTab.PostUpdated += PostTab_PostUpdated;
            UCPostTab.PostDeleted += (s, post) => SQL.DeletePost(post, Account);
            UCPostTab.PostImported += PostTab_PostImported;
            UCPostTab.PostsDeleted += (s, args) => SQL.DeleteAllPosts(Account);
            UCPostTab.IsRunningChanged += PostTab_IsRunningChanged;
            // The Elapsed handlers change UI-bound lists only through Dispatcher.Invoke.
            UCPostTab.ActionTimer.Elapsed += PostTab_ActionTimer_Elapsed;

            UCDelPostTab.ConfigUpdated += (s, args) => SaveConfig(UCDelPostTab.Config, SQL.CheckDelPostConfigExist, SQL.InsertDelPostConfig, SQL.UpdateDelPostConfig);
            UCDelPostTab.IsRunningChanged += DelPostTab_IsRunningChanged;
            UCDelPostTab.ActionTimer.Elapsed += DelPostTab_ActionTimer_Elapsed;

            UCDMMonitorTab.ConfigUpdated += (s, args) => SaveConfig(UCDMMonitorTab.Config, SQL.CheckDMMonitorConfigExist, SQL.InsertDMMonitorConfig, SQL.UpdateDMMonitorConfig);
            UCDMMonitorTab.IsRunningChanged += (s, args) => OnRunningChanged(UCDMMonitorTab.IsRunning, UCDMMonitorTab.ActionTimer, UCDMMonitorTab.AddLog, UCDMMonitorTab.UpdateUIByRunning);
            UCDMMonitorTab.ActionTimer.Elapsed += DMMonitorTab_ActionTimer_Elapsed;

            UCUnfollowTab.ConfigUpdated += (s, args) => SaveConfig(UCUnfollowTab.Config, SQL.CheckUnfollowConfigExist, SQL.InsertUnfollowConfig, SQL.UpdateUnfollowConfig);
            UCUnfollowTab.IsRunningChanged += UnfollowTab_IsRunningChanged;
            UCUnfollowTab.ActionTimer.Elapsed += UnfollowTab_ActionTimer_Elapsed;

            // The device id and the licence calls run off the UI thread. UpdateLicense uses
            // Dispatcher to show its message.
            new Thread(() =>
            {
                DeviceId = HWInfo.GetDeviceId();
                UpdateLicense();
            }) { IsBackground = true }.Start();

            // The pop-up shows at once while its account list fills on a background thread.
            UCAccountSelect.Visibility = Visibility.Visible;
            new Thread(UCAccountSelect.InitAccountsList) { IsBackground = true }.Start();
        }

        private void UpdateConfigs(bool isAuthenticated)
        {
            UCPostTab.UpdateConfig(isAuthenticated);
            UCDelPostTab.UpdateConfig(isAuthenticated);
            UCDMMonitorTab.UpdateConfig(isAuthenticated);
            UCUnfollowTab.UpdateConfig(isAuthenticated);
        }

        private void AddLogAll(string history)
        {
            UCPostTab.AddLog(history);
            UCDelPostTab.AddLog(history);
            UCDMMonitorTab.AddLog(history);
            UCUnfollowTab.AddLog(history);
        }
        #endregion

        #region ライセンス
        /// <summary>
        /// ACTIVATED when the stored key passes, else TRIAL when the trial check's error is 0, else
        /// EXPIRED; then the ads follow the status. Shows the licence message when activated and the
        /// trial's otherwise, and returns the licence message.
        /// </summary>
        private string UpdateLicense()
        {
            // This stays empty when the key passes, because only the trial branch fills it.
            string trialMessage = "";
            if (LICENSE.CheckLicenseKey(REG.LicenseKey, DeviceId, out string message))
            {
                LicenseStatus = LICENSE_STATUS.ACTIVATED;
            }
            else
            {
                var trial = LICENSE.CheckTrial(DeviceId, REG.Settings.Edition, out trialMessage);
                // When the trial reply is null or has no error token, the cast gives null. null ==
                // 0 is false, so the status becomes EXPIRED.
                LicenseStatus = (int?)trial?.SelectToken("error") == 0 ? LICENSE_STATUS.TRIAL : LICENSE_STATUS.EXPIRED;
            }

            // The ads config is fetched whatever the status, and each tab gets the same banner and
            // url.
            var config = LICENSE.GetConfig(DeviceId, REG.Settings.Edition);
            var banner = (string)config?.SelectToken("banner");
            var url = (string)config?.SelectToken("url");
            UCPostTab.UpdateAds(LicenseStatus, banner, url);
            UCDelPostTab.UpdateAds(LicenseStatus, banner, url);
            UCDMMonitorTab.UpdateAds(LicenseStatus, banner, url);
            UCUnfollowTab.UpdateAds(LicenseStatus, banner, url);

            Dispatcher.Invoke(() =>
            {
                TbkLicenseMessage.Text = LicenseStatus == LICENSE_STATUS.ACTIVATED ? message : trialMessage;
            });
            return message;
        }

        private void BtnCheckLicense_Click(object sender, RoutedEventArgs e)
        {
            // The key is stored first because UpdateLicense reads it from REG, not from the text
            // box.
            REG.LicenseKey = TbxLicenseKey.Text.Trim();
            new Thread(() =>
            {
                var message = UpdateLicense();
                // The licence check's message replaces the text UpdateLicense showed, even when
                // the status is TRIAL.
                Dispatcher.Invoke(() => TbkLicenseMessage.Text = message);
            }).Start();
        }

        /// <summary>
        /// A reset frees the key from this device, so the stored key is forgotten.
        /// </summary>
        private void BtnResetLicense_Click(object sender, RoutedEventArgs e)
        {
            // The key is read on the UI thread before the worker starts.
            var key = TbxLicenseKey.Text.Trim();
            new Thread(() =>
            {
                // The stored key is cleared only when the reset succeeds. UpdateLicense then falls
                // back to the trial or EXPIRED.
                if (LICENSE.ResetLicenseKey(key, DeviceId, out string message))
                    REG.LicenseKey = "";
                UpdateLicense();
                Dispatcher.Invoke(() => TbkLicenseMessage.Text = message);
            }).Start();
        }
        #endregion

        #region アカウント
        /// <summary>
        /// The pop-up hides and sign-in runs with the saved credentials.
        /// </summary>
        private void UCAccountSelect_AccountSelected(object sender, AccountModel account)
        {
            Dispatcher.Invoke(() => UCAccountSelect.Visibility = Visibility.Collapsed);
            SignIn(account.Username, account.Password);
        }

        /// <summary>
        /// Shows the credentials panel and hides the code panel.
        /// </summary>
        private void ShowLogin()
        {
            Dispatcher.Invoke(() =>
            {
                UCAccountSelect.Visibility = Visibility.Collapsed;
                StpAccount.Visibility = Visibility.Visible;
                StpCode.Visibility = Visibility.Collapsed;
                GrdLogin.Visibility = Visibility.Visible;
            });
        }

        /// <summary>
        /// The flag records whether the code is for two-step login or a challenge, before the code
        /// panel is shown.
        /// </summary>
        private void ShowCode(bool isTwoFactor, string message)
        {
            IsTwoFactor = isTwoFactor;
            Dispatcher.Invoke(() =>
            {
                TbkCodeMessage.Text = message;
                TbxCode.Text = "";
                StpAccount.Visibility = Visibility.Collapsed;
                StpCode.Visibility = Visibility.Visible;
                GrdLogin.Visibility = Visibility.Visible;
            });
        }

        /// <summary>
        /// Each running tab is stopped through its running state. Tabs already stopped are left
        /// alone.
        /// </summary>
        private void StopAll()
        {
            if (UCPostTab.IsRunning) UCPostTab.UpdateUIByRunning(false);
            if (UCDelPostTab.IsRunning) UCDelPostTab.UpdateUIByRunning(false);
            if (UCDMMonitorTab.IsRunning) UCDMMonitorTab.UpdateUIByRunning(false);
            if (UCUnfollowTab.IsRunning) UCUnfollowTab.UpdateUIByRunning(false);
        }

        /// <summary>
        /// Async void, so callers cannot await it. All jobs stop before Insta is replaced, and when
        /// InitInstaApi returns true, sign-in completes without calling Login.
        /// </summary>
        private async void SignIn(string username, string password)
        {
            StopAll();
            Insta = new IA { Username = username, Password = password };
            if (Insta.InitInstaApi())
            {
                await SignedIn();
                return;
            }

            // Login's result is cast to InstaLoginResult and mapped to one of four paths: success,
            // challenge, two-step or failure.
            var result = (InstaLoginResult)await Insta.Login();
            if (result == InstaLoginResult.Success)
            {
                await SignedIn();
            }
            else if (result == InstaLoginResult.ChallengeRequired)
            {
                await RequestChallengeCode();
            }
            else if (result == InstaLoginResult.TwoFactorRequired)
            {
                ShowCode(true, "二段階認証のコードを入力してください");
            }
            else
            {
                // BadPassword and InvalidUser get their own messages; any other result is logged
                // by its enum name.
                var error = result == InstaLoginResult.BadPassword ? "パスワードが正しくありません" : (result == InstaLoginResult.InvalidUser ? "ユーザーが存在しません" : result.ToString());
                AddLogAll($"ログインに失敗しました（@{username}） - {error}");
                ShowLogin();
            }
        }

        /// <summary>
        /// Asks whether the code goes by e-mail or SMS when both are offered, then requests it.
        /// </summary>
        private async Task RequestChallengeCode()
        {
            // A null Result means the verify methods could not be read, so the user returns to the
            // login panel.
            var method = await Insta.GetChallengeRequireVerifyMethod();
            if (method.Result == null)
            {
                AddLogAll("認証方法の取得に失敗しました - " + method.Error);
                ShowLogin();
                return;
            }

            var email = method.Result.Email;
            var phone = method.Result.PhoneNumber;
            // With only an e-mail, the code goes by e-mail without asking. With both an e-mail and
            // a phone, Yes picks e-mail and No picks SMS. With no e-mail, it goes by SMS.
            bool byEmail = !string.IsNullOrEmpty(email) && (string.IsNullOrEmpty(phone) || Dispatcher.Invoke(() =>
                MessageBox.Show($"確認コードをメール（{email}）に送信しますか？\n「いいえ」を選ぶとSMS（{phone}）に送信します。", "Instagram Auto", MessageBoxButton.YesNo) == MessageBoxResult.Yes));
            var sent = byEmail ? await Insta.RequestVerifyCodeToEmailForChallengeRequire() : await Insta.RequestVerifyCodeToSMSForChallengeRequire();
            if (!sent.Result)
            {
                AddLogAll("確認コードの送信に失敗しました - " + sent.Error);
                ShowLogin();
                return;
            }
            // The message names the address or number the code went to.
            ShowCode(false, byEmail ? $"メール（{email}）に送信された確認コードを入力してください" : $"SMS（{phone}）に送信された確認コードを入力してください");
        }

        /// <summary>
        /// Saves the account, shows its profile in every tab and loads each tab's settings, schedules
        /// and posts.
        /// </summary>
        private async Task SignedIn()
        {
            // Hides both the login panel and the pop-up, since sign-in can start from either.
            Dispatcher.Invoke(() =>
            {
                GrdLogin.Visibility = Visibility.Collapsed;
                UCAccountSelect.Visibility = Visibility.Collapsed;
            });

            // The account row is inserted or updated, so signing in again keeps one row per
            // account.
            if (SQL.CheckAccountExist(Account))
                SQL.UpdateAccount(Account);
            else
                SQL.InsertAccount(Account);
            // The current user is refreshed before the profiles are drawn, so every tab shows the
            // new data.
            await Insta.UpdateCurrentUser();
            UpdateProfiles();
            AddLogAll($"ログインしました（@{Account.Username}）");

            // Each tab's settings are loaded for this account, replacing the last account's.
            UCPostTab.Config = SQL.GetPostConfig(Account);
            UCDelPostTab.Config = SQL.GetDelPostConfig(Account);
            UCDMMonitorTab.Config = SQL.GetDMMonitorConfig(Account);
            UCUnfollowTab.Config = SQL.GetUnfollowConfig(Account);

            var schedules = new List<ScheduleModel>();
            SQL.ReadSchedulesTable(ref schedules, Account);
            var posts = new List<PostModel>();
            SQL.ReadPostsTable(ref posts, Account);
            // The lists are rebuilt on the UI thread, and schedules are numbered from 1 in the
            // order read.
            Dispatcher.Invoke(() =>
            {
                UCPostTab.SchedulesList.Clear();
                foreach (var schedule in schedules)
                {
                    schedule.Index = UCPostTab.SchedulesList.Count + 1;
                    UCPostTab.SchedulesList.Add(schedule);
                }
                UCPostTab.PostsList.Clear();
                foreach (var post in posts)
                    UCPostTab.PostsList.Add(post);
            });

            // Tabs switch to the signed-in state only after their data is loaded.
            UpdateConfigs(true);
        }

        private void UpdateProfiles()
        {
            UCPostTab.UCCustom.UpdateProfile(Account);
            UCDelPostTab.UCCustom.UpdateProfile(Account);
            UCDMMonitorTab.UCCustom.UpdateProfile(Account);
            UCUnfollowTab.UCCustom.UpdateProfile(Account);
        }

        private void BtnSignIn_Click(object sender, RoutedEventArgs e)
        {
            // The username is trimmed but the password is used exactly as typed.
            var username = TbxUsername.Text.Trim();
            var password = PbxPassword.Password;
            GrdLogin.Visibility = Visibility.Collapsed;
            // SignIn is async void, so this thread ends at its first await and the rest runs as a
            // continuation.
            new Thread(() => SignIn(username, password)).Start();
        }

        private void BtnSubmitCode_Click(object sender, RoutedEventArgs e)
        {
            var code = TbxCode.Text.Trim();
            GrdLogin.Visibility = Visibility.Collapsed;
            new Thread(async () =>
            {
                bool succeeded;
                string error;
                if (IsTwoFactor)
                {
                    var result = await Insta.TwoFactorLogin(code);
                    // Two-step results are compared with InstaLoginTwoFactorResult and challenge
                    // results with InstaLoginResult.
                    succeeded = result.Result == (int)InstaLoginTwoFactorResult.Success;
                    error = result.Error;
                }
                else
                {
                    var result = await Insta.VerifyCodeForChallengeRequire(code);
                    succeeded = result.Result == (int)InstaLoginResult.Success;
                    error = result.Error;
                }

                if (succeeded)
                {
                    await SignedIn();
                    return;
                }
                AddLogAll("確認コードが正しくありません - " + error);
                // The panel comes back with the code box still shown, so the user can retry
                // without signing in again.
                Dispatcher.Invoke(() => GrdLogin.Visibility = Visibility.Visible);
            }).Start();
        }

        private void BtnCancelLogin_Click(object sender, RoutedEventArgs e)
        {
            GrdLogin.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// The account list is reloaded each time the pop-up opens.
        /// </summary>
        private void BtnChange_Click(object sender, RoutedEventArgs e)
        {
            UCAccountSelect.Visibility = Visibility.Visible;
            new Thread(UCAccountSelect.InitAccountsList).Start();
        }

        /// <summary>
        /// Jobs stop before logout is sent. If logout fails, the account stays marked signed in.
        /// </summary>
        private void BtnLogout_Click(object sender, RoutedEventArgs e)
        {
            StopAll();
            new Thread(async () =>
            {
                var result = await Insta.Logout();
                if (!result.Result)
                {
                    AddLogAll("ログアウトに失敗しました - " + result.Error);
                    return;
                }
                Account.IsAuthenticated = false;
                UpdateProfiles();
                UpdateConfigs(false);
                AddLogAll("ログアウトしました");
            }).Start();
        }

        /// <summary>
        /// Refreshes the current user and redraws every tab's profile.
        /// </summary>
        private void BtnUpdateFriend_Click(object sender, RoutedEventArgs e)
        {
            new Thread(async () =>
            {
                await Insta.UpdateCurrentUser();
                UpdateProfiles();
            }).Start();
        }
        #endregion

        #region 設定の保存
        /// <summary>
        /// A generic insert-or-update for one tab's config. The existence check picks update when a
        /// row for the account exists and insert otherwise.
        /// </summary>
        private void SaveConfig<T>(T config, Func<AccountModel, bool> check, Action<T, AccountModel> insert, Action<T, AccountModel> update)
        {
            if (check(Account))
                update(config, Account);
            else
                insert(config, Account);
        }

        /// <summary>
        /// Schedules are inserted or updated by the same existence check as configs.
        /// </summary>
        private void PostTab_ScheduleUpdated(object sender, ScheduleModel schedule)
        {
            if (SQL.CheckScheduleExist(schedule, Account))
                SQL.UpdateSchedule(schedule, Account);
            else
                SQL.InsertSchedule(schedule, Account);
        }

        private void PostTab_PostUpdated(object sender, PostModel post)
        {
            if (SQL.CheckPostExist(post, Account))
                SQL.UpdatePost(post, Account);
            else
                SQL.InsertPost(post, Account);
        }

        /// <summary>
        /// An import replaces all stored posts with the list as it now stands, copied on the UI
        /// thread.
        /// </summary>
        private void PostTab_PostImported(object sender, EventArgs e)
        {
            SQL.DeleteAllPosts(Account);
            var posts = Dispatcher.Invoke(() => UCPostTab.PostsList.ToList());
            if (posts.Count > 0)
                SQL.InsertPosts(posts, Account);
        }
        #endregion

        #region ジョブ
        /// <summary>
        /// Starts or stops a tab's timer. A start without a valid licence or trial is undone.
        /// </summary>
        private void OnRunningChanged(bool isRunning, System.Timers.Timer timer, Action<string> addLog, Action<bool> updateUIByRunning)
        {
            // Only EXPIRED blocks a start; TRIAL and ACTIVATED both run. The status stays EXPIRED
            // until the background licence check at load finishes.
            if (isRunning && LicenseStatus == LICENSE_STATUS.EXPIRED)
            {
                addLog("ライセンスが無効です。ライセンスキーを認証してください");
                updateUIByRunning(false);
                return;
            }
            if (isRunning)
            {
                // The first step runs about 100 ms after the start.
                timer.Interval = 100;
                timer.Start();
                addLog("開始しました");
            }
            else
            {
                timer.Stop();
                addLog("停止しました");
            }
        }

        /// <summary>
        /// A tab stopped during an awaited step gets no restart, which ends its chain of steps.
        /// </summary>
        private void Restart(System.Timers.Timer timer, bool isRunning, double interval)
        {
            if (!isRunning)
                return;
            timer.Interval = interval;
            timer.Start();
        }

        /// <summary>
        /// Next's upper bound is exclusive, so max + 1 makes max reachable. For example, min 3, max
        /// 5 and unit 60000 give 180000, 240000 or 300000 ms.
        /// </summary>
        private double RandomInterval(int min, int max, int unit)
        {
            lock (Rand)
            {
                return Rand.Next(min, max + 1) * (double)unit;
            }
        }

        /// <summary>
        /// Every page of a list, following the cursor. A failed page is logged and ends the list.
        /// </summary>
        private async Task<List<T>> ReadAllPages<T>(Func<string, Task<ResultData<List<T>, string>>> readPage, Action<string> addLog, string error)
        {
            // The first request sends a null cursor. Result2 is the next cursor, and a null or
            // empty cursor ends the loop. Pages read before a failure are kept.
            var list = new List<T>();
            string nextMaxId = null;
            do
            {
                var page = await readPage(nextMaxId);
                if (page.Result == null)
                {
                    addLog(error + " - " + page.Error);
                    break;
                }
                list.AddRange(page.Result);
                nextMaxId = page.Result2;
            } while (!string.IsNullOrEmpty(nextMaxId));
            return list;
        }

        /// <summary>
        /// A start forgets which schedules already posted today and sets every post to IDLE.
        /// </summary>
        private void PostTab_IsRunningChanged(object sender, EventArgs e)
        {
            if (UCPostTab.IsRunning)
            {
                PostedSchedules.Clear();
                ResetPosts();
            }
            OnRunningChanged(UCPostTab.IsRunning, UCPostTab.ActionTimer, UCPostTab.AddLog, UCPostTab.UpdateUIByRunning);
        }

        /// <summary>
        /// Posts being edited keep their status. All others, including FAILED and SUCCESS, go back
        /// to IDLE.
        /// </summary>
        private void ResetPosts()
        {
            Dispatcher.Invoke(() =>
            {
                foreach (var post in UCPostTab.PostsList.Where(p => !p.IsEditing))
                    post.Status = STATUS_TYPE.IDLE;
            });
        }

        /// <summary>
        /// The first confirmed post still IDLE, or a random one with Shuff.
        /// </summary>
        private PostModel NextPost()
        {
            // Reads the UI-bound list on the dispatcher and returns null when no post is ready.
            return Dispatcher.Invoke(() =>
            {
                var posts = UCPostTab.PostsList.Where(p => !p.IsEditing && p.Status == STATUS_TYPE.IDLE).ToList();
                if (posts.Count == 0)
                    return null;
                lock (Rand)
                {
                    return UCPostTab.Config.Shuff ? posts[Rand.Next(posts.Count)] : posts[0];
                }
            });
        }

        private async void PostTab_ActionTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            var tab = UCPostTab;
            if (!tab.IsRunning)
                return;

            var post = NextPost();
            // With Loop on, an empty round resets the posts and tries once more; with Loop off,
            // the job ends.
            if (post == null && tab.Config.Loop)
            {
                ResetPosts();
                post = NextPost();
            }
            if (post == null)
            {
                tab.AddLog("全ての投稿が完了しました");
                tab.UpdateUIByRunning(false);
                return;
            }

            // Schedule mode checks the clock every 10 seconds.
            if (tab.Config.TimeType == 1)
            {
                var now = DateTime.Now;
                var schedule = tab.SchedulesList.FirstOrDefault(s => !s.IsEditing && s.Time.Hour == now.Hour && s.Time.Minute == now.Minute &&
                    !(PostedSchedules.TryGetValue(s.Timestamp, out DateTime day) && day == now.Date));
                if (schedule == null)
                {
                    Restart(tab.ActionTimer, tab.IsRunning, 10000);
                    return;
                }
                PostedSchedules[schedule.Timestamp] = now.Date;
            }

            // The post is marked PROCESSING on the UI thread before the upload is awaited.
            Dispatcher.Invoke(() => post.Status = STATUS_TYPE.PROCESSING);
            // Media paths are one per line. Two or more make an album; one becomes a photo, or a
            // video when FromFile gives it a VideoPath.
            var medias = post.Medias.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            ResultData<bool> result;
            if (medias.Length > 1)
            {
                result = await Insta.UploadAlbum(post.Text, medias.Select(MEDIA_INFO.FromFile).ToList());
            }
            else
            {
                var media = MEDIA_INFO.FromFile(medias[0]);
                result = string.IsNullOrEmpty(media.VideoPath) ? await Insta.UploadPhoto(post.Text, media.ImagePath) : await Insta.UploadVideo(post.Text, media);
            }
            Dispatcher.Invoke(() => post.Status = result.Result ? STATUS_TYPE.SUCCESS : STATUS_TYPE.FAILED);
            tab.AddLog(result.Result ? $"投稿しました（No.{post.Index}）" : $"投稿に失敗しました（No.{post.Index}） - {result.Error}");

            // TimeType 0 waits a random IntervalMin to IntervalMax minutes; schedule mode checks
            // again after 10 seconds.
            Restart(tab.ActionTimer, tab.IsRunning, tab.Config.TimeType == 0 ? RandomInterval(tab.Config.IntervalMin, tab.Config.IntervalMax, 60000) : 10000);
        }

        /// <summary>
        /// A start resets the counter and the cached list of posts.
        /// </summary>
        private void DelPostTab_IsRunningChanged(object sender, EventArgs e)
        {
            if (UCDelPostTab.IsRunning)
            {
                UCDelPostTab.Count = 0;
                UCDelPostTab.MediasList.Clear();
            }
            OnRunningChanged(UCDelPostTab.IsRunning, UCDelPostTab.ActionTimer, UCDelPostTab.AddLog, UCDelPostTab.UpdateUIByRunning);
        }

        private async void DelPostTab_ActionTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            var tab = UCDelPostTab;
            if (!tab.IsRunning)
                return;

            if (tab.MediasList.Count == 0)
            {
                // The account's posts are fetched only when the cache is empty, so the list is
                // refilled once it runs out.
                tab.MediasList.AddRange(await ReadAllPages(next => Insta.GetUserMediaById(Account.Pk, next), tab.AddLog, "ポストの取得に失敗しました"));
                if (tab.MediasList.Count == 0)
                {
                    tab.AddLog("削除するポストはありません");
                    tab.UpdateUIByRunning(false);
                    return;
                }
            }

            // The post is removed from the front before the delete call, so a failed delete is not
            // retried.
            var media = tab.MediasList[0];
            tab.MediasList.RemoveAt(0);
            var result = await Insta.DeleteMedia(media.Pk, media.MediaType);
            tab.AddLog(result.Result ? $"ポストを削除しました（{media.Code}）" : $"ポストの削除に失敗しました（{media.Code}） - {result.Error}");

            // Count includes failed attempts. With Limit 3, the third attempt makes Count 3, so
            // the job waits the loop delay in minutes or stops.
            if (++tab.Count < tab.Config.Limit)
            {
                Restart(tab.ActionTimer, tab.IsRunning, RandomInterval(tab.Config.IntervalMin, tab.Config.IntervalMax, 1000));
            }
            else if (tab.Config.Loop)
            {
                tab.Count = 0;
                tab.AddLog("上限に達しました。ループ遅延時間の後に再開します");
                Restart(tab.ActionTimer, tab.IsRunning, RandomInterval(tab.Config.LoopDelayMin, tab.Config.LoopDelayMax, 60000));
            }
            else
            {
                tab.AddLog("上限に達しました");
                tab.UpdateUIByRunning(false);
            }
        }

        /// <summary>
        /// The first step after a start records the followers and sends nothing. Later steps record
        /// new followers, forget those gone, and send the message to each new follower recorded at
        /// least SendAfterFollow minutes ago.
        /// </summary>
        private async void DMMonitorTab_ActionTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Any failed page sets the list to null. The step then only logs, but still restarts.
            var tab = UCDMMonitorTab;
            if (!tab.IsRunning)
                return;

            var followers = new List<UserModel>();
            string nextMaxId = null;
            do
            {
                var page = await Insta.GetCurrentUserFollowers(nextMaxId);
                if (page.Item1 == null)
                {
                    followers = null;
                    break;
                }
                followers.AddRange(page.Item1);
                nextMaxId = page.Item2;
            } while (!string.IsNullOrEmpty(nextMaxId));

            if (followers == null)
            {
                tab.AddLog("フォロワーの取得に失敗しました");
            }
            else if (tab.FirstRun)
            {
                tab.FirstRun = false;
                // The stored followers are replaced by this snapshot, which becomes the baseline
                // for later steps.
                SQL.DeleteFollowers(Account);
                if (followers.Count > 0)
                    SQL.InsertFollowers(followers, Account);
                tab.AddLog($"現在のフォロワー{followers.Count}人を記録しました");
            }
            else
            {
                var recorded = new List<UserModel>();
                SQL.ReadFollowersTable(ref recorded, Account);
                var recordedIds = new HashSet<long>(recorded.Select(u => u.Pk));
                var currentIds = new HashSet<long>(followers.Select(u => u.Pk));

                // Followers not in the stored set are saved and added to the queue of new
                // followers.
                var added = followers.Where(u => !recordedIds.Contains(u.Pk)).ToList();
                if (added.Count > 0)
                {
                    SQL.InsertFollowers(added, Account);
                    SQL.InsertNewFollowers(added, Account);
                    tab.AddLog($"新しいフォロワー{added.Count}人を記録しました");
                }
                // Followers who left are removed from both the stored set and the queue, so they
                // get no message.
                var gone = recorded.Where(u => !currentIds.Contains(u.Pk)).ToList();
                if (gone.Count > 0)
                {
                    SQL.DeleteFollowers(gone, Account);
                    foreach (var user in gone)
                        SQL.DeleteNewFollower(user, Account);
                }

                var ready = new List<UserModel>();
                // The cutoff is the current timestamp minus SendAfterFollow × 60000. For example,
                // SendAfterFollow 30 subtracts 1,800,000, so only followers queued before that
                // point are read.
                SQL.ReadNewFollowersTable(ref ready, Account, Utilities.GetLongTimestamp() - tab.Config.SendAfterFollow * 60000L);
                foreach (var user in ready)
                {
                    // A stop ends the loop, and unsent followers stay queued.
                    if (!tab.IsRunning)
                        break;
                    var sent = await Insta.SendDirectText(user.Pk, tab.Config.Message);
                    tab.AddLog(sent ? $"@{user.Username}にDMを送信しました" : $"@{user.Username}へのDM送信に失敗しました");
                    // Each follower leaves the queue whether or not the send succeeded, so a
                    // failed message is not retried.
                    SQL.DeleteNewFollower(user, Account);
                }
            }

            // CheckInterval is in minutes.
            Restart(tab.ActionTimer, tab.IsRunning, tab.Config.CheckInterval * 60000.0);
        }

        /// <summary>
        /// A start resets the counter and the cached list of users.
        /// </summary>
        private void UnfollowTab_IsRunningChanged(object sender, EventArgs e)
        {
            if (UCUnfollowTab.IsRunning)
            {
                UCUnfollowTab.Count = 0;
                UCUnfollowTab.UsersList.Clear();
            }
            OnRunningChanged(UCUnfollowTab.IsRunning, UCUnfollowTab.ActionTimer, UCUnfollowTab.AddLog, UCUnfollowTab.UpdateUIByRunning);
        }

        private async void UnfollowTab_ActionTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            var tab = UCUnfollowTab;
            if (!tab.IsRunning)
                return;

            // Following comes newest first, so oldest first is the reversed list.
            if (tab.UsersList.Count == 0)
            {
                // The list is fetched whole and reversed at most once per fetch.
                tab.UsersList.AddRange(await ReadAllPages(next => Insta.GetUserFollowingById(Account.Pk, next), tab.AddLog, "フォロー中ユーザーの取得に失敗しました"));
                if (tab.Config.SortOldest)
                    tab.UsersList.Reverse();
                if (tab.UsersList.Count == 0)
                {
                    tab.AddLog("アンフォローするユーザーはいません");
                    tab.UpdateUIByRunning(false);
                    return;
                }
            }

            var user = tab.UsersList[0];
            // The user is removed before the call, so a failed unfollow is not retried.
            tab.UsersList.RemoveAt(0);
            var result = await Insta.UnfollowUser(user.Pk);
            tab.AddLog(result.Result ? $"@{user.Username}をアンフォローしました" : $"@{user.Username}のアンフォローに失敗しました - {result.Error}");

            // Count includes failures, and the limit, loop and stop steps match the deletion job.
            if (++tab.Count < tab.Config.Limit)
            {
                Restart(tab.ActionTimer, tab.IsRunning, RandomInterval(tab.Config.IntervalMin, tab.Config.IntervalMax, 1000));
            }
            else if (tab.Config.Loop)
            {
                tab.Count = 0;
                tab.AddLog("上限に達しました。ループ遅延時間の後に再開します");
                Restart(tab.ActionTimer, tab.IsRunning, RandomInterval(tab.Config.LoopDelayMin, tab.Config.LoopDelayMax, 60000));
            }
            else
            {
                tab.AddLog("上限に達しました");
                tab.UpdateUIByRunning(false);
            }
        }
        #endregion
    }
}
