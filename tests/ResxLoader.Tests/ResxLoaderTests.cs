/*
 * Builds throwaway resx trees and checks several parts of the loader. The reader should collect
 * only localized files, and file names should be split into set name and language. Main is run
 * with console output, SQL-file output and no arguments. Failures and empty folders should be
 * logged. RunMain swaps Console.Out for a StringWriter so Main's printed text can be checked.
 * Reading the log assumes a Logs folder under the current directory, named by month, day and
 * two-digit year.
 */
using System;
using System.IO;
using System.Linq;
using System.Resources;
using Xunit;

// Main and the writers use the process-wide console, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Installer.InstallTools.Internationalization.Tests
{
    public class ResxLoaderTests
    {
        /// <summary>
        /// Makes a temporary tree: Strings.fr-FR.resx (two entries, one with a quote and a comment),
        /// a neutral Strings.resx and sub/Other.de.resx.
        /// </summary>
        public static string MakeResourceTree()
        {
            // A fresh GUID folder per call keeps trees from separate tests apart; nothing deletes
            // them afterwards.
            var root = Path.Combine(Path.GetTempPath(), "ResxLoaderTests", Guid.NewGuid().ToString("N"));
            // CreateDirectory also makes the root and every missing parent.
            Directory.CreateDirectory(Path.Combine(root, "sub"));
            // Only this file has a comment and an apostrophe, which the output tests look for.
            WriteResx(Path.Combine(root, "Strings.fr-FR.resx"),
                      new ResXDataNode("Hello", "Bonjour l'ami") { Comment = "greeting" },
                      new ResXDataNode("Bye", "Au revoir"));
            WriteResx(Path.Combine(root, "Strings.resx"), new ResXDataNode("Hello", "Hello"));
            WriteResx(Path.Combine(root, "sub", "Other.de.resx"), new ResXDataNode("Hello", "Hallo"));
            return root;
        }

        private static void WriteResx(string path, params ResXDataNode[] nodes)
        {
            // The resx file is written out when the writer is disposed at the end of the using
            // block.
            using (var writer = new ResXResourceWriter(path))
            {
                foreach (var node in nodes)
                {
                    writer.AddResource(node);
                }
            }
        }

        /// <summary>
        /// The finally block restores the real console even if Main throws, and reads the captured
        /// text only after Main has finished writing.
        /// </summary>
        private static int RunMain(out string output, params string[] args)
        {
            var console = Console.Out;
            var writer = new StringWriter();
            Console.SetOut(writer);
            try
            {
                return Program.Main(args);
            }
            finally
            {
                Console.SetOut(console);
                output = writer.ToString();
            }
        }

        private static string ReadTodaysLog()
        {
            // DateTime.Today picks the current day's file, and the path is relative to the working
            // directory.
            return File.ReadAllText(Path.Combine("Logs", string.Format("Log_{0:MM_dd_yy}.txt", DateTime.Today)));
        }

        [Fact]
        public void ReaderCollectsLocalizedFilesOfTheTreeAndSkipsNeutralOnes()
        {
            // The expected order is the fr-FR entries as written (Hello, then Bye), then
            // sub/Other.de. An empty comment leaves a trailing space after the join.
            var data = new ResxFileReader().GetResxDataFromDirectory(MakeResourceTree());

            Assert.Equal(new[] { "fr-FR Strings Hello Bonjour l'ami greeting", "fr-FR Strings Bye Au revoir ", "de Other Hello Hallo " },
                         data.Select(d => string.Join(" ", d.LanguageSpecifier, d.ResourceSetName, d.ResourceKeyName, d.LocalizedValue, d.ResourceKeyComment)));
        }

        [Fact]
        public void ParseFileNameRules()
        {
            var reader = new ResxFileReader();
            string setName;
            string language;

            // The language is the last dot-separated segment before .resx, and any earlier dots
            // stay in the set name.
            Assert.True(reader.ParseFileName("A.B.de.resx", out setName, out language));
            Assert.Equal("A.B", setName);
            Assert.Equal("de", language);

            // A name without a language segment returns false and sets both outputs to null.
            Assert.False(reader.ParseFileName("Strings.resx", out setName, out language));
            Assert.Null(setName);
            Assert.Null(language);

            Assert.Throws<ArgumentNullException>(() => reader.ParseFileName(null, out setName, out language));
        }

        [Fact]
        public void ConsoleOutputPrintsHeaderEachEntryAndFooter()
        {
            string output;
            // With only -console, the database and SQL-file writers get null settings and stay
            // unused.
            Assert.Equal(0, RunMain(out output, MakeResourceTree(), "-console"));

            var lines = output.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            // Three entries give six non-empty lines; the de entry, read last, lands at index 4,
            // just before the footer.
            Assert.Equal(6, lines.Length);
            Assert.Equal("Resources Strings", lines[0]);
            Assert.StartsWith("ResxFileName: '", lines[2]);
            Assert.Contains("LanguageSpecifier: 'de', ResourceSetName: 'Other'", lines[4]);
            Assert.Equal("==End of Resources==", lines[5]);
        }

        [Fact]
        public void SqlFileOutputWritesOneExecLinePerEntry()
        {
            var tree = MakeResourceTree();
            // The test never creates the out folder, so the run only succeeds if the writer can
            // produce the file there itself.
            var sqlFile = Path.Combine(tree, "out", "load.sql");
            string output;
            Assert.Equal(0, RunMain(out output, tree, "-sqlfile", sqlFile));

            var lines = File.ReadAllLines(sqlFile);
            Assert.Equal(3, lines.Length);
            Assert.All(lines, line => Assert.StartsWith("EXEC [Internationalization].[WriteLocalizedString] ", line));
            // In the first line, the key and comment are plain literals, while the value is
            // N-prefixed with its quote doubled.
            Assert.EndsWith("'Hello', 'greeting', N'Bonjour l''ami'", lines[0]);

            // An empty file name makes Open throw before any file is touched.
            Assert.Throws<ApplicationException>(() => new FileResxWriter(new DbLoaderResxDataFormatter(), string.Empty).Open());
        }

        [Fact]
        public void MainWithoutFolderReturnsOne()
        {
            string output;
            // No arguments fail the folder check, so Main prints the usage and returns 1.
            Assert.Equal(1, RunMain(out output));
            Assert.StartsWith("Usage: ResxLoader <resource folder>", output);
        }

        [Fact]
        public void FailuresAndEmptyFoldersAreLogged()
        {
            // After the delete, sub holds no resx files, and the missing folder below it does not
            // exist.
            var neutralOnly = Path.Combine(MakeResourceTree(), "sub");
            File.Delete(Path.Combine(neutralOnly, "Other.de.resx"));
            var missing = Path.Combine(neutralOnly, "missing");
            string output;

            // An empty folder still counts as success, but it is logged. A missing folder returns
            // 1.
            Assert.Equal(0, RunMain(out output, neutralOnly, "-console"));
            Assert.Equal(1, RunMain(out output, missing, "-console"));

            // The day's log collects entries from every run, so the checks use Contains rather
            // than equality.
            var log = ReadTodaysLog();
            Assert.Contains(string.Format("found no resources in directory '{0}'", neutralOnly), log);
            Assert.Contains(string.Format("Error collecting resx data from directory '{0}'", missing), log);
        }
    }
}
