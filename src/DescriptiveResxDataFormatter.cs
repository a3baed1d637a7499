/*
 * Renders every field of a resource entry, including the source file name, as one readable line of
 * labelled, quoted values, such as ResxFileName: 'a.fr.resx', LanguageSpecifier: 'fr'.
 */
namespace Installer.InstallTools.Internationalization
{
    public class DescriptiveResxDataFormatter : IResxDataFormatter
    {
        #region IResxDataFormatter Implementation

        public string FormatResxData(ResxData resxData)
        {
            return string.Format("ResxFileName: '{0}', LanguageSpecifier: '{1}', ResourceSetName: '{2}', " +
                                 "ResourceSetDescription: '{3}', ResourceKeyName: '{4}', ResourceKeyComment: '{5}', LocalizedValue: '{6}'",
                                 resxData.ResxFileName, resxData.LanguageSpecifier, resxData.ResourceSetName, resxData.ResourceSetDescription,
                                 resxData.ResourceKeyName, resxData.ResourceKeyComment, resxData.LocalizedValue);
        }

        #endregion
    }
}
