/*
 * Stores resource entries in a SQL Server database under the Internationalization schema. Open
 * checks the connection string and database name, opens a connection and switches to that
 * database. Both write methods use that shared connection, so Open must come before any write and
 * Close ends it. A single entry goes through the WriteLocalizedString stored procedure with typed
 * parameters. The bulk path builds one T-SQL batch that stages every entry in a table variable and
 * merges it into the resource set, resource key and localized string tables. Each failure is
 * rethrown as an ApplicationException that wraps the original.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using System.Diagnostics.CodeAnalysis;

namespace Installer.InstallTools.Internationalization
{
    public class DatabaseResxWriter : IResxWriter
    {
        /// <summary>
        /// Stays null until Open creates it, which Close relies on.
        /// </summary>
        private SqlConnection m_Connection;

        public string ConnectionString { get; set; }
        public string Database { get; set; }

        /// <summary>
        /// Empty settings are allowed here, but they must be assigned through the properties before
        /// Open, or CheckParameters rejects them.
        /// </summary>
        public DatabaseResxWriter() : this(string.Empty, string.Empty)
        {
        }

        public DatabaseResxWriter(string connectionString, string database)
        {
            ConnectionString = connectionString;
            Database = database;
        }

        #region IResxWriter Implementation

        public void Open()
        {
            try
            {
                // This runs inside the try, so a missing setting reaches the caller as an
                // ApplicationException wrapping the one from CheckParameters.
                CheckParameters();

                m_Connection = new SqlConnection(ConnectionString);
                m_Connection.Open();
                // The procedure and tables are then resolved in Database, even if the connection
                // string names another database or none.
                m_Connection.ChangeDatabase(Database);
            }
            catch (Exception e)
            {
                throw new ApplicationException("Error opening connection to database", e);
            }
        }

        public void WriteResxData(ResxData resxData)
        {
            try
            {
                // Each call makes one stored procedure round trip, passing six fields as
                // parameters named after them; the file name is not sent.
                using (var insertCommand = new SqlCommand("Internationalization.WriteLocalizedString", m_Connection)
                {
                    CommandType = CommandType.StoredProcedure,
                    Parameters =
                        {
                            new SqlParameter("@LanguageSpecifier", resxData.LanguageSpecifier),
                            new SqlParameter("@ResourceSetName", resxData.ResourceSetName),
                            new SqlParameter("@ResourceSetDescription", resxData.ResourceSetDescription),
                            new SqlParameter("@ResourceKeyName", resxData.ResourceKeyName),
                            new SqlParameter("@ResourceKeyComment", resxData.ResourceKeyComment),
                            new SqlParameter("@LocalizedValue", resxData.LocalizedValue)
                        },
                })
                {
                    insertCommand.ExecuteNonQuery();
                }
            }
            catch (Exception e)
            {
                throw new ApplicationException("Error writing data item to database", e);
            }
        }

        [SuppressMessage("Microsoft.Security", "CA2100:Review SQL queries for security vulnerabilities", Justification = "Used internally")]
        public void WriteResxDataBulk(IEnumerable<ResxData> resxData)
        {
            try
            {
                var importScript = new StringBuilder();
                importScript.AppendLine(@"DECLARE @ImportTable TABLE (LanguageSpecifier NVARCHAR(50), ResourceSetName NVARCHAR(255),
                             ResourceSetDescription NVARCHAR(255), ResourceKeyName NVARCHAR(255), 
                             ResourceKeyComment NVARCHAR(255), LocalizedValue NVARCHAR(MAX))");

                var rowCounter = 0;
                foreach (var data in resxData)
                {
                    // SQL Server accepts at most 1000 row value lists in one INSERT ... VALUES
                    // statement, so a new INSERT starts every 1000 rows. For example, rows 0 and
                    // 1000 open new statements, while rows 1 to 999 and 1001 onward add a
                    // comma-prefixed tuple to the current one.
                    if (rowCounter % 1000 == 0)
                    {
                        // Each value becomes an N'...' Unicode literal with its single quotes
                        // doubled, so don't becomes N'don''t' and stays one literal.
                        importScript.AppendFormat("INSERT INTO @ImportTable (LanguageSpecifier,ResourceSetName,ResourceSetDescription,ResourceKeyName,ResourceKeyComment,LocalizedValue) VALUES (N'{0}', N'{1}', N'{2}', N'{3}', N'{4}', N'{5}')\r\n",
                                                    data.LanguageSpecifier.Replace("'", "''"), 
                                                    data.ResourceSetName.Replace("'", "''"), 
                                                    data.ResourceSetDescription.Replace("'", "''"), 
                                                    data.ResourceKeyName.Replace("'", "''"), 
                                                    data.ResourceKeyComment.Replace("'", "''"), 
                                                    data.LocalizedValue.Replace("'", "''"));
                    }
                    else
                    {
                        importScript.AppendFormat(",(N'{0}', N'{1}', N'{2}', N'{3}', N'{4}', N'{5}')\r\n",
                                                    data.LanguageSpecifier.Replace("'", "''"),
                                                    data.ResourceSetName.Replace("'", "''"),
                                                    data.ResourceSetDescription.Replace("'", "''"),
                                                    data.ResourceKeyName.Replace("'", "''"),
                                                    data.ResourceKeyComment.Replace("'", "''"),
                                                    data.LocalizedValue.Replace("'", "''"));
                    }
                    rowCounter++;
                }

                // With no entries, no INSERT is appended, so the merges read an empty table and
                // change nothing. The first two merges only insert set and key names not yet
                // present, so existing rows are left untouched. The third merge joins staged rows
                // to those tables by name to get their ids, then updates the value for an existing
                // set, key and language triple or inserts a new row.
                importScript.AppendLine(@"
                        MERGE INTO 
	                        [Internationalization].[ResourceSet] Target
                        USING
	                        (SELECT DISTINCT 
		                        ResourceSetName, 
		                        (SELECT TOP 1 ResourceSetDescription FROM @ImportTable rd2 WHERE ResourceSetName = rd2.ResourceSetName) ResourceSetDescription
	                        FROM @ImportTable
	                        ) Source
                        ON Target.Name = Source.ResourceSetName
                        WHEN NOT MATCHED THEN
	                        INSERT (Name, Description) VALUES (Source.ResourceSetName,ResourceSetDescription);

                        MERGE INTO 
	                        [Internationalization].[ResourceKey] Target
                        USING
	                        (SELECT DISTINCT 
		                        ResourceKeyName,
		                        (SELECT TOP 1 ResourceKeyComment FROM @ImportTable rk2 WHERE ResourceKeyName = rk2.ResourceKeyName) ResourceKeyComment
	                        FROM
		                        @ImportTable
	                        ) Source
                        ON Target.Name = ResourceKeyName
                        WHEN NOT MATCHED THEN
	                        INSERT (Name,Comment) VALUES (Source.ResourceKeyName, Source.ResourceKeyComment);

                        MERGE INTO 
	                        [Internationalization].[LocalizedString] Target
                        USING
	                        (SELECT DISTINCT
		                        f.LanguageSpecifier,
		                        rs.Id ResourceSetId,
		                        rk.Id ResourceKeyId,
		                        f.LocalizedValue
	                        FROM
		                        @ImportTable f
		                        JOIN [Internationalization].[ResourceSet] rs on f.ResourceSetName = rs.Name
		                        JOIN [Internationalization].[ResourceKey] rk on f.ResourceKeyName = rk.Name) Source 
	                        ON Target.ResourceSetId = Source.ResourceSetId
		                        AND Target.ResourceKeyId = Source.ResourceKeyId
		                        AND Target.LanguageSpecifier = Source.LanguageSpecifier
                        WHEN MATCHED THEN
	                        UPDATE SET Target.Value = Source.LocalizedValue
                        WHEN NOT MATCHED THEN
	                        INSERT (LanguageSpecifier, ResourceSetId, ResourceKeyId, Value)
	                        VALUES (Source.LanguageSpecifier, Source.ResourceSetId, Source.ResourceKeyId, LocalizedValue);
                        ");

                // CommandText below replaces the procedure name given here, and CommandType is
                // Text, so the built script runs as one batch.
                using (var insertCommand = new SqlCommand("Internationalization.WriteLocalizedString", m_Connection))
                {
                    insertCommand.CommandType = CommandType.Text;
                    insertCommand.CommandText = importScript.ToString();
                    // Allows 3600 seconds, one hour, for the whole batch instead of the default
                    // timeout.
                    insertCommand.CommandTimeout = 3600;
                    insertCommand.ExecuteNonQuery();
                }
            }
            catch (Exception e)
            {
                throw new ApplicationException("Error writing data item to database", e);
            }
        }

        public void Close()
        {
            // Skips the close when Open never created a connection, so ResxLoader's finally block
            // can call Close after a failed Open.
            if (m_Connection != null)
            {
                m_Connection.Close();
            }
        }

        #endregion

        private void CheckParameters()
        {
            // The connection string is checked first, so when both settings are missing only its
            // message is reported.
            if (string.IsNullOrEmpty(ConnectionString))
            {
                throw new ApplicationException("Connection string must be supplied");
            }

            if (string.IsNullOrEmpty(Database))
            {
                throw new ApplicationException("Database must be supplied");
            }
        }
    }
}
