/*
 * Drives the import: reads every resource entry under a directory once, then hands the same list
 * to each chosen writer in the order console, SQL file, database. LoadResources stores the three
 * flags in fields that the processing step reads, so they only apply to the current call.
 */
using System;
using System.Collections.Generic;
using Installer.InstallerUtil;

namespace Installer.InstallTools.Internationalization
{
    public class ResxLoader
    {
        bool m_OutputToSqlFile;
        bool m_OutputToConsole;
        bool m_OutputToDatabase;

        private readonly IResxFileReader m_FileReader;
        private readonly IResxWriter m_SqlFileResxWriter;
        private readonly IResxWriter m_ConsoleResxWriter;
        private readonly IResxWriter m_DatabaseResxWriter;

        public ResxLoader(IResxFileReader fileReader, IResxWriter databaseResxWriter, IResxWriter sqlFileResxWriter, IResxWriter consoleResxWriter)
        {
            m_FileReader = fileReader;
            m_DatabaseResxWriter = databaseResxWriter;
            m_SqlFileResxWriter = sqlFileResxWriter;
            m_ConsoleResxWriter = consoleResxWriter;
        }

        /// <summary>
        /// Returns false only when reading or writing threw; the error is logged, not rethrown.
        /// Finding no entries is logged as an error but still returns true.
        /// </summary>
        public bool LoadResources(string resourceDirectory, bool outputToDatabase, bool outputToSqlFile, bool outputToConsole)
        {
            var success = false;
            m_OutputToDatabase = outputToDatabase;
            m_OutputToSqlFile = outputToSqlFile;
            m_OutputToConsole = outputToConsole;

            try
            {
                ProcessResxFilesInDirectory(resourceDirectory);
                success = true;
            }
            catch (Exception ex)
            {
                GlobalLog.LogError(ex, "ResxLoader.LoadResources encountered a problem.");
            }

            return success;
        }

        private void ProcessResxFilesInDirectory(string directoryPath)
        {
            //recursively process .resx files
            var resources = m_FileReader.GetResxDataFromDirectory(directoryPath);

            if (resources.Count > 0)
            {
                // A writer that throws stops the writers after it, because its exception leaves
                // this method.
                if (m_OutputToConsole)
                {
                    WriteResxDataToWriter(m_ConsoleResxWriter, resources);
                }

                if (m_OutputToSqlFile)
                {
                    WriteResxDataToWriter(m_SqlFileResxWriter, resources);
                }

                if (m_OutputToDatabase)
                {
                    WriteResxDataToWriter(m_DatabaseResxWriter, resources);
                }
            }
            else
            {
                GlobalLog.LogError("ResxLoader.ProcessResxFilesInDirectory found no resources in directory '{0}' or its subdirectories", directoryPath);
            }
        }

        private void WriteResxDataToWriter(IResxWriter resxWriter, IList<ResxData> resxDataItems)
        {
            try
            {
                // Open runs inside the try, so Close runs even when Open fails. Each writer's
                // Close tolerates never having been opened.
                resxWriter.Open();
                resxWriter.WriteResxDataBulk(resxDataItems);
            }
            finally
            {
                resxWriter.Close();
            }
        }
    }
}
