/*
 * Shared helpers that read localized text from a language file and resolve paths against the
 * folder of the executing assembly. For the exceptions they catch, both return a fallback instead
 * of throwing: the caller's default string or the assembly folder.
 */
namespace iDisplayCommon {
    using System;
    using System.Collections.Generic;
    using System.Reflection;
    using System.Text;

    internal static class AppCommon {

        /// <summary>
        /// ローカライズされた文字列をセットする
        /// </summary>
        /// <param name="iniSectionName"></param>
        /// <param name="key"></param>
        /// <param name="langFilePath"></param>
        /// <param name="defStr"></param>
        /// <returns></returns>
        internal static string GetLocalizeString(string iniSectionName, string key, string langFilePath, string defStr) {
            string retStr = string.Empty;
            try {
                // 取得した文字列がバッファ長より小さくなるまでバッファを拡張する
                // 処理中にLangFileが更新される可能性もあるが、ここでは気にしない
                // strBuilder.MaxCapacity を考慮の必要あるかもしれないが、ここでは考慮していない
                // string.Format()なども考慮の必要があるかもしれないが、ここでは考慮していない
                int bufSize = 1;
                StringBuilder strBuilder = new StringBuilder(256 * bufSize);
                // The read returns the number of characters copied, and a result of capacity minus
                // one is taken as truncation, so the buffer grows by 256 and the key is read
                // again. For a 300-character value, capacity 256 gives 255, so the retry at 512
                // gives 300 and ends the loop. A value exactly capacity minus one long triggers
                // one extra read.
                while (NativeMethods.GetPrivateProfileString(iniSectionName, key, null, strBuilder, (uint)strBuilder.Capacity, langFilePath) == strBuilder.Capacity - 1) {
                    strBuilder.Remove(0, strBuilder.Length);
                    bufSize++;
                    strBuilder = new StringBuilder(256 * bufSize);
                }
                // Because null is passed as the default, a missing key reads back empty, so an
                // empty value and a missing one both yield defStr.
                if (!string.IsNullOrEmpty(strBuilder.ToString())) {
                    retStr = strBuilder.ToString();
                }
                else {
                    return defStr;
                }

            }
            catch (ArgumentOutOfRangeException) {
                return defStr;
            }

            return retStr;
        }

        /// <summary>
        /// 実行アセンブリのフォルダを基準とした絶対パスを取得する
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        internal static string GetFullPath(string path) {

            Assembly asmb = Assembly.GetExecutingAssembly();
            // Keeps the trailing backslash so the folder acts as a base directory, because without
            // it a relative path would replace the last segment. For C:\App\x.dll and lang\ja.ini
            // the result is C:\App\lang\ja.ini.
            Uri asmbDir = new Uri(asmb.Location.Substring(0, asmb.Location.LastIndexOf('\\') + 1));
            string ret = asmbDir.LocalPath;
            try {
                Uri uri = new Uri(asmbDir, path);
                ret = uri.LocalPath;
            }
            catch (ArgumentNullException) {
            }
            catch (ArgumentOutOfRangeException) {
            }
            catch (UriFormatException) {
            }
            // If path is null or cannot be resolved, the assembly folder itself is returned.
            return ret;
        }
    }
}
