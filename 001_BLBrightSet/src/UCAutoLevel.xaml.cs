/*
 * Radio-button group for picking the automatic dimming target (Dark, Standard or Bright) and
 * reporting the choice upward. The AutoLevel setter checks the matching button. Each button's
 * Checked handler stores its own level and raises the bubbling Changed event, so a parent can
 * react and read AutoLevel.
 */
using System.Windows;
using System.Windows.Controls;
using iDisplayCommon;

namespace BLBrightSet
{
    /// <summary>
    /// UCAutoLevel.xaml の相互作用ロジック
    /// </summary>
    public sealed partial class UCAutoLevel : UserControl
    {
        /// <summary>
        /// Bubbling event that lets an enclosing element react to level changes without holding a
        /// reference to this control.
        /// </summary>
        internal static readonly RoutedEvent ChangedEvent = EventManager.RegisterRoutedEvent(
                                                                        "Changed",
                                                                        RoutingStrategy.Bubble,
                                                                        typeof(RoutedEventHandler),
                                                                        typeof(BLBrightSet.UCAutoLevel));

        internal event RoutedEventHandler Changed
        {
            add { AddHandler(ChangedEvent, value); }
            remove { RemoveHandler(ChangedEvent, value); }
        }

        /// <summary>
        /// UCAutoLevelの自動輝度設定を入れます
        /// </summary>
        private int autoLevel;

        /// <summary>
        /// UCAutoLevelの自動輝度設定を取得するためのゲッターです
        /// </summary>
        internal int AutoLevel
        {
            get
            {
                return autoLevel;
            }
            set
            {
                // Manual (0) checks the Standard button but stores 0, so the buttons show Standard
                // while AutoLevel still reports manual. Values outside 0 to 3 return early and
                // change neither the buttons nor the field.
                switch (value)
                {
                    case MachineControl.AutoLevelManual:
                        rbtnStandard.IsChecked = true;
                        break;
                    case MachineControl.AutoLevelDark:
                        rbtnDark.IsChecked = true;
                        break;
                    case MachineControl.AutoLevelStandard:
                        rbtnStandard.IsChecked = true;
                        break;
                    case MachineControl.AutoLevelBright:
                        rbtnBright.IsChecked = true;
                        break;
                    default:
                        return;
                }
                // Runs after the button is checked, so this value overrides any level a Checked
                // handler stored meanwhile; setting 0 ends with autoLevel 0 even though Standard
                // is checked.
                autoLevel = value; 
            }
        }

        /// <summary>
        /// ローカライズされている文字列に変更するための関数です。
        /// </summary>
        private void InitializeString()
        {
            // Captions come from the language file, with the current button text as the fallback.
            rbtnDark.Content = AppCommon.GetLocalizeString(App.IsIniSectionName, "Dark", App.IsLangFilePath, rbtnDark.Content.ToString());
            rbtnStandard.Content = AppCommon.GetLocalizeString(App.IsIniSectionName, "Standard", App.IsLangFilePath, rbtnStandard.Content.ToString());
            rbtnBright.Content = AppCommon.GetLocalizeString(App.IsIniSectionName, "Bright", App.IsLangFilePath, rbtnBright.Content.ToString());
        }

        /// <summary>
        /// 自動調光設定のイベントを通知するための関数です。
        /// </summary>
        private void RaiseChangedEvent()
        {
            RoutedEventArgs e = new RoutedEventArgs(BLBrightSet.UCAutoLevel.ChangedEvent);
            this.RaiseEvent(e);
        }

        /// <summary>
        /// 暗いのチェック状態が変化した時に呼ばれるハンドラ
        /// </summary>
        /// <param name="sender">未使用</param>
        /// <param name="e">未使用</param>
        private void DarkRbtn_Checked(object sender, RoutedEventArgs e)
        {
            // Stored before raising Changed, so a handler reading AutoLevel sees the new level.
            autoLevel = MachineControl.AutoLevelDark;

            RaiseChangedEvent();
        }
        /// <summary>
        /// 標準のチェック状態が変化した時に呼ばれるハンドラ
        /// </summary>
        /// <param name="sender">未使用</param>
        /// <param name="e">未使用</param>
        private void StandardRbtn_Checked(object sender, RoutedEventArgs e)
        {
            autoLevel = MachineControl.AutoLevelStandard;

            RaiseChangedEvent();
        }
        /// <summary>
        /// 明るいのチェック状態が変化した時に呼ばれるハンドラ
        /// </summary>
        /// <param name="sender">未使用</param>
        /// <param name="e">未使用</param>
        private void BrightRbtn_Checked(object sender, RoutedEventArgs e)
        {
            autoLevel = MachineControl.AutoLevelBright;

            RaiseChangedEvent();
        }

        /// <summary>
        /// UCAutoLevelのコンストラクタです。
        /// </summary>
        public UCAutoLevel()
        {
            // InitializeString needs the named buttons created by InitializeComponent, so it runs
            // second.
            InitializeComponent();
            InitializeString();
        }
    }
}
