using System;
using System.Linq;
using System.Drawing;
using System.Xml.XPath;
using System.Xml;

namespace ZensaTra.Patch
{
    /// <summary>
    /// A patched output pixel which has an assignment to the output coordinates of the preview.
    /// </summary>
    public class PatchedPixel
    {
        private Point _pos;
        private int _univ;
        private int _chan;
        private LEDType _type;

        /// <summary>
        /// The X and Y coordinate of this patched pixel as it was
        /// used in the preview.
        /// </summary>
        public Point Position
        {
            get
            {
                return this._pos;
            }
        }

        /// <summary>
        /// The DMX universe (0 = A, 1 = B etc.) where the LED receives
        /// its channels.
        /// </summary>
        public int Universe
        {
            get
            {
                return this._univ;
            }
        }

        /// <summary>
        /// The first DMX receive channel of the LED which corresponds to the
        /// given universe.
        /// </summary>
        public int Channel
        {
            get
            {
                return this._chan;
            }
        }

        /// <summary>
        /// The LEDType of the this pixel
        /// </summary>
        public LEDType Type
        {
            get
            {
                return this._type;
            }
        }

        /// <summary>
        /// Optional. The maximum framerate used for this pixel. The value -1 will
        /// disable any limitations.
        /// </summary>
        public int MaxFramerate
        {
            get { return this._maxFramerate; }
        }

        /// <summary>
        /// The last DMX channel which belongs to this LED in the current universe
        /// </summary>
        public int LastChannel
        {
            get
            {
                switch (_type)
                {
                    // Only RGB and RGBW widen the range here; every other type, 16-bit ones
                    // included, gives the start channel. GetLastChannels uses
                    // LEDTypes.GetChannelCount instead.
                    case LEDType.RGB: return _chan + 2; 
                    case LEDType.RGBW: return _chan + 3; 
                    default: return _chan;
                }
            }
        }


        /// <summary>
        /// -1 means no limit. It is set only by the constructors that take maxFramerate; both XML
        /// constructors leave it at -1.
        /// </summary>
        private int _maxFramerate = -1;

        /// <summary>
        /// Generates a new instance of PatchedPixel
        /// </summary>
        /// <param name="pos">The patched pixel's position</param>
        /// <param name="universe">The DMX universe of the LED</param>
        /// <param name="startChannel">The start channel</param>
        /// <param name="ledType">The used LEDType</param>
        public PatchedPixel(Point pos, int universe, int startChannel, LEDType ledType)
        {
            _pos = pos;
            _univ = universe;
            _chan = startChannel;
            _type = ledType;
        }

        /// <summary>
        /// Generates a new instance of PatchedPixel
        /// </summary>
        /// <param name="x">The pixel's output X position</param>
        /// <param name="y">The pixel's output Y position</param>
        /// <param name="universe">The DMX universe of the LED</param>
        /// <param name="startChannel">The start channel</param>
        /// <param name="ledType">The used LEDType</param>
        public PatchedPixel(int x, int y, int universe, int startChannel, LEDType ledType)
            : this(new Point(x,y), universe, startChannel, ledType)
        { }

        /// <summary>
        /// Generates a new instance of PatchedPixel with a specific maximum framerate
        /// </summary>
        /// <param name="pos">The patched pixel's position</param>
        /// <param name="universe">The DMX universe of the LED</param>
        /// <param name="startChannel">The start channel</param>
        /// <param name="ledType">The used LEDType</param>
        /// <param name="maxFramerate">Maximum allowed playback speed</param>
        public PatchedPixel(Point pos, int universe, int startChannel, LEDType ledType, int maxFramerate)
            :this(pos, universe, startChannel, ledType)
        {
            _maxFramerate = maxFramerate;
        }

        /// <summary>
        /// Generates a new instance of PatchedPixel with a specific maximum framerate
        /// </summary>
        /// <param name="x">The pixel's output X position</param>
        /// <param name="y">The pixel's output Y position</param>
        /// <param name="universe">The DMX universe of the LED</param>
        /// <param name="startChannel">The start channel</param>
        /// <param name="ledType">The used LEDType</param>
        /// <param name="maxFramerate">Maximum allowed playback speed</param>
        public PatchedPixel(int x, int y, int universe, int startChannel, LEDType ledType, int maxFramerate)
            :this(new Point(x,y), universe, startChannel, ledType, maxFramerate)
        { }

        /// <summary>
        /// Returns a PatchedPixel based upon a file data from s3p patch file
        /// </summary>
        /// <param name="xml"></param>
        internal PatchedPixel(XPathNavigator xml)
        {
            // Only this constructor checks the node; the XmlElement one accepts any element.
            if (xml.NodeType != XPathNodeType.Element || xml.Name != "Pixel")
                throw new ArgumentException("given xml node is not a pixel");
            _pos = new Point(
                XmlConvert.ToInt32(xml.GetAttribute("x", "")),
                XmlConvert.ToInt32(xml.GetAttribute("y", "")));
            // Missing attributes give an empty string, which XmlConvert.ToInt32 rejects with
            // FormatException.
            _univ = XmlConvert.ToInt32(xml.GetAttribute("universe", ""));
            _chan = XmlConvert.ToInt32(xml.GetAttribute("channel", ""));
            // The type is parsed by name, ignoring case; an unknown or missing name throws
            // ArgumentException.
            _type = (LEDType)Enum.Parse(typeof(LEDType), xml.GetAttribute("LEDType", ""), true);
        }

        /// <summary>
        /// Returns a PatchedPixel based upon a file data from s3p patch file
        /// </summary>
        /// <param name="el"></param>
        internal PatchedPixel(XmlElement el)
        {
            _pos = new Point(
                XmlConvert.ToInt32(el.GetAttribute("x", "")),
                XmlConvert.ToInt32(el.GetAttribute("y", "")));
            _univ = XmlConvert.ToInt32(el.GetAttribute("universe", ""));
            _chan = XmlConvert.ToInt32(el.GetAttribute("channel", ""));
            _type = (LEDType)Enum.Parse(typeof(LEDType), el.GetAttribute("LEDType", ""), true);
        }

        /// <summary>
        /// Writes a PatchedPixel to an XML file.
        /// </summary>
        /// <param name="writer">The output file</param>
        public void WriteToXml(XmlWriter writer)
        {
            // MaxFramerate is not written, so it is lost on a save and load round trip.
            writer.WriteStartElement("Pixel");
            writer.WriteAttributeString("x", XmlConvert.ToString(_pos.X));
            writer.WriteAttributeString("y", XmlConvert.ToString(_pos.Y));
            writer.WriteAttributeString("universe", XmlConvert.ToString(_univ));
            writer.WriteAttributeString("channel", XmlConvert.ToString(_chan));
            // The type is written by its enum name so the case-insensitive Enum.Parse on load can
            // read it back.
            writer.WriteAttributeString("LEDType", _type.ToString());
            writer.WriteEndElement(); // Pixel
        }
    }
}
