/*
 * Contract for a source that returns text and a JSON string and has a settable fixed width.
 */
using System;

namespace ZensaTra.Ticker.live { 
    public interface ILiveSource
    {
        int FixedWidth { get; set; }
        String GetText();
        String GetJsonString();
    }
}
