/*
 * Converts a WPF run's formatting into GDI+ drawing values. A solid foreground becomes TextColor
 * and TextBrush, and both stay black otherwise. Bold, italic and underline become FontStyle flags,
 * and the font is built in pixel units.
 */
using System.Drawing;

namespace ZensaTra.Ticker.render
{
	public class RunProperties
	{
		public System.Drawing.Color TextColor
		{
			get;
			private set;
		}

		public Brush TextBrush
		{
			get;
			private set;
		}

		public FontStyle FontStyle
		{
			get;
			private set;
		}

		public Font Font { get; set; }

		public bool AntiAlias { get; set; }

		public string InternalFontName { get; set; }

		public RunProperties(System.Windows.Documents.Run run, bool antialias, string internalFontName)
		{
			// read properties
			System.Windows.Media.SolidColorBrush scb = run.Foreground as System.Windows.Media.SolidColorBrush;
			TextColor = System.Drawing.Color.Black;
			TextBrush = Brushes.Black;
			if (scb != null)
			{
				TextColor = System.Drawing.Color.FromArgb(scb.Color.A, scb.Color.R, scb.Color.G, scb.Color.B);
				TextBrush = new SolidBrush(TextColor);
			}

			System.Drawing.FontStyle fs = System.Drawing.FontStyle.Regular;
			if (run.FontWeight == System.Windows.FontWeights.Bold)
			{
				fs |= System.Drawing.FontStyle.Bold;
			}
			if (run.FontStyle == System.Windows.FontStyles.Italic)
			{
				fs |= System.Drawing.FontStyle.Italic;
			}
			if (run.TextDecorations == System.Windows.TextDecorations.Underline)
			{
				fs |= System.Drawing.FontStyle.Underline;
			}
			FontStyle = fs;
			// WPF font sizes are device-independent pixels, so GraphicsUnit.Pixel keeps the run's
			// size number unchanged.
			Font = new System.Drawing.Font(run.FontFamily.Source, (float)run.FontSize, fs, GraphicsUnit.Pixel);
			AntiAlias = antialias;
			InternalFontName = internalFontName;
		}
	}
}
