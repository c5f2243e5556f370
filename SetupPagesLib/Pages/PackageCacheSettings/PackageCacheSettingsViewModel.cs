/*
 * Lets the user pick a package cache folder and explains any problem with it. Setting
 * PackageCacheDirectory runs GetPathValidationError, whose message drives both the bound error
 * text and IsNextButtonEnabled. Validation runs syntactic checks first and ends with a WMI lookup
 * that classifies the path's drive as external. Results of that lookup are cached per drive letter
 * for the lifetime of the instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;
using System.Windows;
using WixInstallBA;
using WixInstallBAControls;
using WixToolset.BootstrapperApplicationApi;

namespace SetupPagesLib
{
    public class PackageCacheSettingsViewModel : SetupNotifyPropertyChanged
    {
        /// <summary>
        /// Maps a drive name such as "D:" to whether it sits on an external or USB disk. Lookups
        /// ignore case.
        /// </summary>
        private readonly Dictionary<string, bool> _externalDiskResults = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
        private RelayCommand _launchReadMePackageCachePageCommand;
        private string _packageCacheDirectory = string.Empty;
        private string _invalidInstallDirProgramFilesDirectoryText;

        public RelayCommand LaunchReadMePackageCachePageCommand
        {
            get
            {
                if (_launchReadMePackageCachePageCommand == null)
                {
                    _launchReadMePackageCachePageCommand = new RelayCommand(param => BaHelpDocument.LaunchPackageCacheHelpPageChild());
                }
                return _launchReadMePackageCachePageCommand;
            }
        }

        /// <summary>
        /// True only when a help document exists and the bundle defines
        /// "PackageCacheHtmlHelpPageGuid".
        /// </summary>
        public bool IsPackageCacheHelpDocumentAvailable
        {
            get
            {
                return
                    BaHelpDocument.IsHelpDocument() &&
                    WixInstallBA.WixInstallBA.SetupModel.IsWixVariableExists("PackageCacheHtmlHelpPageGuid");
            }
        }

        public string InvalidInstallDirProgramFilesDirectoryText
        {
            get { return _invalidInstallDirProgramFilesDirectoryText; }
            // Also notifies IsNextButtonEnabled, since that value is derived from this text.
            set
            {
                _invalidInstallDirProgramFilesDirectoryText = value;
                OnPropertyChanged("InvalidInstallDirProgramFilesDirectoryText");
                OnPropertyChanged("IsNextButtonEnabled");
            }
        }

        /// <summary>
        /// Enabled when there is no error, or when the error text exactly equals the "cache already
        /// defined" message formatted with the current PackageCacheDirectory. That one message does
        /// not block the user.
        /// </summary>
        public bool IsNextButtonEnabled
        {
            get
            {
                return
                    string.IsNullOrEmpty(InvalidInstallDirProgramFilesDirectoryText) ||
                    string.Equals(InvalidInstallDirProgramFilesDirectoryText,
                        string.Format(Properties.Resources.PackageCacheSettingsViewModel_Error_CacheAlreadyDefined,
                            PackageCacheDirectory), StringComparison.Ordinal);
            }
        }

        public List<string> PackageCacheWarningList
        {
            get
            {
                // The warnings are stored as one resource string and split on ';' into one item
                // per entry.
                return
                    Properties.Resources.PackageCacheSettingsViewModel_PackageCache_Warnings.Split(';').ToList();
            }
        }

        /// <summary>
        /// Returns an empty string for an empty or acceptable path, and otherwise returns the first
        /// matching error resource. A null path throws inside the try block, so it is logged and
        /// reported as an invalid package cache.
        /// </summary>
        public string GetPathValidationError(string path)
        {
            try
            {
                if (path.Length == 0)
                {
                    return string.Empty;
                }

                try
                {
                    // Relative paths make Uri throw. The empty catch lets those paths continue to
                    // the checks below instead of failing here.
                    var uri = new Uri(path);
                    if (uri.IsUnc)
                    {
                        return Properties.Resources.PackageCacheSettingsViewModel_Error_ExternalHardDisk;
                    }
                }
                catch
                {
                }

                // Catches paths starting with a backslash, such as "\\server" forms that Uri did
                // not flag, and reports them as external disks.
                if (new[] {"\\"}.Any(invalidChar =>
                    path.StartsWith(invalidChar, StringComparison.InvariantCultureIgnoreCase)))
                {
                    return Properties.Resources.PackageCacheSettingsViewModel_Error_ExternalHardDisk;
                }

                if (path.IndexOfAny(Path.GetInvalidPathChars()) >= 0)
                {
                    return Properties.Resources.PackageCacheSettingsViewModel_Error_InvalidSymbols;
                }

                if (!Path.IsPathRooted(path))
                {
                    return Properties.Resources.PackageCacheSettingsViewModel_Error_InvalidPackageCache;
                }

                var root = Path.GetPathRoot(path);

                if (string.IsNullOrEmpty(root))
                {
                    return Properties.Resources.PackageCacheSettingsViewModel_Error_InvalidPackageCache;
                }

                // Checked only after the root, so the colon in "C:\" is allowed. For example,
                // "C:\Cache\a:b" leaves "Cache\a:b", which contains ":" and is rejected. The
                // "\\\\" entry catches doubled separators.
                var invalidPathRootChars = new[] { "<", ">", ":", "\"", "/", "|", "?", "*", "\\\\", "%" };
                var pathWithoutRoot = path.Substring(root.Length);

                if (invalidPathRootChars.Any(invalidChar => pathWithoutRoot.Contains(invalidChar)))
                {
                    return Properties.Resources.PackageCacheSettingsViewModel_Error_InvalidSymbols;
                }

                // A rooted path on a drive that does not exist is rejected before any WMI query is
                // run.
                if (!Directory.Exists(root))
                {
                    return Properties.Resources.PackageCacheSettingsViewModel_Error_InvalidPackageCache;
                }

                if (IsProjectOnExternalDisk(root))
                {
                    return Properties.Resources.PackageCacheSettingsViewModel_Error_ExternalHardDisk;
                }

                return string.Empty;
            }
            catch (Exception ex)
            {
                WixInstallBA.WixInstallBA.SetupModel.Engine.Log(LogLevel.Error, ex.Message);
                return Properties.Resources.PackageCacheSettingsViewModel_Error_InvalidPackageCache;
            }
        }

        /// <summary>
        /// Despite its name, this receives a path root such as "D:\". After the trailing backslash
        /// is trimmed, that root becomes the cache key "D:".
        /// </summary>
        public bool IsProjectOnExternalDisk(string driveLetter)
        {
            var retVal = false;
            try
            {
                driveLetter = driveLetter.TrimEnd('\\');

                bool externalDiskStatus;
                // Only drives seen in an earlier enumeration are cached. An unknown drive repeats
                // the full WMI walk each time and returns false.
                if (_externalDiskResults.TryGetValue(driveLetter, out externalDiskStatus))
                {
                    return externalDiskStatus;
                }

                using (var searcher = new ManagementObjectSearcher(
                        "select DeviceID, MediaType,InterfaceType from Win32_DiskDrive"
                ))
                {
                    // Walks physical disks, then their partitions, then their logical disks. Every
                    // drive letter found is cached along the way, so one call fills the cache for
                    // all mounted drives.
                    foreach (ManagementObject drive in searcher.Get())
                    {
                        using (var partitions = new ManagementObjectSearcher(
                            $"associators of {{Win32_DiskDrive.DeviceID='{drive["DeviceID"]}'}} "
                            + "where AssocClass = Win32_DiskDriveToDiskPartition"))
                            foreach (ManagementObject partition in partitions.Get())
                                if (partition != null)
                                    using (var logicalDisk = new ManagementObjectSearcher(
                                        $"associators of {{Win32_DiskPartition.DeviceID='{partition["DeviceID"]}'}} "
                                        + "where AssocClass= Win32_LogicalDiskToPartition"))
                                        foreach (ManagementObject disk in logicalDisk.Get())
                                            if (disk != null)
                                            {
                                                var assocDriveLetter = disk["Name"].ToString().TrimEnd('\\');
                                                // A disk counts as external if its media type
                                                // mentions "external" or its interface type mentions
                                                // "usb", in either case.
                                                var isExternalDisk = drive["MediaType"].ToString().ToLowerInvariant().Contains("external") ||
                                                                     drive["InterfaceType"].ToString().ToLowerInvariant().Contains("usb");
                                                _externalDiskResults[assocDriveLetter] = isExternalDisk;

                                                if (driveLetter.Equals
                                                    (assocDriveLetter,
                                                        StringComparison.OrdinalIgnoreCase))
                                                {
                                                    retVal = isExternalDisk;
                                                }
                                            }
                    }
                }
            }
            catch (Exception ex)
            {
                // On a WMI failure the error is logged and the result gathered so far is returned.
                // This is false unless the target drive had already been matched.
                WixInstallBA.WixInstallBA.SetupModel.Engine.Log(LogLevel.Error, ex.Message);
            }
            return retVal;
        }

        public string PackageCacheDirectory
        {
            get { return _packageCacheDirectory; }
            // Validation runs before the field is updated. IsNextButtonEnabled is therefore
            // notified while PackageCacheDirectory still holds the previous value. A null value is
            // stored as an empty string.
            set
            {
                InvalidInstallDirProgramFilesDirectoryText = GetPathValidationError(value);
                _packageCacheDirectory = value ?? string.Empty;
                OnPropertyChanged("PackageCacheDirectory");
            }
        }
    }
}
