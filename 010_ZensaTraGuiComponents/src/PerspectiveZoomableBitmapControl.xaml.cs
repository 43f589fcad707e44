/*
 * Shows a System.Drawing bitmap that can be zoomed with the wheel and panned by dragging, with
 * draggable handles for four trapezoid corners and a selection point held in image coordinates.
 * Zoom and pan live in a scale transform followed by a translate transform on the canvas. The Zoom
 * property reaches the scale through its change handler, while pan offsets are written to the
 * translate directly. Setting Bitmap converts it for display, resets the corners to a 10% inset
 * and fits the zoom. Handle drags divide mouse movement by Zoom and mark their events handled, so
 * the control-level pan handlers, which return on handled events, stay idle.
 */
using System;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Point = System.Windows.Point;

namespace ZensaTra.GuiComponents
{
    /// <summary>
    /// Interaction logic for PerspectiveZoomableBitmapControl.xaml
    /// </summary>
    public partial class PerspectiveZoomableBitmapControl : UserControl
    {
        /// <summary>
        /// Defaults to 1.0; ZoomChangedHandler copies each new value into _trScale, so setting Zoom
        /// is how the scale changes.
        /// </summary>
        public static readonly DependencyProperty ZoomProperty =
            DependencyProperty.Register("Zoom", typeof(double),
                typeof(PerspectiveZoomableBitmapControl), new FrameworkPropertyMetadata((double) 1.0, ZoomChangedHandler));

        /// <summary>
        /// Registered under the name "Bitmap", which the Bitmap wrapper property uses; every change
        /// runs ImageChangedHandler.
        /// </summary>
        public static readonly DependencyProperty ImageProperty =
            DependencyProperty.Register("Bitmap", typeof(Bitmap),
                typeof(PerspectiveZoomableBitmapControl), new FrameworkPropertyMetadata(ImageChangedHandler));

        /// <summary>
        /// The eight corner coordinates are in image pixels, not control pixels; the defaults 30
        /// and 200 form a square until ResetTrapezoid replaces them with values derived from the
        /// bitmap size.
        /// </summary>
        public static readonly DependencyProperty TopLeftCornerXProperty = DependencyProperty.Register(
            "TopLeftCornerX", typeof(double),
            typeof(PerspectiveZoomableBitmapControl), new FrameworkPropertyMetadata((double) 30));

        public static readonly DependencyProperty TopLeftCornerYProperty = DependencyProperty.Register(
            "TopLeftCornerY", typeof(double),
            typeof(PerspectiveZoomableBitmapControl), new FrameworkPropertyMetadata((double) 30));

        public static readonly DependencyProperty TopRightCornerXProperty = DependencyProperty.Register(
            "TopRightCornerX", typeof(double),
            typeof(PerspectiveZoomableBitmapControl), new FrameworkPropertyMetadata((double) 200));

        public static readonly DependencyProperty TopRightCornerYProperty = DependencyProperty.Register(
            "TopRightCornerY", typeof(double),
            typeof(PerspectiveZoomableBitmapControl), new FrameworkPropertyMetadata((double) 30));

        public static readonly DependencyProperty BottomRightCornerXProperty = DependencyProperty.Register(
            "BottomRightCornerX", typeof(double),
            typeof(PerspectiveZoomableBitmapControl), new FrameworkPropertyMetadata((double) 200));

        public static readonly DependencyProperty BottomRightCornerYProperty = DependencyProperty.Register(
            "BottomRightCornerY", typeof(double),
            typeof(PerspectiveZoomableBitmapControl), new FrameworkPropertyMetadata((double) 200));

        public static readonly DependencyProperty BottomLeftCornerXProperty = DependencyProperty.Register(
            "BottomLeftCornerX", typeof(double),
            typeof(PerspectiveZoomableBitmapControl), new FrameworkPropertyMetadata((double) 30));

        public static readonly DependencyProperty BottomLeftCornerYProperty = DependencyProperty.Register(
            "BottomLeftCornerY", typeof(double),
            typeof(PerspectiveZoomableBitmapControl), new FrameworkPropertyMetadata((double) 200));

        /// <summary>
        /// Moved by the drag handler when a handle tagged "LED" is dragged, in the same image
        /// coordinates as the corners.
        /// </summary>
        public static readonly DependencyProperty LEDSelectionPointProperty = DependencyProperty.Register(
            "LEDSelectionPoint", typeof(Point),
            typeof(PerspectiveZoomableBitmapControl), new FrameworkPropertyMetadata(new Point(100, 100)));

