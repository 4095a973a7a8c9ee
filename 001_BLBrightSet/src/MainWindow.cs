/*
 * Hosts a settings dialog that initializes a client control with the machine's display type,
 * places itself on a chosen monitor and keeps itself topmost. The buttons route to the client: OK
 * and Apply call OnApply, and closing calls OnCancel. Apply is enabled only while the client
 * reports a change. Moving to a monitor takes two steps: Change_Screen minimizes and moves the
 * window, then a one-shot dispatcher timer restores or maximizes it. Any change to the display
 * settings closes the window.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using System.Windows.Forms;
using iDisplayCommon;

using Microsoft.Win32;

namespace BLBrightSet
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public sealed partial class MainWindow : Window
    {
		/// <summary>
		/// Screens in enumeration order, filled on load. nDispNum counts the filled entries and is
		/// the bound that Change_Screen checks a requested number against.
		/// </summary>
		private static Screen[] strScreen = new Screen[8];
	    private static int nDispNum = 0;

		private DispatcherTimer ScreenChangeTimer;

        #region Constructors
        public MainWindow()
        {
            InitializeComponent();

			// WindowStyle is set to None before AllowsTransparency because WPF rejects
			// transparency on a window that has a border style. The 0x81 alpha leaves the black
			// backdrop about half see-through.
			if(App.IsFullScreen == true) {
				this.WindowStyle = WindowStyle.None;
				this.WindowState = WindowState.Maximized;
				this.AllowsTransparency = true;
				this.Background = new SolidColorBrush(Color.FromArgb(0x81, 0x00, 0x00, 0x00));
			}
        }

		private void InitializeString()
		{
			Title = iDisplayCommon.AppCommon.GetLocalizeString(App.IsIniSectionName, "Title", App.IsLangFilePath, this.Title);
			okBtn.Content = iDisplayCommon.AppCommon.GetLocalizeString(App.IsIniSectionName, "OK", App.IsLangFilePath, this.okBtn.Content.ToString());
			cancelBtn.Content = iDisplayCommon.AppCommon.GetLocalizeString(App.IsIniSectionName, "Cancel", App.IsLangFilePath, this.cancelBtn.Content.ToString());
			applyBtn.Content = iDisplayCommon.AppCommon.GetLocalizeString(App.IsIniSectionName, "Apply", App.IsLangFilePath, this.applyBtn.Content.ToString());
		}
        #endregion

        #region Event handler
        private void Window_Loaded(object sender, RoutedEventArgs e) {
			this.InitializeString();
            // Apply starts disabled, and Setting_Changed enables it once the client reports a
            // change.
            applyBtn.IsEnabled = false;
            int dispType = 0;
            // dispType keeps its initial 0 if GetDispType does not write to it.
            MachineControl.GetDispType(ref dispType);
            client.Initialize(dispType);
			foreach(Screen screen1 in System.Windows.Forms.Screen.AllScreens) {
				strScreen[nDispNum] = screen1;
				nDispNum++;
			}
			// Placement runs only after the screen list is filled, because Change_Screen indexes
			// into it.
			Change_Screen(App.IsDeskTopNum);
			SystemEvents.DisplaySettingsChanged += new EventHandler(this.SystemEvents_DisplaySettingsChanged);

			// Raises the window to the topmost z-order while keeping its current position and
			// size.
			iDisplayCommon.NativeMethods.SetWindowPos(Process.GetCurrentProcess().MainWindowHandle, (IntPtr)iDisplayCommon.NativeMethods.SetWindowPosFlags.HWND_TOPMOST, 
                (int)this.Left, (int)this.Top, (int)this.Width, (int)this.Height, (uint)iDisplayCommon.NativeMethods.SetWindowPosFlags.SWP_SHOWWINDOW
            );
		}

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            client.OnCancel();
            // The static event must not keep the closed window.
            SystemEvents.DisplaySettingsChanged -= new EventHandler(this.SystemEvents_DisplaySettingsChanged);
        }

        private void OkBtn_Click(object sender, RoutedEventArgs e)
        {
            client.OnApply();
            this.Close();
        }

        private void CancelBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void ApplyBtn_Click(object sender, RoutedEventArgs e)
        {
            client.OnApply();
        }

        private void Setting_Changed(object sender, RoutedEventArgs e)
        {
            // Reads the client's change flag again each time a bubbled Changed event reaches this
            // handler.
            applyBtn.IsEnabled = client.IsChanged;
        }
		/// <summary>
		/// cScreenNum is 1-based. Zero or a number past the screen count selects the primary
		/// screen. The window is moved while minimized and maximized again by the timer, so a
		/// full-screen window fills the chosen monitor; otherwise the timer restores it.
		/// </summary>
		private void Change_Screen(byte cScreenNum) {
			this.WindowState = WindowState.Minimized;
			// For example, with two screens a request for 2 uses strScreen[1], while a request for
			// 3 falls back to the primary screen.
			if(cScreenNum == (byte)0 || nDispNum < (int)cScreenNum) {
				this.Left = (double)System.Windows.Forms.Screen.PrimaryScreen.Bounds.X;
				this.Top = (double)System.Windows.Forms.Screen.PrimaryScreen.Bounds.Y;
			} else {
				this.Left = (double)strScreen[cScreenNum - (byte)1].Bounds.X;
				this.Top = (double)strScreen[cScreenNum - (byte)1].Bounds.Y;
			}
			if(this.ScreenChangeTimer == null) {
				this.ScreenChangeTimer = new DispatcherTimer(DispatcherPriority.Normal, this.Dispatcher);
				this.ScreenChangeTimer.Tick += DispatcherTimer_Tick;
			}
			this.ScreenChangeTimer.Interval = TimeSpan.FromMilliseconds(10);
			this.ScreenChangeTimer.Start();
		}

		/// <summary>
		/// Runs once per Change_Screen call because the timer is stopped on its first tick.
		/// </summary>
		private void DispatcherTimer_Tick(object sender, EventArgs e) {
			if(App.IsFullScreen == true) {
				this.WindowState = WindowState.Maximized;
			} else {
				this.WindowState = WindowState.Normal;
			}
			if(this.ScreenChangeTimer != null) {
				this.ScreenChangeTimer.Stop();
			}
		}

		/// <summary>
		/// The handler is removed before Close so that no further notification reaches a closing
		/// window. Window_Closing removes it again, and removing an absent handler has no effect.
		/// </summary>
		private void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e) {
			//解像度変更
			SystemEvents.DisplaySettingsChanged -= new EventHandler(this.SystemEvents_DisplaySettingsChanged);	
			this.Close();
		}
		#endregion
	}// MainWindow
}// BLBrightSet
