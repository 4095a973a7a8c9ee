/*
 * Button whose face is either an image loaded from a file or a text fallback. The image is dimmed
 * while the button is disabled.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace BLBrightSet {
	/// <summary>
	/// UCImageButton.xaml の相互作用ロジック
	/// </summary>
	public sealed partial class UCImageButton : UserControl {
		public UCImageButton() {
			InitializeComponent();
		}

		internal void SetText(string text) {
			this.btn.Content = text;
		}
		/// <summary>
		/// Returns false and leaves no image when the file does not exist, so callers can fall back
		/// to SetText.
		/// </summary>
		internal bool SetImagePath(string path) {
			imgMain.Source = GetBitmapImage(iDisplayCommon.AppCommon.GetFullPath(path));
			if (imgMain.Source == null) {
				return false;
			}
			return true;
		}

		static ImageSource GetBitmapImage(string path) {
			ImageSource retImg = null;
			if (System.IO.File.Exists(path)) {
				retImg = new System.Windows.Media.Imaging.BitmapImage(new Uri(path));
			}
			return retImg;
		}

		private void UserControl_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e) {
			if (IsEnabled) {
				imgMain.Opacity = (double)1;
			} else {
				// A disabled button shows its image at 30% opacity.
				imgMain.Opacity = (double)0.3;
			}
		}

	}// UCImageButton
}// BLBrightSet
