using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;


using DispApiCommon;
using ApplicationCommon;
using iDisplayCommon;


namespace Launcher
{
	/// <summary>
	/// UCIcon.xaml の相互作用ロジック
	/// </summary>
	public sealed partial class UCIcon : UserControl
	{
        /// <summary>
        /// This is a bubbling routed event, so a parent can handle clicks from any icon with one
        /// handler.
        /// </summary>
        internal static readonly RoutedEvent IconClickedEvent =
            EventManager.RegisterRoutedEvent(
            "IconClicked", RoutingStrategy.Bubble,
            typeof(RoutedEventHandler), typeof(UCIcon));

        internal event RoutedEventHandler IconClicked
        {
            add { this.AddHandler(IconClickedEvent, value); }
            remove { this.RemoveHandler(IconClickedEvent, value); }
        }

        public UCIcon()
        {
            InitializeComponent();
            InitializeString();
            // Each icon registers its own copy of the shared brushes and transforms in its local
            // resources.
            App.SetResources(this.Resources);
        }

        private void InitializeString()
        {
            // 言語ファイル読み込んで文言を差し替え
            this.lblTitle.Content = AppCommon.GetLocalizeString(App.IsIniSectionName, "ItemName", App.IsLangFilePath, this.lblTitle.Content.ToString());
        }

        /// <summary>
        /// 言語ファイルの key の文言を表示します。res\key.png があればその画像、無ければ文言をボタンに出します。
        /// </summary>
        internal void SetItem(string key, string defStr)
        {
            this.lblTitle.Content = AppCommon.GetLocalizeString(App.IsIniSectionName, key, App.IsLangFilePath, defStr);
            if (!this.uCImageButton.SetImagePath(@".\res\" + key + ".png"))
            {
                this.uCImageButton.SetText(this.lblTitle.Content.ToString());
            }
        }

        static Boolean bmouseup = false;
        static Boolean blbuttonPressed = false;

        private void RaiseIconClickedEvent()
        {
            // Create a RoutedEventArgs instance.
            RoutedEventArgs routedEventArgs = new RoutedEventArgs(IconClickedEvent);

            // Raise the event, which will bubble up through the element tree.
            this.RaiseEvent(routedEventArgs);

        }
        private void Icon_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Space)
            {
                RaiseIconClickedEvent();
            }
        }
        /// <summary>
        /// The click is raised on press, in the preview phase, before the inner button sees the
        /// input. A touch is also promoted to a mouse press; that press comes from a touch tablet
        /// device and is skipped, because the touch down has already raised the event.
        /// </summary>
        private void Icon_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.StylusDevice != null && e.StylusDevice.TabletDevice.Type == TabletDeviceType.Touch)
            {
                return;
            }
            RaiseIconClickedEvent();
        }
        private void Icon_PreviewTouchDown(object sender, TouchEventArgs e)
        {
            RaiseIconClickedEvent();
        }

        private void uCImageButton_PreviewMouseMove(object sender, MouseEventArgs e)
        {

        }

    }

}
