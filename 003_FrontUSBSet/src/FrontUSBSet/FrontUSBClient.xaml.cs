/*
 * Shows the front USB enable switch, loads its stored value from the device, tracks whether the
 * user has moved it away from that value, and writes it back on Apply. Initialize must run before
 * switch changes count as edits. Both Initialize and OnApply reset the changed state and raise the
 * shared Changed event so that listeners refresh.
 */
using System.Windows;
using System.Windows.Controls;
using iDisplayCommon;

namespace FrontUSBSet
{
    /// <summary>
    /// FrontUSBClient.xaml の相互作用ロジック
    /// </summary>
    public sealed partial class FrontUSBClient : UserControl
    {
        /// <summary>
        /// UCEnableSW.Changed と同じイベント。MainWindow は UCEnableSW.Changed だけを聞くので、
        /// Initialize と OnApply の後もこれで Apply ボタンの状態が更新される。
        /// </summary>
        internal static readonly RoutedEvent ChangedEvent = UCEnableSW.ChangedEvent.AddOwner(typeof(FrontUSBClient));

        internal event RoutedEventHandler Changed
        {
            add { AddHandler(ChangedEvent, value); }
            remove { RemoveHandler(ChangedEvent, value); }
        }

        /// <summary>
        /// Initialize で読み込むまでの UCEnableSW.Changed を変更として数えないためのフラグ
        /// </summary>
        private bool initialized = false;
        /// <summary>
        /// True while the switch differs from defaultFrontUSBEn; it is read through IsChanged.
        /// </summary>
        private bool changed = false;
        /// <summary>
        /// 最後に読み込んだ、または Apply した値
        /// </summary>
        private int defaultFrontUSBEn = UCEnableSW.SWEnable;

        public FrontUSBClient()
        {
            InitializeComponent();

            InitializeString();
        }

        internal bool IsChanged
        {
            get { return changed; }
        }

        internal void Initialize()
        {
            // On a failed read LoadFromDisp leaves SWEnable, so the switch then shows enabled.
            MachineControl.LoadFromDisp(ref defaultFrontUSBEn);
            // Set before initialized becomes true, so on the first call any Changed raised by this
            // assignment is not counted.
            uCFrontUSBSet.Enable = defaultFrontUSBEn;

            initialized = true;
            changed = false;
            RaiseChangedEvent();
        }

        internal void OnApply()
        {
            defaultFrontUSBEn = uCFrontUSBSet.Enable;

            MachineControl.SaveToDisp(defaultFrontUSBEn);

            // Cleared whatever SaveToDisp returns, since the switch now equals the new baseline.
            changed = false;
            RaiseChangedEvent();
        }

        private void RaiseChangedEvent()
        {
            // Because ChangedEvent is shared with UCEnableSW through AddOwner, handlers for
            // UCEnableSW.Changed receive this too.
            RoutedEventArgs newEventArgs = new RoutedEventArgs(FrontUSBClient.ChangedEvent);
            RaiseEvent(newEventArgs);
        }

        private void InitializeString()
        {
            // The last argument is the fallback text, here the content already set in XAML.
            lblTitle.Content = AppCommon.GetLocalizeString(App.IsIniSectionName, "Title", App.IsLangFilePath, lblTitle.Content.ToString());
            uCFrontUSBSet.lblTitle.Content = AppCommon.GetLocalizeString(App.IsIniSectionName, "FrontUSB", App.IsLangFilePath, "Front USB");
            uCFrontUSBSet.rbtnDisable.Content = AppCommon.GetLocalizeString(App.IsIniSectionName, "Disable", App.IsLangFilePath, uCFrontUSBSet.rbtnDisable.Content.ToString());
            uCFrontUSBSet.rbtnEnable.Content = AppCommon.GetLocalizeString(App.IsIniSectionName, "Enable", App.IsLangFilePath, uCFrontUSBSet.rbtnEnable.Content.ToString());
        }

        /// <summary>
        /// 保存値と違う間だけ変更ありとする。イベントはそのまま MainWindow へ上がる。
        /// </summary>
        private void FrontUSBEnSet_Changed(object sender, RoutedEventArgs e)
        {
            if (initialized)
            {
                // From a baseline of SWEnable, choosing Disable gives true and switching back
                // gives false.
                changed = (uCFrontUSBSet.Enable != defaultFrontUSBEn);
            }
        }
    }
}
