/*
 * Button control that shows either an image or plain text; UCIcon first calls SetImagePath and
 * falls back to SetText when no image file exists.
 */
using System;

using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Animation;


using DispApiCommon;
using iDisplayCommon;



namespace Launcher
{
	/// <summary>
	/// UCImageButton.xaml の相互作用ロジック
	/// </summary>
	public sealed partial class UCImageButton : UserControl
	{
        public UCImageButton()
        {
            InitializeComponent();
        }
 
        internal void SetText(String text)
        {
            btn.Content = text;
        }
        /// <summary>
        /// Resolves the relative path through AppCommon.GetFullPath; when the file is missing, the
        /// image source is set to null and false is returned.
        /// </summary>
        internal Boolean SetImagePath(String path)
        { //相対パスを指定してください。 画像ファイルがなかった場合はnullが返ってくるのでbool値で判断してください。
            string absPath;
            absPath = AppCommon.GetFullPath(path);
            imgMain.Source = GetBitmapImage(absPath);
            if (imgMain.Source == null)
                return (false);
            else
                return (true);
        }

        /// <summary>
        /// Returns null for a missing file instead of creating a BitmapImage, which is how
        /// SetImagePath detects that no image exists.
        /// </summary>
        private static System.Windows.Media.ImageSource GetBitmapImage(string path)
        {
            System.Windows.Media.ImageSource source = null;
            if (System.IO.File.Exists(path))
            {
                source = new System.Windows.Media.Imaging.BitmapImage(new Uri(path));
            }
            return source;
        }
    }
}
