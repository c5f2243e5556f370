using System;
using System.Linq;

namespace WixInstallBA.CLI
{
    /// <summary>
    /// The command line that the bundle was started with.
    /// </summary>
    public static class CommandLine
    {
        /// <summary>
        /// Gets the bundle's command line without its language (BeBundleCulture=) argument.
        /// </summary>
        /// <returns>The arguments, quoted where needed.</returns>
        public static string GetCommandWithoutLanguage()
        {
            var arguments = WixInstallBA.SetupModel.Command.GetCommandLineArgs()
                .Where(argument => !argument.StartsWith("BeBundleCulture=", StringComparison.OrdinalIgnoreCase))
                .Select(argument => argument.Contains(" ") ? Quote(argument) : argument);
            return string.Join(" ", arguments);
        }

        private static string Quote(string argument)
        {
            int equals = argument.IndexOf('=');
            return equals > 0 && !argument.Substring(0, equals).Contains(" ")
                ? argument.Substring(0, equals + 1) + "\"" + argument.Substring(equals + 1) + "\""
                : "\"" + argument + "\"";
        }
    }
}