        public static readonly DependencyProperty ShowTrapezoidProperty = DependencyProperty.Register(
            "ShowTrapezoid", typeof(bool),
            typeof(PerspectiveZoomableBitmapControl), new FrameworkPropertyMetadata(true));

        public static readonly DependencyProperty ShowBasePointProperty = DependencyProperty.Register(
            "ShowBasePoint", typeof(bool),
            typeof(PerspectiveZoomableBitmapControl), new FrameworkPropertyMetadata(false));

        public static readonly DependencyProperty BasePointProperty = DependencyProperty.Register(
            "BasePoint", typeof(Point),
            typeof(PerspectiveZoomableBitmapControl), new FrameworkPropertyMetadata(new Point(0, 0)));

        /// <summary>
        /// Last pointer position, relative to this control, during a handle drag; each move applies
        /// only the difference since this point.
        /// </summary>
        private Point _lastPt = new Point(0, 0);
        private ScaleTransform _trScale;
        private TranslateTransform _trPan;
        /// <summary>
        /// Handle dragging and canvas panning each have their own flag and their own last-point
        /// field, so the two never share a delta base.
        /// </summary>
        private bool _cornerMouseDown = false;
        private bool _mouseDown = false;
        /// <summary>
        /// Last pointer position, relative to this control, during a pan; each move shifts the pan
        /// by the difference from it.
        /// </summary>
        private Point _lastPtControl;

        #region Constructor

        public PerspectiveZoomableBitmapControl()
        {
            InitializeComponent();

            // Setup renderTransform
            TransformGroup group = new TransformGroup();

            // Scale comes first in the group and translation second, so an image point p lands at
            // p * Zoom + pan in control space; ConvertControlPointToImagePoint and the wheel
            // handler rely on this order.
            _trScale = new ScaleTransform(1, 1);
            group.Children.Add(_trScale);

            _trPan = new TranslateTransform();
            group.Children.Add(_trPan);
            // Applied to the canvas, so everything it contains is scaled and panned as one.
            canvas.RenderTransform = group;
        }

        #endregion //Constructor

        #region private methods

        /// <summary>
        /// Places the corners 10% inside each edge of the bitmap. A 1000x500 bitmap gives dX 100
        /// and dY 50, so the corners are TL (100,50), TR (900,50), BR (900,450) and BL (100,450). A
        /// null bitmap leaves the corners unchanged.
        /// </summary>
        private void ResetTrapezoid(System.Drawing.Bitmap bmp)
        {
            if (bmp != null)
            {
                double dY = bmp.Height * 0.1;
                double dX = bmp.Width * 0.1;

                TopLeftCornerX = dX;
                TopLeftCornerY = dY;

                TopRightCornerX = (bmp.Width - dX);
                TopRightCornerY = dY;

                BottomRightCornerX = (bmp.Width - dX);
                BottomRightCornerY = (bmp.Height - dY);

                BottomLeftCornerX = dX;
                BottomLeftCornerY = (bmp.Height - dY);
            }
        }

        // Dependency property change handlers
        private static void ZoomChangedHandler(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            PerspectiveZoomableBitmapControl zbCtrl = d as PerspectiveZoomableBitmapControl;
            if (zbCtrl != null)
            {
                // Scaling is uniform; both axes get the same value.
                zbCtrl._trScale.ScaleX = (double) e.NewValue;
                zbCtrl._trScale.ScaleY = (double) e.NewValue;
            }
        }

        private static void ImageChangedHandler(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            PerspectiveZoomableBitmapControl zbCtrl = d as PerspectiveZoomableBitmapControl;
            if (zbCtrl != null)
            {
                // Order matters: the source is replaced, the corners are reset for the new size,
                // then ZoomFit reads Bitmap, which already returns the new value inside this
                // callback.
                zbCtrl.image.Source = Helper.BitmapSourceHelper.ToBitmapSource(e.NewValue as Bitmap);
                zbCtrl.ResetTrapezoid(e.NewValue as Bitmap);
                zbCtrl.ZoomFit();
            }
        }

