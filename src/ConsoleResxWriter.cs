/*
 * Prints resource entries to standard output. Open writes a fixed header and Close writes a
 * footer, and the injected formatter turns each entry in between into one line. The bulk write
 * repeats the single-item write.
 */
using System;
using System.Collections.Generic;

namespace Installer.InstallTools.Internationalization
{
    public class ConsoleResxWriter : IResxWriter
    {
        private readonly IResxDataFormatter m_Formatter;

        public ConsoleResxWriter(IResxDataFormatter formatter)
        {
            m_Formatter = formatter;
        }

        #region IResxWriter Implementation

        public void Open()
        {
            Console.WriteLine("Resources Strings");
            Console.WriteLine("====================");
            Console.WriteLine(string.Empty);
        }

        public void WriteResxData(ResxData resxData)
        {
            Console.WriteLine(m_Formatter.FormatResxData(resxData));
        }

        /// <summary>
        /// Entries are formatted and printed one by one as the sequence is enumerated, so output
        /// order follows input order.
        /// </summary>
        public void WriteResxDataBulk(IEnumerable<ResxData> resxData)
        {
            foreach (var data in resxData)
            {
                WriteResxData(data);
            }
        }

        public void Close()
        {
            Console.WriteLine("==End of Resources==");
        }

        #endregion
    }
}
