using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml.XPath;
using System.Xml;

namespace ZensaTra.Patch
{
    /// <summary>
    /// Reads patch files whose root is PixelPatch, with the patches under
    /// OutputPatches/OutputPatch.
    /// </summary>
    public static class PatchFile
    {
        /// <summary>
        /// Used for common file dialogs fo opening and saving
        /// </summary>
        public const string PATCH_FILE_FILTER = "VellaRia Patch File (*.s3p)|*.s3p";

        /// <summary>
        /// Returns a list of all patches which are conatins in the given file name.
        /// </summary>
        /// <param name="fileName">A valid .s3p file</param>
        /// <returns></returns>
        public static OutputPatchInfo[] GetAllPatchInformation(string fileName)
        {
            // Stays null when the file cannot be read or parsed, because every exception is
            // swallowed below.
            OutputPatchInfo[] patchNames = null;
            try
            {
                XPathDocument doc = LoadDocument(fileName);
                XPathNavigator nav = doc.CreateNavigator();
                int j = 0;
                XPathNodeIterator nodes = nav.Select("/PixelPatch/OutputPatches/OutputPatch");
                // The array is sized up front; if a later entry fails to parse, the catch returns
                // it with the remaining slots null.
                patchNames = new OutputPatchInfo[nodes.Count];
                foreach (XPathNavigator node in nav.Select("/PixelPatch/OutputPatches/OutputPatch"))
                {
                    XPathNavigator nodeName = node.SelectSingleNode("PatchName");
                    string name = nodeName.Value;

                    nodeName = node.SelectSingleNode("Resolution");
                    int x = XmlConvert.ToInt32(nodeName.GetAttribute("x", ""));
                    int y = XmlConvert.ToInt32(nodeName.GetAttribute("y", ""));

                    nodeName = node.SelectSingleNode("MaximumFramerate");
                    // A missing MaximumFramerate falls back to the constructor that sets -1.
                    if (nodeName != null)
                    {
                        int maxFramerate = XmlConvert.ToInt32(nodeName.Value);
                        patchNames[j++] = new OutputPatchInfo(name, x, y, maxFramerate);
                    }
                    else
                    {
                        patchNames[j++] = new OutputPatchInfo(name, x, y);
                    }
                }
            }
            catch
            { }
            return patchNames;
        }

        /// <summary>
        /// Returns whether the given file contains a patch with a given name.
        /// </summary>
        /// <param name="fileName">The filename to search</param>
        /// <param name="patchName">The desired patch name</param>
        /// <param name="width">The specific output width of the desired patch</param>
        /// <param name="height">The specific output height of the desired patch</param>
        /// <returns></returns>
        public static bool ContainsPatch(string fileName, string patchName, int width, int height)
        {
            return (GetPatchNode(fileName, new OutputPatchInfo(patchName, width, height)) != null);
        }

        /// <summary>
        /// Returns whether the given file contains a patch with a given output resolution.
        /// </summary>
        /// <param name="fileName">The filename to search</param>
        /// <param name="pInfo">An output resolution which describes the desired patch</param>
        /// <returns></returns>
        public static bool ContainsPatch(string fileName, OutputPatchInfo pInfo)
        {
            return (GetPatchNode(fileName, pInfo) != null);
        }
        
        /// <summary>
        /// Will search and return a specific patch from a given file.
        /// </summary>
        /// <param name="fileName">The filename to search</param>
        /// <param name="patchName">The name of the desired patch</param>
        /// <param name="width">The specific output width of the patch</param>
        /// <param name="height">The specific output height of the desired patch</param>
        /// <returns></returns>
        public static OutputPatch GetPatch(string fileName, string patchName, int width, int height)
        {
            // The lookup ignores the framerate, so a name and size are enough to find a patch.
            return GetPatch(fileName, new OutputPatchInfo(patchName, width, height));
        }

        /// <summary>
        /// Will search and return a specific patch from a given file.
        /// </summary>
        /// <param name="fileName">The filename to search</param>
        /// <param name="pInfo">An output resolution which describes the desired patch</param>
        /// <returns></returns>
        public static OutputPatch GetPatch(string fileName, OutputPatchInfo pInfo)
        {
            List<PatchedPixel> pixels = new List<PatchedPixel>();
            XPathNavigator nav = GetPatchNode(fileName, pInfo);
            // A patch that is not found still returns an OutputPatch, with an empty pixel list and
            // the requested info, never null.
            if (nav != null)
            {
                foreach (XPathNavigator node in nav.Select("Pixel"))
                {
                    pixels.Add(new PatchedPixel(node));
                }
                // Sorted by universe, then by channel within a universe, independent of the order
                // in the file.
                pixels.Sort((p1,p2) => {
                    if (p1.Universe.CompareTo(p2.Universe) != 0) { return p1.Universe.CompareTo(p2.Universe); } 
                        return p1.Channel.CompareTo(p2.Channel);
                    });
            }
            // The returned info is the one passed in, not the file's; a MaximumFramerate stored in
            // the file is not carried over.
            return new OutputPatch(pInfo, pixels);
        }

        /// <summary>
        /// Returns the patch node of a given file, searching for the patch name and resolution
        /// </summary>
        /// <param name="fileName">The file to search</param>
        /// <param name="pInfo">An output resolution which describes the desired patch</param>
        /// <returns>The found patch node, otherwise null</returns>
        private static XPathNavigator GetPatchNode(string fileName, OutputPatchInfo pInfo)
        {
            // Any failure, from a missing file to bad XML, is reported as "not found".
            try
            {
                XPathDocument doc = LoadDocument(fileName);
                XPathNavigator nav = doc.CreateNavigator();
                // The name goes through ToXPathLiteral so quotes in it cannot break the
                // expression; the width and height are formatted as integers.
                string nodePath = string.Format("/PixelPatch/OutputPatches/OutputPatch[PatchName={0} and Resolution/@x={1} and Resolution/@y={2}]", ToXPathLiteral(pInfo.Name), pInfo.Width, pInfo.Height);
                return nav.SelectSingleNode(nodePath);
            }
            catch
            { }
            return null;
        }

        /// <summary>
        /// Loads a patch file without resolving external entities.
        /// </summary>
        /// <param name="fileName">The file to load</param>
        /// <returns>The loaded document</returns>
        private static XPathDocument LoadDocument(string fileName)
        {
            XmlReaderSettings settings = new XmlReaderSettings();
            // DTDs are ignored and no resolver is set, so external entities and references are
            // never fetched.
            settings.DtdProcessing = DtdProcessing.Ignore;
            settings.XmlResolver = null;
            using (FileStream stream = File.OpenRead(fileName))
            using (XmlReader reader = XmlReader.Create(stream, settings))
            {
                // XPathDocument reads everything up front, so the stream can be closed as soon as
                // it returns.
                return new XPathDocument(reader);
            }
        }

        /// <summary>
        /// Returns the given text as a quoted XPath string literal.
        /// </summary>
        /// <param name="value">The text to quote</param>
        /// <returns>An XPath expression which evaluates to the given text</returns>
        private static string ToXPathLiteral(string value)
        {
            // A null name is searched for as an empty string.
            if (value == null) value = string.Empty;
            if (!value.Contains("'")) return "'" + value + "'";
            if (!value.Contains("\"")) return "\"" + value + "\"";
            // With both quote kinds present, each single quote becomes its own double-quoted
            // piece: a'b"c becomes concat('a',"'",'b"c').
            return "concat('" + value.Replace("'", "',\"'\",'") + "')";
        }
    }
}
