/*
 * Checks a package the user wants to add to the installation and keeps the file IDs of packages
 * already added. Callers set AddedPackPath and AddedPackRegex, then call VerifyExe. VerifyExe
 * builds file attributes for the .msi or .exe and checks the path against the regex. It rejects
 * duplicates, including the running installer itself, and rejects blacklisted packages that pass
 * the product check. Unexpected exceptions are logged and the package is accepted.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using WixInstallBA;

namespace SetupPagesLib
{
    public static class VerifyPackageName
    {
        /// <summary>
        /// Kept in a List, so AddPackage can store the same ID twice and RemovePackage then drops
        /// only one copy.
        /// </summary>
        private static readonly List<string> s_addedPackList = new List<string>();

        private static string s_regex = string.Empty;

        /// <summary>
        /// Result true means the package may be added; Message holds the error text when Result is
        /// false and is empty otherwise.
        /// </summary>
        public struct ResultSet
        {
            public bool Result;
            public string Message;

            public ResultSet(bool result, string message)
            {
                Result = result;
                Message = message;
            }
        }

        public static string AddedPackPath
        {
            get { return s_path;  }
            set { s_path = value; }
        }

        public static string AddedPackRegex
        {
            get { return s_regex; }
            set { s_regex = value; }
        }

        public static void AddPackage(string fileID)
        {
            s_addedPackList.Add(fileID);
        }

        public static void RemovePackage(string fileID)
        {
            s_addedPackList.Remove(fileID);
        }

        public static ResultSet VerifyExe()
        {
            try
            {
                #region Added Package Verification

                // The running installer's own ID is added once, so choosing the installer itself
                // is reported as a duplicate below.
                string InstallerFileID = GetFileID(Application.ExecutablePath.ToLower());
                if (!s_addedPackList.Contains(InstallerFileID))
                {
                    AddPackage(InstallerFileID);
                }

                FileAttributes info = GetFileAttribute(AddedPackPath);
                // Null means the path is not an .msi or .exe, or its attributes could not be read.
                if (info == null)
                {
                    WixInstallBA.WixInstallBA.SetupModel.Engine.Log(LogLevel.Standard,
                                                    $"Error: Failed to Analye the Added Package, it should be either a .msi or .exe ");
                    return new ResultSet(false, SetupPagesLib.Properties.Resources.Error_WrongAddedPackage);
                }
                else
                {
                    // The regex is attached before the path check runs.
                    info.Regex = AddedPackRegex;
                    if (!info.IsValidPath())
                    {
                        WixInstallBA.WixInstallBA.SetupModel.Engine.Log(LogLevel.Standard,
                                                        string.Format(SetupPagesLib.Properties.Resources.Error_WrongPath));
                        return new ResultSet(false, SetupPagesLib.Properties.Resources.Error_WrongPath);
                    }

                    if (s_addedPackList.Contains(info.GetFileID()))
                    {
                        WixInstallBA.WixInstallBA.SetupModel.Engine.Log(LogLevel.Standard,
                                                        string.Format(SetupPagesLib.Properties.Resources.Error_Duplicate));
                        return new ResultSet(false, SetupPagesLib.Properties.Resources.Error_Duplicate);
                    }
                    else
                    {
                        // Packages that fail the product check are accepted here without the
                        // blacklist check.
                        if (!info.IsABentleyProduct())
                        {
                            WixInstallBA.WixInstallBA.SetupModel.Engine.Log(LogLevel.Standard,
                                                            $"Not a bentley product");
                            return new ResultSet(true, string.Empty);
                        }

                        if (info.IsBlackListed())
                        {
                            WixInstallBA.WixInstallBA.SetupModel.Engine.Log(LogLevel.Standard,
                                                            string.Format(SetupPagesLib.Properties.Resources.Error_BlackListed));
                            return new ResultSet(false, SetupPagesLib.Properties.Resources.Error_BlackListed);
                        }
                    }

                    return new ResultSet(true, string.Empty);
                }
                #endregion
            }
            catch (Exception e)
            {
                // Any exception ends the checks and falls through to the accepting result below.
                WixInstallBA.WixInstallBA.SetupModel.Engine.Log(LogLevel.Standard,
                                               $"VerifyExe: Failed to Verify Added Package with Error="+ e.Message);
            }

            return new ResultSet(true, string.Empty);
        }

        /// <summary>
        /// Chooses the attribute type by extension, compared without regard to case, so "Setup.EXE"
        /// gives ExeFileAttributes. Any other extension, a missing extension or a logged exception
        /// returns null.
        /// </summary>
        private static FileAttributes GetFileAttribute(string path)
        {
            FileAttributes info = null;
            try
            {
                string ext = System.IO.Path.GetExtension(path);
                if (string.Compare(ext.ToUpper(), ".MSI") == 0)
                {
                    info = new MsiFileAttributes(path);
                }

                if (string.Compare(ext.ToUpper(), ".EXE") == 0)
                {
                    info = new ExeFileAttributes(path);
                }
            }
            catch(Exception e)
            {
                WixInstallBA.WixInstallBA.SetupModel.Engine.Log(LogLevel.Standard,
                                               $"GetFileAttribute: Failed to Analyse the Added Package with Error=" + e.Message);
            }

            return info;
        }

        /// <summary>
        /// Returns an empty string for paths that are not .msi or .exe or whose attributes cannot
        /// be read.
        /// </summary>
        public static string GetFileID(string path)
        {
            FileAttributes info = GetFileAttribute(path);
            if (info != null)
            {
                return info.GetFileID();
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Backing field of AddedPackPath; it stays null until a value is set.
        /// </summary>
        private static string s_path;
    }

}
