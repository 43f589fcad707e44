/*
 * Defines combine modes as a fixed table that the static constructor builds once, with lookups by
 * number or by description. Numbers 0x00, 0x01 and 0x7e have their own names, 2 to 99 are Combine
 * modes, and 130 to 227 are Repeat modes. Any number or description missing from the table maps to
 * COMBINE_MODE_UNDEFINED, whose number is 0xff.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CalroFen.model
{
    public class CombineMode
    {
        public static readonly CombineMode COMBINE_MODE_UNDEFINED= new CombineMode(0xff, "UNKNOWN");

        private static List<CombineMode> _lCombineModes;
        public byte CombineModeNr { get; }
        public string Description { get; }

        public static List<CombineMode> CombineModes => _lCombineModes;
        static CombineMode()
        {
            _lCombineModes = new List<CombineMode>();
            _lCombineModes.Add(new CombineMode(0x00, "Off"));
            _lCombineModes.Add(new CombineMode(0x01, "All"));
            _lCombineModes.Add(new CombineMode(0x7e, "Device"));

            for (byte i = 2; (i <= 99); ++i)
            {
                _lCombineModes.Add(new CombineMode(i, "Combine " + i.ToString()));
            }

            for (byte i = 2; (i <= 99); ++i)
            {
                // Repeat n is stored as n + 128, so Repeat 5 has number 133.
                _lCombineModes.Add(new CombineMode((byte)(i + 128), "Repeat " + i.ToString()));
            }
        }

        internal CombineMode(byte nr, string description)
        {
            CombineModeNr = nr;
            Description = description;
        }

        /// <summary>
        /// Equality and the hash use only the number, so instances with the same number and
        /// different descriptions count as equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            CombineMode cm = obj as CombineMode;
            if (cm != null)
                return cm.CombineModeNr == CombineModeNr;

            return false;
        }

        public override int GetHashCode()
        {
            return CombineModeNr;
        }

        public static CombineMode GetCombineModeFromNr(byte nr)
        {
            CombineMode mode = _lCombineModes.FirstOrDefault((CombineMode m) => m.CombineModeNr == nr);
            return mode == null ? COMBINE_MODE_UNDEFINED: mode;
        }

        public static CombineMode GetCombineModeFromDescription(string description)
        {
            // The match is exact and case-sensitive; a null description matches nothing and yields
            // COMBINE_MODE_UNDEFINED.
            CombineMode mode = _lCombineModes.FirstOrDefault((CombineMode m) => m.Description.Equals(description));
            return mode == null ? COMBINE_MODE_UNDEFINED : mode;

        }
    }
}
