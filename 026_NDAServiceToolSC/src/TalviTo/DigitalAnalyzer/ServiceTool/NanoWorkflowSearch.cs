/*
 * Defines a file entry for the search workflow and that workflow's configuration section.
 * NanoSearchFileTag reports name, full path, creation time and size from the wrapped FileInfo. It
 * also carries a Lines list, empty at construction, for callers to fill. NanoSearchConfig holds
 * the search settings, which default to no log folder, a fixed search list file, case-insensitive
 * matching, no USB download and all search areas.
 */
using System;
using System.Collections.Generic;
using System.IO;
using TalviTo.IO;

namespace TalviTo.DigitalAnalyzer.ServiceTool
{
    public class NanoSearchFileTag
    {
        FileInfo _fileInfo;

        public List<string> Lines;

        public string Name
        { get { return _fileInfo.Name; } }

        public string Filepath
        { get { return _fileInfo.FullName; } }

        /// <summary>
        /// Date is the file's creation time, not its last write time.
        /// </summary>
        public DateTime Date
        { get { return _fileInfo.CreationTime; } }

        public long Length
        { get { return _fileInfo.Length; } }

        public NanoSearchFileTag(FileInfo fileInfo)
        {
            _fileInfo = fileInfo;
            Lines = new List<string>();
        }

    }

    public class NanoSearchConfig
    {
        string m_HWLogFolder;
        string m_SearchMetaFile;
        bool m_MatchCase;
        bool m_DownloadToUSB;
        SearchAreas m_SearchArea;
        public NanoSearchConfig()
        {
            m_HWLogFolder = string.Empty;
            m_SearchMetaFile = @"C:\TalviTo\nCounter\ServiceTool\Workflows\Search\SearchList.txt";
            m_MatchCase = false;
            m_DownloadToUSB = false;
            m_SearchArea = SearchAreas.All;
        }

        /// <summary>
        /// Of the settings in this class, only this one carries XmlNanoUserHidden.
        /// </summary>
        [XmlNanoUserHidden]
        public string HWLogFolder
        {
            get { return m_HWLogFolder; }
            set { m_HWLogFolder = value; }
        }

        public string SearchMetaFile
        {
            get { return m_SearchMetaFile; }
            set { m_SearchMetaFile = value; }
        }

        public bool MatchCase
        {
            get { return m_MatchCase; }
            set { m_MatchCase = value; }
        }

        public bool DownloadToUSB
        {
            get { return m_DownloadToUSB; }
            set { m_DownloadToUSB = value; }
        }

        public SearchAreas SearchArea
        {
            get { return m_SearchArea; }
            set { m_SearchArea = value; }
        }

    }
}
