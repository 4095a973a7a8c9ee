/*
 * Hosts the manual or automatic brightness choice for one display. It loads the stored setting
 * into its child controls, writes each user change straight to the device as a live preview, and
 * then either commits it on Apply or writes the stored values back on Cancel. Initialize must run
 * first: until it sets the initialized flag, the radio-button and child-control handlers only
 * update enable states, and they neither mark the page changed nor touch the device. The changed
 * flag and the bubbling Changed event tell the host whether there is anything to apply or undo.
 * Every device access goes through MachineControl.
 */
using System.Windows;
using System.Windows.Controls;
using iDisplayCommon;

namespace BLBrightSet
{
    /// <summary>
    /// Client.xaml の相互作用ロジック
    /// </summary>
    public sealed partial class Client : UserControl
    {
        /// <summary>
        /// Bubbling routed event, registered to this control type, raised whenever the changed flag
        /// is set or cleared so an ancestor element can refresh its state.
        /// </summary>
        internal static readonly RoutedEvent ChangedEvent = EventManager.RegisterRoutedEvent(
                                                                        "Changed",
                                                                        RoutingStrategy.Bubble,
                                                                        typeof(RoutedEventHandler),
                                                                        typeof(BLBrightSet.Client));


        /// <summary>
        /// CLR wrapper over ChangedEvent; handlers are stored by this element's routed event system
        /// rather than in a delegate field.
        /// </summary>
        internal event RoutedEventHandler Changed
        {
            add { AddHandler(ChangedEvent, value); }
            remove { RemoveHandler(ChangedEvent, value); }
        }

        /// <summary>
        /// 初期化が完了したらtrueになる
        /// </summary>
        private bool initialized;
        /// <summary>
        /// プロパティが変更されたらtrueになる
        /// </summary>
        private bool changed;

        /// <summary>
        /// プロパティが変更されているならtrueを返す
        /// </summary>
        internal bool IsChanged
        {
            get
            {
                return changed;
            }
        }

        /// <summary>
        /// Clientのデフォルト輝度
        /// </summary>
        private int defaultBrightness = MachineControl.BrightnessMax;
        /// <summary>
        /// Clientの自動調光設定時の、自動輝度設定(自動輝度設定画面のコアな場所)
        /// </summary>
        private int defaultAutoLevel;

        /// <summary>
        /// ClientをDispTypeと本体の調光設定を元に初期化します
        /// </summary>
        /// <param name="disptype">DispTypeを渡す</param>
        internal void Initialize( int disptype )
        {
            //輝度情報と自動輝度情報を読み込み
            if (!MachineControl.LoadFromDisp(ref defaultAutoLevel, ref defaultBrightness))
            {
                // A false return from LoadFromDisp always leaves manual mode and BrightnessMax in
                // the fields. Marking the page changed makes OnCancel write those values back
                // instead of returning early.
                changed = true;
                RaiseChangedEvent();
            }
            // Analog dimming has no automatic mode, so the manual button is forced on regardless
            // of the stored level, and the auto button is disabled.
            if (disptype == MachineControl.TpTypeAnalog)
            {
                //初期値反映
                uCBrightness.Brightness = defaultBrightness;
                rbtnManual.IsChecked = true;
                uCBrightness.UpdateEnable = true;
                //自動調光は使用できないので、マニュアル以外をグレーアウト
                rbtnAuto.IsEnabled = false;
            }
            else
            {
                uCBrightness.Brightness = defaultBrightness;
                // Only levels 1 to 3 (Dark, Standard, Bright) select automatic mode. A level of 0,
                // or anything above AutoLevelMax, falls back to manual with the slider enabled.
                if (defaultAutoLevel <= MachineControl.AutoLevelManual || defaultAutoLevel > MachineControl.AutoLevelMax)
                {
                    rbtnManual.IsChecked = true;
                    uCBrightness.UpdateEnable = true;
                }
                else
                {
                    rbtnAuto.IsChecked = true;
                    uCBrightness.UpdateEnable = false;
                }
            }

            //uCAutoLevel初期化
            uCAutoLevel.AutoLevel = defaultAutoLevel;

            // Set only after the buttons and child values are assigned, so the Checked handlers
            // below take their early path if those assignments trigger them, and the page is not
            // marked changed.
            initialized = true;

            // Writes the loaded setting to the device once, so the hardware matches what the
            // controls now show.
            ReflectSetting();
        }

        /// <summary>
        /// Apllyが押された時に呼ばれる
        /// </summary>
        internal void OnApply()
        {
            // Manual mode commits the slider value as the new default and stores it persistently
            // through SaveBrightness. Automatic mode keeps defaultBrightness and records only the
            // chosen level.
            if (rbtnManual.IsChecked == true)
            {
                defaultAutoLevel = MachineControl.AutoLevelManual;
                defaultBrightness = uCBrightness.Brightness;
                MachineControl.SaveBrightness(defaultBrightness);
            }
            else
            {
                defaultAutoLevel = uCAutoLevel.AutoLevel;
            }

            //パラメータ保存
            MachineControl.SaveToDisp(defaultAutoLevel, defaultBrightness);

            // Signals the named event for this display index after the stored setting is written.
            // A missing event only makes the call return false, and that result is ignored here.
            MachineControl.SetEventToService(App.IsCmdIndex);

            if (rbtnManual.IsChecked == true)
            {
                // The live brightness is applied last, after a 1 ms pause that follows the event
                // signal.
                System.Threading.Thread.Sleep(1);
                MachineControl.SetBrightness(uCBrightness.Brightness);
            }

            //変更がないということになる。
            changed = false;
            // Clearing changed and raising Changed tells the host there is nothing left to apply
            // or cancel.
            RaiseChangedEvent();
        }

