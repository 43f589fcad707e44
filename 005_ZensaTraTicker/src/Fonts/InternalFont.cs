using System;
using System.Linq;
using System.Text;
using System.Drawing;
using System.Windows;
using System.IO;

namespace ZensaTra.Ticker.Fonts
{
    /// <summary>
    /// This is the basic font, which displays the text sticked on two images.
    /// The original image is located in the given project.
    /// The font consists of a png image and a tab separated map file
    /// holding the character, its x position and its width.
    /// </summary>
    public class InternalFont
    {
        /// <summary>
        /// This Array holds the characters and the corresponding x positions 
        /// in the original image.
        /// 
        /// if a valid mapping from a char to a position was done
        /// the position is always greater or equal zero
        /// </summary>
        public readonly int[] LetterMapPositions;

        /// <summary>
        /// holds the corresbonding width to a char
        /// </summary>
        public readonly int[] LetterMapWidths;

        /// <summary>
        /// the name (is equal to the file names)
        /// </summary>
        private String _name;

        /// <summary>
        /// the font name, used to locate the font resources.
        /// </summary>
        public string Name { get { return _name; } }

        /// <summary>
        /// the bitmap holds all displayable characters of a given
        /// charset.
        /// </summary>
        public readonly Bitmap FontBitmap;

        /// <summary>
        /// the space length.
        /// </summary>
        public readonly int SpaceLength = 4;

        /// <summary>
        /// loads the font image and the character map
        /// from the resources of this project.
        /// </summary>
        /// <param name="name">the font name</param>
        internal InternalFont( String name )
        {
            _name = name;

            // Both maps are indexed by the first byte of the encoded character, so 256 entries
            // cover every possible byte value.
            LetterMapPositions = new int[ 256 ];

            for (int i = 0; i < LetterMapPositions.Length; i++)
            {
                // A position of -1 marks a byte with no glyph in the font image; the width table
                // stays zero for such entries.
                LetterMapPositions[ i ] = -1;
            }

            LetterMapWidths = new int[ 256 ];

            try
            {
                // The font image and the map are looked up as pack URIs by name, so a font named
                // "x" needs "x_font.png" and "x_map.txt" in the Fonts folder.
                Uri u = new Uri("pack://application:,,,/ZensaTra.Ticker;component/Fonts/" + name + "_font.png", UriKind.Absolute);
                System.Windows.Resources.StreamResourceInfo sr = System.Windows.Application.GetResourceStream(u);
                FontBitmap = Bitmap.FromStream( sr.Stream ) as Bitmap;

                u = new Uri("pack://application:,,,/ZensaTra.Ticker;component/Fonts/" + name + "_map.txt", UriKind.Absolute);
                sr = System.Windows.Application.GetResourceStream(u);

                // The map must be read with the same encoding the renderer uses, otherwise the
                // byte index of a character would not match the one looked up when drawing.
                StreamReader sread = new StreamReader(sr.Stream, TextRenderer.ENCODING);

                String line = "";
                while ((line = sread.ReadLine()) != null)
                {
                    // Each line is expected as character, x position and width, separated by tabs.
                    String[] split = line.Split(new char[] { '\t' });
                    // Only the first encoded byte is used, so a character that encodes to several
                    // bytes shares its entry with any other starting with that byte; a later line
                    // for the same byte overwrites the earlier one.
                    byte[] data = TextRenderer.ENCODING.GetBytes(split[0]);

                    {
                        // An empty first column or fewer than three columns throws here, which
                        // ends the loading at that line and keeps the entries read so far.
                        this.LetterMapPositions[(int)data[0]] = Int32.Parse(split[1]);
                        this.LetterMapWidths[(int)data[0]] = Int32.Parse(split[2]);
                    }
                }
            }
            catch (Exception ex)
            {
            }

        }
    }
}
