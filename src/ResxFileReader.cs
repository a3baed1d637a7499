/*
 * Collects resource entries from .resx files in a directory tree. It reads the files directly in a
 * directory before visiting subdirectories, and only reads files whose names carry both a set name
 * and a language part. Each data node becomes a ResxData record appended to one list kept in a
 * field. That list is never cleared, so a second call on the same instance returns the same list
 * with new entries after the old ones.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.IO;
using System.Resources;
using System.Text.RegularExpressions;

namespace Installer.InstallTools.Internationalization
{
    public class ResxFileReader : IResxFileReader
    {
        /// <summary>
        /// The greedy first group keeps every dot except the last two, so App.Errors.fr-FR.resx
        /// gives set App.Errors and language fr-FR. Strings.resx has no language part and does not
        /// match. IgnoreCase also accepts a .RESX extension.
        /// </summary>
        private static readonly Regex ResxFileNameRegex = new Regex(@"(.+)\.([\w-]+)\.resx$", RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
        private const string c_ResxFileType = "*.resx";

        private readonly List<ResxData> m_DataNodes;

        public ResxFileReader()
        {
            m_DataNodes = new List<ResxData>();
        }

        public IList<ResxData> GetResxDataFromDirectory(string path)
        {
            CollectAllResxDataNodesInDirectory(path);
            return m_DataNodes;
        }

        /// <summary>
        /// Throws on a null name, but returns false with both outputs null for any name the pattern
        /// rejects.
        /// </summary>
        public bool ParseFileName(string resxFileName, out string resourceSetName, out string languageSpecifier)
        {
            var parsedOk = false;
            resourceSetName = null;
            languageSpecifier = null;

            if (resxFileName == null)
            {
                throw new ArgumentNullException("resxFileName");
            }

            var match = ResxFileNameRegex.Match(resxFileName);
            if (match.Success)
            {
                parsedOk = true;
                resourceSetName = match.Groups[1].Value; //SetName
                languageSpecifier = match.Groups[2].Value; //LanguageSpecifier
            }

            return parsedOk;
        }

        private void CollectAllResxDataNodesInDirectory(string parentDirectory)
        {
            try
            {
                //recursively process .resx files
                var resxFiles = Directory.GetFiles(parentDirectory, c_ResxFileType);
                foreach (var resx in resxFiles)
                {
                    ParseResxFile(resx);
                }

                // GetFiles above and GetDirectories here only look one level down, so the
                // recursion is what reaches nested folders. Each level wraps errors again, so a
                // failure deep in the tree arrives nested once per level.
                var subDirectories = Directory.GetDirectories(parentDirectory);
                foreach (var subDirectory in subDirectories)
                {
                    CollectAllResxDataNodesInDirectory(subDirectory);
                }
            }
            catch (Exception e)
            {
                throw new ApplicationException(string.Format("Error collecting resx data from directory '{0}'.", parentDirectory), e);
            }
        }

        private void ParseResxFile(string resxFileName)
        {
            const ITypeResolutionService typeResolver = null;

            var fileInfo = new FileInfo(resxFileName);
            var justTheFileName = fileInfo.Name;

            string resourceSetName;
            string languageSpecifier;
            if (!ParseFileName(justTheFileName, out resourceSetName, out languageSpecifier))
            {
                // Files without a language part, such as Strings.resx, contribute nothing.
                return;
            }

            using (var resxResourceReader = new ResXResourceReader(resxFileName))
            {
                // Makes the enumerator yield ResXDataNode values, so each node's name and comment
                // are available and not only its resolved value.
                resxResourceReader.UseResXDataNodes = true;
                foreach (var entry in resxResourceReader)
                {
                    // NOTE: entry is of type DictionaryEntry, hence this cast from the key/value type pairs
                    var dataNode = (ResXDataNode)((DictionaryEntry)entry).Value;

                    // Convert.ToString turns a null value into an empty string. The description is
                    // the bare file name plus today's short date, and it is the same for every
                    // entry of one file.
                    var data = new ResxData
                    {
                        ResxFileName = resxFileName,
                        ResourceSetName = resourceSetName,
                        LanguageSpecifier = languageSpecifier,
                        ResourceKeyName = dataNode.Name,
                        LocalizedValue = Convert.ToString(dataNode.GetValue(typeResolver)),
                        ResourceKeyComment = dataNode.Comment,
                        ResourceSetDescription = string.Format("Imported resources from {0} on {1:d}", justTheFileName, DateTime.Today)
                    };

                    m_DataNodes.Add(data);
                }
            }
        }
    }
}
