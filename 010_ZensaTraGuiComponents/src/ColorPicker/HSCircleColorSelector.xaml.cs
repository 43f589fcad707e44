/*
 * Lets the user pick a colour by dragging a marker in a shared hue-saturation disc and a pair of
 * markers along a 256-pixel value strip. The pick is kept as separate hue, saturation and value
 * fields. Each mouse handler updates its part, moves the markers and calls UpdateColor, which
 * writes the RGB result to SelectedColor. Setting SelectedColor from outside runs the change
 * callback, which converts the colour back to HSV and repositions the markers.
 */
using ZensaTra.GuiComponents.Helper;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using MathUtil = System.Math;

namespace ZensaTra.GuiComponents.ColorPicker
{
    /// <summary>
    /// Interaktionslogik für HSCircleColorSelector.xaml
    /// </summary>
    public partial class HSCircleColorSelector : UserControl
    {
        /// <summary>
        /// Registered in the static constructor; the White default and the change callback come
        /// from the metadata override there.
        /// </summary>
        public static DependencyProperty SelectedColorValue;

        public Color SelectedColor
        {
            get
            {
                return (Color)GetValue(SelectedColorValue);
            }
            set
            {
                SetValue(SelectedColorValue, value);
            }
        }

        /// <summary>
        /// Hue 0, saturation 0 and value 1 give white, the same as the property's default.
        /// </summary>
        private double _lastValue = 1.0;
        private double _lastHue = 0.0;
        private double _lastSat = 0.0; //Weiß

        /// <summary>
        /// Built once and shared as the image source of every instance.
        /// </summary>
        private static BitmapSource _bmpHSCircle;
        private bool _HSMouseDown = false;
        private bool _valueMouseDown = false;
        /// <summary>
        /// Fills _baseColor with the picked hue and saturation at full value, so it follows the
        /// disc but not the value strip.
        /// </summary>
        private SolidColorBrush _brushValueBase = new SolidColorBrush(Colors.White);

        /// <summary>
        /// Centre of the disc in _HSSelector coordinates; it is subtracted from mouse positions to
        /// get offsets.
        /// </summary>
        private Vector SCREEN_CIRCLE_CONV = new Vector(128, 128);

        static HSCircleColorSelector()
        {
            SelectedColorValue = DependencyProperty.Register("SelectedColor", typeof(Color), typeof(HSCircleColorSelector));
            _bmpHSCircle = ColorRangeGenerator.CreateHSCircle(256);
            FrameworkPropertyMetadata metaData = new FrameworkPropertyMetadata(Colors.White, FrameworkPropertyMetadataOptions.AffectsRender);
            metaData.PropertyChangedCallback = (depObj, eArgs) =>
            {
                HSCircleColorSelector currSel = depObj as HSCircleColorSelector;
                Color newColor = (Color)eArgs.NewValue;

                // UpdateColor sets exactly this HSV result, so the control's own changes stop
                // here. This keeps the stored hue and saturation, which RGB cannot give back at
                // black or grey.
                if (ColorConversions.ConvertHSVToRGBAsColor(currSel._lastHue, currSel._lastSat, currSel._lastValue) == newColor)
                {
                    return;
                }

                double[] hsvColor = ColorConversions.ConvertRGBToHSVAsDoubles(newColor);

                currSel._lastHue = hsvColor[0];
                currSel._lastSat = hsvColor[1];
                currSel._lastValue = hsvColor[2];

                // Hue is a fraction of a full turn, hence 2π. Hue 0 with saturation 1 gives (0,
                // 128), the left rim, while saturation 0 gives the centre.
                double screenX = (-hsvColor[1] * 128.0 * MathUtil.Cos(hsvColor[0] * 2 * MathUtil.PI) + currSel.SCREEN_CIRCLE_CONV.X);
                double screenY = (-hsvColor[1] * 128.0 * MathUtil.Sin(hsvColor[0] * 2 * MathUtil.PI) + currSel.SCREEN_CIRCLE_CONV.Y);

                Canvas.SetLeft(currSel._HSMarker, screenX - 5);
                Canvas.SetTop(currSel._HSMarker, screenY - 5);

                // Value 1 puts the markers at the top (0) and value 0 at the bottom (255).
                Canvas.SetTop(currSel._valueMarkerLeft, 255 - hsvColor[2] * 255.0);
                Canvas.SetTop(currSel._valueMarkerRight, 255 - hsvColor[2] * 255.0);

                currSel._brushValueBase.Color = ColorConversions.ConvertHSVToRGBAsColor(hsvColor[0], hsvColor[1], 1.0);
            };
            SelectedColorValue.OverrideMetadata(typeof(HSCircleColorSelector), metaData);
        }

