/*
 * Keeps an activity log, newest first and capped at MAX_LOG entries, plus a banner ad shown only
 * to unlicensed users. AddLog may be called from any thread: the change is applied on the UI
 * thread, under the same lock as clearing. The list is bound to the view once the control has
 * loaded.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using ULib;

namespace InstagramAuto
{
	public partial class LogUserControl : UserControl
	{
		#region const
		private const int MAX_LOG = 2000;
		#endregion
		#region private変数
		private ObservableCollection<MLib.LogModel> LogsList = new ObservableCollection<MLib.LogModel>();
		private object LogObject = new object();
		#endregion

		#region Constructor
		public LogUserControl()
		{
			InitializeComponent();
		}
		#endregion
		#region Private関数
		private void Initialize()
		{
			Dispatcher.Invoke(() =>
			{
				LsvLogsList.ItemsSource = LogsList;
			});
		}
		#endregion
		#region Public関数
		public void AddLog(string history)
		{
			Dispatcher.Invoke(() =>
			{
				lock (LogObject)
				{
					// New entries go to index 0 and the oldest are trimmed from the end. With 2000
					// entries, adding one gives 2001 and the last is removed.
					LogsList.Insert(0, new MLib.LogModel()
					{
						Time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
						Content = history,
					});
					while (LogsList.Count > MAX_LOG)
					{
						LogsList.RemoveAt(LogsList.Count - 1);
					}
				}
			});
		}


		public void UpdateAds(LICENSE_STATUS license, string banner, string url)
		{
			// The banner shows only when the license is not ACTIVATED and a banner address is
			// given; otherwise it is hidden.
			if (license != LICENSE_STATUS.ACTIVATED && !string.IsNullOrEmpty(banner))
			{
				Dispatcher.Invoke(() =>
				{
					ImgBanner.Source = new BitmapImage(new Uri(banner));
					ImgBanner.Tag = url;
					ImgBanner.Visibility = Visibility.Visible;
				});
			}
			else
			{
				Dispatcher.Invoke(() =>
				{
					ImgBanner.Visibility = Visibility.Collapsed;
				});
			}
		}
		#endregion
		#region イベントハンドラー
		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
			Initialize();
		}

		private void BtnClearLog_Click(object sender, RoutedEventArgs e)
		{
			lock (LogObject)
			{
				LogsList.Clear();
			}
		}

		private void ImgBanner_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			if (ImgBanner.Tag != null && ImgBanner.Tag is string)
			{
				try
				{
					// Tag holds the click target set by UpdateAds; any failure to launch it is
					// ignored.
					Process.Start(ImgBanner.Tag as string);
				}
				catch { }
			}
		}
		#endregion
	}
}
