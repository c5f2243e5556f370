/*
 * Backs the package cache page: it validates a folder the user types, holds the accepted value and
 * the error text to show, and supplies the help command and warning text. Setting
 * PackageCacheDirectory runs DetectIfPathIsValid. That method rejects '%' signs, UNC and
 * backslash-led paths, unrooted paths and reserved characters after the root. Last, it asks
 * IsProjectOnExternalDisk whether the drive sits on a disk that WMI reports as external media or
 * USB. The three static fields are shared across instances: while
 * PackageCacheLocationAlreadyDefined is set, the next assignment is replaced by
 * PackageCacheLocation, and Error mirrors the message shown on the page.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using WixInstallBA;

namespace SetupPagesLib
{
    public class PackageCacheSettings : SetupNotifyPropertyChanged
    {
        /// <summary>
        /// Created on the first read of LaunchReadMePackageCachePageCommand and reused afterwards.
        /// </summary>
        private RelayCommand _launchReadMePackageCachePageCommand;
        /// <summary>
        /// Message bound to the page; cleared when a path is accepted, set to the rejection text
        /// otherwise.
        /// </summary>
        private string _invalidInstallDirProgramFilesDirectoryText;

        public RelayCommand LaunchReadMePackageCachePageCommand
        {
            get
            {
                // Lazy creation means every read returns the same command instance; its parameter
                // is ignored and each execution opens the package cache help page.
                if (this._launchReadMePackageCachePageCommand == null)
                {
                    this._launchReadMePackageCachePageCommand = new RelayCommand(param => BaHelpDocument.LaunchPackageCacheHelpPageChild());
                }
                return this._launchReadMePackageCachePageCommand;
            }
        }

        public bool IsPackageCacheHelpDocumentAvailable
        {
            get
            {
                // True only when a help document exists and the bundle also defines the
                // PackageCacheHtmlHelpPageGuid variable; missing either gives false.
                if (BaHelpDocument.IsHelpDocument() && WixInstallBA.WixInstallBA.SetupModel.IsWixVariableExists("PackageCacheHtmlHelpPageGuid"))
                {
                    return true;
                }
                return false;
            }
        }

        public string InvalidInstallDirProgramFilesDirectoryText
        {
            get
            {
                return _invalidInstallDirProgramFilesDirectoryText;
            }
            set
            {
                _invalidInstallDirProgramFilesDirectoryText = value;
                // PackageCacheDirectory writes this on both acceptance and rejection, and the
                // change notification lets bound views show the new text.
                OnPropertyChanged("InvalidInstallDirProgramFilesDirectoryText");
            }
        }

        public string PackageCacheWarningTexts
        {
            get
            {
                // Each ';'-separated entry of the resource becomes a paragraph: "A;B" gives "A", a
                // blank line, then "B". Empty entries are kept, so "A;;B" gets an empty paragraph
                // between them.
                string[] arrPackCachePageWarns = SetupPagesLib.Properties.Resources.PackageCache_Warnings.Split(';');
                List<string> warnTexts = new List<string>();
                foreach (string aPageWarn in arrPackCachePageWarns)
                {
                    warnTexts.Add(aPageWarn);
                }
                return string.Join("\n\n", warnTexts.ToArray());
            }
        }

        /// <summary>
        /// Returns true when path may be used as the package cache; on false, err holds the
        /// resource message to show. The checks run in order and the first failure decides the
        /// message. Any exception, including one from a null path, is logged and returns false with
        /// err left as it was passed in.
        /// </summary>
        public bool DetectIfPathIsValid(string path, ref string err)
        {
            try
            {
                // '%' is rejected before anything else, so a value such as "%TEMP%\cache" never
                // reaches the later checks.
                if (path.Contains('%'))
                {
                    err = SetupPagesLib.Properties.Resources.ErrorText_InvalidSymbols;
                    return false;
                }

                try
                {
                    // Only absolute forms parse here: "\\server\share" gives a UNC URI and is
                    // rejected, "C:\x" parses as a file URI and passes, and a relative path throws
                    // and falls through to the checks below.
                    Uri uri = new Uri(path);
                    if (uri.IsUnc)
                    {
                        err = SetupPagesLib.Properties.Resources.Error_PackageCache_ExternalHardDiskErr;
                        return false;
                    }
                }
                catch
                {
                    // not a uri
                }

                List<string> ExternalRootPaths = new List<string>();
                // Any path starting with a backslash is refused as off the local drives; this also
                // covers drive-less rooted paths such as "\folder".
                ExternalRootPaths.Add("\\");

                foreach (string externalPath in ExternalRootPaths)
                {
                    if (path.StartsWith(externalPath, StringComparison.InvariantCultureIgnoreCase))
                    {
                        err = SetupPagesLib.Properties.Resources.Error_PackageCache_ExternalHardDiskErr;
                        return false;
                    }
                }

                // Relative paths such as "cache\pkgs" have no root and are refused here.
                if (!Path.IsPathRooted(path))
                {
                    err = SetupPagesLib.Properties.Resources.ErrorText_InvalidPackageCache;
                    return false;
                }

                // For "D:\Cache" the root is "D:\"; for the drive-relative "D:Cache" it is "D:".
                string rootDrive = Path.GetPathRoot(path);

                if (string.IsNullOrEmpty(rootDrive))
                {
                    err = SetupPagesLib.Properties.Resources.ErrorText_InvalidPackageCache;
                    return false;
                }

                // Reserved file name characters, plus "\\\\", which in C# is two backslashes, so a
                // doubled separator as in "D:\a\\b" is refused. The root is cut off first because
                // its ':' and '\' would otherwise always match.
                List<string> unauthorisedChar = new List<string>
                {
                    "<", ">", ":", "\"", "/", "|", "?", "*", "\\\\"
                };

                // Lowercasing changes only this local copy used for the checks; the setter stores
                // the caller's original value.
                path = path.ToLower();
                string pathWithoutRoot = path.Substring(rootDrive.Length);
                if (rootDrive.Length < 1)
                {
                    err = SetupPagesLib.Properties.Resources.ErrorText_InvalidSymbols;
                    return false;
                }
                foreach (string textToDetect in unauthorisedChar)
                {
                    if (pathWithoutRoot.Contains(textToDetect))
                    {
                        err = SetupPagesLib.Properties.Resources.ErrorText_InvalidSymbols;
                        return false;
                    }
                }
                // The WMI lookup runs only after every text check has passed, and it receives just
                // the root, such as "D:\".
                bool isExternal = IsProjectOnExternalDisk(rootDrive);
                if (isExternal)
                {
                    err = SetupPagesLib.Properties.Resources.Error_PackageCache_ExternalHardDiskErr;
                    return false;
                }
                return true;
            }
            catch (Exception e)
            {
                // The exception message goes to the bundle engine log.
                WixInstallBA.WixInstallBA.SetupModel.Engine.Log(LogLevel.Error, e.Message);
                return false;
            }
        }

        /// <summary>
        /// Reports whether the given root lies on a disk whose WMI MediaType contains "external" or
        /// whose InterfaceType contains "usb", ignoring case. It walks each Win32_DiskDrive, then
        /// its partitions, then their logical disks, and compares each logical disk's DeviceID with
        /// the trimmed drive letter. A drive matched on no disk gives false. Any exception is
        /// logged and ends the scan, and the value found up to then is returned.
        /// </summary>
        public bool IsProjectOnExternalDisk(string driveLetter)
        {
            bool IsExternal = false;
            try
            {
                // remove the last "\" (-> C:)
                driveLetter = driveLetter.TrimEnd(new char[] { '\\' });

                // looking for the disk drive
                using (ManagementObjectSearcher diskspartitionregionsearcher
                    = new ManagementObjectSearcher(
                    "select DeviceID, MediaType,InterfaceType from Win32_DiskDrive"))
                {
                    // Each disk's DeviceID is put into an associators query, which links the disk
                    // to its partitions.
                    foreach (ManagementObject disk in diskspartitionregionsearcher.Get())
                    {
                        // select the partition/region
                        using (ManagementObjectSearcher partregsearcher
                            = new ManagementObjectSearcher(
                            string.Format(
                            "associators of {{Win32_DiskDrive.DeviceID='{0}'}} ",
                            disk["DeviceID"]) +
                            "where AssocClass = Win32_DiskDriveToDiskPartition"))
                        {
                            // looking for the region/partition
                            foreach (ManagementObject reg in partregsearcher.Get())
                            {
                                if (reg != null)
                                {
                                    using (ManagementObjectSearcher logicalregsearcher
                                        = new ManagementObjectSearcher(
                                        string.Format(
                                        "associators of {{Win32_DiskPartition.DeviceID='{0}'}} ",
                                        reg["DeviceID"]) +
                                        "where AssocClass= Win32_LogicalDiskToPartition"))
                                    {
                                        // looking for the logial partition
                                        foreach (ManagementObject regpart
                                            in logicalregsearcher.Get())
                                        {
                                            if (regpart != null)
                                            {
                                                using (ManagementObjectSearcher partsearcher
                                                    = new ManagementObjectSearcher(
                                                    "select DeviceID from Win32_LogicalDisk "
                                                    +
                                                    string.Format("where Name='{0}'",
                                                    regpart["Name"])))
                                                {
                                                    // Only the first result of the Name query is read.
                                                    ManagementObjectCollection.ManagementObjectEnumerator partitionEnumerator =
                                                    partsearcher.Get().GetEnumerator();
                                                    partitionEnumerator.MoveNext();
                                                    ManagementObject partition =
                                                    (ManagementObject)partitionEnumerator.Current;
                                                    // is true when the partition is on the
                                                    // disk searched
                                                    if (driveLetter.ToLowerInvariant().Equals(
                                                        partition["DeviceID"].ToString().
                                                        ToLowerInvariant()))
                                                    {
                                                        // Either property is enough, so for example a disk
                                                        // with fixed media that reports a USB interface
                                                        // still counts as external.
                                                        if (disk["MediaType"].ToString().
                                                            ToLowerInvariant().
                                                            Contains("external")
                                                            ||
                                                            disk["InterfaceType"].ToString().
                                                            ToLowerInvariant().Contains("usb"))
                                                        {
                                                            IsExternal = true;
                                                            // The break leaves only the innermost loop and the
                                                            // outer loops keep scanning, but IsExternal is never
                                                            // set back to false, so the result stays true.
                                                            break;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                WixInstallBA.WixInstallBA.SetupModel.Engine.Log(LogLevel.Error, e.Message);
            }
            return IsExternal;
        }

        /// <summary>
        /// Holds the last accepted folder; it is emptied whenever a rejected path is assigned.
        /// </summary>
        private string _packageCacheDirectory = string.Empty;
        public string PackageCacheDirectory
        {
            get
            {
                return _packageCacheDirectory;
            }
            set
            {
                String error;
                // One-shot override: while the flag is set, the assigned value is ignored and
                // replaced with PackageCacheLocation, and the flag is cleared so that the next
                // assignment is validated normally.
                if (PackageCacheLocationAlreadyDefined)
                {
                    // The already-defined message is shown only when a location is known; an empty
                    // location is stored without any message.
                    if (!string.IsNullOrEmpty(PackageCacheLocation))
                    {
                        error = string.Format(
                            SetupPagesLib.Properties.Resources.ErrorPackageCacheAlreadyDefined,
                            PackageCacheLocation);
                        InvalidInstallDirProgramFilesDirectoryText = error;
                        Error = error;
                    }
                    _packageCacheDirectory = PackageCacheLocation;
                    PackageCacheLocationAlreadyDefined = false;
                    OnPropertyChanged("PackageCacheDirectory");
                    return;
                }

                String errorText=string.Empty;
                // A rejected path clears the stored directory, so an earlier accepted folder is
                // not kept, and no change notification is raised on this path.
                if (!DetectIfPathIsValid(value, ref errorText))
                {
                    InvalidInstallDirProgramFilesDirectoryText =
                        errorText;
                    _packageCacheDirectory = string.Empty;
                    Error = errorText;
                    return;
                }

                // Success clears both the page message and the shared Error.
                _packageCacheDirectory = value;
                InvalidInstallDirProgramFilesDirectoryText = string.Empty;
                Error = string.Empty;
                OnPropertyChanged("PackageCacheDirectory");
            }
        }

        /// <summary>
        /// Public and static, so every instance reads and writes the same three values.
        /// </summary>
        public static bool PackageCacheLocationAlreadyDefined = false;
        public static string PackageCacheLocation = string.Empty;
        /// <summary>
        /// Mirrors the last message set by any instance; it is empty after a successful assignment.
        /// </summary>
        public static string Error = string.Empty; 
    }
}
