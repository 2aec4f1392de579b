/*
 * Backs the post tab: it holds the schedule and post collections shown in its two lists, mirrors
 * Config into the controls, and checks settings before switching the running state. Button
 * handlers change ScheduleModel and PostModel items in place and keep each Index equal to the
 * item's 1-based position. They raise events such as ConfigUpdated, PostUpdated and
 * ScheduleDeleted for listeners, and no posting happens in this code. Initialize must run before
 * the lists show anything. CSV import, CSV export and bulk confirm run on new threads and send
 * UI-bound changes back through Dispatcher.Invoke.
 */
using CSVLib;
using IALib;
using MLib;
using SLib;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ULib;
using Application = System.Windows.Application;
using Clipboard = System.Windows.Clipboard;
using DialogResult = System.Windows.Forms.DialogResult;
using Timer = System.Timers.Timer;
using MessageBox = System.Windows.MessageBox;
using UserControl = System.Windows.Controls.UserControl;

namespace InstagramAuto
{
    public partial class PostTab : UserControl
    {
        /// <summary>
        /// Changed only by UpdateUIByRunning, and BtnRun_Click reads it to choose between checking
        /// settings before a start or simply stopping.
        /// </summary>
        public bool IsRunning = false;
        public bool IsPausing;
        /// <summary>
        /// TimeType is 0 for random interval, 1 for schedule and 2 when neither radio button is
        /// checked; UpdateConfig copies these values into the controls and the click handlers copy
        /// them back.
        /// </summary>
        public PostConfigModel Config = new PostConfigModel();

        /// <summary>
        /// With AutoReset false, Elapsed fires once about 100 ms after each Start, and the timer
        /// must be started again for the next tick.
        /// </summary>
        public Timer ActionTimer = new Timer()
        {
            Interval = 100,
            AutoReset = false
        };

        /// <summary>
        /// Entries whose IsEditing is true are drafts; SaveSettings and the duplicate check in
        /// BtnConfirmSchedule_Click count only confirmed entries.
        /// </summary>
        public ObservableCollection<ScheduleModel> SchedulesList = new ObservableCollection<ScheduleModel>();
        public event EventHandler ConfigUpdated;
        public event EventHandler<ScheduleModel> ScheduleUpdated;
        public event EventHandler<ScheduleModel> ScheduleDeleted;

        /// <summary>
        /// Draft posts are counted too, so BtnRun_Click lets a run start even when every post is
        /// still being edited.
        /// </summary>
        public ObservableCollection<PostModel> PostsList = new ObservableCollection<PostModel>();
        public event EventHandler<PostModel> PostUpdated;
        public event EventHandler<PostModel> PostDeleted;
        public event EventHandler PostImported;
        public event EventHandler PostsDeleted;

        public event EventHandler IsRunningChanged;

        public PostTab()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The assignments run through Dispatcher.Invoke, so the caller can be on any thread.
        /// </summary>
        public void Initialize()
        {
            Dispatcher.Invoke(() =>
            {
                LsvScheduleList.ItemsSource = SchedulesList;
                LsvPostsList.ItemsSource = PostsList;
            });
        }

        /// <summary>
        /// The schedule, mode and post panes are enabled only when authenticated; a TimeType of 2
        /// leaves both radio buttons unchecked.
        /// </summary>
        public void UpdateConfig(bool isAuthenticated)
        {
            Dispatcher.Invoke(() =>
            {
                GrdSchedule.IsEnabled = isAuthenticated;
                GrdMode.IsEnabled = isAuthenticated;
                GrdPostControl.IsEnabled = isAuthenticated;

                RdbInterval.IsChecked = Config.TimeType == 0;
                RdbSchedule.IsChecked = Config.TimeType == 1;
                TbxIntervalMin.Text = Config.IntervalMin.ToString();
                TbxIntervalMax.Text = Config.IntervalMax.ToString();
                ChbLoop.IsChecked = Config.Loop;
                ChbShuff.IsChecked = Config.Shuff;
            });
        }

        public void UpdateAds(LICENSE_STATUS license, string banner, string url)
        {
            UCCustom.UpdateAds(license, banner, url);
        }

