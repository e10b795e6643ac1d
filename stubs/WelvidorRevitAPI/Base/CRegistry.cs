// Replacement for the maker's helper library (Welvidor.Revit, CRegistry), written from the add-in's calls.
using System;
using System.Globalization;
using System.IO;
using System.Security;
using Microsoft.Win32;

namespace Welvidor.Revit
{
    /// <summary>
    /// String and DWORD values in the current user's registry. A key path may start with that hive
    /// ("HKEY_CURRENT_USER\Software\..." or HKCU); without it, it is taken under HKEY_CURRENT_USER.
    /// Each call returns true on success; a failed read leaves the ref value as it was.
    /// </summary>
    public static class CRegistry
    {
        public static bool ReadStringFromRegistry(string keyPath, string valueName, ref string value)
        {
            object raw;
            if (!TryRead(keyPath, valueName, out raw)) return false;
            string s = raw as string;
            if (s == null) return false;
            value = s;
            return true;
        }

        public static bool WriteStringToRegistry(string keyPath, string valueName, string value)
        {
            return TryWrite(keyPath, valueName, value ?? string.Empty, RegistryValueKind.String);
        }

        public static bool ReadDWORDFromRegistry(string keyPath, string valueName, ref int value)
        {
            object raw;
            if (!TryRead(keyPath, valueName, out raw)) return false;
            if (raw is int)
            {
                value = (int)raw;
                return true;
            }
            int parsed;
            string s = raw as string;
            if (s != null && int.TryParse(s.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out parsed))
            {
                value = parsed;
                return true;
            }
            return false;
        }

        public static bool WriteDWORDToRegistry(string keyPath, string valueName, int value)
        {
            return TryWrite(keyPath, valueName, value, RegistryValueKind.DWord);
        }

        // ---- private ----

        private static bool TryRead(string keyPath, string valueName, out object raw)
        {
            raw = null;
            RegistryKey hive;
            string subKey;
            if (!Split(keyPath, out hive, out subKey)) return false;
            try
            {
                if (subKey.Length == 0)
                {
                    // The hive itself: read, but never dispose the shared hive key.
                    raw = hive.GetValue(valueName);
                    return raw != null;
                }
                using (RegistryKey key = hive.OpenSubKey(subKey, false))
                {
                    if (key == null) return false;
                    raw = key.GetValue(valueName);
                    return raw != null;
                }
            }
            catch (Exception ex) when (IsAccessFailure(ex))
            {
                return false;
            }
        }

        private static bool TryWrite(string keyPath, string valueName, object data, RegistryValueKind kind)
        {
            RegistryKey hive;
            string subKey;
            if (!Split(keyPath, out hive, out subKey) || subKey.Length == 0) return false;
            try
            {
                using (RegistryKey key = hive.CreateSubKey(subKey))
                {
                    if (key == null) return false;
                    key.SetValue(valueName, data, kind);
                    return true;
                }
            }
            catch (Exception ex) when (IsAccessFailure(ex))
            {
                return false;
            }
        }

        private static bool IsAccessFailure(Exception ex)
        {
            return ex is SecurityException || ex is UnauthorizedAccessException || ex is IOException
                || ex is ArgumentException || ex is ObjectDisposedException;
        }

        /// <summary>Splits "HKEY_CURRENT_USER\sub\key" into the hive and the sub key path.</summary>
        private static bool Split(string keyPath, out RegistryKey hive, out string subKey)
        {
            hive = null;
            subKey = null;
            if (string.IsNullOrWhiteSpace(keyPath)) return false;
            string path = keyPath.Trim().Replace('/', '\\').Trim('\\');
            int slash = path.IndexOf('\\');
            string first = slash < 0 ? path : path.Substring(0, slash);
            string rest = slash < 0 ? string.Empty : path.Substring(slash + 1);

            switch (first.ToUpperInvariant())
            {
                case "HKEY_CURRENT_USER":
                case "HKCU":
                    hive = Registry.CurrentUser; break;
                default:
                    hive = Registry.CurrentUser;
                    rest = path;
                    break;
            }
            subKey = rest;
            return true;
        }
    }
}
