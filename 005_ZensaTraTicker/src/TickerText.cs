/*
 * Holds a ticker text's rendered bitmap, its layout settings and its source document, and
 * recomputes the text's drawing position whenever a notifying property is set. The effect classes
 * read Resolution, TextBitmap and CentralPosition to place each frame. The position depends on
 * alignment, resolution, bitmap width and both offsets, so it is only current after one of the
 * notifying setters has run.
 */
using System;
using System.Windows.Documents;
using System.Windows;
using System.Xml;
using System.ComponentModel;
using System.Drawing;
using ZensaTra.Ticker.live;

namespace ZensaTra.Ticker
{
	public class TickerText : INotifyPropertyChanged
	{
		private System.Drawing.Size _resolution = new System.Drawing.Size(5,5);
		private FlowDocument _fdText;
		private XmlDocument _textXML;
		private Bitmap _bmpText = new Bitmap(1, 1);
		private RealLiveTextBitmap _realLiveText;
		private TextAlignment _txtAlign;
		System.Drawing.Point _centralPos = new System.Drawing.Point(0, 0);
		int _offsetHor;
		int _offsetVer;
		private String _internalFontName = null;
		private bool _antialias;		

		public event PropertyChangedEventHandler PropertyChanged;

		public System.Drawing.Size Resolution
		{
			get { return _resolution; }
			set { _resolution = value; FirePropertyChanged("Resolution"); }
		}

		/// <summary>
		/// Setting the document also keeps its XML (TextXML), which the ticker definition saves.
		/// </summary>
		public FlowDocument TextFlowDocument
		{
			get { return _fdText; }
			set
			{
				_fdText = value;
				// The XML is cleared first, so setting a null document leaves no stale XML behind.
				_textXML = null;
				if (value != null)
				{
					_textXML = new XmlDocument();
					// XamlWriter.Save turns the document into XAML text, which is then parsed as
					// XML. Setting TextXML directly does not change the flow document.
					_textXML.LoadXml(System.Windows.Markup.XamlWriter.Save(value));
				}
			}
		}

		public XmlDocument TextXML
		{
			get { return _textXML; }
			set { _textXML = value; }
		}

		public Bitmap TextBitmap
		{
			get { return _bmpText; }
			set { _bmpText = value; FirePropertyChanged("TextBitmap"); }
		}

		public RealLiveTextBitmap RealLiveText
		{
			get { return _realLiveText; }
			set { _realLiveText = value; }
		}
		        
        public TextAlignment TextAlignment
        {
            get { return _txtAlign; }
            set { _txtAlign = value; FirePropertyChanged("TextAlignment"); }
        }


		/// <summary>
		/// This is updated only inside FirePropertyChanged. Setting TextXML, RealLiveText or
		/// InternalFontName, or changing the flow document, leaves it as it was.
		/// </summary>
		public System.Drawing.Point CentralPosition
		{
			get { return _centralPos; }
		}

        public int HorizontalOffset
        {
            get { return _offsetHor; }
            set { _offsetHor = value; FirePropertyChanged("HorizontalOffset"); }
        }

        public int VerticalOffset
        {
            get { return _offsetVer; }
            set { _offsetVer = value; FirePropertyChanged("VerticalOffset"); }
        }
        
        public String InternalFontName
        {
            get { return this._internalFontName; }
            set { this._internalFontName = value; }
        }

		public bool IsAntiAliased
		{
			get { return _antialias; }
			set { _antialias = value; FirePropertyChanged("IsAntiAliased"); }
		}
        
        private void FirePropertyChanged(String name)
		{
            // Example: a resolution width of 200 and a bitmap width of 80 give X 60 when centred
            // and 120 when right aligned. A bitmap wider than the resolution gives a negative X.
            switch (_txtAlign)
            {
                case System.Windows.TextAlignment.Center:
                    _centralPos = new System.Drawing.Point((_resolution.Width - _bmpText.Width) / 2, 0);
                    break;
                case System.Windows.TextAlignment.Right:
                    _centralPos = new System.Drawing.Point(_resolution.Width - _bmpText.Width, 0);
                    break;
                case System.Windows.TextAlignment.Left:
                default:
                    _centralPos = new System.Drawing.Point(0, 0);
                    break;
            }

            // The vertical offset is subtracted, so a positive VerticalOffset moves the text up:
            // offsets 10 and 4 turn (60,0) into (70,-4).
            _centralPos.Offset(_offsetHor, -_offsetVer);
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(name));
		}
	}
}
