using System;

namespace ZensaTra.Ticker.live.xpath
{
	/// <summary>
	/// Represents a cached result of an XPath source request
	/// </summary>
	internal class XPathSourceCacheEntry
	{
		public XPathSource Request { get; private set; }

		public string Result { get; set; }

		public DateTime Expires { get; set; }

		public XPathSourceCacheEntry(XPathSource req)
		{
			this.Request = req;
			// A new entry expires at once, so its empty result counts as stale from the start.
			this.Expires = DateTime.Now;
			this.Result = "";
		}
	}
}
