/*
 * Updates the main program that sits in the same folder as this updater. On load it takes a named
 * mutex so only one updater runs, stops any running copy of the main program, and starts
 * UpdateProcess on a background thread. UpdateProcess asks LICENSE.GetUpdate for the edition's
 * latest release and compares its version with the main program's product version. On a mismatch,
 * DownloadFiles fetches each listed file in turn with WebClient, waiting on IsDownloading while
 * WebClient's events move the progress bar and record failures. All UI changes go through
 * Dispatcher.Invoke, and the outcome is shown by scrolling the list box to a success or error
 * item.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security.Policy;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Newtonsoft.Json.Linq;
using ULib;
using REG = ULib.REG;
using LLib;

namespace InstagramAutoUpdate
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Stays null when another updater already holds the mutex; Initialize stops on that.
        /// </summary>
        private System.Threading.Mutex Mutex;
        /// <summary>
        /// Each 250 ms tick adds one dot to the label, so a full cycle of zero to three dots takes
        /// one second.
        /// </summary>
        private readonly System.Timers.Timer UpdateTimer = new System.Timers.Timer(250);
        private int Count;
        private string WorkDirectory = "";
        /// <summary>
        /// Set just before a download starts and cleared by the completion handler; DownloadFiles
        /// waits on it so files download one at a time.
        /// </summary>
        private bool IsDownloading;
        /// <summary>
        /// Files finished so far; each file owns 100 units of the progress bar, and this count is
        /// the base for the current file's share.
        /// </summary>
        private int DownloadedCount;
        /// <summary>
        /// Becomes true once any download ends with an error and stays true until the next
        /// DownloadFiles run resets it.
        /// </summary>
        private bool IsDownloadFailed;

        public MainWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Centres the window within the screen's work area, so it does not sit under the
            // taskbar.
            this.Left = (System.Windows.SystemParameters.WorkArea.Width - this.Width) / 2;
            this.Top = (System.Windows.SystemParameters.WorkArea.Height - this.Height) / 2;

            Initialize();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Closing the window ends the whole application, not just this window.
            System.Windows.Application.Current.Shutdown();
        }

        // ウィンドウの最小化、閉じるボタンイベント
        private void BtnWindowMinimize_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        private void BtnWindowClose_Click(object sender, RoutedEventArgs e)
        {
            // Stopped first so no further tick tries to update the label while the window closes.
            UpdateTimer.Stop();
            Close();
        }

        // タイトルバーのドラッグムーブイベント
        private void GrdTitleBar_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (System.Windows.Input.Mouse.LeftButton == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }

        // ログ一覧スクロールのイベント
        private void LsbUpdate_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // The list box works as a status display that code scrolls to one item, so wheel and
            // arrow-key scrolling are swallowed to keep that item in view.
            e.Handled = true;
        }
        private void LsbUpdate_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Up || e.Key == Key.Down)
            {
                e.Handled = true;
            }
        }

        private void PgbUpdate_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            double a_Value = Math.Floor(e.NewValue);
            // The label may not exist yet when this fires while the window is being built from
            // XAML.
            if (LblUpdatePercent != null)
            {
                // Example with three files (Maximum 300) and a bar 300 wide: a value of 150.7
                // floors to 150, the label becomes 150 wide and reads 50%; the width never drops
                // below 30, so the text stays readable near zero.
                LblUpdatePercent.Width = Math.Max(PgbUpdate.Width * a_Value / PgbUpdate.Maximum, 30);
                LblUpdatePercent.Content = (Math.Floor(a_Value * 100 / PgbUpdate.Maximum)).ToString() + "%";
            }
        }

        private void BtnRunApp_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Process.Start(Path.Combine(WorkDirectory, REG.Settings.MainAppName + ".exe"));
            }
            catch
            {
                System.Windows.MessageBox.Show("プログラムの実行中にエラーが発生しました。 後でもう一度やり直してください。");
            }
        }

        private void BtnRetryUpdate_Click(object sender, RoutedEventArgs e)
        {
            LsbUpdate.ScrollIntoView(LbiUpdateProcess);
            // Retry runs the whole check again on a new thread; unlike the first run, this thread
            // is not marked as a background thread.
            new Thread(new ThreadStart(() => { UpdateProcess(); })).Start();
        }

        private void Initialize()
        {
            ConfigAppMode();                             // アプリを識別する。
            if (Mutex == null) { return; }               // 既に実行中の場合は何もしない。
            // Folder of the updater's own executable; every download and launch path is built from
            // it.
            WorkDirectory = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            UpdateTimer.Elapsed += UpdateTimer_Elapsed;  // 更新状態処理用のタイマーのイベント割り当て
            UpdateTimer.Start();

            // 更新プログラムと同じパスにあるメインプログラムの名前で実行中のプロセスを停止する。
            foreach (Process process in Process.GetProcessesByName(REG.Settings.MainAppName))
            {
                process.Kill();
            }

            new Thread(new ThreadStart(UpdateProcess))
            {
                IsBackground = true
            }.Start();
        }

        // アプリを識別する。
        private void ConfigAppMode()
        {
            Mutex = new System.Threading.Mutex(false, REG.Settings.UpdateAppName); // 引数名を持ち、かつ最初に所有権を取得していない名前付きミューテックスのインスタンスを初期化します。

            // A zero timeout returns at once: false means another process owns the mutex, so this
            // window closes and Mutex is set to null for Initialize to see.
            if (Mutex.WaitOne(0, false) == false)
            {
                Mutex.Close();
                Mutex = null;
                Close();
            }
        }

        private void UpdateTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Count runs 1, 2, 3, 0: after 3 the increment gives 4, which wraps to 0.
            if (++Count > 3) { Count = 0; }
            // Elapsed fires on a thread-pool thread, so the label is changed through the
            // dispatcher.
            this.Dispatcher.Invoke(() =>
            {
                LblUpdating.Content = "更新中" + new string('.', Count);
            });
        }

        private void UpdateProcess()
        {
            this.Dispatcher.Invoke(() =>
            {
                // Reset so a retry starts the bar from zero.
                PgbUpdate.Value = 0;
            });
            string a_MainAppPath = Path.Combine(WorkDirectory, REG.Settings.MainAppName + ".exe");         // メインアプリの実行パス
            // A missing main program gives "unknown", so any other reported version starts a full
            // download.
            string currentVer = File.Exists(a_MainAppPath) ? FileVersionInfo.GetVersionInfo(a_MainAppPath).ProductVersion : "unknown"; // 現在のメインアプリの製品バージョン

            JObject latestInfo = LICENSE.GetUpdate(REG.Settings.Edition); // 最新のアップデート情報
            // A null reply from the update service is shown as an error.
            if (latestInfo == null)
            {
                this.Dispatcher.Invoke(() =>
                {
                    LsbUpdate.ScrollIntoView(LbiUpdateError);
                });
                return;
            }

            // 最新です。
            if (currentVer == (string)latestInfo.SelectToken("version", false))
            {
                this.Dispatcher.Invoke(() =>
                {
                    PgbUpdate.Value = 100;
                    LsbUpdate.ScrollIntoView(LbiUpdateSuccess);
                });
                return;
            }

            // 更新ファイルはありません。
            JArray files = (JArray)latestInfo.SelectToken("files", false);
            // A missing or empty file list is shown as an error, not as success.
            if (files == null || files.Count == 0)
            {
                this.Dispatcher.Invoke(() =>
                {
                    LsbUpdate.ScrollIntoView(LbiUpdateError);
                });
                return;
            }

            // 更新ファイルがあれば全部ダウンロードする。
            DownloadFiles(files);
        }

        private void DownloadFiles(JArray files)
        {
            DownloadedCount = 0;
            IsDownloadFailed = false;
            this.Dispatcher.Invoke(() =>
            {
                // Example: three files give a maximum of 300.
                PgbUpdate.Maximum = 100 * files.Count; // プログレスバーの最大値を変更する。
            });

            foreach (JObject fileInfo in files)
            {
                string fileName = (string)fileInfo.SelectToken("file_name", false) ?? "";
                // Used as the destination file path, not a folder: DownloadFileAsync creates its
                // parent directory and writes the file there.
                string destFolder = (string)fileInfo.SelectToken("dest_folder", false);

                // 更新ファイルをダウンロードする。
                if (!string.IsNullOrEmpty(fileName) && !string.IsNullOrEmpty(destFolder))
                {
                    string filePath = Path.Combine(WorkDirectory, destFolder);
                    // A path outside the program folder, including an absolute dest_folder, is
                    // skipped silently.
                    if (!IsInsideWorkDirectory(filePath))
                    {
                        continue;
                    }

                    // The URL is BaseUrl and file_name joined with no separator added.
                    DownloadFileAsync(LICENSE.BaseUrl + fileName, filePath);
                    // Polls every 10 ms until Client_DownloadFileCompleted clears the flag.
                    while (IsDownloading) { Thread.Sleep(10); }

                }
            }

            this.Dispatcher.Invoke(() =>
            {
                PgbUpdate.Value = PgbUpdate.Maximum;
                // Any single failed file makes the whole run show the error item.
                LsbUpdate.ScrollIntoView(IsDownloadFailed ? LbiUpdateError : LbiUpdateSuccess);
            });
        }

        // 保存先がプログラムフォルダ内にあるか確認する。
        private bool IsInsideWorkDirectory(string path)
        {
            try
            {
                // The trailing separator keeps sibling folders out. Example with WorkDirectory
                // C:\App: C:\App\bin\a.dll passes, C:\AppData\a.dll fails, and C:\App\..\a.dll
                // becomes C:\a.dll and fails.
                string a_Base = Path.GetFullPath(WorkDirectory).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                string a_Full = Path.GetFullPath(path);
                return a_Full.StartsWith(a_Base, StringComparison.OrdinalIgnoreCase);
            }
            catch
            {
                // A path that GetFullPath cannot resolve counts as outside.
                return false;
            }
        }

        private void Client_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            this.Dispatcher.Invoke(() =>
            {
                // Example: the second file (DownloadedCount 1) at 40% gives 140.
                PgbUpdate.Value = DownloadedCount * 100 + e.ProgressPercentage;
            });
        }

        private void Client_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            // OR-ing keeps an earlier failure from being cleared by a later success.
            IsDownloadFailed |= e.Error != null;
            IsDownloading = false;
            DownloadedCount++;
        }
        public void DownloadFileAsync(string url, string path)
        {
            try
            {
                // Errors creating the folder are ignored here.
                Directory.CreateDirectory(Path.GetDirectoryName(path));
            }
            catch { }

            // Set before the download starts so the waiting loop in DownloadFiles cannot pass
            // before it is raised.
            IsDownloading = true;
            WebClient client = new WebClient();

            client.DownloadFileCompleted += Client_DownloadFileCompleted;
            client.DownloadProgressChanged += Client_DownloadProgressChanged;
            client.DownloadFileAsync(new Uri(url), path);              
        }
    }
}
