/*
 * Reads localized strings from an INI file through GetPrivateProfileString, growing the buffer
 * until the value fits and falling back to a default, and resolves paths against the folder of the
 * executing assembly.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;

namespace iDisplayCommon
{
    internal static class AppCommon
    {
        /// <summary>
        /// ローカライズされた文字列をiniファイルから取得します。
        /// </summary>
        /// <param name="iniSectionName">Key Section Name</param>
        /// <param name="key">Item Name</param>
        /// <param name="langFilePath">File Path</param>
        /// <param name="defStr">Default String</param>
        /// <returns></returns>
        internal static string GetLocalizeString(string iniSectionName, string key, string langFilePath, string defStr)
        {
            string resultStr = String.Empty;

            try
            {
                int bufferMultiple = 1; // バッファサイズ基準倍数
                System.Text.StringBuilder buffer =
                    new System.Text.StringBuilder(256 * bufferMultiple);
                // GetPrivateProfileString returns capacity minus one when the value was cut off,
                // so the buffer grows by 256 per try: a 300-character value returns 255 at 256,
                // then fits at 512.
                while (NativeMethods.GetPrivateProfileString(iniSectionName, key, null, buffer, (uint)buffer.Capacity, langFilePath)
                    == buffer.Capacity - 1)
                {
                    //バッファオーバーフローチェック
                    buffer.Remove(0, buffer.Length);
                    ++bufferMultiple;
                    buffer = new System.Text.StringBuilder(256 * bufferMultiple);
                }

                // A missing key gives an empty result through the null default, so it also returns
                // defStr.
                if (!String.IsNullOrEmpty(buffer.ToString()))
                {
                    resultStr = buffer.ToString();
                }
                else
                {
                    return defStr;
                }
            }
            catch (ArgumentOutOfRangeException e)
            {
                Debug.WriteLine(e.Message);
                return defStr;
            }

            return resultStr;
        }

        /// <summary>
        /// 相対パスを絶対パスに変換します。
        /// 絶対パスを渡されたときはパスを解析して、正規化したパス文字列を返します。
        /// </summary>
        /// <param name="path">絶対パスまたは相対パス</param>
        /// <returns>絶対パス</returns>
        internal static string GetFullPath(string path)
        {
            var cs = System.Reflection.Assembly.GetExecutingAssembly();
            // The base is the assembly's folder with its trailing backslash, so relative paths
            // resolve inside that folder.
            var dll_uri = new Uri(cs.Location.Substring(0, cs.Location.LastIndexOf('\\') + 1));

            String rs = dll_uri.LocalPath; // fail safe
            try
            {
                // A relative path is combined with the base; an absolute path replaces it and
                // comes back normalized.
                var ans_uri = new Uri(dll_uri, path);

                rs = ans_uri.LocalPath;
            }
            catch (ArgumentNullException e)
            {
                Debug.WriteLine(e.Message);
            }
            catch (ArgumentOutOfRangeException e)
            {
                Debug.WriteLine(e.Message);
            }
            catch (UriFormatException e)
            {
                Debug.WriteLine(e.Message);
            }

            // On any of the caught errors the assembly folder is returned.
            return rs;
        }
    }
}
