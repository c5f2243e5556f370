using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using WixInstallBA.LayoutUtil;

namespace WixInstallBA
{
    /// <summary>
    /// The bootstrapper application's layout (Layout.xml): its pages, their sequences and the bundle's features.
    /// </summary>
    public class LayoutSettings
    {
        #region Properties

        /// <summary>
        /// Gets the type names of the pages to load.
        /// </summary>
        public List<string> Pages { get; } = new List<string>();

        /// <summary>
        /// Gets the page names shown for each action.
        /// </summary>
        public Dictionary<string, List<string>> UISequences { get; } = new Dictionary<string, List<string>>();

        /// <summary>
        /// Gets the page sequences that configure a companion product.
        /// </summary>
        public List<SecondarySequence> SecondarySequences { get; } = new List<SecondarySequence>();

        /// <summary>
        /// Gets the bundle's features.
        /// </summary>
        public List<FeatureNode> Features { get; } = new List<FeatureNode>();

        /// <summary>
        /// Gets whether the bundle runs from a layout.
        /// </summary>
        public bool CurrentImageIsLayout { get; private set; }

        #endregion

        #region Methods

        /// <summary>
        /// Reads a layout file.
        /// </summary>
        /// <param name="path">The layout file.</param>
        /// <returns>The layout; empty when the file does not exist.</returns>
        internal static LayoutSettings Load(string path)
        {
            var settings = new LayoutSettings();
            if (!File.Exists(path))
            {
                return settings;
            }

            XElement root = XDocument.Load(path).Root;
            settings.CurrentImageIsLayout = StrValueInterpreter.YesNoToBool((string)root.Attribute("CurrentImageIsLayout"));
            settings.Pages.AddRange(root.Elements("Page").Select(page => (string)page.Attribute("Type")));
            foreach (XElement sequence in root.Elements("UISequence"))
            {
                settings.UISequences[(string)sequence.Attribute("Action")] = PageNames(sequence);
            }

            settings.SecondarySequences.AddRange(root.Elements("SecondarySequence")
                .Select(sequence => new SecondarySequence((string)sequence.Attribute("Action"), PageNames(sequence))));
            settings.Features.AddRange(root.Elements("Feature").Select(feature => new FeatureNode
            {
                Id = (string)feature.Attribute("Id"),
                Package = (string)feature.Attribute("Package") ?? string.Empty,
                Title = (string)feature.Attribute("Title") ?? string.Empty,
                Description = (string)feature.Attribute("Description") ?? string.Empty,
                Parent = (string)feature.Attribute("Parent") ?? string.Empty,
                IsCompanionProduct = (string)feature.Attribute("IsCompanionProduct") ?? "no",
                IsCompanionFeature = (string)feature.Attribute("IsCompanionFeature") ?? "no",
                IsDataset = (string)feature.Attribute("IsDataset") ?? "no",
                SecondarySequence = (string)feature.Attribute("SecondarySequence") ?? string.Empty,
            }));
            return settings;
        }

        private static List<string> PageNames(XElement sequence)
        {
            return ((string)sequence.Attribute("Pages") ?? string.Empty)
                .Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).ToList();
        }

        #endregion
    }

    /// <summary>
    /// A sequence of pages that configures a companion product.
    /// </summary>
    public class SecondarySequence
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SecondarySequence"/> class.
        /// </summary>
        /// <param name="action">The sequence's name.</param>
        /// <param name="pages">The names of its pages.</param>
        public SecondarySequence(string action, List<string> pages)
        {
            Action = action;
            Pages = pages;
        }

        /// <summary>
        /// Gets the sequence's name.
        /// </summary>
        public string Action { get; }

        /// <summary>
        /// Gets the names of its pages.
        /// </summary>
        public List<string> Pages { get; }
    }

    /// <summary>
    /// A feature of the layout, its attributes read as strings.
    /// </summary>
    public class FeatureNode
    {
        /// <summary>
        /// Gets or sets the feature's id (for a companion product, its package's id).
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Gets or sets the id of the package that holds the feature.
        /// </summary>
        public string Package { get; set; }

        /// <summary>
        /// Gets or sets the title shown.
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Gets or sets the description shown.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the parent feature's id; empty at the root.
        /// </summary>
        public string Parent { get; set; }

        /// <summary>
        /// Gets or sets "yes" when the feature is a companion product.
        /// </summary>
        public string IsCompanionProduct { get; set; }

        /// <summary>
        /// Gets or sets "yes" when the feature is a companion feature.
        /// </summary>
        public string IsCompanionFeature { get; set; }

        /// <summary>
        /// Gets or sets "yes" when the feature is a dataset.
        /// </summary>
        public string IsDataset { get; set; }

        /// <summary>
        /// Gets or sets the name of the secondary sequence that configures the feature.
        /// </summary>
        public string SecondarySequence { get; set; }
    }
}

namespace WixInstallBA.LayoutUtil
{
    /// <summary>
    /// Reads the values of the layout's attributes.
    /// </summary>
    public static class StrValueInterpreter
    {
        /// <summary>
        /// Reads a yes/no value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>True for "yes", "true" or "1", in any case.</returns>
        public static bool YesNoToBool(string value)
        {
            value = (value ?? string.Empty).Trim();
            return value.Equals("yes", StringComparison.OrdinalIgnoreCase)
                || value.Equals("true", StringComparison.OrdinalIgnoreCase)
                || value == "1";
        }
    }
}
