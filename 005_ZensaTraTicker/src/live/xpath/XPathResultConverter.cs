/*
 * Turns the object returned by XPathNavigator.Evaluate into display text: booleans and numbers via
 * ToString, strings as they are, node sets joined by " ## ", and anything else, including null, as
 * an empty string.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml.XPath;

namespace ZensaTra.Ticker.live.xpath
{
    static class XPathResultConverter
    {
        internal static string ConvertXpathResultToString(Object result)
        {
            if (result is Boolean)
            {
                return result.ToString();
            }
            if (result is Double)
            {
                return result.ToString();
            }
            if (result is String)
            {
                return (String)result;
            }
            if (result is XPathNodeIterator)
            {
                var iter = result as XPathNodeIterator;
                if (iter.Count == 0)
                {
                    // Needed before trimming: without nodes the buffer stays empty and Length - 4
                    // would be negative.
                    return "";
                }
                var buffer = new StringBuilder();
                foreach (XPathNavigator nav in iter)
                {
                    buffer.Append(nav.ToString());
                    buffer.Append(" ## ");
                }
                // Drops the trailing separator, e.g. nodes "a" and "b" give "a ## b".
                return buffer.ToString(0, buffer.Length - 4);
            }
            return "";
        }
    }
}
