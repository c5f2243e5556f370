// Stands in for Bentley's BuddiClient, the maker's client that looks up the address of one of its services by key.
// The real service cannot be had: this stand-in reads the addresses from BuddiUrls.txt beside the DLL (one key=url per line).
namespace Bentley.InstllFramework.Common
{
    using System;
    using System.IO;
    using System.Linq;

    /// <summary>
    /// Looks up service addresses by key.
    /// </summary>
    public class BuddiClient
    {
        /// <summary>
        /// The file of addresses, beside this assembly.
        /// </summary>
        private static readonly string UrlsFile = Path.Combine(Path.GetDirectoryName(typeof(BuddiClient).Assembly.Location), "BuddiUrls.txt");

        /// <summary>
        /// Initializes a new instance of the <see cref="BuddiClient"/> class.
        /// </summary>
        /// <param name="region">The service region; the stand-in has one set of addresses.</param>
        public BuddiClient(int region)
        {
        }

        /// <summary>
        /// Gets the address of a service.
        /// </summary>
        /// <param name="key">The service's key, such as DownloadLumenRT.</param>
        /// <returns>The address; empty when the key is not known.</returns>
        public string GetUrl(string key)
        {
            if (!File.Exists(UrlsFile))
            {
                return string.Empty;
            }

            string prefix = key + "=";
            string line = File.ReadLines(UrlsFile).FirstOrDefault(l => l.StartsWith(prefix, StringComparison.OrdinalIgnoreCase));
            return line == null ? string.Empty : line.Substring(prefix.Length).Trim();
        }
    }
}
