/*
 * Saves time blocks to an XML playlist file and loads them back. Saving writes a Playlist root and
 * lets each block write itself. Loading streams the file, creating a block at each TimeBlock start
 * tag and filling it from the Timing and Entries children. The block joins the result at its end
 * tag. Entries are built by a callback the caller supplies, so their element format is defined
 * outside this class.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using ZensaTra.Scheduler.helper;


namespace ZensaTra.Scheduler
{
    public static class TimeBlockIO
    {
        public const string DATE_FORMAT = "yyyy-MM-dd";
        /// <summary>
        /// A TimeSpan custom format in which the colon must be escaped to appear literally,
        /// producing values such as 08:30.
        /// </summary>
        public const string TIME_FORMAT = "hh\\:mm";

        /// <summary>
        /// saves the time blocks to a file
        /// </summary>
        public static void SaveTimeBlockList(String fileName, IList<TimeBlock> blocks)
        {
            // The writer creates or overwrites the file and is closed only after the root element
            // has been ended.
            XmlTextWriter writer = new XmlTextWriter(fileName, System.Text.Encoding.UTF8);
            writer.Formatting = Formatting.Indented;
            writer.WriteStartDocument();
            writer.WriteStartElement("Playlist");
            writer.WriteAttributeString("Type", "Schedule");

            foreach (TimeBlock tb in blocks)
            {
                tb.WriteXml(writer);
            }


            writer.WriteEndElement();
            writer.WriteEndDocument();
            writer.Flush();
            writer.Close();
        }

        /// <summary>
        /// Called with the reader on an element whose name ends in "Entry"; returning null skips
        /// that element.
        /// </summary>
        public delegate ITimeBlockEntry LoadEntryFromXml(XmlTextReader reader);

        /// <summary>
        /// loads a file with format it was saved before
        /// </summary>
        public static IList<TimeBlock> LoadTimeBlockList(String fileName, LoadEntryFromXml cbLoadEntry)
        {
            List<TimeBlock> blocks = new List<TimeBlock>();
            TimeBlock tb = null;

            XmlTextReader reader = new XmlTextReader(fileName);
            // With no resolver, the reader does not fetch external DTDs or entities referenced by
            // the file.
            reader.XmlResolver = null;

            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    switch (reader.LocalName)
                    {
                        case "TimeBlock":
                            // Timing and Entries fill the most recent TimeBlock, so they must
                            // appear inside one. A missing Name attribute leaves the name null.
                            tb = new TimeBlock(reader.GetAttribute("Name"),
                                XmlConvert.ToInt32(reader.GetAttribute("Priority")),
                                XmlConvert.ToBoolean(reader.GetAttribute("IsRandom")));
                            break;
                        case "Timing":
                            tb.Timing = ReadTiming(reader);
                            break;
                        case "Entries":
                            ReadEntries(reader, tb, cbLoadEntry);
                            break;
                    }
                }
                else if (reader.NodeType == XmlNodeType.EndElement)
                {
                    if (reader.LocalName.Equals("TimeBlock"))
                    {
                        // A block is added only at its end tag, so an empty self-closing TimeBlock
                        // element, which has no end tag, is never added.
                        blocks.Add(tb);
                        tb = null;
                    }
                }
            }

            reader.Close();
            return blocks;
        }

        static Time ReadTiming(XmlTextReader reader)
        {
            // An empty Timing element has no end tag, and reading on would consume the following
            // elements.
            if (reader.IsEmptyElement)
                return null;

            // Returns at the first child element whose name ends with "Time", with the reader
            // inside it; the main loop carries on from there. Returns null if no such child
            // exists.
            while (reader.Read() && !(reader.NodeType == XmlNodeType.EndElement && reader.LocalName.Equals("Timing")))
            {
                if (reader.NodeType == XmlNodeType.Element && reader.LocalName.EndsWith("Time"))
                {
                    return Time.LoadTimeFromXml(reader);
                }
            }
            return null;
        }

        static void ReadEntries(XmlTextReader reader, TimeBlock tb, LoadEntryFromXml cbLoadEntry)
        {
            // Returns at once unless the reader is on a non-empty Entries element, because an
            // empty one has no end tag to stop the loop.
            if (reader.LocalName != "Entries" || reader.IsEmptyElement)
                return;

            while (reader.Read() && !(reader.NodeType == XmlNodeType.EndElement && reader.LocalName.Equals("Entries")))
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    // Other elements are ignored, and nested elements are visited as well unless
                    // the callback consumes them.
                    if (reader.LocalName.EndsWith("Entry"))
                    {  // load values
                        ITimeBlockEntry entry = cbLoadEntry(reader);
                        if (entry != null)
                            tb.Entries.Add(entry);
                    }
                }
            }
        }

    }
}
