/*
 * Contract for turning one resource entry into one line of text.
 */
namespace Installer.InstallTools.Internationalization
{
    public interface IResxDataFormatter
    {
        string FormatResxData(ResxData resxData);
    }
}
