/*
 * Reads and writes one path string as a value under a per-user registry subkey whose key and value
 * names come from ResourceStrings.Lookup. Both methods catch every exception and report it in an
 * error message box instead of throwing.
 */
using System;
using System.Windows;
using Microsoft.Win32;

namespace DTXEditor.Source
{
    public class CC通用
    {
        // 从注册表读取最后打开的目录
        public static string GetLastOpenDirectory()
        {
            try
            {
                // OpenSubKey opens the key read-only and returns null when the subkey does not
                // exist, so a first run falls through to return null.
                using (var key = Registry.CurrentUser.OpenSubKey(ResourceStrings.Lookup.DecryptString(985432461 >> 2 ^ 246360259)))
                {
                    if (key != null)
                    {
                        // The as cast gives null if the value is missing or not stored as a
                        // string.
                        return key.GetValue(ResourceStrings.Lookup.DecryptString(-1307135030 ^ -1307133182)) as string;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ResourceStrings.Lookup.DecryptString(93967819 ^ 93969701) + ex.Message, ResourceStrings.Lookup.DecryptString(-1201258717 ^ -1201259047), MessageBoxButton.OK, MessageBoxImage.Error);
            }
            // Null means no saved path or a failed read, and callers must handle both.
            return null;
        }

        // 将目录保存到注册表
        public static void SaveOpenDirectory(string path)
        {
            try
            {
                // CreateSubKey creates the subkey if it is absent, so saving also works on a first
                // run.
                using (var key = Registry.CurrentUser.CreateSubKey(ResourceStrings.Lookup.DecryptString(-391047592 ^ -2020185101 ^ 1864856843)))
                {
                    // This overwrites any earlier value. A null path makes SetValue throw, and the
                    // catch below reports it.
                    key.SetValue(ResourceStrings.Lookup.DecryptString(unchecked(-86046828 + -1007841479) ^ -1093886459), path);
                }
            }
            catch (Exception ex)
            {
                // A failed save is only shown to the user, and the caller gets no signal.
                MessageBox.Show(ResourceStrings.Lookup.DecryptString(1031075205 ^ -1892209546 ^ -1304178437) + ex.Message, ResourceStrings.Lookup.DecryptString(985432461 >> 2 ^ 246358681), MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
