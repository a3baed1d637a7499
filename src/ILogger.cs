/*
 * Contract for writing one text entry to a log.
 */
namespace Installer.InstallTools.Internationalization
{
    public interface ILogger
    {
        void Write(string logEntry);
    }
}
