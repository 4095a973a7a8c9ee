/*
 * Runs the settings panel for one display device. StartSetting saves the device's LED state,
 * starts blinking its LED and shows its stored screen number. Choosing a different screen opens
 * the touch interface and waits for the user to touch that screen. On Windows XP a native filter
 * reports the result through a static callback that sets the shared waitingTouch state. On other
 * systems a 10 ms timer polls every touch device for a press and then its release. When the touch
 * completes, the device instance path is captured and OK becomes enabled; OK and Cancel both
 * restore the saved LED state and raise ChangeMode.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Resources;
using System.Windows.Threading;


namespace ILauncherSet {
	/// <summary>
	/// IDispComboBox.xaml の相互作用ロジック
	/// </summary>
	public sealed partial class IDispComboBox : UserControl {
		/// <summary>
		/// Steps of a touch scan. SCANNING_DWN waits for a press and SCANNING_UP waits for its
		/// release (non-XP only). STOPSUCCESS and STOPFAILE are the outcomes set by the callback,
		/// and NO_ACTIVE makes the poll timer stop itself.
		/// </summary>
		private enum WaitingTouch {
			NO_ACTIVE,
			SCANNING_DWN,
			SCANNING_UP,
			STOPSUCCESS,
			STOPFAILE
		};
		/// <summary>
		/// Static so the static native callback can set it, which means all instances of this
		/// control share one scan state.
		/// </summary>
		private static WaitingTouch waitingTouch;
		private int deviceIndex;
		private int touchIndex;
		/// <summary>
		/// Buffer that native calls fill with the touch device instance path, with a capacity of
		/// 260 characters.
		/// </summary>
		StringBuilder touchPath = new StringBuilder( 260 );
		private DispatcherTimer scanTouchTimer;
		private DispatcherTimer msgBlinkTimer;
		private DispatcherTimer ledBlinkTimer;
		private bool ledBlinkState;
		public event EventHandler<EventArgs>	ScreenNoSelect;
		public event EventHandler<EventArgs>	ChangeMode;
		private byte screenNo;
		/// <summary>
		/// Setting the property also moves the combo box selection, so the two stay equal. Index 0
		/// is the "Unknown" entry, and index N maps to MachineControl.Screens[N-1].
		/// </summary>
		public byte ScreenNo { get{ return screenNo;} set { screenNo = value; CBoxScreenNo.SelectedIndex = (int)screenNo;} }
		private NativeMethods.DISP_LED_STATE ledStatus;
		NativeMethods.FindedTouchPanel keepFnc;

		public IDispComboBox() {
			InitializeComponent();
			InitializeString();
			App.SetResources(this.Resources);
			// The delegate is held in a field so it stays reachable for as long as native code may
			// call it back.
			this.keepFnc = new NativeMethods.FindedTouchPanel(Callback_findedTouchPanel);
		}

		/// <summary>
		/// データ一覧作成
		/// </summary>
		/// <remarks>スクリーン番号</remarks>
		public void	ListScreen() {
			// Adds NumOfScreen+1 entries because entry 0 is "Unknown"; with two monitors the list
			// is Unknown, Screen1, Screen2.
			CBoxScreenNo.Items.Clear();
			for(int i = 0; i <= MachineControl.NumOfScreen; i++) {
				CBoxScreenNo.Items.Add(MachineControl.ScreenName[i]);
			}
		}

		/// <summary>
		/// Expects ListScreen to have filled the list, so that the stored screen number selects an
		/// existing entry.
		/// </summary>
		public void	StartSetting( int index ) {
			deviceIndex = index;
			if( msgBlinkTimer != null) {
				msgBlinkTimer.Stop();
			}
			TouchMessage.Visibility = System.Windows.Visibility.Hidden;
			// The current LED state is saved before it is overwritten, so that OkBtn_Click and
			// CancelBtn_Click can restore it.
			MachineControl.GetLedStatus(deviceIndex, ref ledStatus);
			MachineControl.SetLedColor(deviceIndex, 2);
			ledBlinkState = false;
			// The timer is created on the first call and reused afterwards, so repeated calls
			// never add a second Tick handler.
			if( ledBlinkTimer == null) {
				ledBlinkTimer = new DispatcherTimer(DispatcherPriority.Normal, this.Dispatcher);
				ledBlinkTimer.Tick += new System.EventHandler(LedBlinkTimer_Tick);
			}
			ledBlinkTimer.Interval = TimeSpan.FromMilliseconds(300);
			ledBlinkTimer.Start();
			// OK stays disabled until a touch has been captured in ScanTouchTimer_Tick.
			okBtn.IsEnabled = false;
			byte no = MachineControl.DeviceTables[index].ucScreenNo;
			// If this index differs from ScreenNo, CBoxScreenNo_SelectionChanged runs and starts a
			// touch scan.
			CBoxScreenNo.SelectedIndex = no;
			this.Visibility = System.Windows.Visibility.Visible;
		}

		/// <summary>
		/// Only a result that arrives while a press is awaited is recorded. A callback in any other
		/// state, such as NO_ACTIVE after Cancel, closes the filter instead.
		/// </summary>
		private static void Callback_findedTouchPanel(bool successFlag) {
			if(WaitingTouch.SCANNING_DWN == waitingTouch) {
				if(true == successFlag) {
					waitingTouch = WaitingTouch.STOPSUCCESS;
				} else {
					waitingTouch = WaitingTouch.STOPFAILE;
				}
			}
			else {
				MachineControl.CloseTouchFilter();
			}
		}
		/// <summary>
		/// 表示文字列初期化
		/// </summary>
		void InitializeString() {
			lblTitle.Content = App.GetLocalizeString("Title", (String)lblTitle.Content);
			ScreenNoLabel.Content = App.GetLocalizeString("ScreenNo", (String)ScreenNoLabel.Content);
			TouchMessage.Content = App.GetLocalizeString("TouchMsg", (String)TouchMessage.Content);
			okBtn.Content = App.GetLocalizeString("OK", (String)okBtn.Content);
			cancelBtn.Content = App.GetLocalizeString("Cancel", (String)cancelBtn.Content);
		}

		private void CBoxScreenNo_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e) {
			// A cleared selection gives SelectedIndex -1, which casts to byte 255 and exceeds
			// NumOfScreen, so it is ignored, as is reselecting the current screen.
			if ( ScreenNo != (byte)CBoxScreenNo.SelectedIndex && (byte)CBoxScreenNo.SelectedIndex <= MachineControl.NumOfScreen) {
				ScreenNo = (byte)(CBoxScreenNo.SelectedIndex);
				// A new screen invalidates any touch captured earlier, so OK is disabled again.
				okBtn.IsEnabled = false;

				if (ScreenNoSelect != null) {
					ScreenNoSelect( this, e);
				}
				if(App.IsWinXP) {
					// The state moves to SCANNING_DWN only if the filter opened; otherwise no
					// timers start.
					if(MachineControl.OpenTouchFilter((byte)deviceIndex, keepFnc)) {
						waitingTouch = WaitingTouch.SCANNING_DWN;
					}
				} else {
					// Without at least one touch device the state stays as it was, and no scan
					// starts.
					MachineControl.OpenTouch();
					if( MachineControl.NumOfTouch > 0) {
						waitingTouch = WaitingTouch.SCANNING_DWN;
					}
				}
				if(WaitingTouch.SCANNING_DWN == waitingTouch) {
					TouchMessage.Visibility = System.Windows.Visibility.Visible;
					if( msgBlinkTimer == null) {
						msgBlinkTimer = new DispatcherTimer(DispatcherPriority.Normal, this.Dispatcher);
						msgBlinkTimer.Tick += new System.EventHandler(MsgBlinkTimer_Tick);
					}
					// The message blinks every 700 ms while the state is polled every 10 ms.
					msgBlinkTimer.Interval = TimeSpan.FromMilliseconds(700);
					msgBlinkTimer.Start();
					if( scanTouchTimer == null) {
						scanTouchTimer = new DispatcherTimer(DispatcherPriority.Normal, this.Dispatcher);
						scanTouchTimer.Tick += new System.EventHandler(ScanTouchTimer_Tick);
					}
					scanTouchTimer.Interval = TimeSpan.FromMilliseconds( 10 );
					scanTouchTimer.Start();
				}
			}
		}

		private void LedBlinkTimer_Tick(object sender, EventArgs e) {
			if(ledBlinkState == true) {
				MachineControl.SetLedColor(deviceIndex, 2);
				ledBlinkState	= false;
			} else {
				MachineControl.SetLedColor(deviceIndex, 3);
				ledBlinkState	= true;
			}
		}

		private void MsgBlinkTimer_Tick(object sender, EventArgs e) {
			if (TouchMessage.Visibility == System.Windows.Visibility.Visible) {
				TouchMessage.Visibility = System.Windows.Visibility.Hidden;
			} else {
				TouchMessage.Visibility = System.Windows.Visibility.Visible;
			}
		}

		/// <summary>
		/// Advances the scan state machine on each tick; every branch reads the state that the
		/// callback or an earlier tick left.
		/// </summary>
		private void ScanTouchTimer_Tick(object sender, EventArgs e) {
			bool	status = false;
			if(WaitingTouch.STOPSUCCESS == waitingTouch) {
				if(msgBlinkTimer != null) {
					msgBlinkTimer.Stop();
				}
				TouchMessage.Visibility = System.Windows.Visibility.Hidden;
				if(App.IsWinXP) {
					NativeMethods.TPFILTER_CALIBRATE	calib = new NativeMethods.TPFILTER_CALIBRATE();

					calib.stOffset.lx	= 0;
					calib.stOffset.ly	= 0;
					calib.stScale.lx	= 1000;
					calib.stScale.ly	= 1000;
					// Worked example: a second screen at Left 1920 and 1280 wide, with a primary
					// screen 1920 wide, gives offset 65536*1920/1920 = 65536 and scale
					// 1000*1280/1920 = 666 (integer division). ScreenNo 0 keeps offset 0 and scale
					// 1000.
					if(0 < ScreenNo) {
						calib.stOffset.lx	= 65536 * MachineControl.Screens[ScreenNo-1].Bounds.Left / MachineControl.Screens[0].Bounds.Width;
						calib.stOffset.ly	= 65536 * MachineControl.Screens[ScreenNo-1].Bounds.Top / MachineControl.Screens[0].Bounds.Height;
						calib.stScale.lx	= 1000 * MachineControl.Screens[ScreenNo-1].Bounds.Width / MachineControl.Screens[0].Bounds.Width;
						calib.stScale.ly	= 1000 * MachineControl.Screens[ScreenNo-1].Bounds.Height / MachineControl.Screens[0].Bounds.Height;
						// When the target screen is taller than it is wide, the sign bit of the x
						// scale is set; the primary screen gets the same check when ScreenNo is 0.
						if(MachineControl.Screens[ScreenNo-1].Bounds.Height > MachineControl.Screens[ScreenNo-1].Bounds.Width) {
							calib.stScale.lx	|= int.MinValue;
						}
					}
					else if(MachineControl.Screens[0].Bounds.Height > MachineControl.Screens[0].Bounds.Width) {
						calib.stScale.lx	|= int.MinValue;
					}

					// The calibration is written and the instance path is read while the filter is
					// still open, and only then is it closed.
					NativeMethods.TpFilterSetCoordOffset( (byte)deviceIndex, ref calib);
					NativeMethods.TpFilterGetDeviceInstPath((byte)deviceIndex, touchPath);

					MachineControl.CloseTouchFilter();
					scanTouchTimer.Stop();
					okBtn.IsEnabled = true;
					TouchMessage.Visibility = System.Windows.Visibility.Hidden;
				}
			}
			else if(WaitingTouch.STOPFAILE == waitingTouch) {
				if(App.IsWinXP) {
					// After a failed result the device is registered again with the same 5000
					// argument, and the state returns to waiting for a press.
					NativeMethods.TpFilterAssigneScreenNo( (byte)deviceIndex, 5000, keepFnc );
					waitingTouch = WaitingTouch.SCANNING_DWN;
				}
			}
			else if(WaitingTouch.SCANNING_DWN == waitingTouch) {
				if( App.IsWinXP == false ) {
					int i;
					// The first touch device that reports a press is remembered, and later devices
					// are not checked on that tick.
					for( i=0; i<MachineControl.NumOfTouch; i++) {
						if(MachineControl.GetTouchData(i, ref status)) {
							if(status == true) {
								touchIndex = i;
								waitingTouch = WaitingTouch.SCANNING_UP;
								break;
							}
						}
					}
				}
			}
			else if(WaitingTouch.SCANNING_UP == waitingTouch) {
				if( App.IsWinXP == false ) {
					// Waits for the same device to report release, then reads its instance path
					// before CloseTouch.
					if(MachineControl.GetTouchData(touchIndex, ref status)) {
						if(status == false) {
							MachineControl.GetTouchInstance( touchIndex, touchPath );
							MachineControl.CloseTouch();
							waitingTouch = WaitingTouch.STOPSUCCESS;

							scanTouchTimer.Stop();
							okBtn.IsEnabled = true;
							msgBlinkTimer.Stop();
							TouchMessage.Visibility = System.Windows.Visibility.Hidden;
						}
					}
				}
			}
			else {
				// NO_ACTIVE stops the poll timer. STOPSUCCESS does nothing on non-XP, because that
				// branch already stopped the timer.
				if(scanTouchTimer != null) {
					scanTouchTimer.Stop();
				}
			}
		}

		/// <summary>
		/// okBtn_Click
		/// </summary>
		/// <remarks>OKボタンイベント</remarks>
		/// <param name="sender">イベントソース</param>
		/// <param name="e">イベントデータ</param>
		private void OkBtn_Click(object sender, RoutedEventArgs e) {
			// Restores the LED state saved by StartSetting, then stores the chosen screen and the
			// captured path in the shared device table for deviceIndex.
			ledBlinkTimer.Stop();
			MachineControl.SetLedStatus(deviceIndex, ref ledStatus);
			MachineControl.DeviceTables[deviceIndex].ucScreenNo = ScreenNo;
			MachineControl.DeviceTables[deviceIndex].cTouchInstance = touchPath.ToString();
			if (ChangeMode != null) {
				ChangeMode(sender, e);
			}
		}

		/// <summary>
		/// cancelBtn_Click
		/// </summary>
		/// <remarks>キャンセルボタンイベント</remarks>
		/// <param name="sender">イベントソース</param>
		/// <param name="e">イベントデータ</param>
		private void CancelBtn_Click(object sender, RoutedEventArgs e) {
			// 一覧に戻る
			ledBlinkTimer.Stop();
			if(App.IsWinXP) {
				MachineControl.CloseTouchFilter();
			} else {
				MachineControl.CloseTouch();
			}
			// Resetting the state makes any late callback close the filter, and makes a
			// still-running poll timer stop on its next tick.
			waitingTouch = WaitingTouch.NO_ACTIVE;
			MachineControl.SetLedStatus(deviceIndex, ref ledStatus);
			if (ChangeMode != null) {
				ChangeMode(sender, e);
			}
		}
	}
}
