/*
 * Holds a three-part version number that can be ordered and compared. Parse turns text into a
 * version and falls back to UNKNOWN instead of throwing. CompareTo ranks versions part by part.
 * Equals and GetHashCode follow CompareTo, so an equal version can be used as a key.
 */
using System;

namespace CalroFen
{
    /// <summary>
    /// A node's firmware version, "major.minor.revision" as the node XML names it.
    /// </summary>
    public class FirmwareVersion : IComparable<FirmwareVersion>
    {
        public static readonly FirmwareVersion UNKNOWN = new FirmwareVersion(0, 0, 0);

        public int Major { get; }
        public int Minor { get; }
        public int Revision { get; }

        public FirmwareVersion(int major, int minor, int revision)
        {
            Major = major;
            Minor = minor;
            Revision = revision;
        }

        /// <summary>
        /// Reads "1.2.3" (missing parts count 0); a text it can't read gives UNKNOWN.
        /// </summary>
        public static FirmwareVersion Parse(string text)
        {
            // Parts with no text keep 0, so "1.2" gives 1.2.0.
            int[] parts = new int[3];
            // Null and empty text both split into one empty word, which fails TryParse and gives
            // UNKNOWN.
            string[] words = (text ?? "").Trim().Split('.');
            if (words.Length > 3) return UNKNOWN;
            for (int i = 0; i < words.Length; i++)
                if (!int.TryParse(words[i], out parts[i]) || parts[i] < 0) return UNKNOWN;
            return new FirmwareVersion(parts[0], parts[1], parts[2]);
        }

        public int CompareTo(FirmwareVersion other)
        {
            // A null version ranks below any version.
            if (other == null) return 1;
            // The parts are compared as numbers, not as text: 1.10.0 ranks above 1.9.5 because
            // Minor 10 is greater than 9.
            if (Major != other.Major) return Major.CompareTo(other.Major);
            if (Minor != other.Minor) return Minor.CompareTo(other.Minor);
            return Revision.CompareTo(other.Revision);
        }

        /// <summary>
        /// Parse("0") equals UNKNOWN, since both are 0.0.0.
        /// </summary>
        public override bool Equals(object obj) => obj is FirmwareVersion other && CompareTo(other) == 0;

        public override int GetHashCode() => (Major << 20) ^ (Minor << 10) ^ Revision;

        public override string ToString() => Major + "." + Minor + "." + Revision;
    }
}