        /// <summary>
        /// IsRunning is set before the dispatch, so the calling thread sees the new value at once.
        /// Invoke is synchronous, so IsRunningChanged fires only after the controls are updated.
        /// While running, the time and mode settings and every post-editing button are locked, but
        /// the export button stays enabled.
        /// </summary>
        public void UpdateUIByRunning(bool isRunning)
        {
            IsRunning = isRunning;
            
            Dispatcher.Invoke(() =>
            {
                BtnRun.Content = isRunning ? "◼ 停止" : "▶ スタート";
                BtnRun.Foreground = isRunning ? Brushes.Red : Brushes.LimeGreen;
                PgbProcess.IsIndeterminate = isRunning;

                GrdTime.IsEnabled = !isRunning;
                GrdMode.IsEnabled = !isRunning;

                BtnAddPosts.IsEnabled = !isRunning;
                BtnAddPost.IsEnabled = !isRunning;
                BtnImportPosts.IsEnabled = !isRunning;
                BtnEditPosts.IsEnabled = !isRunning;
                BtnConfirmPosts.IsEnabled = !isRunning;
                BtnDeletePosts.IsEnabled = !isRunning;
                LsvPostsList.IsEnabled = !isRunning;
            });

            IsRunningChanged?.Invoke(this, new EventArgs());
        }

        public void AddLog(string history)
        {
            UCCustom.AddLog(history);
        }

        /// <summary>
        /// Returns false with a message for the user to see. Interval mode needs whole numbers with
        /// 1 &lt;= min &lt;= max, so "5" to "3" and "0" to "3" both fail, while "3" to "3" passes
        /// and is stored in Config. Schedule mode only checks that at least one confirmed schedule
        /// exists and does not change Config.
        /// </summary>
        private bool SaveSettings(out string error)
        {
            if (Config.TimeType == 0)
            {
                if (!int.TryParse(TbxIntervalMin.Text, out int min) ||
                    !int.TryParse(TbxIntervalMax.Text, out int max) ||
                    min <= 0 || min>max)
                {
                    error = "間隔が無効です";
                    return false;
                }

                Config.IntervalMin = min;
                Config.IntervalMax = max;

                ConfigUpdated?.Invoke(this, new EventArgs());
            }
            else if (Config.TimeType == 1)
            {
                // A schedule still in edit mode does not count here, so a list whose only entry is
                // still being edited fails this check.
                var scheduleCount = SchedulesList.Count(s => !s.IsEditing);
                if (scheduleCount == 0)
                {
                    error = "スケジュールはありません";
                    return false;
                }
            }
            else
            {
                error = "「ランダムな間隔」または「スケジュール」を選択してください";
                return false;
            }

            ConfigUpdated?.Invoke(this, new EventArgs());

            error = "";
            return true;
        }

        /// <summary>
        /// Runs on a worker thread. Rows with fewer than two columns or an empty media column are
        /// skipped, and columns after the second are ignored. Index is read from PostsList.Count on
        /// the worker, but each synchronous Invoke adds the post before the next row, so indexes
        /// come out as 1, 2, 3 and so on. Imported posts keep the model's default IsEditing, and
        /// PostImported fires once, on the worker thread, after all rows are read.
        /// </summary>
        private void ImportPosts(string fileName)
        {
            Dispatcher.Invoke(() =>
            {
                PostsList.Clear();
            });

            string[][] csvData = CSV.ReadFromFile(fileName, true, "UTF-8");
            foreach (var row in csvData)
            {
                if (row.Length >= 2)
                {
                    var text = row[0];
                    var medias = row[1];

                    if (!string.IsNullOrEmpty(medias))
                    {
                        var post = new PostModel
                        {
                            Index = PostsList.Count + 1,
                            Text = text,
                            Medias = medias
                        };

                        Dispatcher.Invoke(() =>
                        {
                            PostsList.Add(post);
                        });

                        // Sleeps at least a millisecond per added row, so a file of 1000 usable
                        // rows waits at least a second in total.
                        Thread.Sleep(1);
                    }
                }
            }

            PostImported?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Writes a header line, then one line per post with Text and Medias passed through
        /// Utilities.ToCsvValue. Encoding.UTF8 writes a byte order mark. A write failure is only
        /// logged, so no exception leaves the export thread.
        /// </summary>
        private void ExportPosts(string filePath)
        {
            List<string> lines = new List<string>();
            lines.Add(@"テキスト,メディア");

            foreach (var post in Dispatcher.Invoke(() => PostsList.ToList()))
            {
                List<string> values = new List<string>();

                values.Add(Utilities.ToCsvValue(post.Text));
                values.Add(Utilities.ToCsvValue(post.Medias));

                lines.Add(string.Join(",", values));
            }

            try
            {
                File.WriteAllLines(filePath, lines, Encoding.UTF8);
            }
            catch (Exception ex)
            {
                AddLog("データのエクスポートに失敗しました - " + ex.Message);
                LOG.AppendLog("Failed to export data - " + ex.Message);
            }
        }

        /// <summary>
        /// Starting needs a non-empty list and valid settings, but stopping needs no checks.
        /// </summary>
        private void BtnRun_Click(object sender, RoutedEventArgs e)
        {
            if (!IsRunning)
            {
                if (PostsList.Count == 0)
                {
                    MessageBox.Show("投稿リストは空です。");
                    return;
                }
                if (!SaveSettings(out string settingsError))
                {
                    MessageBox.Show(settingsError);
                    return;
                }
            }

            UpdateUIByRunning(!IsRunning);
        }

        private void RdbTimeType_Click(object sender, RoutedEventArgs e)
        {
            // Gives 0 or 1 from whichever radio button is checked, and 2 only if neither is.
            Config.TimeType = RdbInterval.IsChecked == true ? 0 : (RdbSchedule.IsChecked == true ? 1 : 2);

            ConfigUpdated?.Invoke(this, new EventArgs());
        }

        private void BtnAddSchedule_Click(object sender, RoutedEventArgs e)
        {
            // A new schedule starts as a draft with the model's default Time and is not counted
            // until it is confirmed.
            SchedulesList.Add(new ScheduleModel
            {
                Index = SchedulesList.Count + 1,
                IsEditing = true
            });
        }

        private void BtnEditSchedule_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            var schedule = button.DataContext as ScheduleModel;

            schedule.IsEditing = true;
        }

