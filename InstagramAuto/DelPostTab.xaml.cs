/*
 * Holds the settings and run state for bulk deletion of the user's own posts and presents them in
 * a tab. UpdateConfig copies Config into the text boxes. The run button validates those boxes back
 * into Config before starting. UpdateUIByRunning flips the run flag, the button look and the
 * settings lock, then raises IsRunningChanged so other code can react. Logging and the banner go
 * to the embedded CustomUserControl.
 */
using System;
using System.Collections.Generic;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using MLib;

namespace InstagramAuto
{
	public partial class DelPostTab : UserControl
	{
		#region public変数
		public DelPostConfigModel Config = new DelPostConfigModel();
		public bool IsRunning = false;
		public bool IsPausing = false;
		public Timer ActionTimer = new Timer()
		{
			Interval = 100,
			AutoReset = false,
		};
		public List<MediaModel> MediasList = new List<MediaModel>();    // 処理を実行するポストリスト
		public int Count = 0;
		#endregion

		#region Event
		public event EventHandler ConfigUpdated;
		public event EventHandler IsRunningChanged;
		#endregion

		#region Constructor
		public DelPostTab()
		{
			InitializeComponent();
		}
		#endregion

		#region Public関数
		public void Initialize()
		{
		}

		/// <summary>
		/// Also enables the control area only when signed in. Call it after Config changes so the
		/// boxes show its values.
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
			});
		}

		/// <summary>
		/// IsRunning is set before the UI update, so IsRunningChanged handlers see the new value.
		/// Settings are locked while running.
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

		public void UpdateAds(ULib.LICENSE_STATUS license, string banner, string url)
		{
			UCCustom.UpdateAds(license, banner, url);
		}
		#endregion

		#region Privateメソッド
		/// <summary>
		/// Every box is checked before anything is written, so a bad value leaves Config untouched.
		/// For example, an interval of 5 to 3 fails because the max is below the min.
		/// </summary>
		private bool SaveSettings(out string error)
		{
			if (!int.TryParse(TbxLimit.Text, out int limit) || limit <= 0)
			{
				error = "ポスト削除上限回数が無効です";
				return false;
			}
			if (!int.TryParse(TbxIntervalMin.Text, out int intervalMin) || !int.TryParse(TbxIntervalMax.Text, out int intervalMax) || intervalMin <= 0 || intervalMax < intervalMin)
			{
				error = "ポスト削除間隔が無効です";
				return false;
			}
			int loopDelayMin = 0;
			int loopDelayMax = 0;
			// Loop delays are checked only when looping. When unchecked, the stored delays keep
			// their earlier values.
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
			ConfigUpdated?.Invoke(this, new EventArgs());
			error = "";
			return true;
		}
		#endregion

		#region イベントハンドラー
		private void BtnRun_Click(object sender, RoutedEventArgs e)
		{
			// Settings are saved only on start; pressing while running just stops.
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
