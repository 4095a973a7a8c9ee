/*
 * A two-state switch control built from a pair of radio buttons, holding SWDisable (0) or SWEnable
 * (1) in iEnable. Setting Enable checks the matching button and stores the value. When a button
 * becomes checked, its handler records the new state and raises Changed. Changed is a bubbling
 * routed event, so any ancestor element can handle it without a reference to this control.
 */
using System.Windows;
using System.Windows.Controls;

namespace FrontUSBSet
{
    /// <summary>
    /// UCEnableSW.xaml の相互作用ロジック
    /// </summary>
    public sealed partial class UCEnableSW : UserControl
    {
        #region Internal Constants

        /// <summary>
        /// スイッチON/OFF切替 OFF
        /// </summary>
        internal const int SWDisable = 0;

        /// <summary>
        /// スイッチON/OFF切替 ON
        /// </summary>
        internal const int SWEnable = 1;

        #endregion // Internal Constants

        #region Public Consructor

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public UCEnableSW()
        {
            InitializeComponent();
        }

        #endregion // Public Constructor

        #region Internal Events

        /// <summary>
        /// Because the strategy is Bubble, a handler placed on a container sees Changed from every
        /// switch inside it.
        /// </summary>
        internal static readonly RoutedEvent ChangedEvent =
            EventManager.RegisterRoutedEvent("Changed", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(UCEnableSW));

        internal event RoutedEventHandler Changed
        {
            add { AddHandler(ChangedEvent, value); }
            remove { RemoveHandler(ChangedEvent, value); }
        }

        #endregion // Internal Events

        #region Internal Properties

        /// <summary>
        /// 現在のON/OFF状態
        /// </summary>
        internal int Enable
        {
            get
            {
                return iEnable;
            }
            set
            {
                // Values other than 0 and 1 return early, leaving both the buttons and iEnable as
                // they were.
                switch (value)
                {
                    case SWDisable:
                        // Checked fires only when IsChecked actually changes, so setting the state
                        // it already has raises no Changed event.
                        rbtnDisable.IsChecked = true;
                        break;

                    case SWEnable:
                        rbtnEnable.IsChecked = true;
                        break;

                    default:
                        return;
                }
                // iEnable is stored here as well, so it stays correct even when the button was
                // already checked and no Checked handler ran.
                iEnable = value;
            }
        }

        #endregion // Internal Properties

        #region Private Methods

        /// <summary>
        /// Changedイベントを処理するメソッド
        /// </summary>
        private void RaiseChangedEvent()
        {
            RoutedEventArgs newEventArgs = new RoutedEventArgs(UCEnableSW.ChangedEvent);
            RaiseEvent(newEventArgs);
        }

        private void DisableRbtn_Checked(object sender, RoutedEventArgs e)
        {
            iEnable = SWDisable;
            RaiseChangedEvent();
        }

        private void EnableRbtn_Checked(object sender, RoutedEventArgs e)
        {
            iEnable = SWEnable;
            RaiseChangedEvent();
        }

        #endregion // Private Methods

        #region Private Fields

        /// <summary>
        /// Starts at 0, which is SWDisable, until Enable is set or a button is checked.
        /// </summary>
        private int iEnable;

        #endregion // Private Fields
    }
}
