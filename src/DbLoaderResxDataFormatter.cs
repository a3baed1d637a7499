/*
 * Turns a resource entry into a T-SQL EXEC line that calls WriteLocalizedString with six quoted
 * positional arguments, so a file of these lines can be run as a script.
 */
namespace Installer.InstallTools.Internationalization
{
    public class DbLoaderResxDataFormatter : IResxDataFormatter
    {
        public string FormatResxData(ResxData resxData)
        {
            var localizedValue = resxData.LocalizedValue.Replace("'", "''");
            var setDescription = resxData.ResourceSetDescription.Replace("'", "''");
            var keyComment = resxData.ResourceKeyComment.Replace("'", "''");
            // Set and key names may be null, and string.Format renders null as empty, giving ''
            // for those arguments.
            var setName = resxData.ResourceSetName == null ? null : resxData.ResourceSetName.Replace("'", "''");
            var keyName = resxData.ResourceKeyName == null ? null : resxData.ResourceKeyName.Replace("'", "''");

            return string.Format("EXEC [Internationalization].[WriteLocalizedString] '{0}', '{1}', '{2}', '{3}', '{4}', N'{5}'",
                                           resxData.LanguageSpecifier,
                                           setName,
                                           setDescription,
                                           keyName,
                                           keyComment,
                                           localizedValue);
        }
    }
}
