/*
 * Output target contract: call Open first, then single or bulk writes, then Close.
 */
using System.Collections.Generic;

namespace Installer.InstallTools.Internationalization
{
    public interface IResxWriter
    {
        void Open();
        void WriteResxData(ResxData resxData);
        void WriteResxDataBulk(IEnumerable<ResxData> resxData);
        void Close();
    }
}
