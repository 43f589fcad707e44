/*
 * A modal color dialog that restores stored color swatches from an XML file in the user's roaming
 * application data folder when it loads, and writes them back when the user confirms. Clicking a
 * swatch copies its color into HSSelector. Double-clicking a swatch or pressing OK saves the
 * swatches and closes the dialog with a true result. Dragging from the preview starts a copy drag
 * that carries HSSelector's color as text.
 */
using Microsoft.Win32;
using System;
using System.IO;
using System.Xml;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Text;

namespace ZensaTra.GuiComponents.ColorPicker
{
	public partial class ColorPicker : Window
	{

		#region private const
		private static readonly string USER_CONFIG_PATH = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + Path.DirectorySeparatorChar + "ZensaTra GmbH";

		private static readonly string USER_COLORS_FILE = USER_CONFIG_PATH + Path.DirectorySeparatorChar + "ColorPickerColors.xml";

		#endregion



		public static DependencyProperty SelectedColorProperty = DependencyProperty.Register("SelectedColor", typeof(Color), typeof(ColorPicker));

		public Color SelectedColor
		{
			get
			{
				return (Color)GetValue(SelectedColorProperty);
			}
			set
			{
				this.SetValue(SelectedColorProperty, value);
			}
		}

		#region private vars

		readonly SolidColorBrush _previewBrush;

		Point _ptMouseDown = new Point();

		bool isDraggin;

		#endregion

		static ColorPicker()
		{
			if (!Directory.Exists(USER_CONFIG_PATH))
			{
				try
				{
					Directory.CreateDirectory(USER_CONFIG_PATH);
				}
				catch
				{}
			}
		}

		public ColorPicker()
		{
			InitializeComponent();

			this._previewBrush = new SolidColorBrush(Colors.Red);

			Loaded += Loaded_Handler;
		}

		private void Loaded_Handler(object sender, RoutedEventArgs rArgs)
		{
			if (File.Exists(USER_COLORS_FILE))
			{
				XmlTextReader rdr = null;

				try
				{
					rdr = new XmlTextReader(USER_COLORS_FILE);
					rdr.DtdProcessing = DtdProcessing.Ignore;
					rdr.XmlResolver = null;

					// Stored swatches start at child index 8 of _storeGrid, and each Color element
					// in file order fills the next child: the first element goes to index 8, the
					// second to 9.
					int index = 8;

					// ReadElementContentAsString already moves the reader past the element, so
					// Read is called only for other nodes. The loop ends once the reader leaves
					// the Initial and Interactive states, for example at end of file.
					while ((rdr.ReadState == ReadState.Initial) || (rdr.ReadState == ReadState.Interactive))
					{
						if ((rdr.NodeType == XmlNodeType.Element) && (rdr.LocalName == "Color"))
						{
							Color col = (Color)ColorConverter.ConvertFromString(rdr.ReadElementContentAsString());

							((ColorStore)this._storeGrid.Children[index++]).Color = col;
						}
						else
							rdr.Read();
					}

					rdr.Close();
				}
				finally
				{
					if (rdr != null)
					{
						try
						{
							rdr.Close();
						}
						catch
						{}
					}
					rdr = null;
				}
			}
		}
		#region drag'n'drop 
		private void ColorPreviewGiveFeedback(object sender, GiveFeedbackEventArgs e)
		{
			e.UseDefaultCursors = true;
			e.Handled = true;
		}

		private void ColorPreviewDragEnableDown(object sender, MouseButtonEventArgs e)
		{
			// Stores the press point in window coordinates so the move handler can measure how far
			// the pointer has travelled.
			_ptMouseDown = e.GetPosition(null);
		}

		private void ColorPreviewDragEnableMove(object sender, MouseEventArgs e)
		{
			// isDraggin stays true while DoDragDrop runs, which blocks until the drop ends, so
			// move events in that time don't start a second drag.
			if (e.LeftButton == MouseButtonState.Pressed && !isDraggin)
			{
				Point ptCurrent = e.GetPosition(null);
				// A drag starts only once the pointer has moved farther than the system minimum
				// drag distance on either axis.
				if ((Math.Abs(ptCurrent.X - _ptMouseDown.X) > SystemParameters.MinimumHorizontalDragDistance) ||
					(Math.Abs(ptCurrent.Y - _ptMouseDown.Y) > SystemParameters.MinimumVerticalDragDistance))
				{
					isDraggin = true;
					// Color.ToString gives the #AARRGGBB form, e.g. "#FFFF0000" for opaque red,
					// and the drop target receives it as plain text.
					string s = HSSelector.SelectedColor.ToString();
					DataObject oData = new DataObject(DataFormats.Text, s);
					DragDrop.DoDragDrop(_colorPreview, oData, DragDropEffects.Copy);
					isDraggin = false;
				}
			}
		}
		#endregion

		private void OnStoredColorClick(object sender, MouseButtonEventArgs e)
		{
			var store = sender as ColorStore;
			if (store != null)
			{
				Color col = store.Color;

				HSSelector.SelectedColor = store.Color;
			}
		}

		private void OnStoredColorDoubleClick(object sender, MouseButtonEventArgs e)
		{
			var store = sender as ColorStore;
			if (store != null)
			{
				SaveUserColors();

				// Setting DialogResult closes the window and returns true to the ShowDialog
				// caller.
				DialogResult = true;
			}
		}

		private void ButtonOKClick(object sender, RoutedEventArgs e)
		{
			SaveUserColors();

			DialogResult = true;
		}

		private void SaveUserColors()
		{
			XmlTextWriter wrt = null;

			try
			{
				wrt = new XmlTextWriter(USER_COLORS_FILE, System.Text.Encoding.UTF8);

				wrt.WriteStartDocument();

				wrt.WriteStartElement("ColorPicker");

				// Writes one Color element per child from index 8 on, in the order Loaded_Handler
				// reads them back. A child that is not a ColorStore is written as black so that
				// later entries keep their positions.
				for (int l = 8; l < _storeGrid.Children.Count; l++)
				{
					var colStor = _storeGrid.Children[l] as ColorStore;

					if (colStor != null)
					{
						wrt.WriteElementString("Color", colStor.Color.ToString());
					}
					else
						wrt.WriteElementString("Color", Colors.Black.ToString());
				}
			}

			finally
			{
				if (wrt != null)
				{
					try
					{
						wrt.Close();
					}
					catch
					{ }
					wrt = null;
				}
			}
		}

	}
}
