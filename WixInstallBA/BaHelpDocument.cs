using System;
using System.IO;
using System.Windows.Forms;

namespace WixInstallBA
{
    /// <summary>
    /// The bundle's help document (variable BeHelpDocument): a file or an address.
    /// </summary>
    public static class BaHelpDocument
    {
        private static string Document => WixInstallBA.SetupModel.ExpandStringVariables(WixInstallBA.SetupModel.SafeStringVariable("BeHelpDocument"));

        /// <summary>
        /// Tells whether the help document names an existing file or a web address.
        /// </summary>
        /// <returns>True when there is a help document to open.</returns>
        public static bool IsHelpDocument()
        {
            string document = Document;
            Uri address;
            return File.Exists(document)
                || (Uri.TryCreate(document, UriKind.Absolute, out address) && (address.Scheme == Uri.UriSchemeHttp || address.Scheme == Uri.UriSchemeHttps));
        }

        /// <summary>
        /// Opens the help document.
        /// </summary>
        public static void Launch()
        {
            if (IsHelpDocument())
            {
                Help.ShowHelp(null, Document);
            }
        }

        /// <summary>
        /// Opens the help document's page about the package cache (variable PackageCacheHtmlHelpPageGuid).
        /// </summary>
        public static void LaunchPackageCacheHelpPageChild()
        {
            if (IsHelpDocument())
            {
                Help.ShowHelp(null, Document, HelpNavigator.Topic, WixInstallBA.SetupModel.SafeStringVariable("PackageCacheHtmlHelpPageGuid") + ".htm");
            }
        }
    }
}
