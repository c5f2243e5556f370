using System;
using System.Collections.Generic;

namespace UsersAddedPackageInstaller
{
    /// <summary>
    /// This class generates suitable package installers for a give package.
    /// </summary>
    internal class InstallerFactory
    {
        /// <summary>
        /// Creates an instance of installer
        /// </summary>
        /// <param name="packageDefinition">Package definition</param>
        /// <returns>instance of PackageInstaller</returns>
        public static PackageInstaller CreateInstaller(PackageDefinition packageDefinition)
        {
            if (packageDefinition.Type == PackageType.Msi)
            {
                return new MsiInstaller(packageDefinition.PackagePath);
            }

            if (packageDefinition.Type == PackageType.Exe)
            {
                return new ExeInstaller(packageDefinition.PackagePath);
            }

            // Msp and Unknown packages get no installer, so null is returned for them.
            return null;
        }

        public static IEnumerable<PackageInstaller> CreateInstallers(IEnumerable<PackageDefinition> packageDefinitions)
        {
            List<PackageInstaller> installers = new List<PackageInstaller>();
            foreach (PackageDefinition packageDefinition in packageDefinitions)
            {
                // A null result is added too, so the list keeps one entry per definition in the
                // same order, and callers must check each entry for null.
                installers.Add(InstallerFactory.CreateInstaller(packageDefinition));
            }

            return installers;
        }
    }
}
