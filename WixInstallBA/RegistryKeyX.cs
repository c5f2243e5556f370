using System;
using System.Security.AccessControl;
using Microsoft.Win32;

namespace WixInstallBA
{
    /// <summary>
    /// Access rights of a registry key, as in Win32's REGSAM.
    /// </summary>
    public enum Regoptions
    {
        /// <summary>
        /// Read the key's values and subkeys.
        /// </summary>
        KEY_READ = (int)RegistryRights.ReadKey,
    }

    /// <summary>
    /// A registry key opened in the 32- or 64-bit view of the registry.
    /// </summary>
    public class RegistryKeyX : IDisposable
    {
        private readonly RegistryKey _key;

        /// <summary>
        /// The constructor is private, so only LocalMachine64, LocalMachine32 and OpenSubKey make
        /// instances, and _key is never null.
        /// </summary>
        private RegistryKeyX(RegistryKey key)
        {
            _key = key;
        }

        /// <summary>
        /// Gets HKEY_LOCAL_MACHINE in the 64-bit view.
        /// </summary>
        public static RegistryKeyX LocalMachine64 => new RegistryKeyX(RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64));

        /// <summary>
        /// Gets HKEY_LOCAL_MACHINE in the 32-bit view.
        /// </summary>
        public static RegistryKeyX LocalMachine32 => new RegistryKeyX(RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32));

        /// <summary>
        /// Opens a subkey.
        /// </summary>
        /// <param name="name">The subkey's path.</param>
        /// <param name="options">The access wanted.</param>
        /// <returns>The subkey; null when it does not exist.</returns>
        public RegistryKeyX OpenSubKey(string name, Regoptions options)
        {
            // Regoptions is cast straight to RegistryRights, which works because KEY_READ is
            // defined as RegistryRights.ReadKey. Any member added to Regoptions must also be a
            // RegistryRights value.
            RegistryKey key = _key.OpenSubKey(name, RegistryKeyPermissionCheck.Default, (RegistryRights)options);
            // A missing subkey gives null, not a wrapper, so callers must check for null before
            // using or disposing the result.
            return key == null ? null : new RegistryKeyX(key);
        }

        /// <summary>
        /// Reads a value of the key.
        /// </summary>
        /// <param name="name">The value's name.</param>
        /// <returns>The value; null when it does not exist.</returns>
        public object GetValue(string name)
        {
            return _key.GetValue(name);
        }

        /// <summary>
        /// Closes the key.
        /// </summary>
        public void Dispose()
        {
            // LocalMachine64 and LocalMachine32 open a new base key on every get, so each one
            // taken must be disposed.
            _key.Dispose();
        }
    }
}
