using System.Xml;

namespace ZensaTra.Scheduler
{
    /// <summary>
    /// One file a time block plays. The caller's loader reads the entries back (TimeBlockIO).
    /// </summary>
    public interface ITimeBlockEntry
    {
        string FileName { get; }

        /// <summary>How long the entry plays, in ms; may differ from the file's own length.</summary>
        uint PlayLength { get; set; }

        /// <summary>The file's own length, in ms.</summary>
        uint OriginalPlayLength { get; }

        /// <summary>A filler plays in what time is left between the other entries.</summary>
        bool IsFiller { get; }

        /// <summary>Writes one element whose name ends in "Entry".</summary>
        void WriteXml(XmlTextWriter writer);
    }
}
