/*
 * Holds two fixed tables of operating modes: a general list, and a PGMini list that puts
 * PixelPatch (0x21) ahead of the same five modes. Lookups by number or by description search only
 * the general list and return OPMODE_UNDEFINED, number 0, when nothing matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CalroFen.model
{
    public class OpMode
    {
        public static readonly OpMode OPMODE_UNDEFINED = new OpMode(00, "UNKNOWN");
        private static List<OpMode> _lOpModes;
        private static List<OpMode> _lOpModesPGMini;

        private byte _opModeNr = 00;
        public byte OpModeNr { get => _opModeNr; }

        private string _description = "Undefined";
        public string Description { get => _description; }

        public static List<OpMode> OpModes => _lOpModes;
        public static List<OpMode> OpModesPGMini => _lOpModesPGMini;

        static OpMode()
        {
            _lOpModes = new List<OpMode>();
            _lOpModes.Add(new OpMode(0x02, "Quickpatch Network"));
            _lOpModes.Add(new OpMode(0x04, "Manual RGB"));
            _lOpModes.Add(new OpMode(0x06, "Demo Fast"));
            _lOpModes.Add(new OpMode(0x07, "Demo Slow"));
            _lOpModes.Add(new OpMode(0x1d, "Update"));

            // These are separate instances from those in the general list, and OpMode does not
            // override Equals, so entries with the same number in the two lists compare unequal.
            _lOpModesPGMini = new List<OpMode>();
            _lOpModesPGMini.Add(new OpMode(0x21, "PixelPatch"));
            _lOpModesPGMini.Add(new OpMode(0x02, "Quickpatch Network"));
            _lOpModesPGMini.Add(new OpMode(0x04, "Manual RGB"));
            _lOpModesPGMini.Add(new OpMode(0x06, "Demo Fast"));
            _lOpModesPGMini.Add(new OpMode(0x07, "Demo Slow"));
            _lOpModesPGMini.Add(new OpMode(0x1d, "Update"));
        }

        private OpMode(byte nr, string description)
        {
            _opModeNr = nr;
            _description = description;
        }

        /// <summary>
        /// Searches OpModes only, so 0x21 yields OPMODE_UNDEFINED; an int outside 0 to 255 can
        /// never equal a byte number.
        /// </summary>
        public static OpMode GetOpModeFromNr(int nr)
        {
            OpMode opMode = _lOpModes.FirstOrDefault((OpMode om) => om.OpModeNr == nr);
            return opMode == null ? OPMODE_UNDEFINED : opMode;
        }

        public static OpMode GetOpModeFromDescription(string description)
        {
            // The match is exact and case-sensitive.
            OpMode opMode = _lOpModes.FirstOrDefault((OpMode om) => om.Description.Equals(description));
            return opMode == null ? OPMODE_UNDEFINED : opMode;
        }
    }
}
