/*
 * Keeps the latest result of each XPath request in one shared instance, keyed by XPathSource,
 * whose equality compares request type, URI and expression. A miss in GetResponse or GetExpire
 * resolves the request synchronously and stores it. A one-shot timer then re-resolves entries
 * whose expiry has passed and re-arms itself. Its interval starts at one minute and shrinks to the
 * shortest ValidFor of any added source, so short-lived results are refreshed about as often as
 * they expire.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;

namespace ZensaTra.Ticker.live.xpath
{
    public class XPathSourceCache
    {
        #region Singleton
        private static XPathSourceCache _instance;

        public static XPathSourceCache Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new XPathSourceCache();
                }
                return _instance;
            }
        }
        #endregion

        private Dictionary<XPathSource, XPathSourceCacheEntry> _requests;
        private Timer _timer;

        private XPathSourceCache()
        {
            _requests = new Dictionary<XPathSource, XPathSourceCacheEntry>(10);
            _timer = new Timer(60000);
            // AutoReset is off and the handler re-enables the timer only at its end, so a slow
            // refresh pass never overlaps the next tick.
            _timer.AutoReset = false;
            _timer.Elapsed += TimerElapsedHandler;
            _timer.Enabled = true;
        }

        private void TimerElapsedHandler(object sender, ElapsedEventArgs e)
        {
            DateTime now = DateTime.Now;
            // This runs on a timer thread while GetResponse and AddEntry may change the dictionary
            // from other threads, so it walks a copy taken under the lock.
            List<XPathSourceCacheEntry> entries;
            lock (_requests)
            {
                entries = _requests.Values.ToList();
            }
            foreach (XPathSourceCacheEntry entry in entries)
            {
                if (entry.Expires < now)
                {
                    entry.Result = XPathSourceResolver.ResolveRequest(entry.Request);
                    entry.Expires = DateTime.Now + TimeSpan.FromSeconds(entry.Request.ValidFor);
                }
            }
            _timer.Enabled = true;
        }

        public string AddEntry(XPathSource xSrc)
        {
            String ret = XPathSourceResolver.ResolveRequest(xSrc);
            XPathSourceCacheEntry entry = new XPathSourceCacheEntry(xSrc);
            entry.Result = ret;
            if (ret != null)
            {
                entry.Expires = DateTime.Now.AddSeconds(xSrc.ValidFor);
            }
            // ValidFor is in seconds and Interval in milliseconds; a source valid for 30 seconds
            // lowers a 60000 interval to 30000.
            _timer.Interval = Math.Min(_timer.Interval, xSrc.ValidFor * 1000);

            lock (_requests)
            {
                _requests.Add(xSrc, entry);
            }
            return ret;
        }

        public String GetResponse(XPathSource xSrc)
        {
            XPathSourceCacheEntry entry;
            lock (_requests)
            {
                _requests.TryGetValue(xSrc, out entry);
            }
            if (entry != null)
            {
                return entry.Result;
            }
            else
            {
                return AddEntry(xSrc);
            }
        }

        public DateTime GetExpire(XPathSource xSrc)
        {
            XPathSourceCacheEntry entry;
            lock (_requests)
            {
                _requests.TryGetValue(xSrc, out entry);
            }
            if (entry != null)
            {
                return entry.Expires;
            }
            else
            {
                // A miss resolves and stores the request, then reports the current time rather
                // than the new entry's expiry.
                AddEntry(xSrc);
                return DateTime.Now;
            }
        }
    }
}
