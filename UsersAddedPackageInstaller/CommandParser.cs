namespace UsersAddedPackageInstaller
{
    using System;
    using System.IO;

    /// <summary>
    /// Given argument, this parses the /xxx=yyy to xxx and yyy
    /// </summary>
    public class CommandParser
    {
        /// <summary>
        /// Gets the name of the token from the provided argument.
        /// </summary>
        /// <param name="argument">Current argument.</param>
        /// <returns>token name if starts with / or - else empty</returns>
        private static string GetTokenName(string argument)
        {
            // Only arguments starting with "/" or "-" are switches; any other argument gives an
            // empty name, matches no case below and is left as a positional value.
            if (argument.StartsWith("/") || argument.StartsWith("-"))
            {
                int index = argument.IndexOf("=");
                if (-1 == index)
                {
                    return argument.Substring(1).ToLower();
                }

                // The name is the text between the prefix and the first '=', lowercased so
                // switches match in any case. Example: "/Cfg=a.xml" has '=' at index 4, so
                // Substring(1, 3) gives "cfg".
                return argument.Substring(1, index - 1).ToLower();
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Gets the value of the token.
        /// </summary>
        /// <param name="argument">Current argument.</param>
        /// <returns>value of the substring after '='</returns>
        private static string GetTokenValue(string argument)
        {
            int index = argument.IndexOf("=");
            if (-1 == index)
            {
                return string.Empty;
            }

            // Everything after the first '=' is kept, so "/log=a=b" gives "a=b".
            return argument.Substring(index + 1);
        }

        /// <summary>
        /// Program starts here
        /// </summary>
        /// <param name="args">user provided arguments</param>
        private static void Main(string[] args)
        {
            if (args.Length < 1)
            {
                Environment.Exit(-1);
                return;
            }

            // Positional order is config, log, dir. A matching switch found in the loop below
            // overrides the positional value, and the last such switch wins.
            string configFile = args[0];
            string logfile = args.Length > 1 ? args[1] : string.Empty;
            string currentdir = args.Length > 2 ? args[2] : string.Empty;
            foreach (string argument in args)
            {
                switch (GetTokenName(argument))
                {
                    case "cfg":
                        configFile = GetTokenValue(argument);
                        break;
                    case "log":
                        logfile = GetTokenValue(argument);
                        break;
                    case "dir":
                        currentdir = GetTokenValue(argument);
                        break;
                    // Uninstall and repair end with success without installing anything.
                    case "uninstall":
                        Environment.Exit(0);
                        return;
                    case "repair":
                        Environment.Exit(0);
                        return;
                }
            }

            if (!File.Exists(configFile) || string.IsNullOrEmpty(configFile))
            {
                Environment.Exit(-1);
                return;
            }

            // GetDirectoryName of a bare file name is empty, which fails Directory.Exists, so the
            // log path must include a folder that already exists.
            if (string.IsNullOrEmpty(logfile) || !Directory.Exists(Path.GetDirectoryName(logfile)))
            {
                Environment.Exit(-1);
                return;
            }

            try
            {
                PackageController worker = new PackageController(configFile, logfile, currentdir);
                worker.InstallPackages();
            }
            catch
            {
                // don't do anything with it than exiting silently, with the failure's exit code
                Environment.Exit(-1);
            }
        }
    }
}
