/*
 * Lets the user edit one color profile through two linked views: a chart of intensity curves, with
 * a yellow gamma curve rebuilt from the profile's gamma value, and a CIE diagram with draggable
 * white, red, green and blue points. Dragging a point writes its coordinates into the profile, and
 * profile change notifications move the points, select the chosen curve and show the RGB triangle
 * for the FourPoint system. The dialog also saves and loads profiles and applies the parameters to
 * devices through the tool model, with a progress overlay polled by a timer. Value converters for
 * uptime text and a template selector for device rows sit alongside it.
 */
using ColorManagementTool.helper;
using ColorManagementTool.model;
using MahApps.Metro.Controls;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ZensaTra.DPB;
using static ZensaTra.DPB.DPBColorManagementParameters;

using ZensaTra.ColorCalculations;
using ZensaTra.GuiComponents.CurveDiagram;
using ZensaTra.ColorCalculations.gui.Elements;
using Point = System.Windows.Point;
using Microsoft.Win32;
using System.Diagnostics;
using System.Windows.Threading;

namespace ColorManagementTool.gui
{
	/// <summary>
	/// Interaction logic for EditColorProfileDialog.xaml
	/// </summary>
	public partial class EditColorProfileDialog : MetroWindow
	{
		/// <summary>
		/// Taken from the window's EDITMODEL resource, and every profile access goes through it.
		/// </summary>
		private EditColorProfileModel _model;
		/// <summary>
		/// One curve per intensity type, with the Gamma entry swapped by UpdateGammaCurve; the
		/// profile's selected type must be one of these six keys, or the lookups throw
		/// KeyNotFoundException.
		/// </summary>
		private Dictionary<IntensityCurveTypes, DiagramCurve> _curves;
		private MovableCiePoint _whitePoint;
		private MovableCiePoint _redPoint;
		private MovableCiePoint _greenPoint;
		private MovableCiePoint _bluePoint;
		private MovableCiePolygon _rgbTriangle;
		/// <summary>
		/// Polls the tool model every 100 ms while devices are updated; ApplyDevicesClickHandler
		/// starts it and FinishedWorkHandler stops it.
		/// </summary>
		private DispatcherTimer _timerProgress;

		public ColorManagementToolModel Model { get; }
		/// <summary>
		/// Reads through _model on every use, so after the profile is replaced it already returns
		/// the new one.
		/// </summary>
		private CMParameterViewModel CMModel => _model.ColorProfile;

		public DPBColorManagementParameters ColorManagementParameters
		{
			get { return _model.ColorManagementParameters; }
			set { _model.ColorManagementParameters = value; }
		}

