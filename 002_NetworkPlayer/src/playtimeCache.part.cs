/*
 * Caches playtimes of stream files per directory, keyed by directory and then by file name. The
 * first lookup in a directory loads that directory's PlaytimeCache.xml, and later lookups reread a
 * file's playtime only when its last-write time differs from the cached one. SaveCaches writes
 * every loaded directory back to its own cache file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ZensaTra.StreamingFile;
using System.Xml;

namespace NetworkPlayer
{
    public class PlaytimeCache
    {
        private const string CACHE_FILE = "PlaytimeCache.xml";
        /// <summary>
        /// Directory path to a map from file name to its cached entry.
        /// </summary>
        private Dictionary<string, Dictionary<string, CacheEntry>> _cachedDirs;

        public PlaytimeCache()
        {
            _cachedDirs = new Dictionary<String, Dictionary<String, CacheEntry>>(5);
        }

        /// <summary>
        /// Returns 0 for a null or missing path, without touching the cache.
        /// </summary>
        public uint GetPlaytime(string filePath)
        {
            if (filePath == null || !File.Exists(filePath))
            {
                return 0;
            }
            string dir = Path.GetDirectoryName(filePath);
            string file = Path.GetFileName(filePath);
            if (_cachedDirs.ContainsKey(dir))
            {
                CacheEntry singleEntry;
                if (_cachedDirs[dir].ContainsKey(file))
                {
                    singleEntry = _cachedDirs[dir][file];
                    // Any change in last-write time, earlier or later, triggers a reread; the
                    // entry is updated in place inside the dictionary.
                    if (File.GetLastWriteTime(filePath) != singleEntry.Modified)
                    {
                        singleEntry.Modified = File.GetLastWriteTime(filePath);
                        singleEntry.Playtime = StreamingFileReader.GetPlaytime(filePath);
                    }
                    return singleEntry.Playtime;
                }
                else
                {
                    singleEntry = new CacheEntry(file);
                    singleEntry.Modified = File.GetLastWriteTime(filePath);
                    singleEntry.Playtime = StreamingFileReader.GetPlaytime(filePath);
                    _cachedDirs[dir].Add(singleEntry.FileName, singleEntry);
                    return singleEntry.Playtime;
                }
            }
            else
            {
                // The directory is added before loading, so the recursive call takes the cached
                // branch and recurses only once.
                _cachedDirs.Add(dir, new Dictionary<String, CacheEntry>(50));
                LoadCacheFile(dir);
                return GetPlaytime(filePath);
            }
        }

        /// <summary>
        /// Writes one cache file per directory seen, containing every entry for it, whether or not
        /// it changed.
        /// </summary>
        public void SaveCaches()
        {
            foreach (KeyValuePair<string, Dictionary<string, CacheEntry>> currentDir in _cachedDirs)
            {
                XmlTextWriter cacheFileWriter = new XmlTextWriter(currentDir.Key + System.IO.Path.DirectorySeparatorChar + CACHE_FILE, System.Text.Encoding.UTF8);
                cacheFileWriter.Formatting = System.Xml.Formatting.Indented;
                cacheFileWriter.WriteStartDocument();
                cacheFileWriter.WriteStartElement("PlaytimeCache");

                foreach (CacheEntry singleEntry in currentDir.Value.Values)
                {
                    cacheFileWriter.WriteStartElement("File");
                    cacheFileWriter.WriteAttributeString("id", singleEntry.FileName);
                    // Written in local time, matching File.GetLastWriteTime, which GetPlaytime
                    // compares against.
                    cacheFileWriter.WriteAttributeString("Modified", System.Xml.XmlConvert.ToString(singleEntry.Modified, XmlDateTimeSerializationMode.Local));
                    cacheFileWriter.WriteAttributeString("Playtime", System.Xml.XmlConvert.ToString(singleEntry.Playtime));
                    cacheFileWriter.WriteEndElement();
                }
                cacheFileWriter.WriteEndElement();
                cacheFileWriter.WriteEndDocument();
                cacheFileWriter.Close();
            }
        }

        /// <summary>
        /// A missing cache file leaves the directory's map empty, so each file is read fresh on
        /// first lookup.
        /// </summary>
        private void LoadCacheFile(string dir)
        {
            string cacheFile = dir + System.IO.Path.DirectorySeparatorChar + CACHE_FILE;
            if (File.Exists(cacheFile))
            {
                System.Xml.XPath.XPathDocument cacheDoc = new System.Xml.XPath.XPathDocument(cacheFile);
                System.Xml.XPath.XPathNavigator nav = cacheDoc.CreateNavigator();
                CacheEntry tmp;
                foreach (System.Xml.XPath.XPathNavigator navItem in nav.Select("/PlaytimeCache/File"))
                {
                    tmp = CacheEntry.FromXmlNav(navItem);
                    // Entries whose attributes fail to parse are skipped rather than ending the
                    // load.
                    if (tmp != null)
                    {
                        _cachedDirs[dir].Add(tmp.FileName, tmp);
                    }
                }
            }
        }

        private class CacheEntry
        {
            internal string FileName { get; set; }
            internal DateTime Modified { get; set; }
            internal uint Playtime { get; set; }

            private CacheEntry() { }

            internal CacheEntry(string fileName)
            {
                    FileName = fileName;
            }

            /// <summary>
            /// Returns null when any attribute is missing or cannot be parsed.
            /// </summary>
            public static CacheEntry FromXmlNav(System.Xml.XPath.XPathNavigator navItem)
            {
                CacheEntry res = null;
                try
                {
                    res = new CacheEntry();
                    res.FileName = navItem.GetAttribute("id", "");
                    res.Modified = XmlConvert.ToDateTime(navItem.GetAttribute("Modified", ""), XmlDateTimeSerializationMode.Local);
                    res.Playtime = XmlConvert.ToUInt32(navItem.GetAttribute("Playtime", ""));
                }
                catch
                {
                    res = null;
                }
                return res;
            }
        }

        public class FilePlaytime
        {
            public string FilePath { get; set; }
            public uint Playtime { get; set; }

            public FilePlaytime() { }
        }
    }

}
