/*
 * Shows saved accounts in a pop-up over a dimmed backdrop. Picking a row raises AccountSelected,
 * the plus button raises NewAccountSelected, and a row's cross removes that account from the list
 * and from storage. Collection changes go through the Dispatcher, so InitAccountsList can run off
 * the UI thread. Both events are raised on new threads, so handlers must marshal to the UI
 * themselves.
 */
using MLib;
using SLib;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace InstagramAuto
{
    public partial class AccountSelect : UserControl
    {
        public event EventHandler NewAccountSelected;
        public event EventHandler<AccountModel> AccountSelected;

        ObservableCollection<AccountModel> AccountsList = new ObservableCollection<AccountModel>();

        public AccountSelect()
        {
            InitializeComponent();
        }

        private void Initialize()
        {
            LsvAccounts.ItemsSource = AccountsList;
        }

        public void InitAccountsList()
        {
            Dispatcher.Invoke(() =>
            {
                AccountsList.Clear();
            });

            var accounts = new List<AccountModel>();
            SQL.ReadAccountsTable(ref accounts);

            // With no saved accounts the list stays empty and the new-account path starts at once;
            // NewAccountSelected then receives null EventArgs.
            if (accounts.Count == 0)
            {
                Dispatcher.Invoke(() =>
                {
                    BtnNewAccount_Click(null, null);
                });
                return;
            }

            Dispatcher.Invoke(() =>
            {
                foreach (var account in accounts)
                    AccountsList.Add(account);
            });
        }

        //----------------------
        // Events

        private void UserControl_Loaded(object sender, RoutedEventArgs e) => Initialize();

        private void BtnDeleteAccount_Click(object sender, RoutedEventArgs e)
        {
            // Inside the item template the button's DataContext is that row's AccountModel.
            var account = (sender as Button).DataContext as AccountModel;

            Dispatcher.Invoke(() =>
            {
                AccountsList.Remove(account);
            });

            new Thread(() =>
            {
                if (SQL.CheckAccountExist(account))
                    SQL.DeleteAccount(account);
            }).Start();
        }

        private void BtnNewAccount_Click(object sender, RoutedEventArgs e)
        {
            new Thread(() =>
            {
                NewAccountSelected?.Invoke(this, e);
            }).Start();
        }

        /// <summary>
        /// Clicking the dimmed backdrop only hides the pop-up; the list and its selection are kept.
        /// </summary>
        private void GrdBackground_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Visibility = Visibility.Collapsed;
        }

        private void LsvAccounts_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (LsvAccounts == null)
                return;

            // Clearing or removing the selected row leaves SelectedItem null, so refills and
            // deletions raise no AccountSelected.
            var account = LsvAccounts.SelectedItem as AccountModel;
            if (account != null)
            {
                new Thread(() =>
                {
                    AccountSelected?.Invoke(this, account);
                }).Start();
            }
        }
    }
}
