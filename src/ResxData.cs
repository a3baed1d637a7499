/*
 * Plain holder for one resource entry: source file, set name and description, language, key,
 * comment and localized value.
 */
namespace Installer.InstallTools.Internationalization
{
    public class ResxData
    {
        public string ResxFileName { get; set; }

        public string ResourceSetName { get; set; }

        public string ResourceSetDescription { get; set; }

        public string LanguageSpecifier { get; set; }

        public string ResourceKeyName { get; set; }

        public string LocalizedValue { get; set; }

        public string ResourceKeyComment { get; set; }
    }
}
