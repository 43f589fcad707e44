/*
 * Builds, once on first use, the list of fonts bundled as images in the assembly. It reads every
 * entry name of the assembly's "<name>.g.resources" resource and keeps those matching
 * "fonts/<word>_font.png". It then creates an InternalFont from each captured word. GetFont looks
 * a font up by that word.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Text.RegularExpressions;

namespace ZensaTra.Ticker.Fonts
{
    public static class InternalFonts
    {
        public static readonly List<InternalFont> FONT_LIST;

        public static readonly String DEFAULT_FONT;

        private static readonly Regex RXP_FONT;

        static InternalFonts()
        {
            DEFAULT_FONT = "8px";
            // The group captures the part before "_font", e.g. "fonts/8px_font.png" gives "8px",
            // which matches DEFAULT_FONT.
            RXP_FONT = new Regex(@"^fonts/(\w+)_font.png$");

            FONT_LIST = new List<InternalFont>();

            var lResNames = GetResourceNames();

            Match match;
            InternalFont font;
            foreach (var sRes in lResNames)
            {
                match = RXP_FONT.Match(sRes);
                if (!match.Success)
                {
                    continue;
                }
                font = new InternalFont(match.Groups[1].Value);
                FONT_LIST.Add(font);
            }
        }

        public static InternalFont GetFont(String name)
        {
            // Case-sensitive exact match; List.Find returns null when no font has the name.
            return FONT_LIST.Find(font => font.Name.Equals(name));
        }

        private static String[] GetResourceNames()
        {
            var asm = Assembly.GetAssembly(typeof(InternalFonts));
            var sResName = asm.GetName().Name + ".g.resources";
            using (var stream = asm.GetManifestResourceStream(sResName))
            {
                using (var reader = new ResourceReader(stream))
                {
                    // ToArray copies the keys before the using blocks dispose the reader and the
                    // stream.
                    return reader.Cast<DictionaryEntry>().Select(entry => (String)entry.Key).ToArray();
                }
            }
        }
    }
}
