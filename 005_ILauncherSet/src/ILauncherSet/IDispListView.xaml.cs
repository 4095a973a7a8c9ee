/*
 * Shows the detected display devices in a list and raises ListSelect when a row is selected. The
 * constructor reads the LegacyCompatibile setting before any listing, which decides whether more
 * than one device is shown. Each row is a ListItem built from a device table entry. The ListItem
 * reports a touch panel as "OK" when a touch instance path is found: through the XP filter driver,
 * or otherwise from the entry's stored instance string.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Resources;

namespace ILauncherSet {
	/// <summary>
	/// IDispListView
	/// </summary>
	/// <remarks>リスト表示画面のクラス</remarks>
	public sealed partial class IDispListView : UserControl {
		public event EventHandler<EventArgs>	ListSelect;

		/// <summary>
		/// IDispListView
		/// </summary>
		/// <remarks>リスト表示画面の初期化</remarks>
		public IDispListView() {
			InitializeComponent();
			InitializeString();
			App.SetResources(this.Resources);
		}

		/// <summary>
		/// ListIDisplayDevice
		/// </summary>
		/// <remarks>iDisplayの情報をリストに設定して表示</remarks>
		/// <returns>iDisplay台数</returns>
		public int		ListIDisplayDevice() {
			// Without multi-unit support only the first device is listed; for example, 3 devices
			// give one row, but the method still returns 3.
			iDisplayList.Items.Clear();
			int	num = MachineControl.NumOfDevice;
			if((num > 1) && (App.bMultiUnitSupport == false))
				num = 1;
			for (int i = 0; i < num; i++) {
				ListItem device = new ListItem(MachineControl.DeviceTables[i]);
				iDisplayList.Items.Add(device);
			}
			// With exactly one row it is selected automatically, which raises ListSelect through
			// IDisplay_SelectionChanged.
			if(num == 1)
				iDisplayList.SelectedIndex	= 0;
			iDisplayList.Items.Refresh();
			return MachineControl.NumOfDevice;
		}
		/// <summary>
		/// 表示文字列初期化
		/// </summary>
		void InitializeString() {
			lblTitle.Content = App.GetLocalizeString("Title", (String)lblTitle.Content);
			dispColumn.Header = App.GetLocalizeString("Number", (String)dispColumn.Header);
			screenColumn.Header = App.GetLocalizeString("ScreenNo", (String)screenColumn.Header);
			tpColumn.Header = App.GetLocalizeString("TouchPanel", (String)tpColumn.Header);
			// The comparison ignores case, so "true" or "True" also enables showing every device.
			if( App.GetSettingString("LegacyCompatibile", "false").ToUpper() == "TRUE") {
				App.bMultiUnitSupport = true;
			}
		}

		/// <summary>
		/// IDisplay_SelectionChanged
		/// </summary>
		/// <remarks>リストで選択イベント</remarks>
		/// <param name="sender">イベントソース</param>
		/// <param name="e">イベントデータ</param>
		private void IDisplay_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e) {
			// Clearing the list also fires this event with no selection; that case does not raise
			// ListSelect.
			if(iDisplayList.SelectedItem == null) { return; }
			if (ListSelect != null) {
				ListSelect(this, e);
			}
		}
	}

	// リストビューの表示項目クラス
	public class ListItem {

		private int id;
		private string name;
		private string touch;

		/// <summary>
		/// ListItem
		/// </summary>
		/// <remarks>リストの表示項目クラス</remarks>
		/// <param name="dt">iDisplayのテーブル</param>
		internal ListItem( NativeMethods.DISP_DEV_TABLE dt ) {
			touch	= string.Empty;
			if(App.IsWinXP) {
				// The filter is opened and closed within this constructor just to query the path;
				// a non-empty path marks the panel as "OK".
				if(NativeMethods.TpFilterOpen()) {
					StringBuilder path	= new StringBuilder( 260 );
					NativeMethods.TpFilterGetDeviceInstPath( dt.ucEnumID, path );
					if(path.Length > 0) {
						touch	= "OK";
					}
					NativeMethods.TpFilterClose();
				}
			} else {
				if(!string.IsNullOrEmpty(dt.cTouchInstance)) {
					touch	= "OK";
				}
			}
			// An out-of-range screen number is treated as 0 so that the ScreenName lookup stays in
			// range.
			if(dt.ucScreenNo > MachineControl.NumOfScreen) {
				dt.ucScreenNo = 0;
			}
			DisplayNo = dt.ucEnumID;
			ScreenNo = MachineControl.ScreenName[dt.ucScreenNo];
			TouchPanel = touch;
		}
		public int DisplayNo {
			get { return id; }
			set { id = value; }
		}

		public string ScreenNo {
			get { return name; }
			set { name = value; }
		}

		public string TouchPanel {
			get { return touch; }
			set { touch = value; }
		}
	}
}
