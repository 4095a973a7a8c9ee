/*
 * Two helpers. One reads a localized string from an INI file through GetPrivateProfileString,
 * growing the buffer until the value fits and falling back to a default when nothing is found. The
 * other resolves a path against the folder of the executing assembly.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace iDisplayCommon
{
    internal static class AppCommon
    {
        /// <summary>
        /// Localize用のファイルから文字列をもってくる関数
        /// </summary>
        /// <param name="iniSectionName">Iniのセクション名</param>
        /// <param name="key">取得ファイル名</param>
        /// <param name="langFilePath">Localize用ファイル名(Fullpath)</param>
        /// <param name="defStr">Localize用ファイルが無かった場合などに取得する文字列</param>
        /// <returns>取得された文字列が入っている。</returns>
        internal static string GetLocalizeString(string iniSectionName, string key, string langFilePath, string defStr)
        {
            string ret = String.Empty;
            try
            {
                int count = 1;
                StringBuilder sb = new StringBuilder(256);
                // GetPrivateProfileString returns size - 1 when the value was cut off, so the
                // buffer grows to 256, 512, 768 and so on. For example, a 300-character value
                // returns 255 with 256 slots, then 300 with 512, which ends the loop.
                while (NativeMethods.GetPrivateProfileString(iniSectionName, key, null, sb, (uint)sb.Capacity, langFilePath) == sb.Capacity - 1)
                {
                    sb.Remove(0, sb.Length);
                    count++;
                    sb = new StringBuilder(256 * count);
                }

                // A missing file, section or key leaves the buffer empty, because the default
                // passed in is null; in that case defStr is returned.
                if (!string.IsNullOrEmpty(sb.ToString()))
                {
                    ret = sb.ToString();
                }
                else
                {
                    return defStr;
                }
            }
            catch (ArgumentOutOfRangeException)
            {
                return defStr;
            }
            return ret;
        }

        /// <summary>
        /// Localize用のファイル名パスを決める関数
        /// </summary>
        /// <returns>ローケールファイルのパス(fullpath)</returns>
        internal static string GetFullPath(string path)
        {
            //自分自身のassembryオブジェクトを取得
            Assembly myAssembry = Assembly.GetExecutingAssembly();
            //自分自身の実行パスを算出
            Uri baseUri = new Uri(myAssembry.Location.Substring(0, myAssembry.Location.LastIndexOf('\\') + 1));
            // The base is the assembly's folder including the trailing backslash. It is also the
            // result when combining throws one of the caught exceptions.
            string ret = baseUri.LocalPath;

            try
            {
                //引数pathとあわせてフルパスに変換
                Uri fullPathUri = new Uri(baseUri, path);
                // A relative path is resolved under the assembly folder, while an absolute path
                // replaces the base entirely.
                ret = fullPathUri.LocalPath;
            }
            catch (ArgumentNullException)
            {
            }
            catch (ArgumentOutOfRangeException)
            {
            }
            catch (UriFormatException)
            {
            }

            return ret;
        }
    }
}
