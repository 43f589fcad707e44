using System;
using System.Collections.Generic;
using System.Drawing;
using System.Xml.Serialization;
using ZensaTra.Ticker.render;
using ZensaTra.Ticker.live;

namespace ZensaTra.Ticker.live
{
    /// <summary>
    /// Holds the static part of a rendered text together with the parts that change over time.
    /// </summary>
    public class RealLiveTextBitmap
    {
        /// <summary>
        /// Timestamp of the last update.
        /// Do not modify if you want to keep the update intervals.
        /// </summary>
        private DateTime _lastUpdate = DateTime.MinValue;

        private List<DynamicTextPart> _lDynamicParts;

        public Bitmap StaticPart { get; set; }

        /// <summary>
        /// Callers should set this after re-rendering so that NeedsUpdate compares against the
        /// latest render.
        /// </summary>
        public DateTime LastUpdate { get { return _lastUpdate; } set { _lastUpdate = value; } }

        public List<DynamicTextPart> DynamicParts { get { return _lDynamicParts; } }

        public RealLiveTextBitmap()
        {
            _lDynamicParts = new List<DynamicTextPart>();
        }

        /// <summary>
        /// Checks if a re-creation of the bitmap is sensable.
        /// (Update of DateTimes, etc.)
        /// </summary>
        /// <returns></returns>
        public bool NeedsUpdate()
        {
            // Returns true as soon as one dynamic part reports that it is out of date. With no
            // dynamic parts it never does.
            foreach (var item in _lDynamicParts)
            {
                if (item.NeedsUpate(_lastUpdate))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
