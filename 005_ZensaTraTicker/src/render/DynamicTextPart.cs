using ZensaTra.Ticker.live;
using System;
using System.Drawing;

namespace ZensaTra.Ticker.render
{
	/// <summary>
	/// A live field: it keeps the source and run style so its text can be rendered again at the
	/// stored Position.
	/// </summary>
	public class DynamicTextPart : TextPart
	{
		public RunProperties Properties { get; private set; }

		public ILiveSource Source { get; private set; }

		/// <summary>
		/// Set by RenderLiveText to where the reserved slot starts in the static bitmap.
		/// </summary>
		public Point Position { get; set; }

		//in case of an XPathSource, there might be a fixed width...
		public int FixedWidth { get => Source.FixedWidth; }

		public DynamicTextPart(RunProperties properties, ILiveSource source)
		{
			Properties = properties;
			Source = source;
		}

		/// <summary>
		/// checks, whether the text part needs an update since the given time
		/// </summary>
		/// <param name="lastUpdate"></param>
		/// <returns></returns>
		public bool NeedsUpate(DateTime lastUpdate)
		{
			// Only XPath sources report a need for updates; other sources never do.
			if (Source is ZensaTra.Ticker.live.XPathSource xsource)
			{
				return xsource.NeedsUpdate(lastUpdate);
			}
			return false;
		}
	}
}
