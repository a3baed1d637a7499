/*
 * Contract for gathering resource entries found under a directory path.
 */
using System.Collections.Generic;

namespace Installer.InstallTools.Internationalization
{
    public interface IResxFileReader
    {
        IList<ResxData> GetResxDataFromDirectory(string path);
    }
}