		public EditColorProfileDialog(ColorManagementToolModel cmToolModel, DPBColorManagementParameters currentParameters)
		{
			Model = cmToolModel;

			InitializeComponent();

			// The resource exists only once InitializeComponent has loaded the XAML, so this must
			// come after it.
			_model = (EditColorProfileModel)this.Resources["EDITMODEL"];
			_model.ColorManagementParameters = currentParameters;

			// When the whole profile is replaced, the handler is hooked to the new profile so its
			// changes keep reaching the diagrams.
			_model.PropertyChanged += delegate (object sender, PropertyChangedEventArgs eArgs)
			{
				if (eArgs.PropertyName == "ColorProfile")
				{
					CMModel.PropertyChanged += ModelPropertyChangedHandler;
				}
			};

			{

				// initialize intensity curves

				_curves = new Dictionary<IntensityCurveTypes, DiagramCurve>();

				_curves.Add(IntensityCurveTypes.VellaRiaC, new DiagramCurve(DiagramCurve.CURVE_C));
				_curves.Add(IntensityCurveTypes.VellaRiaB, new DiagramCurve(DiagramCurve.CURVE_B, Colors.Green));
				_curves.Add(IntensityCurveTypes.SRGB, new DiagramCurve(DiagramCurve.CURVE_SRGB, Colors.Cyan));
				_curves.Add(IntensityCurveTypes.Linear, new DiagramCurve(DiagramCurve.CURVE_LINEAR, Colors.Magenta));
				_curves.Add(IntensityCurveTypes.Dali, new DiagramCurve(DiagramCurve.CURVE_DALI, Colors.Red));

				foreach (var it in _curves.Values)
				{
					_ctrlCurves.AddCurve(it);
				}

				// This creates the first gamma curve. No Gamma entry exists yet, so there is
				// nothing to remove.
				UpdateGammaCurve(2.2);
			}

			{
				// initialize cie-points

				_whitePoint = new MovableCiePoint(new Point(0.314, 0.324), Colors.Black);
				_redPoint = new MovableCiePoint(new Point(0.640, 0.33), Colors.Black);
				_greenPoint = new MovableCiePoint(new Point(0.30, 0.60), Colors.Black);
				_bluePoint = new MovableCiePoint(new Point(0.15, 0.06), Colors.Black);

				// Only the white point is added to the diagram here; the red, green and blue
				// points are handed to the triangle below instead.
				_cieDiagram.Model.AddElement(_whitePoint);
				// Each drag handler writes the point's new chromaticity pair back into the
				// matching target fields of the profile.
				_whitePoint.ElementMoved += delegate (object sender, EventArgs e)
				{
					var pos = ((MovableCiePoint)sender).Position;
					CMModel.TargetWhiteCx = pos.X;
					CMModel.TargetWhiteCy = pos.Y;
				};

				_redPoint.ElementMoved += delegate (object sender, EventArgs e)
				{
					var pos = ((MovableCiePoint)sender).Position;
					CMModel.TargetRedCx = pos.X;
					CMModel.TargetRedCy = pos.Y;
				};

				_greenPoint.ElementMoved += delegate (object sender, EventArgs e)
				{
					var pos = ((MovableCiePoint)sender).Position;
					CMModel.TargetGreenCx = pos.X;
					CMModel.TargetGreenCy = pos.Y;
				};

				_bluePoint.ElementMoved += delegate (object sender, EventArgs e)
				{
					var pos = ((MovableCiePoint)sender).Position;
					CMModel.TargetBlueCx = pos.X;
					CMModel.TargetBlueCy = pos.Y;
				};

				_rgbTriangle = new MovableCiePolygon(new MovableCiePoint[] { _redPoint, _greenPoint, _bluePoint });
				// The triangle starts hidden. It is shown only in FourPoint mode, and that is
				// evaluated once the profile is known.
				_rgbTriangle.IsVisible = false;
				_cieDiagram.Model.AddElement(_rgbTriangle);
			}

			// Hooks the profile present at construction; later replacements are hooked by the
			// ColorProfile handler above.
			CMModel.PropertyChanged += ModelPropertyChangedHandler;
			// The CCT and Duv sliders move the white point of the same profile.
			_model.WhitePoint.PropertyChanged += ModelPropertyChangedHandler;

			// FinishedWork is subscribed only while the window is loaded and released on Closed,
			// so a closed dialog no longer receives tool events.
			Loaded += delegate (object d, RoutedEventArgs e)
			{
				Model.FinishedWork += FinishedWorkHandler;
			};

			Closed += delegate (object d, EventArgs e)
			{
				Model.FinishedWork -= FinishedWorkHandler;
			};


			// Brings curves, points and triangle in line with the initial profile before the
			// window is shown.
			UpdateDiagramAll();


			// Ticks are queued at Render priority, ahead of input and background work on the
			// dispatcher.
			_timerProgress = new DispatcherTimer(DispatcherPriority.Render);
			_timerProgress.Interval = TimeSpan.FromMilliseconds(100.0);
			_timerProgress.Tick += delegate (object d, EventArgs e)
			{
				progressBarDevices.Value = Model.WorkProgress;
				progressBarDevicesText.Text = Model.WorkDescription;
			};
		}


		/// <summary>
		/// Pushes every profile value into the diagrams at once; used at start-up, after a file
		/// load, and when a notification names no property.
		/// </summary>
		private void UpdateDiagramAll()
		{
			// The gamma curve is rebuilt before the deselect loop. UpdateGammaCurve marks its new
			// curve selected, and the loop clears that flag again unless Gamma is the chosen
			// type.
			UpdateGammaCurve(CMModel.IntensityCurveValue);

			foreach (var it in _curves.Values)
			{
				it.IsSelected = false;
			}
			_curves[CMModel.IntensityCurveType].IsSelected = true;

			_cieDiagram.Model.MoveElement(_whitePoint, new Point(CMModel.TargetWhiteCx, CMModel.TargetWhiteCy));
			_cieDiagram.Model.MoveElement(_redPoint, new Point(CMModel.TargetRedCx, CMModel.TargetRedCy));
			_cieDiagram.Model.MoveElement(_greenPoint, new Point(CMModel.TargetGreenCx, CMModel.TargetGreenCy));
			_cieDiagram.Model.MoveElement(_bluePoint, new Point(CMModel.TargetBlueCx, CMModel.TargetBlueCy));

			_rgbTriangle.IsVisible = CMModel.CalculationSystem == CalculationSystems.FourPoint;
		}

