/*
 * Turns a WPF FlowDocument into GDI+ bitmaps for the ticker. Runs are collected in document order
 * and grouped into lines at each paragraph end. Each run is rendered to its own bitmap, with
 * either a TrueType font or an 8-pixel internal bitmap font, and the lines are then stacked
 * vertically and aligned left, center or right. Runs inside a hyperlink whose Tag holds JSON are
 * resolved through a live source. RenderLiveText keeps fixed-width live parts apart, with their
 * positions, so RenderLiveText2Bitmap can redraw them with fresh text over the static background.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.Text;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Bitmap = System.Drawing.Bitmap;
using Brush = System.Drawing.Brush;
using Brushes = System.Drawing.Brushes;
using Color = System.Drawing.Color;
using Font = System.Drawing.Font;
using FontStyle = System.Drawing.FontStyle;
using GraphicsUnit = System.Drawing.GraphicsUnit;
using PixelFormat = System.Drawing.Imaging.PixelFormat;
using Point = System.Drawing.Point;
using Rectangle = System.Drawing.Rectangle;
using Size = System.Drawing.Size;
using SizeF = System.Drawing.SizeF;
using SolidBrush = System.Drawing.SolidBrush;
using TextRenderingHint = System.Drawing.Text.TextRenderingHint;
using ZensaTra.Ticker.live;
using ZensaTra.Ticker.Fonts;
using ZensaTra.Ticker.render;

namespace ZensaTra.Ticker
{
	public class TextRenderer
	{
		/// <summary>
		/// Shared by every measure and draw call so that measured widths match the drawn text: it
		/// uses typographic layout without the default padding, and trailing spaces count in the
		/// width.
		/// </summary>
		private static readonly StringFormat STRING_FMT;
		/// <summary>
		/// Single-byte code page: each character becomes one byte, used directly as an index 0–255
		/// into an internal font's letter maps.
		/// </summary>
		internal static readonly Encoding ENCODING = Encoding.GetEncoding("windows-1252");

		static TextRenderer()
		{
			StringFormat format = new StringFormat(StringFormat.GenericTypographic)
			{
				Trimming = StringTrimming.None
			};
			format.FormatFlags |= StringFormatFlags.MeasureTrailingSpaces;

			STRING_FMT = format;
		}

		public static Bitmap RenderTextBitmap(FlowDocument doc, TextAlignment alignment, string internalFontName)
		{
			return RenderTextBitmap(doc, alignment, internalFontName, false);
		}

		public static Bitmap RenderTextBitmap(FlowDocument doc, TextAlignment alignment, bool antiAlias)
		{
			return RenderTextBitmap(doc, alignment, null, antiAlias);
		}

		public static Bitmap RenderTextBitmap(FlowDocument doc, TickerText text)
		{
			return RenderTextBitmap(doc, text.TextAlignment, text.InternalFontName, text.IsAntiAliased);
		}

		/// <summary>
		/// create a bitmap from the given flow document.
		/// </summary>
		/// <param name="doc">the document to convert to a bitmap.</param>
		/// <param name="alignment">alignment of the flowdocument to create the bitmap from.</param>
		/// <param name="internalFontName">if not null, an internal font is rendered.</param>
		/// <param name="antiAlias">if true, the text is rendered antialiased when not using an internal bitmap.</param>
		internal static Bitmap RenderTextBitmap(FlowDocument doc, TextAlignment alignment, string internalFontName, bool antiAlias)
		{
			if (doc == null)
			{
				throw new ArgumentNullException(nameof(doc));
			}

			// A document with no visible text still yields a valid 1×1 bitmap, since callers draw
			// the result.
			if (IsFlowDocumentEmpty(doc))
			{
				return new Bitmap(1, 1);
			}

			// parts collects the bitmaps of the current line; lineParts receives it whenever a
			// non-run element (a paragraph end) or an empty run arrives, so each paragraph becomes
			// one line.
			List<List<Bitmap>> lineParts = new List<List<Bitmap>>();
			List<Bitmap> parts = new List<Bitmap>();

			foreach (TextElement elem in GetRunsAndParagraphs(doc))
			{
				Run r = elem as Run;
				if (r != null && r.Text.Length > 0)
				{
					if (internalFontName != null)
					{
						parts.Add(CreateTextBitmapWithInternalFont(r, internalFontName));
					}
					else
					{
						parts.Add(CreateTextBitmap(r, antiAlias));
					}
				}
				else
				{
					lineParts.Add(parts);
					parts = new List<Bitmap>();
				}
			}

			// First pass: a line's width is the sum of its part widths and its height is that of
			// its tallest part; the canvas is as wide as the widest line and as tall as all lines
			// together.
			int[] heights = new int[lineParts.Count];
			int[] widths = new int[lineParts.Count];
			int w = 0, h = 0;

			int idx = 0;
			foreach (List<Bitmap> line in lineParts)
			{
				foreach (Bitmap bmp in line)
				{
					widths[idx] += bmp.Width;
					heights[idx] = Math.Max(heights[idx], bmp.Height);
				}
				w = Math.Max(w, widths[idx]);
				h += heights[idx];
				idx++;
			}

			// Lines with no parts add zero to both sums; if nothing measurable remains, a 1×1
			// bitmap is returned, because Bitmap rejects a zero size.
			if (h <= 0 || w <= 0)
			{
				return new Bitmap(1, 1);
			}

			Bitmap result = new Bitmap(w, h, PixelFormat.Format32bppArgb);
			Point offsets = new Point(0, 0);
			idx = 0;
			using (Graphics g = Graphics.FromImage(result))
			{
				foreach (List<Bitmap> line in lineParts)
				{
					// Example: canvas w = 100 and a line of width 60 give X = 20 when centered, 40
					// when right-aligned, and 0 for any other alignment.
					if (alignment == TextAlignment.Center)
					{
						offsets.X = (w - widths[idx]) / 2;
					}
					else if (alignment == TextAlignment.Right)
					{
						offsets.X = w - widths[idx];
					}
					else
					{
						offsets.X = 0;
					}
					foreach (Bitmap bmp in line)
					{
						g.DrawImageUnscaled(bmp, offsets);
						offsets.X += bmp.Width;
					}
					// Lines are stacked top to bottom, each advancing by its own tallest part.
					offsets.Y += heights[idx];
					idx++;
				}
			}
			return result;
		}

		/// <summary>
		/// Creates a RealLiveTextBitmap.
		/// </summary>
		internal static RealLiveTextBitmap RenderLiveText(FlowDocument doc, TextAlignment alignment, string internalFontName, bool antiAlias)
		{
			if (doc == null)
			{
				throw new ArgumentNullException(nameof(doc));
			}

			if (IsFlowDocumentEmpty(doc))
			{
				// Unlike RenderTextBitmap, an empty document gives null here, so callers must
				// check the result.
				return null;
			}

			RealLiveTextBitmap result = new RealLiveTextBitmap();
			List<List<TextPart>> lineParts = new List<List<TextPart>>();
			List<TextPart> parts = new List<TextPart>();

			// Same line grouping as RenderTextBitmap, but each run becomes a TextPart that is
			// either static or tied to a live source.
			foreach (TextElement elem in GetRunsAndParagraphs(doc))
			{
				Run r = elem as Run;
				if (r != null && r.Text.Length > 0)
				{
					parts.Add(CreateTextPart(r, antiAlias, internalFontName));
				}
				else
				{
					lineParts.Add(parts);
					parts = new List<TextPart>();
				}
			}

			// create the new bitmap and draw stuff in it.
			int[] heights = new int[lineParts.Count];
			int[] widths = new int[lineParts.Count];
			int w = 0, h = 0;

			int idx = 0;
			foreach (List<TextPart> line in lineParts)
			{
				foreach (TextPart part in line)
				{
					DynamicTextPart dyn = part as DynamicTextPart;
					if (dyn != null)
					{
						// A dynamic part reserves exactly its source's fixed width, whatever its
						// placeholder bitmap measures, so later parts on the line keep their
						// positions when the live text changes.
						widths[idx] += dyn.FixedWidth;
					}
					else
					{
						widths[idx] += part.StaticBitmap.Width;
					}
					heights[idx] = Math.Max(heights[idx], part.StaticBitmap.Height);
				}
				w = Math.Max(w, widths[idx]);
				h += heights[idx];
				idx++;
			}

			Bitmap bmp = new Bitmap(w, h, PixelFormat.Format32bppArgb);
			Point offsets = new Point(0, 0);
			idx = 0;
			using (Graphics g = Graphics.FromImage(bmp))
			{
				foreach (List<TextPart> line in lineParts)
				{
					if (alignment == TextAlignment.Center)
					{
						offsets.X = (w - widths[idx]) / 2;
					}
					else if (alignment == TextAlignment.Right)
					{
						offsets.X = w - widths[idx];
					}
					else
					{
						offsets.X = 0;
					}
					foreach (TextPart part in line)
					{
						DynamicTextPart dynamicPart = part as DynamicTextPart;
						if (dynamicPart != null)
						{
							// Dynamic parts are not drawn into the static bitmap; only their
							// top-left position is recorded, and the part is handed to the result
							// for later redraws.
							dynamicPart.Position = offsets;
							result.DynamicParts.Add(dynamicPart);
							offsets.X += dynamicPart.FixedWidth;
						}
						else
						{
							g.DrawImageUnscaled(part.StaticBitmap, offsets);
							offsets.X += part.StaticBitmap.Width;
						}
					}
					offsets.Y += heights[idx];
					idx++;
				}
			}
			result.StaticPart = bmp;
			return result;
		}


		/// <summary>
		/// A hyperlink Tag holding JSON is parsed into a live source. A positive FixedWidth makes a
		/// DynamicTextPart whose placeholder shows the run's own text at that width; otherwise the
		/// source's current text is rendered once as a static part. Parse or fetch failures are
		/// swallowed and fall back to the run's text.
		/// </summary>
		private static TextPart CreateTextPart(Run run, bool antialias, string internalFont)
		{
			RunProperties propsr = new RunProperties(run, antialias, internalFont);
			string text = null;
			Hyperlink hl = run.Parent as Hyperlink;
			if (hl != null)
			{
				string jsonData = hl.Tag as string;
				if (!string.IsNullOrEmpty(jsonData))
				{
					try
					{
						ILiveSource source = AbstractLiveSource.CreateFromJson(jsonData);
						if (source.FixedWidth > 0)
						{
							return new DynamicTextPart(propsr, source)
							{
								StaticBitmap = RenderText(run.Text, propsr, source.FixedWidth)
							};
						}
						else
						{
							text = source.GetText();
						}
					}
					catch (Exception)
					{ }
				}
			}
			if (text == null)
			{
				text = run.Text;
			}

			return new StaticTextPart(RenderText(text, propsr, 0));
		}

		/// <summary>
		/// Uses the internal bitmap font whenever a font name was given, otherwise the run's
		/// TrueType font; a fixedWidth of 0 means the bitmap is sized to the text.
		/// </summary>
		private static Bitmap RenderText(string text, RunProperties props, int fixedWidth)
		{
			if (props.InternalFontName != null)
			{
				return RenderTextInternal(text, props, fixedWidth);
			}
			else
			{
				return RenderTextTrueType(text, props, fixedWidth);
			}
		}

		private static Bitmap RenderTextTrueType(string text, RunProperties props, int fixedWidth)
		{
			Size textSize;
			using (Bitmap tmp = new Bitmap(1, 1))
			{
				using (Graphics gdc = Graphics.FromImage(tmp))
				{
					gdc.TextRenderingHint = TextRenderingHint.SingleBitPerPixelGridFit;
					// Measured with the same single-bit hint and format as the draw below; the
					// width is rounded up, or replaced by fixedWidth when that is positive.
					SizeF txsize = gdc.MeasureString(text, props.Font, new PointF(0, 0), STRING_FMT);
					// determine the bitmap length. add an undefined unit to account for y-overflow; otherwise the result would be cropped
					textSize = new Size(fixedWidth > 0 ? fixedWidth : (int)Math.Ceiling(txsize.Width), (int)Math.Ceiling(txsize.Height));
				}
			}

			// Width is at least 1 so empty text still gives a valid bitmap; the extra row keeps
			// glyph parts below the measured height from being cropped.
			Bitmap bmp = new Bitmap(Math.Max(1, textSize.Width), textSize.Height + 1);
			using (Graphics g = Graphics.FromImage(bmp))
			{
				if (props.AntiAlias)
				{
					g.TextRenderingHint = TextRenderingHint.AntiAliasGridFit;
				}
				else
				{
					g.TextRenderingHint = TextRenderingHint.SingleBitPerPixelGridFit;
				}
				g.DrawString(text, props.Font, props.TextBrush, new PointF(0, 0), STRING_FMT);
			}
			return bmp;
		}

		private static Bitmap RenderTextInternal(string text, RunProperties props, int fixedWidth)
		{
			// prepare text
			// do NOT use UTF8 here, as it produces different results than expected
			// e.g. 254 is "-", but in UTF8 it is "þ"
			ColorMatrix m = new ColorMatrix();
			// Scales the font bitmap's red, green and blue channels by the text color while
			// keeping alpha: for example, a white glyph pixel with TextColor R = 128 comes out
			// with red of about 128.
			m.Matrix00 = props.TextColor.R / 255f;
			m.Matrix11 = props.TextColor.G / 255f;
			m.Matrix22 = props.TextColor.B / 255f;
			m.Matrix33 = 1.0f;
			m.Matrix44 = 1.0f;

			var mIA = new ImageAttributes();
			mIA.SetColorMatrix(m);
			InternalFont iFont = InternalFonts.GetFont(props.InternalFontName);

			// Internal glyphs are 8 pixels tall; the scratch buffer gives room for 1000 columns
			// before it is cut to the pen position.
			Bitmap buf = new Bitmap(1000, 8);
			int posX = 0;
			int y = 0;

			using (Graphics g = Graphics.FromImage(buf))
			{
				byte[] bText = ENCODING.GetBytes(text);
				foreach (byte t in bText)
				{
					// A byte whose position is -1 has no glyph and only advances the pen by
					// SpaceLength. Example: glyphs of width 5 and 3 move the pen by 6 and then 4,
					// to posX = 10.
					if (iFont.LetterMapPositions[t] != -1)
					{
						g.DrawImage(iFont.FontBitmap,
								new Rectangle(posX, y, iFont.LetterMapWidths[t], 8),
								iFont.LetterMapPositions[t],
								0, iFont.LetterMapWidths[t], 8, GraphicsUnit.Pixel, mIA);

						posX += iFont.LetterMapWidths[t] + 1; // we need one spacing pixel after each letter
					}
					else
					{
						posX += iFont.SpaceLength;
					}
				}
			}

			// A zero fixed width means the bitmap is trimmed to the pen position, which includes
			// the last spacing pixel; it is at least 1 so empty text still makes a valid bitmap.
			Bitmap pBuf = new Bitmap(Math.Max(1, fixedWidth > 0 ? fixedWidth : posX), 8);
			using (Graphics g = Graphics.FromImage(pBuf))
			{
				g.DrawImageUnscaled(buf, 0, 0);
			}
			buf.Dispose();
			return pBuf;
		}

		/// <summary>
		/// Builds the current frame for live text: copies the static background, asks each dynamic
		/// part's source for its text now, renders that text at the part's fixed width and draws it
		/// at the position recorded by RenderLiveText.
		/// </summary>
		public static Bitmap RenderLiveText2Bitmap(RealLiveTextBitmap bmpDyn)
		{
			Bitmap result = new Bitmap(bmpDyn.StaticPart.Width, bmpDyn.StaticPart.Height);
			using (Graphics g = Graphics.FromImage(result))
			{
				g.DrawImageUnscaled(bmpDyn.StaticPart, 0, 0);
				foreach (DynamicTextPart dyn in bmpDyn.DynamicParts)
				{
					string text = dyn.Source.GetText();
					using (Bitmap part = RenderText(text, dyn.Properties, dyn.FixedWidth))
					{
						g.DrawImageUnscaled(part, dyn.Position);
					}
				}
			}
			return result;
		}

		/// <summary>
		/// TrueType path of RenderTextBitmap: converts the run's brush and its weight, style and
		/// underline to GDI+ values (black when the foreground is not a solid color), resolves the
		/// text through GetTextFromRun, then measures and draws it the same way RenderTextTrueType
		/// does.
		/// </summary>
		private static Bitmap CreateTextBitmap(Run run, bool antialias)
		{
			// read properties
			SolidColorBrush scb = run.Foreground as SolidColorBrush;
			Brush clrbrush = Brushes.Black;
			if (scb != null)
			{
				var c = scb.Color;
				clrbrush = new SolidBrush(Color.FromArgb(c.A, scb.Color.R, scb.Color.G, scb.Color.B));
			}

			FontStyle fs = FontStyle.Regular;
			if (run.FontWeight == FontWeights.Bold)
			{
				fs |= FontStyle.Bold;
			}
			if (run.FontStyle == FontStyles.Italic)
			{
				fs |= FontStyle.Italic;
			}
			if (run.TextDecorations == TextDecorations.Underline)
			{
				fs |= FontStyle.Underline;
			}
			Font ft = new Font(run.FontFamily.Source, (float)run.FontSize, fs, GraphicsUnit.Pixel);

			// render the run as bitmap
			RunInformation info = GetTextFromRun(run);
			Size textSize = new Size();
			using (Bitmap tmp = new Bitmap(1, 1))
			{
				using (Graphics gdc = Graphics.FromImage(tmp))
				{
					gdc.TextRenderingHint = TextRenderingHint.SingleBitPerPixelGridFit;
					SizeF txsize = gdc.MeasureString(info.text, ft, new PointF(0, 0), STRING_FMT);
					// determine the bitmap length. add an undefined unit to account for y-overflow; otherwise the result would be cropped
					textSize = new Size(info.fixedWidth > 0 ? info.fixedWidth : (int)Math.Ceiling(txsize.Width), (int)Math.Ceiling(txsize.Height));
				}
			}

			Bitmap bmp = new Bitmap(Math.Max(1, textSize.Width), textSize.Height + 1);
			using (Graphics g = Graphics.FromImage(bmp))
			{
				if (antialias)
				{
					g.TextRenderingHint = TextRenderingHint.AntiAliasGridFit;
				}
				else
				{
					g.TextRenderingHint = TextRenderingHint.SingleBitPerPixelGridFit;
				}
				g.DrawString(info.text, ft, clrbrush, new PointF(0, 0), STRING_FMT);
			}
			return bmp;
		}

		/// <summary>
		/// Text resolved for a run, plus a width to force, where 0 means the bitmap is sized to the
		/// text.
		/// </summary>
		private struct RunInformation
		{
			public string text;
			public int fixedWidth;
		}

		/// <summary>
		/// Determines a run's text.
		/// If the run is part of a hyperlink, will try to do some live information retrivial.
		/// </summary>
		/// <param name="run"></param>
		/// <returns>The run's text or a result from a live source.</returns>
		private static RunInformation GetTextFromRun(Run run)
		{
			// if the run is a hyperlink
			RunInformation result = new RunInformation()
			{
				fixedWidth = 0
			};
			if (run.Parent is Hyperlink)
			{
				Hyperlink hl = (Hyperlink)run.Parent;
				// ... and has a live information source attached
				string jsonData = hl.Tag as string;
				if (!string.IsNullOrEmpty(jsonData))
				{
					try
					{
						ILiveSource source = AbstractLiveSource.CreateFromJson(jsonData);
						// Only an XPathSource contributes a fixed width here; other sources are
						// drawn at their natural width.
						if (source is XPathSource xsource)
						{
							result.fixedWidth = xsource.FixedWidth;
						}
						result.text = source.GetText();
						return result;
					}
					catch(Exception)
					{ }
				}
			}
			// Reached when the run is not in a hyperlink, the Tag is empty, or creating or
			// querying the live source threw.
			result.text = run.Text;
			// ... and the source cannot be determined
			// return run's text
			return result;
		}

		/// <summary>
		/// Renders a run into a bitmap using an internal bitmap font.
		/// </summary>
		private static Bitmap CreateTextBitmapWithInternalFont(Run run, string fontName)
		{
			// set up the text's color
			SolidColorBrush scb = run.Foreground as SolidColorBrush;
			// A new ColorMatrix is the identity, so a non-solid foreground leaves the font
			// bitmap's colors unchanged. ScR, ScG and ScB are the color's scRGB floats, not the
			// R/255 values used in RenderTextInternal.
			ColorMatrix m = new ColorMatrix();
			if (scb != null)
			{
				m.Matrix00 = scb.Color.ScR;
				m.Matrix11 = scb.Color.ScG;
				m.Matrix22 = scb.Color.ScB;
				m.Matrix33 = 1.0f;
				m.Matrix44 = 1.0f;
			}

			var mIA = new ImageAttributes();
			mIA.SetColorMatrix(m);
			InternalFont iFont = InternalFonts.GetFont(fontName);

			RunInformation info = GetTextFromRun(run);

			// prepare text
			// do NOT use UTF8 here, as it produces different results than expected
			// e.g. 254 is "-", but in UTF8 it is "þ"

			Bitmap buf = new Bitmap(1000, 8);
			int posX = 0;
			using (Graphics g = Graphics.FromImage(buf))
			{
				byte[] bText = ENCODING.GetBytes(info.text);
				foreach (byte t in bText)
				{
					if (iFont.LetterMapPositions[t] != -1)
					{
						g.DrawImage(iFont.FontBitmap,
								new Rectangle(posX, 0, iFont.LetterMapWidths[t], 8),
								iFont.LetterMapPositions[t],
								0, iFont.LetterMapWidths[t], 8, GraphicsUnit.Pixel, mIA);

						posX += iFont.LetterMapWidths[t] + 1; // we need one spacing pixel after each letter
					}
					else
					{
						posX += iFont.SpaceLength;
					}
				}
			}

			// The final width is the live source's fixed width when positive, otherwise the pen
			// position, which includes the trailing spacing pixel.
			Bitmap pBuf = new Bitmap(info.fixedWidth > 0 ? info.fixedWidth : posX, 8);
			using (Graphics g = Graphics.FromImage(pBuf))
			{
				g.DrawImageUnscaled(buf, 0, 0);
			}
			buf.Dispose();
			return pBuf;
		}

		/// <summary>
		/// Walks the document's content positions and yields each Run or Paragraph at the position
		/// just before its end tag, so runs come before the paragraph that closes their line. For a
		/// run inside a hyperlink, the pointer moves one extra context position before the common
		/// step below.
		/// </summary>
		private static IEnumerable<TextElement> GetRunsAndParagraphs(FlowDocument doc)
		{
			TextPointer pos = doc.ContentStart;
			while (pos != null && pos.CompareTo(doc.ContentEnd) <= 0)
			{
				if (pos.GetPointerContext(LogicalDirection.Forward) == TextPointerContext.ElementEnd)
				{
					if (pos.Parent is Run)
					{
						Run r = (Run)pos.Parent;
						if (r.Parent is Hyperlink)
						{
							yield return r;
							pos = pos.GetNextContextPosition(LogicalDirection.Forward);
						}
						else
						{
							yield return (Run)pos.Parent;
						}
					}
					else if (pos.Parent is Paragraph)
					{
						yield return ((Paragraph)pos.Parent);
					}
				}
				pos = pos.GetNextContextPosition(LogicalDirection.Forward);
			}
		}

		/// <summary>
		/// Wraps the bitmap's locked pixels as a WPF BitmapSource using the bitmap's DPI, the
		/// Pbgra32 layout and the lock's stride; the buffer size is stride times height.
		/// </summary>
		public static BitmapSource CreateBitmapSource(Bitmap bitmap)
		{
			var rect = new Rectangle(0, 0, bitmap.Width, bitmap.Height);
			var bitmapData = bitmap.LockBits(rect, ImageLockMode.ReadOnly, bitmap.PixelFormat);
			var result = BitmapSource.Create(
				bitmap.Width, bitmap.Height,
				bitmap.HorizontalResolution, bitmap.VerticalResolution,
				System.Windows.Media.PixelFormats.Pbgra32,
				null,
				bitmapData.Scan0,
				bitmapData.Stride * bitmap.Height,
				bitmapData.Stride);
			bitmap.UnlockBits(bitmapData);
			return result;
		}

		/// <summary>
		/// Decides whether text is present through GetTextFromRun, so a run with empty text still
		/// makes the document non-empty when its live source returns text; this may query the live
		/// source.
		/// </summary>
		private static bool IsFlowDocumentEmpty(FlowDocument doc)
		{
			foreach (TextElement elem in GetRunsAndParagraphs(doc))
			{
				if (elem is Run elemr && !string.IsNullOrEmpty(GetTextFromRun(elemr).text))
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Draws the text in white on a bitmap 200 pixels wide and as tall as the font size, then
		/// returns the first row from the top with any pixel whose blue component is nonzero, or 0
		/// when no pixel is lit. Example: text whose first ink lies on row 3 returns 3.
		/// </summary>
		public static int GetBlackBarOffset(string text, Font ft)
		{
			Bitmap b = new Bitmap(200, (int)ft.Size);
			using (Graphics g = Graphics.FromImage(b))
			{
				g.DrawString(text, ft, Brushes.White, 0, 0);
			}
			int pos = 0;
			for (int y = 0; y < b.Height && pos == 0; y++)
			{
				for (int x = 0; x < b.Width && pos == 0; x++)
				{
					if (b.GetPixel(x, y).B > 0)
					{
						pos = y;
					}
				}
			}
			return pos;
		}
	}
}
