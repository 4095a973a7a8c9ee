/*
 * Places the window on a chosen screen, then shows a device list that hands off to a settings
 * panel and returns to it when that panel finishes. A selection in the list hides the list and
 * buttons and starts settings for that table row. The ChangeMode event brings the list back and
 * rebuilds it, with the relisting flag set so the rebuild cannot reopen settings. OK saves the
 * device table through MachineControl and closes the window. A change in display settings also
 * closes it.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Media;
using System.Windows.Threading;
using Microsoft.Win32;

namespace ILauncherSet {
	/// <summary>
	/// MainWindow
	/// </summary>
	/// <remarks>一覧(IDispListView)と設定画面(IDispComboBox)を切り替えるウィンドウ</remarks>
	public sealed partial class MainWindow : Window {
		/// <summary>
		/// Created on the first Change_Screen call and reused after that; each tick stops it, so it
		/// fires once per move.
		/// </summary>
		private DispatcherTimer screenChangeTimer;
		/// <summary>
		/// 一覧に戻って作り直す間は true。1台のときの自動選択で設定画面を開き直さないため。
		/// </summary>
		private bool relisting = false;

		public MainWindow() {
			InitializeComponent();
			InitializeString();

			// AllowsTransparency can only be set before the window is shown, so full-screen
			// styling lives in the constructor; alpha 0x81 (129 of 255) gives a roughly
			// half-opaque black backdrop.
			if(App.IsFullScreen) {
				this.WindowStyle = WindowStyle.None;
				this.WindowState = WindowState.Maximized;
				this.AllowsTransparency = true;
				this.Background = new SolidColorBrush(Color.FromArgb(0x81, 0x00, 0x00, 0x00));
			}
		}

		/// <summary>
		/// 表示文字列初期化
		/// </summary>
		void InitializeString() {
			Title = App.GetLocalizeString("Title", Title);
			okBtn.Content = App.GetLocalizeString("OK", (String)okBtn.Content);
			cancelBtn.Content = App.GetLocalizeString("Cancel", (String)cancelBtn.Content);
		}

		/// <summary>
		/// スクリーンとiDisplayの一覧を作る。1台なら一覧が選択され、そのまま設定画面が開く。
		/// </summary>
		private void Window_Loaded(object sender, RoutedEventArgs e) {
			// The window is moved to its screen before either list is filled.
			Change_Screen(App.IsDeskTopNum);
			comboBox.ListScreen();
			listView.ListIDisplayDevice();
			// Paired with the removals in Window_Closing and in the handler itself, so the static
			// event does not keep the window alive.
			SystemEvents.DisplaySettingsChanged += new EventHandler(this.SystemEvents_DisplaySettingsChanged);
			// 最前面に表示
			NativeMethods.SetWindowPos(Process.GetCurrentProcess().MainWindowHandle, new IntPtr(-1), (int)this.Left, (int)this.Top, (int)this.Width, (int)this.Height, 0x0040);
		}

		/// <summary>
		/// 一覧で選んだiDisplayの設定画面を一覧の代わりに開く
		/// </summary>
		private void ListView_ListSelect(object sender, EventArgs e) {
			if(relisting) { return; }
			// The row index is used directly as a DeviceTables index, so list rows must stay in
			// table order.
			int index = listView.iDisplayList.SelectedIndex;
			listView.Visibility = Visibility.Hidden;
			btnPanel.Visibility = Visibility.Hidden;
			// 現在のスクリーン番号を選んだ状態で開く(別の番号を選ぶとタッチ待ちになる)
			comboBox.ScreenNo = MachineControl.DeviceTables[index].ucScreenNo;
			comboBox.StartSetting(index);
		}

		/// <summary>
		/// 設定画面のOK/Cancelで一覧に戻り、テーブルの内容で一覧を作り直す
		/// </summary>
		private void ComboBox_ChangeMode(object sender, EventArgs e) {
			comboBox.Visibility = Visibility.Hidden;
			listView.Visibility = Visibility.Visible;
			btnPanel.Visibility = Visibility.Visible;
			// The flag is true only during the rebuild, so user selections afterwards open
			// settings again.
			relisting = true;
			listView.ListIDisplayDevice();
			relisting = false;
		}

		private void OkBtn_Click(object sender, RoutedEventArgs e) {
			// Only OK persists the table; Cancel closes without calling SaveDeviceTable.
			MachineControl.SaveDeviceTable();
			this.Close();
		}

		private void CancelBtn_Click(object sender, RoutedEventArgs e) {
			this.Close();
		}

		/// <summary>
		/// 閉じたウィンドウを静的イベントに残さない
		/// </summary>
		private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e) {
			// Removing a new delegate instance works because delegate equality compares target and
			// method.
			SystemEvents.DisplaySettingsChanged -= new EventHandler(this.SystemEvents_DisplaySettingsChanged);
		}

		/// <summary>
		/// cScreenNum は1から。0やスクリーン数を超える番号はプライマリに表示する。
		/// </summary>
		private void Change_Screen(byte cScreenNum) {
			// The window is minimized before moving, and the timer restores it on the new screen.
			// For example, cScreenNum 2 with one screen uses the primary screen, while cScreenNum
			// 2 with three screens uses Screens[1].
			this.WindowState = WindowState.Minimized;
			if(cScreenNum == 0 || MachineControl.NumOfScreen < cScreenNum) {
				this.Left = Screen.PrimaryScreen.Bounds.X;
				this.Top = Screen.PrimaryScreen.Bounds.Y;
			} else {
				this.Left = MachineControl.Screens[cScreenNum - 1].Bounds.X;
				this.Top = MachineControl.Screens[cScreenNum - 1].Bounds.Y;
			}
			if(screenChangeTimer == null) {
				screenChangeTimer = new DispatcherTimer(DispatcherPriority.Normal, this.Dispatcher);
				screenChangeTimer.Tick += new EventHandler(ScreenChangeTimer_Tick);
			}
			screenChangeTimer.Interval = TimeSpan.FromMilliseconds(10);
			screenChangeTimer.Start();
		}

		/// <summary>
		/// 移動後に一度だけ最大化する(フルスクリーンでなければ元に戻す)
		/// </summary>
		private void ScreenChangeTimer_Tick(object sender, EventArgs e) {
			if(App.IsFullScreen) {
				this.WindowState = WindowState.Maximized;
			} else {
				this.WindowState = WindowState.Normal;
			}
			// Stopping here makes the tick one-shot; the next Change_Screen starts it again.
			screenChangeTimer.Stop();
		}

		/// <summary>
		/// 解像度変更で閉じる
		/// </summary>
		private void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e) {
			// Window_Closing removes the handler again; removing a handler that is already gone
			// does nothing.
			SystemEvents.DisplaySettingsChanged -= new EventHandler(this.SystemEvents_DisplaySettingsChanged);
			this.Close();
		}
	}
}