		private void ModelPropertyChangedHandler(object sender, PropertyChangedEventArgs e)
		{
			// A null or empty property name means any property may have changed, so everything is
			// redrawn.
			if (string.IsNullOrEmpty(e.PropertyName))
			{
				UpdateDiagramAll();
				_rgbTriangle.IsVisible = CMModel.CalculationSystem == CalculationSystems.FourPoint;
			}
			else
			{
				switch (e.PropertyName)
				{
					// Only the gamma curve depends on this number; the other five curves are fixed
					// shapes.
					case "IntensityCurveValue":
						UpdateGammaCurve(CMModel.IntensityCurveValue);
						break;
					case "IntensityCurveType":
						foreach (var it in _curves.Values)
						{
							it.IsSelected = false;
						}
						_curves[CMModel.IntensityCurveType].IsSelected = true;
						break;
					// Either coordinate changing moves the point to the pair currently stored, so
					// setting both gives two moves.
					case "TargetWhiteCx":
					case "TargetWhiteCy":
						_cieDiagram.Model.MoveElement(_whitePoint, new Point(CMModel.TargetWhiteCx, CMModel.TargetWhiteCy));
						break;
					case "TargetRedCx":
					case "TargetRedCy":
						_cieDiagram.Model.MoveElement(_redPoint, new Point(CMModel.TargetRedCx, CMModel.TargetRedCy));
						break;
					case "TargetGreenCx":
					case "TargetGreenCy":
						_cieDiagram.Model.MoveElement(_greenPoint, new Point(CMModel.TargetGreenCx, CMModel.TargetGreenCy));
						break;
					case "TargetBlueCx":
					case "TargetBlueCy":
						_cieDiagram.Model.MoveElement(_bluePoint, new Point(CMModel.TargetBlueCx, CMModel.TargetBlueCy));
						break;
					case "CalculationSystem":
							{
							_rgbTriangle.IsVisible = CMModel.CalculationSystem == CalculationSystems.FourPoint;
							break;
						}
				}
			}
		}

		private void ModeSelectionChangedHandler(object sender, SelectionChangedEventArgs e)
		{
			// A loaded profile whose system has no item clears the selection and adds nothing.
			if (CMModel != null && e.AddedItems.Count > 0)
			{
				// The item's Tag must be a string holding an enum name; any other Tag type makes
				// this cast throw InvalidCastException.
				var s = (string)((ComboBoxItem)e.AddedItems[0]).Tag;

				// IsDefined compares names exactly, so a Tag matching no CalculationSystems name
				// in exact case leaves the profile unchanged.
				if (Enum.IsDefined(typeof(CalculationSystems), s))
				{
					CMModel.CalculationSystem = (CalculationSystems)Enum.Parse(typeof(CalculationSystems), s);
				}


			}
		}

		/// <summary>
		/// The gamma curve is stored under the Gamma key and replaced on every call, so only
		/// one yellow curve is ever shown.
		/// </summary>
		private void UpdateGammaCurve(double gamma)
		{
			if (_curves.ContainsKey(IntensityCurveTypes.Gamma))
			{
				_ctrlCurves.RemoveCurve(_curves[IntensityCurveTypes.Gamma]);
			}

			// 256 samples at x = i/256 span 0 to 255/256, so x = 1 itself is not sampled; for
			// example, i = 128 gives x = 0.5 and y = CalculateGamma(0.5, gamma).
			var p = new Point[256];
			for (int i = 0; i < p.Length; i++)
			{
				p[i] = new Point(i / 256.0, IntensityCurves.CalculateGamma(i / 256.0, gamma));
			}

			var myCurve = new DiagramCurve(p, Colors.Yellow);
			// Marked selected here; a caller that needs another curve selected clears it
			// afterwards, as UpdateDiagramAll does.
			myCurve.IsSelected = true;
			_ctrlCurves.AddCurve(myCurve);
			// The indexer inserts on the first call and overwrites afterwards, where Add would
			// throw on the existing key.
			_curves[IntensityCurveTypes.Gamma] = myCurve;
		}

