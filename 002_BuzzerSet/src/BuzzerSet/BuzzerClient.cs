/*
 * Hosts the click buzzer and power-on buzzer on/off switches, loads their stored values from the
 * device through MachineControl and writes them back on apply. Initialize must run first: until it
 * sets the initialized flag, switch changes do not mark the page dirty. Loading, user edits and
 * applying each raise the bubbling Changed event, so a parent can read IsChanged. IsChanged is
 * true only between a user edit and the next Initialize or OnApply.
 */
using System.Windows;
using System.Windows.Controls;
using iDisplayCommon;

namespace BuzzerSet
{
    /// <summary>
    /// BuzzerClient.xaml の相互作用ロジック
    /// </summary>
    public sealed partial class BuzzerClient : UserControl
    {
        /// <summary>
        /// Bubbling routed event that carries no data, so handlers are expected to query IsChanged
        /// to learn the current dirty state.
        /// </summary>
        internal static readonly RoutedEvent ChangedEvent = EventManager.RegisterRoutedEvent("Changed", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(BuzzerClient));

        internal event RoutedEventHandler Changed
        {
            add { this.AddHandler(ChangedEvent, value); }
            remove { this.RemoveHandler(ChangedEvent, value); }
        }

        private bool initialized = false;
        private bool changed = false;
        /// <summary>
        /// Last loaded or applied values, also used as the ref targets of LoadFromDisp; 0 means off
        /// and 1 means on, matching the switch constants.
        /// </summary>
        private int defaultClkBzrEn = 0;
        private int defaultPwrOnBzrEn = 1;

        public BuzzerClient()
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
            // LoadFromDisp first resets both values to click off and power-on on, so those values
            // show if the device cannot be read; its return value is not checked here.
            MachineControl.LoadFromDisp(ref defaultClkBzrEn, ref defaultPwrOnBzrEn);
            uCClickBuzzerSet.Enable = defaultClkBzrEn;
            uCPowerOnBuzzerSet.Enable = defaultPwrOnBzrEn;

            initialized = true;
            // Reset after the Enable assignments above, because on a repeat call initialized is
            // already true and those assignments can set changed through the switch handlers.
            changed = false;
            RaiseChangedEvent();
        }

        internal void OnApply()
        {
            defaultClkBzrEn = uCClickBuzzerSet.Enable;
            defaultPwrOnBzrEn = uCPowerOnBuzzerSet.Enable;

            // The results of SaveToDisp and SetEventToService are not checked, so the dirty flag
            // is cleared whether or not the write took effect.
            MachineControl.SaveToDisp(defaultClkBzrEn, defaultPwrOnBzrEn);
            MachineControl.SetEventToService();

            changed = false;
            RaiseChangedEvent();
        }

        private void RaiseChangedEvent()
        {
            RoutedEventArgs newEventArgs = new RoutedEventArgs(BuzzerClient.ChangedEvent);
            RaiseEvent(newEventArgs);
        }

        private void InitializeString()
        {
            // Each caption is looked up by key in the language file, and the text already set in
            // XAML is passed along with the key.
            lblTitle.Content = AppCommon.GetLocalizeString(App.IsIniSectionName, "Title", App.IsLangFilePath, lblTitle.Content.ToString());
            uCClickBuzzerSet.lblTitle.Content = AppCommon.GetLocalizeString(App.IsIniSectionName, "ClickBuzzer", App.IsLangFilePath, uCClickBuzzerSet.lblTitle.Content.ToString());
            uCClickBuzzerSet.rbtnDisable.Content = AppCommon.GetLocalizeString(App.IsIniSectionName, "OFF", App.IsLangFilePath, uCClickBuzzerSet.rbtnDisable.Content.ToString());
            uCClickBuzzerSet.rbtnEnable.Content = AppCommon.GetLocalizeString(App.IsIniSectionName, "ON", App.IsLangFilePath, uCClickBuzzerSet.rbtnEnable.Content.ToString());

            uCPowerOnBuzzerSet.lblTitle.Content = AppCommon.GetLocalizeString(App.IsIniSectionName, "PowerOnBuzzer", App.IsLangFilePath, uCPowerOnBuzzerSet.lblTitle.Content.ToString());
            uCPowerOnBuzzerSet.rbtnDisable.Content = AppCommon.GetLocalizeString(App.IsIniSectionName, "OFF", App.IsLangFilePath, uCPowerOnBuzzerSet.rbtnDisable.Content.ToString());
            uCPowerOnBuzzerSet.rbtnEnable.Content = AppCommon.GetLocalizeString(App.IsIniSectionName, "ON", App.IsLangFilePath, uCPowerOnBuzzerSet.rbtnEnable.Content.ToString());

        }

        /// <summary>
        /// Marks the page dirty when the click buzzer switch reports a change after Initialize has
        /// run.
        /// </summary>
        private void ClkBzrEnSet_Changed(object sender, RoutedEventArgs e)
        {
            if (initialized)
            {
                changed = true;
                RaiseChangedEvent();
            }                                     
        }

        private void PwrOnBzrEnSet_Changed(object sender, RoutedEventArgs e)
        {
            if (initialized)
            {
                changed = true;
                RaiseChangedEvent();
            }
        }
    }
}
