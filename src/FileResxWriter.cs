/*
 * Writes each resource entry as one formatted line in a text file. Open checks the file name,
 * creates the file's directory if needed, and creates or overwrites the file. It keeps the writer
 * in a field that the write methods use and Close flushes and closes. Writes made before Open, or
 * with no formatter, are silently dropped.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Installer.InstallTools.Internationalization
{
    public class FileResxWriter : IResxWriter
    {
        private readonly IResxDataFormatter m_Formatter;
        private StreamWriter m_streamWriter;

        public string OutputFileName { get; set; }

        /// <summary>
        /// Leaves the file name empty, so OutputFileName must be set before Open.
        /// </summary>
        public FileResxWriter(IResxDataFormatter formatter) : this(formatter, string.Empty)
        {
        }

        public FileResxWriter(IResxDataFormatter formatter, string outputFileName)
        {
            m_Formatter = formatter;
            OutputFileName = outputFileName;
        }

        #region IResxWriter Implementation

        public void Open()
        {
            try
            {
                CheckParameters();

                //ensure that the output directory exists
                var fileInfo = new FileInfo(OutputFileName);
                // Creates the whole directory chain and does nothing if it already exists.
                // File.CreateText below would fail on a missing folder.
                fileInfo.Directory.Create();

                // Replaces any existing file of that name rather than appending to it.
                m_streamWriter = File.CreateText(OutputFileName);
            }
            catch (Exception e)
            {
                throw new ApplicationException(string.Format("Error opening file '{0}'", OutputFileName), e);
            }
        }

        public void WriteResxData(ResxData resxData)
        {
            if (m_Formatter != null
                && m_streamWriter != null)
            {
                try
                {
                    m_streamWriter.WriteLine(m_Formatter.FormatResxData(resxData));
                }
                catch (Exception e)
                {
                    throw new ApplicationException(string.Format("Error writing resx data to file '{0}'", OutputFileName), e);
                }
            }
        }

        public void WriteResxDataBulk(IEnumerable<ResxData> resxData)
        {
            foreach (var data in resxData)
            {
                WriteResxData(data);
            }
        }

        public void Close()
        {
            if (m_streamWriter != null)
            {
                m_streamWriter.Close();
            }
        }

        #endregion

        private void CheckParameters()
        {
            if (string.IsNullOrEmpty(OutputFileName))
            {
                throw new ApplicationException("Output file name must be supplied");
            }
        }
    }
}
