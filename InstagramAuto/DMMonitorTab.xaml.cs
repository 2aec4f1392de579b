/*
 * Holds the welcome-DM settings and the start/stop control for follow monitoring. UpdateConfig
 * copies Config into the text boxes. Pressing start validates the boxes and writes them back into
 * Config before switching to running, while pressing stop just switches back. UpdateUIByRunning is
 * the single place that changes IsRunning and the UI tied to it, and it notifies listeners through
 * IsRunningChanged.
 */
using MLib;
using SLib;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ULib;

namespace InstagramAuto
{
    public partial class DMMonitorTab : UserControl
    {
        public event EventHandler ConfigUpdated;
        public event EventHandler IsRunningChanged;

        public bool IsRunning = false;
        public bool FirstRun = false;
        public bool IsPausing = false;
        public DMMonitorConfigModel Config = new DMMonitorConfigModel();
        /// <summary>
        /// Fires once per Start, 100 ms later, since AutoReset is false.
        /// </summary>
        public System.Timers.Timer ActionTimer = new System.Timers.Timer() { Interval = 100, AutoReset = false };

        //----------------------
        // Basics

        public DMMonitorTab()
        {
            InitializeComponent();
        }

        public void Initialize()
        {

        }

        public void UpdateConfig(bool isAuthenticated)
        {
            Dispatcher.Invoke(() =>
            {
                // When isAuthenticated is false the whole control area, start button included, is
                // disabled.
                GrdControl.IsEnabled = isAuthenticated;
                TbxSendAfterFollow.Text = Config.SendAfterFollow.ToString();
                TbxCheckInterval.Text = Config.CheckInterval.ToString();
                TbxMessage.Text = Config.Message;
            });
        }

        public void UpdateUIByRunning(bool isRunning)
        {
            // Set before the UI update so callers on any thread see the new state at once. The
            // Dispatcher call blocks until the UI matches, and only then is IsRunningChanged
            // raised on the caller's thread.
            IsRunning = isRunning;
            
            Dispatcher.Invoke(() =>
            {
                BtnRun.Content = isRunning ? "◼ 停止" : "▶ スタート";
                BtnRun.Foreground = isRunning ? Brushes.Red : Brushes.LimeGreen;
                PgbProcess.IsIndeterminate = isRunning;

                GrdSettings.IsEnabled = !isRunning;
            });

            IsRunningChanged?.Invoke(this, new EventArgs());
        }

        public void AddLog(string history) => UCCustom.AddLog(history);

        public void UpdateAds(LICENSE_STATUS license, string banner, string url) => UCCustom.UpdateAds(license, banner, url);

        //----------------------
        // Settings

        private bool SaveSettings(out string error)
        {
            // Checks run in order and the first failure returns its message with Config untouched;
            // for example "0" or "abc" fails here and "5" passes.
            if (!int.TryParse(TbxSendAfterFollow.Text, out int sendAfterFollow) || sendAfterFollow <= 0)
            {
                error = "DM送信が無効です";
                return false;
            }

            if (!int.TryParse(TbxCheckInterval.Text, out int checkInterval) || checkInterval <= 0)
            {
                error = "フォロワー監視の間隔が無効です";
                return false;
            }

            // Only empty text fails; a message made of spaces passes.
            if (string.IsNullOrEmpty(TbxMessage.Text))
            {
                error = "メッセージ内容は空です";
                return false;
            }

            Config.SendAfterFollow = sendAfterFollow;
            Config.CheckInterval = checkInterval;
            Config.Message = TbxMessage.Text;

            ConfigUpdated?.Invoke(this, new EventArgs());

            error = "";
            return true;
        }

        //----------------------
        // Events

        private void BtnRun_Click(object sender, RoutedEventArgs e)
        {
            if (!IsRunning)
            {
                if (!SaveSettings(out string error))
                {
                    System.Windows.MessageBox.Show(error);
                    return;
                }

                // Set only when starting; stopping skips validation and leaves FirstRun as it is.
                FirstRun = true;
            }

            UpdateUIByRunning(!IsRunning);
        }
    }
}
