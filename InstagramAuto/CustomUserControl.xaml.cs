/*
 * Shows the signed-in account's profile, or a login button when signed out, above a log panel. Log
 * entries and banner updates pass straight through to that embedded log control. Profile updates
 * run on the UI thread, so any thread may call them.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using MLib;
using ULib;

namespace InstagramAuto
{
	public partial class CustomUserControl : UserControl
	{
		#region Constructor
		public CustomUserControl()
		{
			InitializeComponent();
		}
		#endregion
		#region Public関数
		public void AddLog(string history)
		{
			UCLog.AddLog(history);
		}

		public void UpdateAds(LICENSE_STATUS license, string banner, string url)
		{
			UCLog.UpdateAds(license, banner, url);
		}

		/// <summary>
		/// The login button and the profile grid swap visibility. Text and picture are filled only
		/// when authenticated, so a signed-out model leaves the old values in place.
		/// </summary>
		public void UpdateProfile(AccountModel accountInfo)
		{
			Dispatcher.Invoke(() =>
			{
				BtnLogin.Visibility = accountInfo.IsAuthenticated ? Visibility.Collapsed : Visibility.Visible;
				GrdProfile.Visibility = accountInfo.IsAuthenticated ? Visibility.Visible : Visibility.Collapsed;
				if (accountInfo.IsAuthenticated)
				{
					TbxUsername.Text = $"{accountInfo.FullName} (@{accountInfo.Username})";
					TbxFollowersCount.Text = $"{accountInfo.FollowersCount}";
					TbxFollowingCount.Text = $"{accountInfo.FollowingCount}";
					var image = new BitmapImage();
					image.BeginInit();
					image.UriSource = new Uri(accountInfo.ProfilePicture, UriKind.Absolute);
					image.EndInit();
					ImgProfile.Source = image;
				}
			});
		}
		#endregion
	}
}
