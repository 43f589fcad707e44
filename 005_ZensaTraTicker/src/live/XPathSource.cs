using System;
using System.Linq;
using System.Text;

using ZensaTra.Patch;
using ZensaTra.Ticker.live.xpath;

namespace ZensaTra.Ticker.live
{
    /// <summary>
    /// A <c>LiveSource</c> whose text is constantly updated due to XML request
    /// results.
    /// </summary>
    public class XPathSource:
            AbstractLiveSource
    { 
        /// <summary>
        /// The type of a request: HTML or XML
        /// </summary>
        public enum RequestTypes { XML, HTML };

        // =================
        // behaviourParams
        // ================
        
        /// <summary>
        /// Gets or sets the validation duration.
        /// </summary>
        /// <value>Amount of time in seconds the result of a request is valid.</value>
        public int ValidFor 
        {
            // Also sets the cache timer interval in milliseconds. A value of 0 or less gives the
            // timer an invalid interval.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the type of RequestType.
        /// </summary>
        /// <value>Request type (HTML or XML).</value>
        public RequestTypes RequestType
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the URI source.
        /// </summary>
        /// <value>Requested URI.</value>
        public string URISource
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the XPATH expression.
        /// </summary>
        /// <value>XPATH expression used to extract data.</value>
        public string XpathExpression
        {
            get;
            set;
        }

        public XPathSource()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="XPathSource"/> class.
        /// </summary>
        /// <param name="type">Type of the Request (HTML or XML).</param>
        /// <param name="uri">URI from where to get the data.</param>
        /// <param name="xpath">Xpath.</param>
        /// <param name="valid">A period in seconds for how long the result is valid.</param>
        public XPathSource(RequestTypes type,
                          String uri,
                          String xpath,
                          int valid, 
                          int fixedWidth)
        {
            RequestType    = type;
            URISource      = uri;
            XpathExpression= xpath;
            ValidFor       = valid;
            FixedWidth = fixedWidth;
        }

        public override string GetText()
        {
            // The first call for a given source fetches the page at once through the cache. Later
            // calls return the cached result, and a null result becomes empty text.
            string ret = XPathSourceCache.Instance.GetResponse(this);
            if(ret == null){
                return "";
            }
            return ret;
        }

        /// <summary>
        /// True when the cached result was fetched after lastUpdate. The fetch time is worked out
        /// as expiry minus ValidFor.
        /// </summary>
        public bool NeedsUpdate(DateTime lastUpdate)
        {
            DateTime requestTime = XPathSourceCache.Instance.GetExpire(this) - TimeSpan.FromSeconds(ValidFor);
            return requestTime > lastUpdate;
        }

        /// <summary>
        /// Identity is type, URI and XPath only. Sources that differ only in ValidFor or FixedWidth
        /// share one cache entry.
        /// </summary>
        public override bool Equals(object obj)
        {
            XPathSource that = obj as XPathSource;
            if (that == null)
            {
                return false;
            }

            bool ret = true;
            ret &= this.RequestType == that.RequestType;
            ret &= this.URISource == that.URISource;
            ret &= this.XpathExpression == that.XpathExpression;
            return ret;
        }

        public override int GetHashCode()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(RequestType.ToString());
            sb.Append(URISource);
            sb.Append(XpathExpression);
            return sb.ToString().GetHashCode();
        }

    }
}
