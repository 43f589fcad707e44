/*
 * Implements a color picker with a hue strip and a saturation/value square, both driven by
 * left-button drags. On mouse down over either area, the handler sets that area's drag flag and
 * captures the mouse. It clamps the pointer to 0–255, moves the markers and stores the resulting
 * components in the _last fields. Mouse moves repeat this while the flag is set and the button is
 * held, and mouse up releases capture and clears the flag. Every change ends in UpdateColor, which
 * passes the three stored components to ColorConversions.ConvertHSVToRGBAsColor and publishes the
 * result as SelectedColor.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ZensaTra.GuiComponents.Helper;

namespace ZensaTra.GuiComponents.ColorPicker
{
    /// <summary>
    /// Interaction logic for SVRectColorSelector.xaml
    /// </summary>
    public partial class SVRectColorSelector : UserControl
    {
        // Dependency Property
        private static readonly DependencyPropertyKey SelectedColorValueKey =
            DependencyProperty.RegisterReadOnly("SelectedColor", typeof(Color), typeof(SVRectColorSelector),
                new PropertyMetadata(Colors.White));

        /// <summary>
        /// The property is public but read-only: outside code can read or bind it, while only this
        /// class holds the key needed to set it.
        /// </summary>
        public static readonly DependencyProperty SelectedColorValue = SelectedColorValueKey.DependencyProperty;

        public Color SelectedColor
        {
            get { return (Color)GetValue(SelectedColorValue); }
            // The write goes through the key because a read-only dependency property cannot be set
            // through its public identifier.
            private set { SetValue(SelectedColorValueKey, value); }
        }

        // Member variables
        // Saturation and value start at 1, where the marker starts.
        private double _lastVal = 1;
        /// <summary>
        /// Hue starts at 0, so UpdateColor combines it with the initial saturation and value of 1.
        /// </summary>
        private double _lastHue;
        private double _lastSat = 1;
        private SolidColorBrush _hueBrush;
        /// <summary>
        /// These flags make each move handler react only to a drag that began in its own area.
        /// </summary>
        private bool _hueMouseDown, _SVMouseDown;

        // Constructor
        public SVRectColorSelector()
        {
            InitializeComponent();
            _hueBrush = new SolidColorBrush(Colors.Red);
            _hueRect.Fill = _hueBrush;

            // Set the initial x / y position of the marker to the upper right corner of the color
            Canvas.SetTop(_SVMarker, -5);
            Canvas.SetLeft(_SVMarker, 250);
        }

        // event handling for the Hue Selector

        private void HueMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                _hueMouseDown = true;
                double top = limitHuePosition(e.GetPosition(_hueSelector).Y);
                Canvas.SetTop(_hueMarkerLeft, top);
                Canvas.SetTop(_hueMarkerRight, top);
                // Dividing the clamped offset by 256 gives a hue of 0 up to 255/256, never 1; for
                // example, an offset of 128 gives 0.5.
                _lastHue = (top) / (256);
                // The strip's brush shows the chosen hue at full saturation and value, so the
                // square's base color follows the hue marker.
                _hueBrush.Color = ColorConversions.ConvertHSVToRGBAsColor(_lastHue, 1, 1);
                UpdateColor();
                // Capture keeps move and up events arriving while the pointer is dragged outside
                // the strip.
                Mouse.Capture(_hueSelector);
            }
        }

        private void HueMouseMove(object sender, MouseEventArgs e)
        {
            if (_hueMouseDown && e.LeftButton == MouseButtonState.Pressed)
            {
                double top = limitHuePosition(e.GetPosition(_hueSelector).Y);
                Canvas.SetTop(_hueMarkerLeft, top);
                Canvas.SetTop(_hueMarkerRight, top);
                _lastHue = (top) / (256);
                _hueBrush.Color = ColorConversions.ConvertHSVToRGBAsColor(_lastHue, 1, 1);
                UpdateColor();
            }
        }

        private double limitHuePosition(double pos)
        {
            // The offset is clamped to 0–255, so dragging past either end pins the markers at the
            // edge.
            return Math.Min(255, Math.Max(0, pos));
        }

        private void HueMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                Mouse.Capture(null);
                _hueMouseDown = false;
            }
        }

        // event handling for the SV Picker
        private void SVMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                _SVMouseDown = true;
                Mouse.Capture(_SVSelector);
                Point pos = LimitSVPoint(e.GetPosition(_SVSelector));
                // The marker is placed 5 units up and left of the point; the constructor's 250/-5
                // is this offset applied to the corner (255, 0).
                Canvas.SetLeft(_SVMarker, pos.X - 5);
                Canvas.SetTop(_SVMarker, pos.Y - 5);
                _lastSat = (pos.X) / 255;
                // The Y axis is inverted so the top row gives value 1. For example, the point
                // (255, 0) yields saturation 1 and value 1.
                _lastVal = (255 - pos.Y) / 255;
                UpdateColor();
            }
        }

        private void SVMouseMove(object sender, MouseEventArgs e)
        {
            if (_SVMouseDown && e.LeftButton == MouseButtonState.Pressed)
            {
                Point pos = LimitSVPoint(e.GetPosition(_SVSelector));
                Canvas.SetLeft(_SVMarker, pos.X - 5);
                Canvas.SetTop(_SVMarker, pos.Y - 5);
                _lastSat = (pos.X) / 255;
                _lastVal = (255 - pos.Y) / 255;
                UpdateColor();
            }
        }

        private Point LimitSVPoint(Point pt)
        {
            return new Point
            {
                X = Math.Min(255, Math.Max(0, pt.X)),
                Y = Math.Min(255, Math.Max(0, pt.Y))
            };
        }

        private void SVMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                Mouse.Capture(null);
                _SVMouseDown = false;
            }
        }

        private void UpdateColor()
        {
            // Until the first click, SelectedColor keeps its metadata default of white.
            SelectedColor = ColorConversions.ConvertHSVToRGBAsColor(_lastHue, _lastSat, _lastVal);
        }
    }
}
