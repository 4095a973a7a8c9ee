/*
 * Brightness control that combines a triangle indicator, a text box and repeating minus and plus
 * buttons. Each indicator change within 0 to 100 is sent to the machine when UpdateEnable is set,
 * and it is also bubbled up as this control's Changed event. Holding a button with the mouse or
 * Space steps the value once, then repeats on a dispatcher timer that first speeds up and later
 * switches to steps of ten. Releasing the button stops the timer. The text box handler keeps its
 * text a whole number from 0 to 100.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace BLBrightSet {
	/// <summary>
	/// UCBrightness.xaml の相互作用ロジック
	/// </summary>
	public sealed partial class UCBrightness : UserControl {
		#region Variables
		/// <summary>
		/// Last accepted text. It is restored when the box receives a negative or non-numeric
		/// entry.
		/// </summary>
		string oldText = 100.ToString(CultureInfo.CurrentCulture);
		bool updateEnable;
		DispatcherTimer repeatTimer;
		/// <summary>
		/// The current step is ±1 while a button is held, ±10 after acceleration, and 0 when idle.
		/// The key handlers use 0 to detect the idle state.
		/// </summary>
		int repeatAddValue;
		int repeatCount;
		#endregion

		#region Events
		internal static readonly RoutedEvent ChangedEvent = EventManager.RegisterRoutedEvent("Changed", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(UCBrightness));
		internal event RoutedEventHandler Changed {
			add { AddHandler(ChangedEvent, value); }
			remove { RemoveHandler(ChangedEvent, value); }
		}
		#endregion
		#region Propertys
		public bool UpdateEnable {
			get { return this.updateEnable; }
			set { updateEnable = value; }
		}
		public Int32 Brightness {
			get { return this.uCIndicator.IndicatorValue; }
			set { uCIndicator.IndicatorValue = value; }
		}
		#endregion
		#region Functions
		void RaiseChangedEvent() {
			RoutedEventArgs newEventArgs = new RoutedEventArgs(UCBrightness.ChangedEvent);
			this.RaiseEvent(newEventArgs);
		}
		#endregion

		#region Constructors

		public UCBrightness() {
			InitializeComponent();
			InitializeString();
			// Image paths are resolved through GetFullPath. When a file is missing, the button
			// shows a text sign instead.
			if (!this.btnDec.SetImagePath(@".\res\Dec.png")) {
				btnDec.SetText("-");
			}
			if (!this.btnInc.SetImagePath(@".\res\Inc.png")) {
				btnInc.SetText("+");
			}
		}

		private void InitializeString()
		{
			this.lblDark.Content = iDisplayCommon.AppCommon.GetLocalizeString(App.IsIniSectionName, "Dark", App.IsLangFilePath, this.lblDark.Content.ToString());
			this.lblBright.Content = iDisplayCommon.AppCommon.GetLocalizeString(App.IsIniSectionName, "Bright", App.IsLangFilePath, this.lblBright.Content.ToString());
		}
		#endregion

		#region Event handler
		void Indicator_Changed(object sender, RoutedEventArgs e) {
			if (this.uCIndicator.IndicatorValue < 0 || 100 < this.uCIndicator.IndicatorValue) {
				return;
			}
			// The hardware is written only when UpdateEnable is set, but Changed is raised either
			// way.
			if (updateEnable) MachineControl.SetBrightness(Brightness);
			RaiseChangedEvent();
		}
		#region Timer Controler
		void StartTimer() {
			this.repeatCount = 0;
			if (this.repeatTimer == null) {
				this.repeatTimer = new DispatcherTimer(DispatcherPriority.Normal, this.Dispatcher);
				this.repeatTimer.Tick += DispatcherTimer_Tick;
			}
			this.repeatTimer.Interval = TimeSpan.FromMilliseconds(500);
			this.repeatTimer.Start();
		}
		void StopTimer() {
			if (this.repeatTimer != null) repeatTimer.Stop();
			this.repeatAddValue = 0;
			this.repeatCount = 0;
		}
		/// <summary>
		/// The first tick comes after 500 ms and shortens the interval to 100 ms. The eleventh tick
		/// (count 10) multiplies the step by ten, and the count stops at 11, so that happens only
		/// once. A hold of about 1.5 s therefore moves the value by 1 per tick at first, then by
		/// 10.
		/// </summary>
		void DispatcherTimer_Tick(object sender, EventArgs e) {
			if (this.repeatCount == 0) {
				this.repeatTimer.Interval = TimeSpan.FromMilliseconds(100);
			} else if (this.repeatCount == 10) {
				this.repeatAddValue *= 10;
			}

			AddValue(repeatAddValue);

			if (this.repeatCount <= 10) this.repeatCount++;
		}
		#endregion

		void AddValue(int add_value) {
			// A zero step means idle, and this check also guards the division below.
			if (add_value == 0) return;

			int val = this.uCIndicator.IndicatorValue + add_value;

			if (100 < val) val = 100;
			else if (val < 0) val = 0;

			// Snaps the value to a multiple of the step, truncating toward zero. For example, from
			// 57 with step 10 the value becomes 67, then 60. With step -10 it becomes 47, then 47
			// / -10 = -4, and -4 × -10 = 40. With step ±1 the value is unchanged.
			int ofs = val / this.repeatAddValue;
			val = repeatAddValue * ofs;

			this.uCIndicator.IndicatorValue = val;
		}
		void StartDecrease() {
			// The first step is applied at once, before the timer's 500 ms delay.
			this.repeatAddValue = -1;
			AddValue(this.repeatAddValue);
			StartTimer();
		}

		void StartIncrease() {
			this.repeatAddValue = 1;
			AddValue(this.repeatAddValue);
			StartTimer();
		}

		#region INC/DEC Button events
		private void IncBtn_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e) {
			StartIncrease();
		}

		private void IncBtn_PreviewMouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e) {
			StopTimer();
		}

		private void DecBtn_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e) {
			StartDecrease();
		}

		private void DecBtn_PreviewMouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e) {
			StopTimer();
		}

		private void DecBtn_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e) {
			// Holding Space sends repeated KeyDown events. Checking for a zero step ignores them,
			// so the timer is not restarted.
			if (e.Key == System.Windows.Input.Key.Space && this.repeatAddValue == 0) {
				StartDecrease();
			}
		}

		private void DecBtn_PreviewKeyUp(object sender, System.Windows.Input.KeyEventArgs e) {
			StopTimer();
		}

		private void IncBtn_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e) {
			if (e.Key == System.Windows.Input.Key.Space && this.repeatAddValue == 0) {
				StartIncrease();
			}
		}

		private void IncBtn_PreviewKeyUp(object sender, System.Windows.Input.KeyEventArgs e) {
			StopTimer();
		}

		#endregion

		/// <summary>
		/// Assigning Text inside this handler raises it again, and on that second pass the value is
		/// valid, so the pass only records oldText. For example, typing 150 becomes 100 and is
		/// selected, typing -5 or a letter restores the previous text, and clearing the box gives
		/// 0.
		/// </summary>
		void Brightness_TextChanged(object sender, TextChangedEventArgs e) {
			if (!string.IsNullOrEmpty(txtValue.Text)) {
				int iValue = 0;
				if (Int32.TryParse(txtValue.Text, out iValue)) {
					if (iValue < 0) {
						txtValue.Text = oldText;
						txtValue.Select(0, 3);
					} else if (100 < iValue) {
						txtValue.Text = 100.ToString(CultureInfo.InvariantCulture);
						txtValue.Select(0, 3);
					}
					oldText = txtValue.Text;
				} else {
					txtValue.Text = oldText;
					txtValue.Select(0, 3);
				}
			} else {
				txtValue.Text = "0";
				oldText = txtValue.Text;
				txtValue.Select(0, 1);
			}
		}
		#endregion
	}// UCBrightness
}// BLBrightSet
