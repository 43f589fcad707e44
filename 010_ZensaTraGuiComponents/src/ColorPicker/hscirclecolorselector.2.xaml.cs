using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ZensaTra.GuiComponents.ColorPicker;
using ZensaTra.GuiComponents.Helper;

namespace ZensaTra.GuiComponents.ColorPicker
{
    public partial class HSCircleColorSelector : UserControl
    {
        public static DependencyProperty SelectedColorValue = DependencyProperty.Register("SelectedColor", typeof(Color), typeof(HSCircleColorSelector));
        public Color SelectedColor
        {
            get { return (Color)GetValue(SelectedColorValue); }
            set { SetValue(SelectedColorValue, value); }
        }

        #region privates

        /// <summary>
        /// These start as white, matching the default SelectedColor and the marker positions set in
        /// XAML.
        /// </summary>
        private double _lastHue = 0; // 0..1
        private double _lastSat = 0; // 0 == white - 1 == pure 

        private double _lastValue = 1; // 0 == dark - 1 == bright

        /// <summary>
        /// Shows the current hue and saturation at full brightness beneath the black gradient of
        /// the value bar.
        /// </summary>
        private SolidColorBrush _brushValueBase = new SolidColorBrush(Colors.White);

        /// <summary>
        /// Centre of the 256 pixel wheel; subtracting it turns canvas points into wheel
        /// coordinates.
        /// </summary>
        private Vector SCREEN_CIRCLE_CONV = new Vector(128, 128);

        #endregion

        /// <summary>
        /// Built once and shared by all instances.
        /// </summary>
        private static BitmapSource _bmpHSCircle;

        public HSCircleColorSelector()
        {
            InitializeComponent();

            _imgHSCircle.Source = _bmpHSCircle;
            _baseColor.Fill = _brushValueBase;
        }

        static HSCircleColorSelector()
        {
            _bmpHSCircle = ColorRangeGenerator.CreateHSCircle(256);

            FrameworkPropertyMetadata prop = new FrameworkPropertyMetadata(Colors.White, FrameworkPropertyMetadataOptions.AffectsRender);
            prop.PropertyChangedCallback = (depObj, eArgs) =>
            {
                HSCircleColorSelector lthis = depObj as HSCircleColorSelector;
                Color newColor = (Color)eArgs.NewValue;
                Color refColor = ColorConversions.ConvertHSVToRGBAsColor(lthis._lastHue, lthis._lastSat, lthis._lastValue);
                // The colours are equal when the change came from UpdateColor. Returning here
                // keeps hue and saturation, which a round trip would reset to 0 for black or grey,
                // and leaves the markers where the mouse put them.
                if (refColor == newColor)
                {
                    return;
                }
                double[] hsv = ColorConversions.ConvertRGBToHSVAsDoubles(newColor);
                lthis._lastHue = hsv[0];
                lthis._lastSat = hsv[1];
                lthis._lastValue = hsv[2];

                // Inverse of HueFromCoordinates: negating cosine and sine undoes its +π offset.
                // Hue 0 with saturation 1 gives (0, 128), the left rim.
                double nhx = -hsv[1] * 128.0 * Math.Cos(hsv[0] * 2.0 * Math.PI) + lthis.SCREEN_CIRCLE_CONV.X;
                double nhy = -hsv[1] * 128.0 * Math.Sin(hsv[0] * 2.0 * Math.PI) + lthis.SCREEN_CIRCLE_CONV.Y;

                // Minus 5 centres the 10 pixel marker on the point.
                Canvas.SetLeft(lthis._HSMarker, nhx - 5.0);
                Canvas.SetTop(lthis._HSMarker, nhy - 5.0);
                // Brightness 1 puts the markers at the top, and brightness 0 puts them at y 255.
                Canvas.SetTop(lthis._valueMarkerLeft, 255.0 - hsv[2] * 255.0);
                Canvas.SetTop(lthis._valueMarkerRight, 255.0 - hsv[2] * 255.0);
                lthis._brushValueBase.Color = ColorConversions.ConvertHSVToRGBAsColor(hsv[0], hsv[1], 1.0);
            };
            SelectedColorValue.OverrideMetadata(typeof(HSCircleColorSelector), prop);

        }

        #region HS Circle Events

