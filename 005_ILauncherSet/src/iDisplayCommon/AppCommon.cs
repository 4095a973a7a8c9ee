/*
 * Reads localized strings from an INI language file and resolves paths against the folder of the
 * running assembly, falling back to a caller default or that folder when a value is empty or a
 * path is invalid.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Threading;
using Microsoft.Win32;

namespace iDisplayCommon {
    static class AppCommon {
		internal static string GetLocalizeString(string iniSectionName, string key, string langFilePath, string defStr) {
			string str = string.Empty;
			try {
                var size = 1;
				var sb = new StringBuilder(256 * size);
                // A return of capacity minus one means the value was cut off, so the buffer grows
                // by 256 characters and the read repeats; a 300-character value fails at 256 and
                // fits at 512.
                while (NativeMethods.GetPrivateProfileString(iniSectionName, key, null, sb, (uint)sb.Capacity, langFilePath) == sb.Capacity - 1) {
					sb.Remove(0, sb.Length);
					size++;
					sb = new StringBuilder(256 * size);
				}
				if (!string.IsNullOrEmpty(sb.ToString()))
					str = sb.ToString();
				else
					return defStr;
			} catch (ArgumentOutOfRangeException) { return defStr; }
			return str;
		}

		internal static string GetFullPath(string path) {
			Assembly asm = Assembly.GetExecutingAssembly();
			// The trailing backslash is kept so relative paths resolve inside this folder instead
			// of replacing its last segment.
			Uri t = new Uri(asm.Location.Substring(0, asm.Location.LastIndexOf('\\') + 1));
			string str = t.LocalPath;
			try {
				Uri uri = new Uri(t, path);
				str = uri.LocalPath;
			} catch (ArgumentNullException) { return str; } catch (ArgumentOutOfRangeException) { return str; } catch (UriFormatException) { return str; }
			return str;
		}
	}
}
