using Microsoft.Win32;
using System;
using System.Linq;

namespace OblaVan.Shared.Registry
{
    /// <summary>
    /// The registry roots that the plug-in reads and writes. USERS is the user hive of the
    /// signed-in user, here HKEY_CURRENT_USER as HCUR.
    /// </summary>
    public static class Registry
    {
        public static readonly RegistryRoot HKLM = new RegistryRoot(RegistryHive.LocalMachine, RegistryView.Default);
        public static readonly RegistryRoot HCUR = new RegistryRoot(RegistryHive.CurrentUser, RegistryView.Default);
        public static readonly RegistryRoot USERS = new RegistryRoot(RegistryHive.CurrentUser, RegistryView.Default);
    }

    /// <summary>
    /// One hive in one registry view. Paths are relative to the hive; a missing key reads as null.
    /// </summary>
    public class RegistryRoot
    {
        private readonly RegistryHive _hive;
        private readonly RegistryView _view;

        public RegistryRoot(RegistryHive hive, RegistryView view)
        {
            _hive = hive;
            _view = view;
        }

        /// <summary>
        /// The same hive in the 64-bit view.
        /// </summary>
        public RegistryRoot X64
        {
            get { return new RegistryRoot(_hive, RegistryView.Registry64); }
        }

        /// <summary>
        /// The same hive in the 32-bit view.
        /// </summary>
        public RegistryRoot X86
        {
            get { return new RegistryRoot(_hive, RegistryView.Registry32); }
        }

        public object Get(string path, string name)
        {
            using (RegistryKey key = Open(path, false))
            {
                return key?.GetValue(name);
            }
        }

        public string GetStr(string path, string name)
        {
            return Get(path, name)?.ToString();
        }

        /// <summary>
        /// The values in the order of the names, null where one is missing; null without the key.
        /// </summary>
        public string[] GetStr(string path, string[] names)
        {
            using (RegistryKey key = Open(path, false))
            {
                return key == null ? null : names.Select(name => key.GetValue(name)?.ToString()).ToArray();
            }
        }

        /// <summary>
        /// The names of the key's subkeys; null without the key.
        /// </summary>
        public string[] GetStr(string path, bool subKeys)
        {
            using (RegistryKey key = Open(path, false))
            {
                return key?.GetSubKeyNames();
            }
        }

        /// <summary>
        /// Creates the key when missing. A DWord value arrives as its decimal string.
        /// </summary>
        public bool Set(string path, string name, string value, RegistryValueKind kind)
        {
            return Set(path, new[] { name }, new[] { value }, kind);
        }

        /// <summary>
        /// Names and values pair by position; a null value is not written.
        /// </summary>
        public bool Set(string path, string[] names, string[] values, RegistryValueKind kind)
        {
            try
            {
                using (RegistryKey baseKey = RegistryKey.OpenBaseKey(_hive, _view))
                using (RegistryKey key = baseKey.CreateSubKey(path))
                {
                    for (int i = 0; i < names.Length; i++)
                    {
                        if (values[i] != null)
                        {
                            key.SetValue(names[i], ToKind(values[i], kind), kind);
                        }
                    }
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// True when the value is gone afterwards, whether or not it was there.
        /// </summary>
        public bool Delete(string path, string name)
        {
            try
            {
                using (RegistryKey key = Open(path, true))
                {
                    key?.DeleteValue(name, false);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public void DeleteSubKeyTree(string parentPath, string name)
        {
            using (RegistryKey key = Open(parentPath, true))
            {
                key?.DeleteSubKeyTree(name, false);
            }
        }

        public bool IsExist(string path)
        {
            using (RegistryKey key = Open(path, false))
            {
                return key != null;
            }
        }

        /// <summary>
        /// Copies the named values of sourcePath, or all its values and subkeys when no names are
        /// given, to targetPath under targetRoot. Named values that are missing are skipped.
        /// </summary>
        public bool Copy(string sourcePath, string targetPath, RegistryRoot targetRoot, string[] names = null)
        {
            try
            {
                using (RegistryKey source = Open(sourcePath, false))
                using (RegistryKey baseKey = RegistryKey.OpenBaseKey(targetRoot._hive, targetRoot._view))
                using (RegistryKey target = baseKey.CreateSubKey(targetPath))
                {
                    CopyKey(source, target, names);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static void CopyKey(RegistryKey source, RegistryKey target, string[] names)
        {
            foreach (string name in names ?? source.GetValueNames())
            {
                object value = source.GetValue(name, null, RegistryValueOptions.DoNotExpandEnvironmentNames);
                if (value != null)
                {
                    target.SetValue(name, value, source.GetValueKind(name));
                }
            }

            if (names == null)
            {
                foreach (string subKeyName in source.GetSubKeyNames())
                {
                    using (RegistryKey subSource = source.OpenSubKey(subKeyName))
                    using (RegistryKey subTarget = target.CreateSubKey(subKeyName))
                    {
                        CopyKey(subSource, subTarget, null);
                    }
                }
            }
        }

        private RegistryKey Open(string path, bool writable)
        {
            using (RegistryKey baseKey = RegistryKey.OpenBaseKey(_hive, _view))
            {
                return baseKey.OpenSubKey(path, writable);
            }
        }

        private static object ToKind(string value, RegistryValueKind kind)
        {
            return kind == RegistryValueKind.DWord ? (object)int.Parse(value) : value;
        }
    }
}