        public HSCircleColorSelector()
        {
            InitializeComponent();

            this._imgHSCircle.Source = _bmpHSCircle;
            this._baseColor.Fill = _brushValueBase;
        }

        private void HSMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                _HSMouseDown = true;
                // Capture keeps move and up events arriving while the pointer is dragged outside
                // the disc.
                Mouse.Capture(_HSSelector);

                Point pos = this.LimitHSPoint(e.GetPosition(_HSSelector));
                Point converted = pos - SCREEN_CIRCLE_CONV;

                Canvas.SetLeft(_HSMarker, pos.X - 5);
                Canvas.SetTop(_HSMarker, pos.Y - 5);

                _lastHue = ColorConversions.HueFromCoordinates(converted);
                // After LimitHSPoint the distance is at most 128, so saturation stays within 0 to
                // 1.
                _lastSat = (MathUtil.Sqrt(converted.X * converted.X + converted.Y * converted.Y)) / ((double)128);

                Color currColor = ColorConversions.ConvertHSVToRGBAsColor(_lastHue, _lastSat, 1.0);

                _brushValueBase.Color = currColor;

                this.UpdateColor();
            }
        }

        private void HSMouseMove(object sender, MouseEventArgs e)
        {
            if (_HSMouseDown && e.LeftButton == MouseButtonState.Pressed)
            {
                Point pos = this.LimitHSPoint(e.GetPosition(_HSSelector));
                Point converted = pos - SCREEN_CIRCLE_CONV;

                Canvas.SetLeft(_HSMarker, pos.X - 5);
                Canvas.SetTop(_HSMarker, pos.Y - 5);

                _lastHue = ColorConversions.HueFromCoordinates(converted);
                _lastSat = (MathUtil.Sqrt(converted.X * converted.X + converted.Y * converted.Y)) / ((double)128);

                Color currColor = ColorConversions.ConvertHSVToRGBAsColor(_lastHue, _lastSat, 1.0);

                _brushValueBase.Color = currColor;

                this.UpdateColor();
            }
        }

        private void HSMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                Mouse.Capture(null);
                _HSMouseDown = false;
            }
        }

        /// <summary>
        /// Pulls a point outside the disc back onto the rim along the same angle. For example,
        /// (300, 128) has offset (172, 0) and becomes (256, 128). Points inside the disc are
        /// returned unchanged.
        /// </summary>
        private Point LimitHSPoint(Point pt)
        {
            Point normalized = pt - SCREEN_CIRCLE_CONV;
            double angle = Math.Atan2(normalized.Y, normalized.X);
            if (Math.Sqrt(normalized.X * normalized.X + normalized.Y * normalized.Y) > 128)
            {
                return new Point(128 * Math.Cos(angle), 128 * Math.Sin(angle)) + SCREEN_CIRCLE_CONV;
            }
            return pt;
        }

        private void ValueMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                _valueMouseDown = true;
                Mouse.Capture(_valueSelector, CaptureMode.Element);
                double pos = this.limitValuePosition(e.GetPosition(_valueSelector).Y);
                Canvas.SetTop(_valueMarkerLeft, pos);
                Canvas.SetTop(_valueMarkerRight, pos);

                // pos 0 gives value 1.0, pos 51 gives 0.8, and pos 255 gives 0.
                this._lastValue = 1.0 - (pos / 255.0);

                this.UpdateColor();
            }
        }

        private void ValueMouseMove(object sender, MouseEventArgs e)
        {
            if (_valueMouseDown && e.LeftButton == MouseButtonState.Pressed)
            {
                double pos = this.limitValuePosition(e.GetPosition(_valueSelector).Y);
                Canvas.SetTop(_valueMarkerLeft, pos);
                Canvas.SetTop(_valueMarkerRight, pos);
                this._lastValue = 1.0 - (pos / 255.0);

                this.UpdateColor();
            }
        }

        private void ValueMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                Mouse.Capture(null);
                _valueMouseDown = false;
            }
        }

        private double limitValuePosition(double pos)
        {
            // Keeps the markers within the 0-255 strip while the captured mouse is dragged beyond
            // it.
            return Math.Min(255.0, Math.Max(0.0, pos));
        }

        private void UpdateColor()
        {
            // The change callback this triggers returns early, because the colour matches the
            // stored HSV.
            this.SelectedColor = ColorConversions.ConvertHSVToRGBAsColor(this._lastHue, this._lastSat, this._lastValue);
        }
    }
}
