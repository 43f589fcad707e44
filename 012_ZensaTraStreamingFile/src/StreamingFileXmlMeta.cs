/*
 * Converts generator metadata to and from the XML embedded in a stream file. The root is a
 * StreamingFileMeta element with GeneratorName and GeneratorVersion attributes, optionally
 * followed by a copy of the generator's document element as its child. The writer calls ToXml
 * before any packet, and the reader calls FromXml on the bytes it finds.
 */
using System.Xml;

namespace ZensaTra.StreamingFile
{
    /// <summary>
    /// Describes which program generated a stream file, with that program's own data.
    /// </summary>
    public class StreamingFileXmlMeta
    {
        public string GeneratorName { get; set; } = "";
        public int GeneratorVersion { get; set; }
        /// <summary>
        /// The generator's own definition, or null.
        /// </summary>
        public XmlDocument GeneratorData { get; set; }

        internal string ToXml()
        {
            XmlDocument doc = new XmlDocument();
            XmlElement root = doc.CreateElement("StreamingFileMeta");
            root.SetAttribute("GeneratorName", GeneratorName ?? "");
            // XmlConvert writes culture-independent digits, which XmlConvert.ToInt32 in FromXml
            // reads back.
            root.SetAttribute("GeneratorVersion", XmlConvert.ToString(GeneratorVersion));
            if (GeneratorData?.DocumentElement != null)
                root.AppendChild(doc.ImportNode(GeneratorData.DocumentElement, true));
            doc.AppendChild(root);
            return doc.OuterXml;
        }

        internal static StreamingFileXmlMeta FromXml(string xml)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            XmlElement root = doc.DocumentElement;
            // A missing GeneratorVersion attribute gives an empty string, which ToInt32 rejects
            // with a FormatException.
            StreamingFileXmlMeta meta = new StreamingFileXmlMeta
            {
                GeneratorName = root.GetAttribute("GeneratorName"),
                GeneratorVersion = XmlConvert.ToInt32(root.GetAttribute("GeneratorVersion"))
            };
            // Only the first child element is kept, and text or comments are skipped; without any
            // element, GeneratorData stays null.
            foreach (XmlNode child in root.ChildNodes)
            {
                if (child is XmlElement)
                {
                    meta.GeneratorData = new XmlDocument();
                    meta.GeneratorData.AppendChild(meta.GeneratorData.ImportNode(child, true));
                    break;
                }
            }
            return meta;
        }
    }
}