        private bool _HSMouseDown = false;
        private void HSMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton != MouseButton.Left)
            {
                return;
            }
            _HSMouseDown = true;
            // Capture keeps mouse moves arriving while dragging outside the wheel.
            Mouse.Capture(_HSSelector);
            Point pt = LimitHSPoint(e.GetPosition(_HSSelector));
            Point ptTrans = pt - SCREEN_CIRCLE_CONV;
            Canvas.SetLeft(_HSMarker, pt.X - 5);
            Canvas.SetTop(_HSMarker, pt.Y - 5);
            _lastHue = ColorConversions.HueFromCoordinates(ptTrans);
            // Distance divided by 128, which LimitHSPoint keeps at most 1.
            _lastSat = Math.Sqrt(ptTrans.X * ptTrans.X + ptTrans.Y * ptTrans.Y) / 128;
            Color newBaseColor = ColorConversions.ConvertHSVToRGBAsColor(_lastHue, _lastSat, 1);
            _brushValueBase.Color = newBaseColor;
            UpdateColor();
        }

        private void HSMouseMove(object sender, MouseEventArgs e)
        {
            if (_HSMouseDown && (e.LeftButton == MouseButtonState.Pressed))
            {
                Point pt = LimitHSPoint(e.GetPosition(_HSSelector));
                Point ptTrans = pt - SCREEN_CIRCLE_CONV;
                Canvas.SetLeft(_HSMarker, pt.X - 5);
                Canvas.SetTop(_HSMarker, pt.Y - 5);
                _lastHue = ColorConversions.HueFromCoordinates(ptTrans);
                _lastSat = Math.Sqrt(ptTrans.X * ptTrans.X + ptTrans.Y * ptTrans.Y) / 128;
                Color newBaseColor = ColorConversions.ConvertHSVToRGBAsColor(_lastHue, _lastSat, 1);
                _brushValueBase.Color = newBaseColor;
                UpdateColor();
            }
        }

        private void HSMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton != MouseButton.Left)
            {
                return;
            }
            Mouse.Capture(null);
            _HSMouseDown = false;
        }

        /// <summary>
        /// Points beyond radius 128 are pulled onto the rim along the same angle; e.g. (400, 128)
        /// becomes (256, 128).
        /// </summary>
        private Point LimitHSPoint(Point pt)
        {
            Point ptNewTrans = pt - SCREEN_CIRCLE_CONV;
            double angle = Math.Atan2(ptNewTrans.Y, ptNewTrans.X);

            double len = Math.Sqrt(ptNewTrans.X * ptNewTrans.X + ptNewTrans.Y * ptNewTrans.Y);
            if (len > 128.0)
            {
                return new Point(128.0 * Math.Cos(angle), 128.0 * Math.Sin(angle)) + SCREEN_CIRCLE_CONV;
            }
            return pt;
        }

        #endregion

        private bool _valueMouseDown = false;
        private void ValueMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton != MouseButton.Left)
            {
                return;
            }
            _valueMouseDown = true;
            // Capture keeps mouse moves arriving while dragging past the bar.
            Mouse.Capture(_valueSelector, CaptureMode.Element);
            double newY = limitValuePosition(e.GetPosition(_valueSelector).Y);
            Canvas.SetTop(_valueMarkerLeft, newY);
            Canvas.SetTop(_valueMarkerRight, newY);
            // y 0 gives brightness 1 and y 255 gives 0; e.g. y 51 gives 0.8.
            _lastValue = 1.0 - (newY / 255.0);
            UpdateColor();
        }

        private void ValueMouseMove(object sender, MouseEventArgs e)
        {
            if (_valueMouseDown && (e.LeftButton == MouseButtonState.Pressed))
            {
                double newY = limitValuePosition(e.GetPosition(_valueSelector).Y);
                Canvas.SetTop(_valueMarkerLeft, newY);
                Canvas.SetTop(_valueMarkerRight, newY);
                _lastValue = 1.0 - (newY / 255.0);
                UpdateColor();
            }
        }

        private void ValueMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton != MouseButton.Left)
            {
                return;
            }
            Mouse.Capture(null);
            _valueMouseDown = false;
        }

        private double limitValuePosition(double pos)
        {
            return Math.Min(255, Math.Max(0, pos));
        }

        private void UpdateColor()
        {
            // Triggers the SelectedColor callback, which returns early because the colour matches
            // the stored HSV.
            this.SelectedColor = ColorConversions.ConvertHSVToRGBAsColor(_lastHue, _lastSat, _lastValue);
        }
     
    }
}
