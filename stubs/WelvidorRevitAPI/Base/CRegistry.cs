// Replacement for the maker's helper library (Welvidor.Revit, CRegistry), written from the add-in's calls.
using System;
using System.IO;
using System.Security;
using Microsoft.Win32;

namespace Welvidor.Revit
{
    /// <summary>
    /// String and DWORD values in the current user's registry, under key paths that start with
    /// "HKEY_CURRENT_USER\". Each call returns true on success; a failed read leaves the ref value
    /// as it was.
    /// </summary>
    public static class CRegistry
    {
        private const string CurrentUserPrefix = @"HKEY_CURRENT_USER\";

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
            if (!TryRead(keyPath, valueName, out raw) || !(raw is int)) return false;
            value = (int)raw;
            return true;
        }

        public static bool WriteDWORDToRegistry(string keyPath, string valueName, int value)
        {
            return TryWrite(keyPath, valueName, value, RegistryValueKind.DWord);
        }

        // ---- private ----

        private static bool TryRead(string keyPath, string valueName, out object raw)
        {
            raw = null;
            try
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(SubKey(keyPath), false))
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
            try
            {
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(SubKey(keyPath)))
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

        /// <summary>The key path under HKEY_CURRENT_USER: "HKEY_CURRENT_USER\sub\key" without the hive.</summary>
        private static string SubKey(string keyPath)
        {
            return keyPath.Substring(CurrentUserPrefix.Length);
        }
    }
}
