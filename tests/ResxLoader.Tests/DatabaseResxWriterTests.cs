/*
 * Runs the database writer against a StandInServer, which prints each batch's text and each
 * procedure call with its parameters. The tests then check that printed text. The tests cover
 * three cases: a whole-tree load through Main, one entry written through the stored procedure, and
 * how bulk writes split large inputs. They also check that Open fails when a setting is empty.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using SqlServerStandIn;
using Xunit;

namespace Installer.InstallTools.Internationalization.Tests
{
    /// <summary>
    /// Runs the database output against the SQL Server stand-in, which prints what reaches it.
    /// </summary>
    public class DatabaseResxWriterTests
    {
        /// <summary>
        /// The server writes into this through a synchronized wrapper, from its own connection
        /// threads.
        /// </summary>
        private readonly StringWriter m_ServerOutput = new StringWriter();
        private readonly string m_ConnectionString;

        public DatabaseResxWriterTests()
        {
            // xUnit builds a new instance for each test, so every test gets its own server on a
            // free port (0) and its own output.
            var server = new StandInServer(0, m_ServerOutput);
            // Encrypt=false matches the server's prelogin reply, which refuses encryption, so the
            // client stays on plain TCP.
            m_ConnectionString = string.Format("Data Source=127.0.0.1,{0};User ID=sa;Password=any;Encrypt=false", server.Port);
        }

        /// <summary>
        /// Escaping makes characters such as "@" and "(" match literally, and only non-overlapping
        /// occurrences are counted.
        /// </summary>
        private static int Count(string text, string pattern)
        {
            return Regex.Matches(text, Regex.Escape(pattern)).Count;
        }

        [Fact]
        public void BulkLoadReachesServerAsOneMergeScript()
        {
            // The tree gives three localized entries (two fr-FR, one de); the neutral Strings.resx
            // is skipped.
            Assert.Equal(0, Program.Main(new[] { ResxLoaderTests.MakeResourceTree(), "-database", m_ConnectionString, "Resources" }));

            var batches = m_ServerOutput.ToString();
            Assert.StartsWith("use [Resources]", batches);
            // All three entries travel as rows of a single INSERT, and the second and third rows
            // are joined by ",(".
            Assert.Equal(1, Count(batches, "INSERT INTO @ImportTable"));
            Assert.Contains("VALUES (N'fr-FR', N'Strings', N'Imported resources from Strings.fr-FR.resx on ", batches);
            // The apostrophe is doubled inside the N'' literal.
            Assert.Contains(", N'Hello', N'greeting', N'Bonjour l''ami')", batches);
            Assert.Contains(",(N'fr-FR', N'Strings', ", batches);
            Assert.Contains(",(N'de', N'Other', ", batches);
            Assert.Equal(3, Count(batches, "MERGE INTO"));
        }

        [Fact]
        public void SingleEntryCallsTheStoredProcedure()
        {
            // A single WriteResxData goes out as a procedure call rather than a batch.
            var writer = new DatabaseResxWriter(m_ConnectionString, "Resources");
            writer.Open();
            writer.WriteResxData(new ResxData
            {
                LanguageSpecifier = "fr-FR",
                ResourceSetName = "Strings",
                ResourceSetDescription = "Imported",
                ResourceKeyName = "Hello",
                LocalizedValue = "Bonjour l'ami"
            });
            writer.Close();

            // EndsWith ignores anything printed before the call. The unset ResourceKeyComment
            // comes through as NULL, and the trailing empty string stands for the final newline.
            Assert.EndsWith(string.Join(Environment.NewLine,
                                        "Internationalization.WriteLocalizedString",
                                        "@LanguageSpecifier = fr-FR",
                                        "@ResourceSetName = Strings",
                                        "@ResourceSetDescription = Imported",
                                        "@ResourceKeyName = Hello",
                                        "@ResourceKeyComment = NULL",
                                        "@LocalizedValue = Bonjour l'ami",
                                        string.Empty),
                            m_ServerOutput.ToString());
        }

        [Fact]
        public void BulkRulesAndOpenErrors()
        {
            var writer = new DatabaseResxWriter(m_ConnectionString, "Resources");
            writer.Open();
            var entry = new ResxData { LanguageSpecifier = "de", ResourceSetName = "S", ResourceSetDescription = "", ResourceKeyName = "K", ResourceKeyComment = "", LocalizedValue = "V" };
            // The test expects 1001 rows to span two INSERT statements, since SQL Server accepts
            // at most 1000 rows in one VALUES list.
            writer.WriteResxDataBulk(Enumerable.Repeat(entry, 1001));
            writer.Close();
            Assert.Equal(2, Count(m_ServerOutput.ToString(), "INSERT INTO @ImportTable"));

            // Each writer has one empty setting; Close is still called after the failed Open and
            // must not throw.
            foreach (var unset in new[] { new DatabaseResxWriter(string.Empty, "Resources"), new DatabaseResxWriter(m_ConnectionString, string.Empty) })
            {
                Assert.Throws<ApplicationException>(() => unset.Open());
                unset.Close();
            }
        }
    }
}
