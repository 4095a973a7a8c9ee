/*
 * Reads a localized string from an INI-style language file through the native profile API, falling
 * back to a default, and resolves paths against the executing assembly's folder.
 */
using System;
using System.Text;
using System.Reflection;

namespace iDisplayCommon
{
    internal static class AppCommon
    {
        internal static string GetLocalizeString(string iniSectionName, string key, string langFilePath, string defStr)
        {
            string szStrVal = string.Empty;
            try
            {
                uint size = 1;
                StringBuilder sb = new StringBuilder((int)(256 * size));
                // A return of capacity minus one means the value was truncated, so the buffer
                // grows by 256 characters per pass (256, 512, 768, and so on) until it fits.
                while (NativeMethods.GetPrivateProfileString(iniSectionName, key, null, sb, (uint)sb.Capacity, langFilePath) == (sb.Capacity - 1))
                {
                    sb.Remove(0, sb.Length);
                    size++;
                    sb = new StringBuilder((int)(256 * size));
                }

                // A missing key and an empty value both yield defStr.
                if (!string.IsNullOrEmpty(sb.ToString()))
                {
                    szStrVal = sb.ToString();
                }
                else
                {
                    return defStr;
                }
            }
            catch (System.ArgumentOutOfRangeException)
            {
                return defStr;
            }

            return szStrVal;
        }

        internal static string GetFullPath(string path)
        {
            // Current position
            Assembly assm = Assembly.GetExecutingAssembly();
            // Keeping the trailing backslash makes relative paths resolve inside this folder
            // instead of replacing its last segment.
            Uri baseUri = new Uri(assm.Location.Substring(0, assm.Location.LastIndexOf('\\') + 1));
            string fullPath = baseUri.LocalPath;

            // If combining fails, the base folder itself is returned.
            try
            {
                // Relative path -> Full path
                Uri uri2 = new Uri(baseUri, path);
                // Convert URI -> string path
                fullPath = uri2.LocalPath;
            }
            catch (System.ArgumentNullException)
            {
                // Do nothing
            }
            catch (System.ArgumentOutOfRangeException)
            {
                // Do nothing
            }
            catch (System.UriFormatException)
            {
                // Do nothing
            }

            return fullPath;
        }
    }
}
