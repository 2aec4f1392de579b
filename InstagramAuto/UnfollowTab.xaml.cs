/*
 * Holds the settings and run state for bulk unfollowing and shows them in a tab. It follows the
 * same flow as post deletion, plus an oldest-first order option. UpdateConfig writes Config into
 * the controls, and starting validates the controls back into Config. UpdateUIByRunning switches
 * the run flag, the button, the progress bar and the settings lock, then raises IsRunningChanged.
 * Log lines and the banner are passed to the embedded CustomUserControl.
 */
using System;
using System.Collections.Generic;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using MLib;

namespace InstagramAuto
{
	public partial class UnfollowTab : UserControl
	{
		#region public変数
		public UnfollowConfigModel Config = new UnfollowConfigModel();
		public bool IsRunning = false;
		public bool IsPausing = false;
		public Timer ActionTimer = new Timer()
		{
			Interval = 100,
			AutoReset = false,
		};
		public List<UserModel> UsersList = new List<UserModel>();    // 処理を実行するユーザーリスト
		public int Count = 0;
		#endregion

		#region Event
		public event EventHandler ConfigUpdated;
		public event EventHandler IsRunningChanged;
		#endregion

		#region Constructor
		public UnfollowTab()
		{
			InitializeComponent();
		}
		#endregion

		#region Public関数
		public void Initialize()
		{
		}

		/// <summary>
		/// The control area is enabled only for a signed-in account. Each box, including the
		/// oldest-first check, is refilled from Config.
		/// </summary>
		public void UpdateConfig(bool isAuthenticated)
		{
			Dispatcher.Invoke(() =>
			{
				GrdControl.IsEnabled = isAuthenticated;
				TbxLimit.Text = Config.Limit.ToString();
				TbxIntervalMin.Text = Config.IntervalMin.ToString();
				TbxIntervalMax.Text = Config.IntervalMax.ToString();
				ChbLoop.IsChecked = Config.Loop;
				TbxLoopDelayMin.Text = Config.LoopDelayMin.ToString();
				TbxLoopDelayMax.Text = Config.LoopDelayMax.ToString();
				ChbSortOldest.IsChecked = Config.SortOldest;
			});
		}

		public void UpdateAds(ULib.LICENSE_STATUS license, string banner, string url)
		{
			UCCustom.UpdateAds(license, banner, url);
		}

		/// <summary>
		/// The flag is stored first, so IsRunningChanged handlers read the new state. PgbProcess
		/// spins and GrdSettings is locked while running.
		/// </summary>
		public void UpdateUIByRunning(bool isRunning)
		{
			IsRunning = isRunning;
			Dispatcher.Invoke(() =>
			{
				BtnRun.Content = isRunning ? "◼ 停止" : "▶ スタート";
				BtnRun.Foreground = isRunning ? System.Windows.Media.Brushes.Red : System.Windows.Media.Brushes.LimeGreen;
				PgbProcess.IsIndeterminate = isRunning;
				GrdSettings.IsEnabled = !isRunning;
			});
			IsRunningChanged?.Invoke(this, new EventArgs());
		}

		public void AddLog(string history)
		{
			UCCustom.AddLog(history);
		}
		#endregion

		#region Privateメソッド
		/// <summary>
		/// All checks run before any Config field is set, so a rejected form changes nothing and
		/// ConfigUpdated is not raised. For example, a limit of 0 or an interval of 10 to 5 is
		/// rejected.
		/// </summary>
		private bool SaveSettings(out string error)
		{
			if (!int.TryParse(TbxLimit.Text, out int limit) || limit <= 0)
			{
				error = "アンフォロー上限回数が無効です";
				return false;
			}
			if (!int.TryParse(TbxIntervalMin.Text, out int intervalMin) || !int.TryParse(TbxIntervalMax.Text, out int intervalMax) || intervalMin <= 0 || intervalMax < intervalMin)
			{
				error = "アンフォロー間隔が無効です";
				return false;
			}
			int loopDelayMin = 0;
			int loopDelayMax = 0;
			// The delay boxes matter only with looping on; otherwise the previous delays stay in
			// Config.
			if (ChbLoop.IsChecked == true)
			{
				if (!int.TryParse(TbxLoopDelayMin.Text, out loopDelayMin) || !int.TryParse(TbxLoopDelayMax.Text, out loopDelayMax) || loopDelayMin <= 0 || loopDelayMax < loopDelayMin)
				{
					error = "ループ遅延時間が無効です";
					return false;
				}
			}
			Config.Limit = limit;
			Config.IntervalMin = intervalMin;
			Config.IntervalMax = intervalMax;
			Config.Loop = ChbLoop.IsChecked.GetValueOrDefault();
			if (Config.Loop)
			{
				Config.LoopDelayMin = loopDelayMin;
				Config.LoopDelayMax = loopDelayMax;
			}
			Config.SortOldest = ChbSortOldest.IsChecked.GetValueOrDefault();
			ConfigUpdated?.Invoke(this, new EventArgs());
			error = "";
			return true;
		}
		#endregion

		#region イベントハンドラー
		private void BtnRun_Click(object sender, RoutedEventArgs e)
		{
			// Validation happens only when starting; pressing while running stops without saving.
			if (!IsRunning && !SaveSettings(out string error))
			{
				MessageBox.Show(error);
				return;
			}
			UpdateUIByRunning(!IsRunning);
		}
		#endregion
	}
}
