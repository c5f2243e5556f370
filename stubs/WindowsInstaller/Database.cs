// Stands in for the Windows Installer (msi.dll behind WiX DTF) on machines that lack it;
// used by non-Windows builds only. Reads a package's tables through msitools' msiinfo.
namespace Microsoft.Deployment.WindowsInstaller
{
    using System;
    using System.Collections;
    using System.Diagnostics;
    using System.IO;
    using System.Text.RegularExpressions;

    /// <summary>
    /// How a database is opened; the stand-in only reads.
    /// </summary>
    public enum DatabaseOpenMode
    {
        /// <summary>
        /// Open the database read-only.
        /// </summary>
        ReadOnly = 0,
    }

    /// <summary>
    /// An installer database (.msi) read through <c>msiinfo</c>.
    /// </summary>
    public class Database : IDisposable
    {
        /// <summary>
        /// The one query form the stand-in answers.
        /// </summary>
        private static readonly Regex SelectAll = new Regex(@"^\s*SELECT\s+\*\s+FROM\s+`?(\w+)`?\s*$", RegexOptions.IgnoreCase);

        /// <summary>
        /// Path to the package.
        /// </summary>
        private readonly string _filePath;

        /// <summary>
        /// Initializes a new instance of the <see cref="Database"/> class.
        /// </summary>
        /// <param name="filePath">Path to the package.</param>
        /// <param name="mode">Open mode.</param>
        /// <exception cref="FileNotFoundException">The file does not exist.</exception>
        /// <exception cref="Exception">The file is not an installer database.</exception>
        public Database(string filePath, DatabaseOpenMode mode)
        {
            if (!File.Exists(filePath))
            {
                throw new FileNotFoundException("The installer database could not be opened: file not found.", filePath);
            }

            _filePath = filePath;
            RunMsiinfo("tables", filePath);
        }

        /// <summary>
        /// Gets a value indicating whether the database has been closed.
        /// </summary>
        public bool IsClosed { get; private set; }

        /// <summary>
        /// Runs <c>SELECT * FROM Table</c> and returns all fields of all rows as one flat list.
        /// </summary>
        /// <param name="sql">The query.</param>
        /// <returns>Field values, row after row: integers for integer columns, strings otherwise, null when empty.</returns>
        public IList ExecuteQuery(string sql)
        {
            Match match = SelectAll.Match(sql);
            if (!match.Success)
            {
                throw new NotSupportedException("The Windows Installer stand-in answers only 'SELECT * FROM Table': " + sql);
            }

            string[] lines = RunMsiinfo("export", _filePath, match.Groups[1].Value).Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            string[] types = lines[1].Split('\t');
            var fields = new ArrayList();
            for (int row = 3; row < lines.Length; row++)
            {
                if (lines[row].Length == 0)
                {
                    continue;
                }

                string[] values = lines[row].Split('\t');
                for (int column = 0; column < types.Length; column++)
                {
                    string value = column < values.Length ? values[column] : string.Empty;
                    bool isInteger = char.ToLowerInvariant(types[column][0]) == 'i';
                    fields.Add(value.Length == 0 ? null : isInteger ? (object)int.Parse(value) : value);
                }
            }

            return fields;
        }

        /// <summary>
        /// Closes the database.
        /// </summary>
        public void Dispose()
        {
            IsClosed = true;
        }

        /// <summary>
        /// Runs <c>msiinfo</c> with the given arguments.
        /// </summary>
        /// <param name="arguments">Subcommand and its arguments.</param>
        /// <returns>What msiinfo wrote to its standard output.</returns>
        /// <exception cref="Exception">msiinfo failed, e.g. the file is no installer database.</exception>
        private static string RunMsiinfo(params string[] arguments)
        {
            var info = new ProcessStartInfo("msiinfo", "\"" + string.Join("\" \"", arguments) + "\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            using (Process process = Process.Start(info))
            {
                var error = process.StandardError.ReadToEndAsync();
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                if (process.ExitCode != 0)
                {
                    throw new Exception("The installer database could not be read (msiinfo " + arguments[0] + " exited " + process.ExitCode + "): " + error.Result.Trim());
                }

                return output;
            }
        }
    }
}