        /// <summary>
        /// Inverts the transform group by subtracting the pan, then dividing by zoom. With pan
        /// (50,20) and Zoom 2, control point (150,120) maps to image point (50,50).
        /// </summary>
        private Point ConvertControlPointToImagePoint(Point ctrlPt)
        {
            double zoom = this.Zoom;
            return new Point((ctrlPt.X - _trPan.X) / zoom, (ctrlPt.Y - _trPan.Y) / zoom); ;
        }

        #endregion //private methods

        #region Public Methods

        /// <summary>
        /// Takes the smaller of the two ratios so the whole bitmap fits. An 800x600 control and a
        /// 1600x900 bitmap give min(600/900, 800/1600) = 0.5. Pan resets to the top-left, and with
        /// no bitmap nothing changes.
        /// </summary>
        public void ZoomFit()
        {
            System.Drawing.Bitmap bmp = Bitmap;

            if (bmp != null)
            {
                double zoom = Math.Min(this.ActualHeight / bmp.Height, this.ActualWidth / bmp.Width);
                this.Zoom = zoom;
                _trPan.X = 0;
                _trPan.Y = 0;
            }
        }

        /// <summary>
        /// Shows the bitmap at one control unit per pixel, anchored top-left.
        /// </summary>
        public void ZoomActual()
        {
            this.Zoom = 1;
            _trPan.X = 0;
            _trPan.Y = 0;
        }

        #endregion //Public Methods

        #region Event Handlers

        /// <summary>
        /// Fits once loaded, since ZoomFit depends on ActualWidth and ActualHeight.
        /// </summary>
        private void LoadedHandler(object sender, RoutedEventArgs e)
        {
            ZoomFit();
        }

        private void ZoomFitHandler(object sender, RoutedEventArgs e)
        {
            ZoomFit();
        }

        private void ZoomActualHandler(object sender, RoutedEventArgs e)
        {
            ZoomActual();
        }

        private void CornerMouseDownHandler(object sender, MouseButtonEventArgs e)
        {
            _cornerMouseDown = true;
            // The start position is taken relative to this control, not the transformed canvas, so
            // deltas are in control pixels.
            _lastPt = Mouse.GetPosition(this);
            // Capturing the handle keeps move and up events coming to it while the pointer is
            // outside the small ellipse.
            Mouse.Capture((Ellipse) sender);
            // Marking the press handled makes ControlMouseDownHandler return without starting a
            // pan when the same event reaches it.
            e.Handled = true;
        }

        private void CornerMouseMoveHandler(object sender, MouseEventArgs e)
        {
            Ellipse corner = sender as Ellipse;

            if (_cornerMouseDown && corner != null)
            {
                Point pt = Mouse.GetPosition(this);
                // Mouse movement is in control pixels; dividing by Zoom turns it into image
                // pixels, so at Zoom 2 a 10-pixel move shifts the corner by 5.
                Vector delta = (pt - _lastPt) / Zoom;

                // The handle's Tag picks which property moves. An unknown or missing tag moves
                // nothing, but _lastPt still advances.
                switch (corner.Tag as string)
                {
                    case "TL":
                        TopLeftCornerX += delta.X;
                        TopLeftCornerY += delta.Y;
                        break;
                    case "TR":
                        TopRightCornerX += delta.X;
                        TopRightCornerY += delta.Y;
                        break;
                    case "BR":
                        BottomRightCornerX += delta.X;
                        BottomRightCornerY += delta.Y;
                        break;
                    case "BL":
                        BottomLeftCornerX += delta.X;
                        BottomLeftCornerY += delta.Y;
                        break;

                    case "LED":
                        LEDSelectionPoint += delta;
                        break;
                }

                _lastPt = pt;
            }

            // Marked handled even when no drag is active, which keeps ControlMouseMoveHandler from
            // panning for moves over a handle.
            e.Handled = true;
        }

        private void CornerMouseUpHandler(object sender, MouseButtonEventArgs e)
        {
            _cornerMouseDown = false;
            Mouse.Capture(null);
            e.Handled = true;
        }

        private void ControlMouseDownHandler(object sender, MouseButtonEventArgs e)
        {
            // A press already handled by a handle returns here, so dragging a handle does not also
            // pan.
            if (e.Handled)
                return;
            _mouseDown = true;

            _lastPtControl = Mouse.GetPosition(this);
            // Capture keeps the pan going when the pointer leaves the control.
            Mouse.Capture(this);
        }