		private void OKClickHandler(object sender, RoutedEventArgs e)
		{
			// Setting DialogResult needs the window to have been opened with ShowDialog; the owner
			// then receives true.
			DialogResult = true;
			Close();
		}

		private void SaveClickHandler(object sender, RoutedEventArgs e)
		{
			SaveFileDialog dlg = new SaveFileDialog();
			dlg.DefaultExt = ColorManagementToolModel.FILE_PROFILE_EXTENSION;
			dlg.Filter = ColorManagementToolModel.FILE_PROFILE_FILTER;
			dlg.AddExtension = true;
			dlg.InitialDirectory = ColorManagementToolModel.GetUserProfileDirectory();

			// ShowDialog returns a nullable bool, so comparing with true treats both false and
			// null as no file chosen.
			if (dlg.ShowDialog() == true)
			{
				try
				{
					// A failure is reported in a message box, and the dialog stays open.
					_model.SaveColorProfileToFile(dlg.FileName);
				}
				catch (Exception ex)
				{
					MessageBox.Show("Could not save profile to file.\n" + ex.Message, "IO Error", MessageBoxButton.OK, MessageBoxImage.Stop);
				}
			}
		}

		private void LoadProfileClickHandler(object sender, RoutedEventArgs e)
		{
			// Configure open file dialog box
			OpenFileDialog dlg = new OpenFileDialog();
			dlg.DefaultExt = ColorManagementToolModel.FILE_PROFILE_EXTENSION;
			dlg.Filter = ColorManagementToolModel.FILE_PROFILE_FILTER;
			dlg.AddExtension = true;
			dlg.InitialDirectory = ColorManagementToolModel.GetUserProfileDirectory();

			// Show open file dialog box
			var result = dlg.ShowDialog();

			// Process open file dialog box results
			if (result == true)
			{
				try
				{
					// The false flag sets this load apart from LoadDefaultClickHandler, which
					// passes true and starts in the library folder.
					_model.LoadColorProfileFromFile(dlg.FileName, false);
					// Skipped when the load throws, so only a successful load triggers the full
					// refresh.
					UpdateDiagramAll();
				}
				catch (Exception ex)
				{
					MessageBox.Show("Could not load profile from file.\n" + ex.Message, "IO Error", MessageBoxButton.OK, MessageBoxImage.Stop);
				}
			}

		}

		private void LoadDefaultClickHandler(object sender, RoutedEventArgs e)
		{
			// Configure open file dialog box
			var dlg = new Microsoft.Win32.OpenFileDialog();
			dlg.DefaultExt = ColorManagementToolModel.FILE_PROFILE_EXTENSION;
			dlg.Filter = ColorManagementToolModel.FILE_PROFILE_FILTER;
			dlg.AddExtension = true;
			dlg.InitialDirectory = ColorManagementToolModel.LIBRARY_PATH;

			// Show open file dialog box
			var result = dlg.ShowDialog();

			// Process open file dialog box results
			if (result == true)
			{
				try
				{
					_model.LoadColorProfileFromFile(dlg.FileName, true);
					UpdateDiagramAll();
				}
				catch (Exception ex)
				{
					MessageBox.Show("Could not load profile from file.\n" + ex.Message, "IO Error", MessageBoxButton.OK, MessageBoxImage.Stop);
				}
			}
		}

		/// <summary>
		/// Re-checks triangle visibility each time the window is activated.
		/// </summary>
		private void WindowActivatedHandler(object sender, EventArgs e)
		{
			_rgbTriangle.IsVisible = CMModel.CalculationSystem == CalculationSystems.FourPoint;
		}

		private void ApplyDevicesClickHandler(object sender, RoutedEventArgs e)
		{
			// The call starts the device work, and completion comes back through FinishedWork,
			// which hides this overlay and stops the timer.
			Model.ApplyColorManagement(ColorManagementParameters);
			progressOverlayDevices.Visibility = Visibility.Visible;
			_timerProgress.Start();
		}

