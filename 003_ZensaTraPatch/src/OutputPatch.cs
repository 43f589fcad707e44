using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace ZensaTra.Patch
{
    /// <summary>
    /// This class represents a full output patch. It holds some information about the outputresolution
    /// a list of PatchedPixels which describes the colors of the output pixels and it contains
    /// information about the construction of the patch itself - like the utilised protocol.
    /// </summary>
    public class OutputPatch
    {
        private OutputPatchInfo _info;

        /// <summary>
        /// The information about the output patch itself.
        /// </summary>
        public OutputPatchInfo OutputPatchInfo
        {
            get
            {
                return this._info;
            }
        }

        private List<PatchedPixel> _pixels;

        /// <summary>
        /// A list of PatchedPixel which describes the structure of the output.
        /// Note that the each universe is described separately. If you want to patch
        /// a resolution of 10 x 5 pixels of which 25 are supposed to be onLine 1
        /// and the remaining 25 on another line of 5 pixels on LED clip 2 your resulting
        /// output patch will have something about 50 entries.
        /// </summary>
        public List<PatchedPixel> Pixels
        {
            get
            {
                return this._pixels;
            }
        }

        /// <summary>
        /// The name of this output patch.
        /// </summary>
        public string Name
        {
            get
            {
                return _info.Name;
            }
        }

        /// <summary>
        /// Generates a new instance of OutputPatch which is patched with a given pixel list.
        /// </summary>
        /// <param name="info">Information about the output's resolution and name</param>
        /// <param name="pixels">List of pixels which describes the current output structure</param>
        public OutputPatch(OutputPatchInfo info, List<PatchedPixel> pixels)
        {
            _info = info;
            _pixels = pixels;
        }

        /// <summary>
        /// Returns an array of the end channel of each universe
        /// </summary>
        /// <returns></returns>
        public int[] GetLastChannels()
        {
            // Indexed directly by universe, so only universes 0 to 255 fit; a higher universe
            // throws IndexOutOfRangeException. Universes with no pixels stay 0.
            int[] lastChannels = new int[256];
            foreach (PatchedPixel pix in _pixels)
            {
                // The last channel covers the LED's full width: a pixel starting at channel 10
                // with type RGBW (4 channels) ends at 10 + 4 - 1 = 13. An unknown type counts 0
                // channels and yields Channel - 1.
                lastChannels[pix.Universe] = Math.Max(lastChannels[pix.Universe], pix.Channel + LEDTypes.GetChannelCount(pix.Type) -1);
            }
            return lastChannels;
        }
        
        /// <summary>
        /// Writes the whole output resolution, name and all members to an XML file.
        /// </summary>
        /// <param name="writer">The XML file to write the information to.</param>
        public void WriteToXml(XmlWriter writer)
        {
            writer.WriteStartElement("OutputPatch");
            writer.WriteElementString("PatchName", _info.Name);

            writer.WriteStartElement("Resolution");
            writer.WriteAttributeString("x", XmlConvert.ToString(_info.Width));
            writer.WriteAttributeString("y", XmlConvert.ToString(_info.Height));
            writer.WriteEndElement(); // Resolution

            // Pixels are written before MaximumFramerate; readers look elements up by name, so the
            // order is not relied upon when loading.
            foreach (PatchedPixel pix in _pixels)
            {
                pix.WriteToXml(writer);
            }

            // -1 means no framerate limit, so the element is omitted and LoadFromXml reads it back
            // as -1.
            if (_info.MaximumFramerate != -1)
            {
                writer.WriteElementString("MaximumFramerate", XmlConvert.ToString(_info.MaximumFramerate));
            }

            writer.WriteEndElement(); // OutputPatch
        }

        /// <summary>
        /// Reads the Output patch details from a given XML element
        /// </summary>
        /// <param name="elPatch">A PixelPatch output element</param>
        /// <returns></returns>
        public static OutputPatch LoadFromXml(XmlElement elPatch)
        {
            // Any element other than OutputPatch gives null rather than an exception.
            if (!elPatch.LocalName.Equals("OutputPatch")) return null;
            // PatchName and Resolution are required: if either is missing the indexer yields null
            // and the next line throws NullReferenceException.
            XmlElement elPatchName = (XmlElement)elPatch.GetElementsByTagName("PatchName")[0];
            string patchName = elPatchName.InnerText;

            XmlElement elResolution = (XmlElement)elPatch.GetElementsByTagName("Resolution")[0];
            int resX = XmlConvert.ToInt32(elResolution.GetAttribute("x"));
            int resY = XmlConvert.ToInt32(elResolution.GetAttribute("y"));

            // The variable is reused for the optional MaximumFramerate element; "as" keeps a
            // missing element null instead of throwing.
            elResolution = elPatch.GetElementsByTagName("MaximumFramerate")[0] as XmlElement;
            int framerate = -1;
            if (elResolution != null) framerate = XmlConvert.ToInt32(elResolution.InnerText);

            OutputPatchInfo info = new OutputPatchInfo(patchName, resX, resY, framerate);

            var list = new List<PatchedPixel>();
            // GetElementsByTagName searches all descendants, not only direct children, so nested
            // Pixel elements are loaded too.
            foreach (XmlElement pixel in elPatch.GetElementsByTagName("Pixel"))
            {
                list.Add(new PatchedPixel(pixel));
            }

            return new OutputPatch(info, list);
        }
    }
}
