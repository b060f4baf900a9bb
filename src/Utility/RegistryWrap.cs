/*
 * Opens or creates subkeys under HKLM or HKCU. It uses the 64-bit registry view on a 64-bit OS and
 * the 32-bit view otherwise, whatever the bitness of this process. The base key is disposed on
 * return, and the subkey handed back belongs to the caller.
 */
using System;
using static System.Environment;

using Microsoft.Win32;

namespace Torlatix.Nlp.Setup.UI.Utility
{
    static class RegistryWrap
    {
        public enum KeyLocation { LocalMachine, CurrentUser }

        public static RegistryKey OpenRegistryKey(KeyLocation location, string subKey, bool writable = false)
        {
            using var baseKey = OpenBaseKey(location);
            // OpenSubKey returns null when the subkey is missing, so callers must check the
            // result.
            return baseKey.OpenSubKey(subKey, writable);
        }

        public static RegistryKey CreateRegistryKey(KeyLocation location, string subKey, bool writable = false)
        {
            using var baseKey = OpenBaseKey(location);
            return baseKey.CreateSubKey(subKey, writable);
        }

        // x64 - 32bit <-> x64 bit
        // x86 - 64bit, 32bit
        private static RegistryKey OpenBaseKey(KeyLocation location)
        {
            RegistryHive hive;
            switch (location)
            {
                case KeyLocation.LocalMachine:
                    hive = RegistryHive.LocalMachine;
                    break;
                case KeyLocation.CurrentUser:
                    hive = RegistryHive.CurrentUser;
                    break;
                default:
                    // Any other value cast into KeyLocation is rejected here.
                    throw new ArgumentOutOfRangeException("location", location, null);
            }

            return RegistryKey.OpenBaseKey(hive, Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32);
        }
    }
}