        private void BtnConfirmSchedule_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            var schedule = button.DataContext as ScheduleModel;

            // The schedule being confirmed is still in edit mode, so it is left out of this count.
            // A time is rejected only if a confirmed schedule already has the same hour and
            // minute, and the rejected schedule stays in edit mode.
            if (SchedulesList.Count(s => !s.IsEditing && s.Time.Hour == schedule.Time.Hour && s.Time.Minute == schedule.Time.Minute) > 0) {
                MessageBox.Show("スケジュールはすでに存在します");
                return;
            }

            schedule.IsEditing = false;

            ScheduleUpdated?.Invoke(this, schedule);
        }

        private void BtnDeleteSchedule_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            var schedule = button.DataContext as ScheduleModel;

            SchedulesList.Remove(schedule);

            // Shifts the indexes after the removed position down by one. For example, deleting
            // Index 2 from a list of 4 runs i = 1..2 and renumbers the old 3 and 4 as 2 and 3.
            // This depends on every Index matching its position plus one.
            for (int i = schedule.Index - 1; i < SchedulesList.Count; ++i)
            {
                SchedulesList[i].Index -= 1;
            }

            ScheduleDeleted?.Invoke(this, schedule);
        }

        private void ChbShuff_Click(object sender, RoutedEventArgs e)
        {
            Config.Shuff = ChbShuff.IsChecked.GetValueOrDefault();

            ConfigUpdated?.Invoke(this, new EventArgs());
        }

        private void ChbLoop_Click(object sender, RoutedEventArgs e)
        {
            Config.Loop = ChbLoop.IsChecked.GetValueOrDefault();

            ConfigUpdated?.Invoke(this, new EventArgs());
        }

        private void BtnAddPosts_Click(object sender, RoutedEventArgs e)
        {
            var openDialog = new System.Windows.Forms.OpenFileDialog
            {
                Title = "Instagram Auto",
                Filter = "Media files (*.jpg; *.jpeg; *.jpe; *.jfif; *.png; *.mp4; *.mov) | *.jpg; *.jpeg; *.jpe; *.jfif; *.png; *.mp4; *.mov",
                Multiselect = true
            };

            if (openDialog.ShowDialog() == DialogResult.OK)
                foreach (var filePath in openDialog.FileNames)
                {
                    // Each selected file becomes its own post with no caption, in edit mode, and
                    // it has to be confirmed on its own or by the bulk confirm.
                    PostsList.Add(new PostModel
                    {
                        Index = PostsList.Count + 1,
                        Medias = filePath,
                        IsEditing = true
                    });
                }
        }

        private void BtnAddPost_Click(object sender, RoutedEventArgs e)
        {
            PostsList.Add(new PostModel
            {
                Index = PostsList.Count + 1,
                IsEditing = true,
            });
        }

        private void BtnImportPosts_Click(object sender, RoutedEventArgs e)
        {
            // The warning appears only when there is something to lose. The import thread clears
            // the list itself.
            if (PostsList.Count > 0 && MessageBox.Show("現在の投稿リストは削除されます。 続けますか？", "Instagram Auto", MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.No) != MessageBoxResult.Yes)
            {
                return;
            }

            var openDialog = new System.Windows.Forms.OpenFileDialog
            {
                Filter = "CSV ファイル（* .csv）" + "|*.csv"
            };

            if (openDialog.ShowDialog() != DialogResult.OK)
            {
                return;
            }

            var filePath = openDialog.FileName;

            // The handler returns at once, and the list fills row by row while the UI stays
            // responsive.
            new Thread(() => {
                ImportPosts(filePath);
            }).Start();
        }

        private void BtnExportPosts_Click(object sender, RoutedEventArgs e)
        {
            var saveDialog = new System.Windows.Forms.SaveFileDialog
            {
                Filter = "CSV ファイル（* .csv）" + "|*.csv",
                FileName = "InstagramAuto"
            };

            if (saveDialog.ShowDialog() != DialogResult.OK)
            {
                return;
            }

            var filePath = saveDialog.FileName;

            new Thread(() => {
                ExportPosts(filePath);
            }).Start();
        }

        private void BtnEditPosts_Click(object sender, RoutedEventArgs e)
        {
            foreach (var post in PostsList)
            {
                post.IsEditing = true;
                // Moving a post back into edit mode also resets its Status to IDLE, as the single
                // edit button does.
                post.Status = STATUS_TYPE.IDLE;
            }
        }

        private void BtnConfirmPosts_Click(object sender, RoutedEventArgs e)
        {
            // Goes through a copy of PostsList, taken on the UI thread, on a worker thread. Posts
            // with no media are silently left in edit mode. IsEditing is set on the UI thread
            // because the bound triggers depend on it, while PostUpdated fires on the worker thread.
            new Thread(() => {
                foreach (var post in Dispatcher.Invoke(() => PostsList.ToList()))
                {
                    if (string.IsNullOrEmpty(post.Medias))
                    {
                        continue;
                    }
                    
                    Dispatcher.Invoke(() =>
                    {
                        post.IsEditing = false;
                    });

                    PostUpdated?.Invoke(this, post);
                }
            }).Start();
        }

        private void BtnDeletePosts_Click(object sender, RoutedEventArgs e)
        {
            if (PostsList.Count == 0 || MessageBox.Show("現在の投稿リストは削除されます。よろしいですか？", "Instagram Auto", MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.No) != MessageBoxResult.Yes)
            {
                return;
            }

            PostsList.Clear();

            // Listeners get null instead of event arguments.
            PostsDeleted?.Invoke(this, null);
        }

        private void BtnSelectPostMedias_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            var post = button.DataContext as PostModel;

            var openDialog = new System.Windows.Forms.OpenFileDialog
            {
                Title = "Instagram Auto",
                Filter = "Media files (*.jpg; *.jpeg; *.jpe; *.jfif; *.png; *.mp4; *.mov) | *.jpg; *.jpeg; *.jpe; *.jfif; *.png; *.mp4; *.mov",
                Multiselect = true
            };

            if (openDialog.ShowDialog() == DialogResult.OK)
            {
                // Medias holds paths separated by newlines. New selections are added after the
                // existing paths, and anything past the tenth path is dropped, so 8 existing paths
                // plus 5 chosen ones keep only the first 2 new files.
                List<string> medias = post.Medias.Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries).ToList();
                medias.AddRange(openDialog.FileNames);

                if (medias.Count > 10)
                {
                    MessageBox.Show("最大10枚の画像と動画をアップロードできます");
                    medias.RemoveRange(10, medias.Count - 10);
                }

                post.Medias = string.Join(Environment.NewLine, medias);
            }
        }

        private void BtnEditPost_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            var post = button.DataContext as PostModel;

            post.IsEditing = true;
            post.Status = STATUS_TYPE.IDLE;
        }

        private void BtnConfirmPost_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            var post = button.DataContext as PostModel;

            // The caption may be empty, but at least one media path is required before the post
            // leaves edit mode.
            if (string.IsNullOrEmpty(post.Medias))
            {
                MessageBox.Show("画像または動画を選択してください");
                return;
            }

            post.IsEditing = false;

            PostUpdated?.Invoke(this, post);
        }

        private void BtnDeletePost_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            var post = button.DataContext as PostModel;

            PostsList.Remove(post);

            // Renumbers the posts the same way BtnDeleteSchedule_Click renumbers schedules, so the
            // same rule that Index equals position plus one applies.
            for (int i = post.Index - 1; i < PostsList.Count; ++i)
            {
                PostsList[i].Index -= 1;
            }

            PostDeleted?.Invoke(this, post);
        }

        private void BtnCopyCaption_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("この投稿本文が全ての投稿に一括反映されます。よろしいですか？", "Instagram Auto", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
            {
                return;
            }

            var button = sender as Button;
            var post = button.DataContext as PostModel;

            var caption = post.Text;

            // Only posts in edit mode get the caption, including the source post itself, and
            // confirmed posts keep their text.
            foreach (var item in PostsList.Where(p=>p.IsEditing))
            {
                item.Text = caption;
            }
        }
    }
}
