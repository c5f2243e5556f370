using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace WixInstallBA.CLI
{
    /// <summary>
    /// Exports the features chosen and the variables set in this run, so that the setup can be repeated from the command line.
    /// </summary>
    public static class CliConfigFile
    {
        private const string FileName = "SetupConfiguration.xml";
        private static readonly Dictionary<string, bool> s_features = new Dictionary<string, bool>();
        private static readonly Dictionary<string, string> s_properties = new Dictionary<string, string>();

        /// <summary>
        /// Gets or sets the folder that the export is written to; the user's documents by default.
        /// </summary>
        public static string ExportPath { get; set; } = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);

        /// <summary>
        /// Collects what to export: whether each feature is chosen, and the variables set in this run.
        /// </summary>
        /// <param name="setupViewModel">The view model of the setup pages.</param>
        public static void PopulateExportDictionary(SetupViewModel setupViewModel)
        {
            s_features.Clear();
            foreach (FeatureViewModel feature in setupViewModel.FlatenedFeatureList.Where(f => !f.IsThisAddedPackage))
            {
                s_features[feature.FeatureNodeFromLayout.Id] = feature.IsChecked;
            }

            s_properties.Clear();
            foreach (KeyValuePair<string, string> variable in WixInstallBA.SetupModel.VariablesSetInThisRun)
            {
                s_properties[variable.Key] = variable.Value;
            }
        }

        /// <summary>
        /// Writes what was collected to the export folder.
        /// </summary>
        /// <returns>The message naming the file written, or the error.</returns>
        public static string ExportFeaturesProperties()
        {
            string path = Path.Combine(ExportPath ?? string.Empty, FileName);
            try
            {
                new XElement("Configuration",
                    new XElement("Features", s_features.Select(f => new XElement("Feature", new XAttribute("Id", f.Key), new XAttribute("Selected", f.Value ? "yes" : "no")))),
                    new XElement("Properties", s_properties.Select(p => new XElement("Property", new XAttribute("Name", p.Key), new XAttribute("Value", p.Value)))))
                    .Save(path);
                return "The configuration was exported to " + path;
            }
            catch (Exception ex)
            {
                return "The configuration could not be exported to " + path + ": " + ex.Message;
            }
        }
    }
}
