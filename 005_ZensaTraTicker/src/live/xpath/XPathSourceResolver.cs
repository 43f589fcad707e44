/*
 * Fetches a document from the request's URI, parses it as XML or HTML, runs the request's XPath
 * expression and returns the result as text through XPathResultConverter. Exceptions while
 * fetching, parsing or querying are caught. In that case the message is kept in LastError and an
 * empty string is returned. The HtmlWeb loader, the DTD resolver and the error text are static and
 * shared by all calls.
 */
using System;
using System.IO;
using System.Net;
using System.Xml;
using ZensaTra.StreamingFile;
using System.Xml.XPath;
using System.Xml.Resolvers;
using HtmlAgilityPack;


namespace ZensaTra.Ticker.live.xpath
{
    public static class XPathSourceResolver
    {
        private static HtmlWeb HTML_WEB;

        private static XmlPreloadedResolver DTD_CACHE;

        /// <summary>
        /// Message of the last failure; each ResolveRequest clears it first, so it only describes
        /// the latest call.
        /// </summary>
        private static String LAST_ERROR = "";

        public static String LastError
        {
            get
            {
                return LAST_ERROR;
            }
        }

        static XPathSourceResolver()
        {
            HTML_WEB = new HtmlWeb();
            DTD_CACHE = new XmlPreloadedResolver();
        }

        /// <summary>
        /// Reads the document that matches the source description and 
        /// runs the given XPath query on it.
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public static String ResolveRequest(XPathSource request)
        {
            LAST_ERROR = "";
            switch (request.RequestType)
            {
                case XPathSource.RequestTypes.XML :
                    return ResolveRequestXML(request);
                case XPathSource.RequestTypes.HTML :
                    return ResolveRequestHTML(request);
            }
            // Other request types return an empty string without setting LastError.
            return ""; // nothing found
        }

        /// <summary>
        /// Resolution of an XPath source as XML.
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        private static String ResolveRequestXML(XPathSource request)
        {
            Object result = null;
            try
            {
                WebRequest req = WebRequest.Create(request.URISource);
                HttpWebResponse resp = (HttpWebResponse)req.GetResponse();
                if (resp != null)
                {
                    using (var sr = new StreamReader(resp.GetResponseStream()))
                    {
                        var xmlDocument = new XmlDocument();
                        // The shared preloaded resolver serves the DTDs it holds from memory while
                        // Load parses the document.
                        xmlDocument.XmlResolver = DTD_CACHE;
                        xmlDocument.Load(sr);
                        XPathNavigator nav = xmlDocument.CreateNavigator();
                        result = nav.Evaluate(request.XpathExpression);
                    }
                }
            }
            catch (Exception e)
            {
                LAST_ERROR = e.Message;
            }
            // If anything above threw, result is still null and the converter returns an empty
            // string.
            return XPathResultConverter.ConvertXpathResultToString(result);
        }

        /// <summary>
        /// Resolution of an XPath source as HTML.
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        private static string ResolveRequestHTML(XPathSource request)
        {
            Object result = null;
            try
            {
                // HtmlWeb downloads and parses the page, and HTML Agility Pack's navigator lets
                // the same XPath evaluation run on HTML.
                HtmlDocument doc = HTML_WEB.Load(request.URISource);
                XPathNavigator nav = doc.CreateNavigator();
                result = nav.Evaluate(request.XpathExpression);
            }
            catch (Exception e)
            {
                LAST_ERROR = e.Message;
            }

            return XPathResultConverter.ConvertXpathResultToString(result);
        }
    }
}