        private void ControlMouseUpHandler(object sender, MouseButtonEventArgs e)
        {
            if (e.Handled)
                return;
            Mouse.Capture(null);
            _mouseDown = false;
        }

        private void ControlMouseMoveHandler(object sender, MouseEventArgs e)
        {
            if (e.Handled)
                return;

            if (_mouseDown)
            {
                Point curCtlPt = Mouse.GetPosition(this);

                Vector dV = curCtlPt - _lastPtControl;
                // Pan is added in control pixels without dividing by Zoom, because the translate
                // applies after the scale.
                _trPan.X += dV.X;
                _trPan.Y += dV.Y;

                _lastPtControl = curCtlPt;
            }
        }

        private void ControlMouseWheelHandler(object sender, MouseWheelEventArgs e)
        {
            double oldZoom = this.Zoom;
            // Each wheel event multiplies or divides by 1.25; only the sign of Delta counts, so a
            // large delta still gives one step.
            double newZoom = (e.Delta > 0) ? oldZoom * 1.25 : oldZoom / 1.25;

            Point pt = System.Windows.Input.Mouse.GetPosition(this);
            // Keeps the image point under the cursor fixed. With pan 0, Zoom 1 and cursor x 100,
            // zooming in gives pan 100 - 100 * 1.25 = -25, and (100 - (-25)) / 1.25 is again 100.
            double newPanX = pt.X - ((pt.X - _trPan.X) * newZoom / oldZoom);
            double newPanY = pt.Y - ((pt.Y - _trPan.Y) * newZoom / oldZoom);
            // Zoom is set through the property so ZoomChangedHandler updates the scale; the pan is
            // then written directly.
            this.Zoom = newZoom;
            _trPan.X = newPanX;
            _trPan.Y = newPanY;
        }

        #endregion //Event Handlers

        #region Properties

        public double Zoom
        {
            get { return (double) GetValue(ZoomProperty); }
            set { SetValue(ZoomProperty, value); }
        }

        public Bitmap Bitmap
        {
            get 
            {
                var result = (Bitmap) GetValue(ImageProperty);

                return result;
            }
            set { SetValue(ImageProperty, value); }
        }

        public double TopLeftCornerX
        {
            get { return (double)GetValue(TopLeftCornerXProperty); }
            set { SetValue(TopLeftCornerXProperty, value); }
        }

        public double TopLeftCornerY
        {
            get { return (double)GetValue(TopLeftCornerYProperty); }
            set { SetValue(TopLeftCornerYProperty, value); }
        }

        public double TopRightCornerX
        {
            get { return (double)GetValue(TopRightCornerXProperty); }
            set { SetValue(TopRightCornerXProperty, value); }
        }

        public double TopRightCornerY
        {
            get { return (double)GetValue(TopRightCornerYProperty); }
            set { SetValue(TopRightCornerYProperty, value); }
        }

        public double BottomRightCornerX
        {
            get { return (double)GetValue(BottomRightCornerXProperty); }
            set { SetValue(BottomRightCornerXProperty, value); }
        }

        public double BottomRightCornerY
        {
            get { return (double)GetValue(BottomRightCornerYProperty); }
            set { SetValue(BottomRightCornerYProperty, value); }
        }

        public double BottomLeftCornerX
        {
            get { return (double)GetValue(BottomLeftCornerXProperty); }
            set { SetValue(BottomLeftCornerXProperty, value); }
        }

        public double BottomLeftCornerY
        {
            get { return (double)GetValue(BottomLeftCornerYProperty); }
            set { SetValue(BottomLeftCornerYProperty, value); }
        }

        public Point LEDSelectionPoint
        {
            get { return (Point)GetValue(LEDSelectionPointProperty); }
            set { SetValue(LEDSelectionPointProperty, value); }
        }

        public bool ShowTrapezoid
        {
            get { return (bool)GetValue(ShowTrapezoidProperty); }
            set { SetValue(ShowTrapezoidProperty, value); }
        }

        public bool ShowBasePoint
        {
            get { return (bool)GetValue(ShowBasePointProperty); }
            set { SetValue(ShowBasePointProperty, value); }
        }

        public Point BasePoint
        {
            get { return (Point)GetValue(BasePointProperty); }
            set { SetValue(BasePointProperty, value); }
        }
        #endregion //Properties
    }
}