		private void FinishedWorkHandler(object sender, FinishedWorkEventArgs eArgs)
		{
			// The progress overlay shows only while the work runs.
			progressOverlayDevices.Visibility = Visibility.Collapsed;
			// Runs for every FinishedWork raised while the window is loaded, so other work names
			// only hide the overlay and stop the timer.
			switch (eArgs.WorkName)
			{
				case WorkNames.ApplyDevicesSetCM:
					// The statistics dialog appears only when the result is a
					// SetColorManagementStatistics; any other result, or null, shows nothing.
					var statsModel = eArgs.ResultObject as SetColorManagementStatistics;
					if (statsModel != null)
					{
						var wndStats = new ColorManagementStatisticsDialog
						{
							DataContext = statsModel,
							Owner = this,
							WindowStartupLocation = WindowStartupLocation.CenterOwner,
						};
						// ShowDialog blocks until the statistics dialog closes, so the timer below
						// keeps ticking until then.
						wndStats.ShowDialog();
					}
					break;
			}

			_timerProgress.Stop();
		}

		private void CancelClickHandler(object sender, RoutedEventArgs e)
		{
			DialogResult = false;
			Close();
		}
	}

	/// <summary>
	/// Formats a uint count of seconds as total hours, then minutes and seconds; any other value
	/// gives UnsetValue, so the binding falls back to its fallback or default value.
	/// </summary>
	public class SecondsToUptimeStringConverter : System.Windows.Data.IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// The as cast gives null for null and for boxed values of any other type, int
			// included.
			uint? seconds = value as uint?;
			if (seconds.HasValue)
			{
				// For example, 3725 seconds gives "01h02:05". The hours count on past a day, so
				// 90000 seconds gives "25h00:00".
				TimeSpan uptime = TimeSpan.FromSeconds(seconds.Value);
				// For the largest uint, 4294967295 seconds, TotalHours is about 1193046, which
				// still fits the int cast.
				return string.Format(@"{0:00}h{1:mm\:ss}", (int)uptime.TotalHours, uptime);
			}
			else
			{
				return System.Windows.DependencyProperty.UnsetValue;
			}
		}

		/// <summary>
		/// Conversion back is not supported, so bindings that use these converters must be one-way.
		/// </summary>
		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}

	/// <summary>
	/// Uses the same format from milliseconds, and mm:ss drops the fraction: 3725500 ms gives
	/// 01h02:05, and the largest uint, 4294967295 ms, gives 1193h02:47.
	/// </summary>
	public class MillisecondsToUptimeStringConverter : System.Windows.Data.IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			uint? milliseconds = value as uint?;
			if (milliseconds.HasValue)
			{
				TimeSpan uptime = TimeSpan.FromMilliseconds(milliseconds.Value);
				return string.Format(@"{0:00}h{1:mm\:ss}", (int)uptime.TotalHours, uptime);
			}
			else
			{
				return System.Windows.DependencyProperty.UnsetValue;
			}
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}


	/// <summary>
	/// Chooses a device-row template: items that are not S3DPBDeviceViewModel, and devices with
	/// too-old firmware, get NotSupportedTemplate; the rest get the template for their LED type.
	/// </summary>
	public class SupportsColorManagementTemplateSelector : System.Windows.Controls.DataTemplateSelector
	{
		public System.Windows.DataTemplate NotSupportedTemplate { get; set; }
		public System.Windows.DataTemplate SupportedMonochromeTemplate { get; set; }
		public System.Windows.DataTemplate SupportedRGBTemplate { get; set; }
		public System.Windows.DataTemplate SupportedRGBWTempltae { get; set; }


		public override System.Windows.DataTemplate SelectTemplate(object item, System.Windows.DependencyObject container)
		{
			S3DPBDeviceViewModel deviceModel = item as S3DPBDeviceViewModel;

			if (deviceModel != null)
			{
				// Checked before the LED type, so an old-firmware RGB device still gets
				// NotSupportedTemplate.
				if (deviceModel.IsFirmwareTooOld)
				{
					return NotSupportedTemplate;
				}

				switch (deviceModel.LEDType)
				{
					case ZensaTra.DPB.DPB.LEDTypes.Monochrome:
						return SupportedMonochromeTemplate;
					case ZensaTra.DPB.DPB.LEDTypes.RGB:
						return SupportedRGBTemplate;
					case ZensaTra.DPB.DPB.LEDTypes.RGBW:
						return SupportedRGBWTempltae;
					// Any LED type other than the three listed falls back to NotSupportedTemplate;
					// a template property left unset makes the method return null.
					default:
						return NotSupportedTemplate;
				}
			}
			else
			{
				return NotSupportedTemplate;
			}
		}
	}

}
