/*
 * Inspects an installer package file on disk: whether it exists, whether its version resource
 * names a company containing a fixed vendor string, whether its original filename matches an
 * exclusion pattern, and what identity string describes it. The abstract base reads the file's
 * version resource through FileVersionInfo on every call, using the public Path field and optional
 * Regex field, which callers must set first. MsiFileAttributes adds the MSI ProductCode and
 * UpgradeCode from the package's Property table to that identity, while ExeFileAttributes defers
 * everything to the base. Failures in the checks are logged through the bootstrapper engine held
 * by WixInstallBA.SetupModel.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using Microsoft.Deployment.WindowsInstaller;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using WixInstallBA;

namespace SetupPagesLib
{
    public class MsiFileAttributes : FileAttributes
    {

        public MsiFileAttributes(string filePath)
        {
            // The path is stored twice: the base methods read Path, while GetMsiPropertyValue
            // opens the database from _filePath.
            _filePath = filePath;
            Path = filePath;
        }

        public override bool IsBlackListed()
        {
            return base.IsBlackListed();
        }

        public override bool IsABentleyProduct()
        {
            return base.IsABentleyProduct();
        }

        public override bool IsValidPath()
        {
            return base.IsValidPath();
        }

        public override string GetFileID()
        {
            // Identity is the trimmed version, product name and original filename from the base,
            // followed by the lowercased ProductCode and UpgradeCode; a property that cannot be
            // read adds an empty string rather than failing.
            return base.GetFileID() + GetMsiPropertyValue("ProductCode") + GetMsiPropertyValue("UpgradeCode");
        }

        public string GetMsiPropertyValue(string propertyName) 
        {
            // Stays empty when the property is absent or when opening or querying the database
            // throws, because the catch below swallows every exception.
            var value = string.Empty;
            try
            {
                using var db = new Database(_filePath, DatabaseOpenMode.ReadOnly);
                var view = db.ExecuteQuery("SELECT * FROM Property");
                // ExecuteQuery returns every field of every row in one flat list, and the Property
                // table has a name and a value column, so names sit at even indexes and values at
                // odd ones; the Count - 1 bound keeps i + 1 in range, e.g. Count 6 visits i = 0,
                // 2, 4.
                for (var i = 0; i < view.Count - 1; i += 2)
                {
                    var name = view[i].ToString();
                    // Matching is an exact, case-sensitive comparison, so "productcode" would not
                    // find ProductCode.
                    if (propertyName == name)
                    {
                        value = view[i + 1].ToString().ToLower();
                        break;
                    }
                }
                view = null;
            }
            catch { }
            return value;
        }
        private readonly string _filePath;
    }

    public class ExeFileAttributes : FileAttributes
    {
        public ExeFileAttributes(string filePath)
        {
            _filePath = filePath;
            Path = filePath;
        }

        public override bool IsABentleyProduct()
        {
            return base.IsABentleyProduct();
        }

        public override bool IsValidPath()
        {
            return base.IsValidPath();
        }

        public override string GetFileID()
        {
            return base.GetFileID();
        }

        public override bool IsBlackListed()
        {
            return base.IsBlackListed();
        }
        /// <summary>
        /// Unused by this class's own members; the base methods work from Path.
        /// </summary>
        private readonly string _filePath;
    }


    public abstract class FileAttributes
    {
        public string Path = string.Empty;
        public string Regex = string.Empty;

        /// <summary>
        /// Returns false only when no pattern is set or the pattern does not match; a match or any
        /// exception counts as listed, so a missing file or a null OriginalFilename (which makes
        /// Regex.IsMatch throw) returns true.
        /// </summary>
        public virtual bool IsBlackListed()
        {
            try
            {
                // Regex.IsMatch is unanchored, so a pattern matches anywhere in the original
                // filename unless it uses ^ or $.
                if (string.IsNullOrEmpty(Regex) || !System.Text.RegularExpressions.Regex.IsMatch(FileVersionInfo.GetVersionInfo(Path).OriginalFilename, Regex))
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                WixInstallBA.WixInstallBA.SetupModel.Engine.Log(LogLevel.Standard, "IsBlackListed: Black Listed Product Found, Failed with Exception=" + ex.Message);
            }
            return true;
        }

        public virtual bool IsABentleyProduct()
        {
            try
            {
                // A null CompanyName throws here and is caught, giving false; Contains is
                // case-sensitive.
                if (FileVersionInfo.GetVersionInfo(Path).CompanyName.Contains("Bentley"))
                {
                    return true;
                }
            }
            catch (Exception e)
            {
                WixInstallBA.WixInstallBA.SetupModel.Engine.Log(LogLevel.Standard, "IsABentleyProduct: Not a valid Product, Failed to Analyse the Added Package with Error=" + e.Message);
            }
            return false;
        }

        public virtual bool IsValidPath()
        {
            try
            {
                // File.Exists gives false rather than throwing for a missing file or an empty
                // path, so the catch is reached only for unexpected errors.
                if (File.Exists(Path))
                {
                    return true;
                }
                return false;
            }
            catch (Exception e)
            {
                WixInstallBA.WixInstallBA.SetupModel.Engine.Log(LogLevel.Standard, "IsValidPath: Not a valid path, Failed to Analyse the Added Package with Error=" + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Unlike the checks above, these getters do not catch, so a missing file makes them throw
        /// to the caller.
        /// </summary>
        public virtual string GetFileVersion()
        {
            return FileVersionInfo.GetVersionInfo(Path).ProductVersion;
        }

        public virtual string GetProductName()
        {
            return FileVersionInfo.GetVersionInfo(Path).ProductName;
        }

        public virtual string GetOriginalName()
        {
            return FileVersionInfo.GetVersionInfo(Path).OriginalFilename;
        }

        public virtual string GetFileID()
        {
            // Fields are joined with no separator, e.g. "1.2.3" + "Tool" + "tool.exe" gives
            // "1.2.3Tooltool.exe"; Trim removes only outer whitespace, and null fields add
            // nothing.
            return (GetFileVersion() + GetProductName() + GetOriginalName()).Trim();
        }
    }
}