        /// <summary>
        /// Cancelが押された時に呼ばれる。
        /// </summary>
        internal void OnCancel()
        {
            // When nothing is marked changed, the device still holds the defaults, so no write is
            // done.
            if (!changed)
            {
                return;
            }

            // Restores the last committed level and brightness, undoing the live previews written
            // by ReflectSetting.
            MachineControl.SaveToDisp(defaultAutoLevel, defaultBrightness);

            MachineControl.SetEventToService(App.IsCmdIndex);

            // Only manual mode sets the live brightness back. In automatic mode, the level write
            // and the event signal are the whole restore.
            if (defaultAutoLevel == MachineControl.AutoLevelManual)
            {
                System.Threading.Thread.Sleep(1);
                MachineControl.SetBrightness(defaultBrightness);
            }
        }

        /// <summary>
        /// Changedイベントを起こすための関数です。
        /// </summary>
        private void RaiseChangedEvent()
        {
            RoutedEventArgs e = new RoutedEventArgs(ChangedEvent);
            this.RaiseEvent(e);
        }

        /// <summary>
        /// マニュアル(ラジオボタン)が選択された時に呼ばれる
        /// </summary>
        /// <param name="sender">未使用</param>
        /// <param name="e">未使用</param>
        private void ManualRbtn_Checked( object sender, RoutedEventArgs e)
        {
	        // Enable states are updated even during Initialize; only the dirty flag and the device
	        // write wait for initialized.
	        uCAutoLevel.IsEnabled = false;
	        uCBrightness.IsEnabled = true;
	        uCBrightness.UpdateEnable = true;

	        if (initialized)
	        {
		        changed = true;
		        RaiseChangedEvent();
                ReflectSetting();
	        }
        }
        /// <summary>
        /// 自動(ラジオボタン)が選択された時に呼ばれる
        /// </summary>
        /// <param name="sender">未使用</param>
        /// <param name="e">未使用</param>
        private void AutoRbtn_Checked( object sender, RoutedEventArgs e)
        {
	        uCAutoLevel.IsEnabled = true;
	        uCBrightness.IsEnabled = false;
	        uCBrightness.UpdateEnable = false;
	        // Resets the disabled slider to the committed brightness, discarding any manual value
	        // set before switching.
	        uCBrightness.Brightness = defaultBrightness;

	        // 初めて自動に切り替えるときは「標準」をチェック
	        if (uCAutoLevel.AutoLevel == MachineControl.AutoLevelManual)
	        {
		        // An AutoLevel of 0 means no automatic target has been chosen yet, so Standard is
		        // preselected. For example, a display loaded in manual mode shows Standard the
		        // first time automatic is picked.
		        uCAutoLevel.AutoLevel = MachineControl.AutoLevelStandard;
	        }

	        if (initialized)
	        {
		        changed = true;
		        RaiseChangedEvent();
                ReflectSetting();
	        }
        }

        /// <summary>
        /// ローカライズされている文字列に変更するための関数です。
        /// </summary>
        private void InitializeString()
        {
            // Each caption is looked up in the app's section of the language file, with the
            // current content passed as the fallback.
            lblTitle.Content = AppCommon.GetLocalizeString(App.IsIniSectionName, "Title", App.IsLangFilePath, lblTitle.Content.ToString());
            rbtnManual.Content = AppCommon.GetLocalizeString(App.IsIniSectionName, "Manual", App.IsLangFilePath, rbtnManual.Content.ToString());
            rbtnAuto.Content = AppCommon.GetLocalizeString(App.IsIniSectionName, "Auto", App.IsLangFilePath, rbtnAuto.Content.ToString());
        }

        /// <summary>
        /// Clientの中にあるUCBrightnessの輝度設定のイベント発生を検知して呼ばれる関数です
        /// </summary>
        /// <param name="sender">未使用</param>
        /// <param name="e">未使用</param>
        private void Brightness_Changed( object sender, RoutedEventArgs e)
        {
	        // Brightness changes only mark the page dirty; unlike the other handlers, this one
	        // does not call ReflectSetting.
	        if (initialized)
	        {
		        changed = true;
		        RaiseChangedEvent();
	        }
        }

        /// <summary>
        /// Handles a new level reported by the auto-level control. After initialization, it marks
        /// the page dirty and writes the level to the device as a preview.
        /// </summary>
        private void AutoLevel_Changed( object sender, RoutedEventArgs e)
        {
	        if (initialized)
	        {
		        changed = true;
		        RaiseChangedEvent();

                ReflectSetting();
	        }
        }

        /// <summary>
        /// 本体に設定を同期させます
        /// </summary>
        private void ReflectSetting()
        {
            // In manual mode, the level is forced to AutoLevelManual and the slider value is also
            // set live. In automatic mode, only the chosen level is stored and signalled, with no
            // live brightness write.
            if (initialized)
            {
                if (rbtnManual.IsChecked == true)
                {
                    MachineControl.SaveToDisp(MachineControl.AutoLevelManual, uCBrightness.Brightness);
                    MachineControl.SetEventToService(App.IsCmdIndex);

                    System.Threading.Thread.Sleep(1);
                    MachineControl.SetBrightness(uCBrightness.Brightness);
                }
                else
                {
                    MachineControl.SaveToDisp(uCAutoLevel.AutoLevel, uCBrightness.Brightness);
                    MachineControl.SetEventToService(App.IsCmdIndex);
                }
            }
        }

        /// <summary>
        /// Clientのコンストラクタです。
        /// </summary>
        public Client()
        {
            // InitializeString reads the captions created by InitializeComponent as fallbacks, so
            // it must run second.
            InitializeComponent();
            InitializeString();
        }
    }
}
