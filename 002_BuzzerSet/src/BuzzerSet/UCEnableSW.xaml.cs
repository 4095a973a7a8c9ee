/*
 * Presents an on/off switch built from a pair of radio buttons and exposes its state as Enable, 0
 * or 1. Checking either button, by the user or through the Enable setter, stores the value and
 * raises a bubbling Changed event. The setter ignores any other value and leaves the state as it
 * was.
 */
using System.Windows;
using System.Windows.Controls;

namespace BuzzerSet
{
    /// <summary>
    /// UCEnableSW.xaml の相互作用ロジック
    /// </summary>
    public sealed partial class UCEnableSW : UserControl
    {
        internal const int SWDisable = 0;
        internal const int SWEnable = 1;

        internal static readonly RoutedEvent ChangedEvent = EventManager.RegisterRoutedEvent("Changed", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(UCEnableSW));
        private int enable;

        internal event RoutedEventHandler Changed
        {
            add { this.AddHandler(ChangedEvent, value); }
            remove { this.RemoveHandler(ChangedEvent, value); }
        }

        internal int Enable
        {
            get
            {
                return enable;
            }
            set
            {
                // If the target button was not already checked, setting IsChecked fires its
                // Checked handler, which stores the value and raises Changed before enable is
                // assigned below.
                switch (value)
                {
                    case SWDisable:
                        rbtnDisable.IsChecked = true;
                        break;

                    case SWEnable:
                        rbtnEnable.IsChecked = true;
                        break;

                    default:
                        return;
                }
                enable = value;
            }
        }

        public UCEnableSW()
        {
            InitializeComponent();
        }

        private void RaiseChangedEvent()
        {
            RoutedEventArgs newEventArgs = new RoutedEventArgs(UCEnableSW.ChangedEvent);
            RaiseEvent(newEventArgs);
        }

        private void DisableRbtn_Checked(object sender, RoutedEventArgs e)
        {
            enable = SWDisable;
            RaiseChangedEvent();
        }

        private void EnableRbtn_Checked(object sender, RoutedEventArgs e)
        {
            enable = SWEnable;
            RaiseChangedEvent();
        }
    }
}
