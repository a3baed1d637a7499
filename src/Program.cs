/*
 * Parses the command line and runs the loader with one reader and three writers. The first
 * argument must be the resource folder, and the options after it may come in any order or repeat,
 * with later values winning. An unknown option, or an option missing its value, prints the usage
 * text and returns 1. Each output is switched on only by its own option.
 */
using System;

namespace Installer.InstallTools.Internationalization
{
    /// <summary>
    /// Starts the loader from the command line and joins the reader and the three writers.
    /// </summary>
    public static class Program
    {
        private const string c_Usage = "Usage: ResxLoader <resource folder> [-console] [-sqlfile <file>] [-database <connection string> <database>]";

        /// <summary>
        /// Returns 0 when every chosen output was written, else 1.
        /// </summary>
        public static int Main(string[] args)
        {
            // The folder must come first, so an empty argument list or a first argument such as
            // "-console" fails at once.
            var argumentsOk = args.Length > 0 && !args[0].StartsWith("-");
            var outputToConsole = false;
            string sqlFileName = null;
            string connectionString = null;
            string database = null;

            // Options start after the folder, and the loop stops at the first bad argument.
            for (var i = 1; argumentsOk && i < args.Length; i++)
            {
                if (args[i] == "-console")
                {
                    outputToConsole = true;
                }
                else if (args[i] == "-sqlfile" && i + 1 < args.Length)
                {
                    // The pre-increment uses up the value so it is not read as an option; a
                    // trailing "-sqlfile" with no value falls to the else branch.
                    sqlFileName = args[++i];
                }
                else if (args[i] == "-database" && i + 2 < args.Length)
                {
                    // For example, {"res", "-database", "cs", "Resources"} matches at i=1, reads
                    // i=2 and i=3, then ends at i=4.
                    connectionString = args[++i];
                    database = args[++i];
                }
                else
                {
                    argumentsOk = false;
                }
            }

            if (!argumentsOk)
            {
                Console.WriteLine(c_Usage);
                return 1;
            }

            // Every writer is built even when its option is absent, taking null for the unset file
            // name or connection.
            var loader = new ResxLoader(new ResxFileReader(),
                                        new DatabaseResxWriter(connectionString, database),
                                        new FileResxWriter(new DbLoaderResxDataFormatter(), sqlFileName),
                                        new ConsoleResxWriter(new DescriptiveResxDataFormatter()));

            // The flags follow from which values were set, so a writer given null is never asked
            // to write.
            return loader.LoadResources(args[0], connectionString != null, sqlFileName != null, outputToConsole) ? 0 : 1;
        }
    }
}
