/*
 * Displays a System.Drawing bitmap with wheel zoom and drag panning. It uses the same
 * scale-then-translate arrangement as PerspectiveZoomableBitmapControl, but applies it to the
 * image element itself and has no overlay handles. Setting Bitmap converts it for display and fits
 * it to the control. Setting Zoom updates the scale through its change handler, while panning
 * writes the translate offsets directly.
 */
using System;
using System.Drawing;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Point = System.Windows.Point;

namespace ZensaTra.GuiComponents
{
    /// <summary>
    /// Interaction logic for ZoomableBitmapControl.xaml
    /// </summary>
    public partial class ZoomableBitmapControl : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Defaults to 1.0; ZoomChangedHandler copies each new value into both axes of _trScale.
        /// </summary>
        public static readonly DependencyProperty ZoomProperty =
            DependencyProperty.Register("Zoom", typeof(double), 
            typeof(ZoomableBitmapControl), new FrameworkPropertyMetadata((double)1.0, ZoomChangedHandler));

        /// <summary>
        /// Registered as "Bitmap"; each change converts the bitmap for the image element and
        /// refits.
        /// </summary>
        public static readonly DependencyProperty ImageProperty = 
            DependencyProperty.Register("Bitmap", typeof(Bitmap),
            typeof(ZoomableBitmapControl), new FrameworkPropertyMetadata(ImageChangedHandler));



        /// <summary>
        /// Last pointer position, relative to this control, while the left button is down; each
        /// move pans by the difference from it.
        /// </summary>
        private Point _lastPt = new Point(0, 0);
        private ScaleTransform _trScale;
        private TranslateTransform _trPan;
        private bool _mouseDown = false;


        #region Constructor

        public ZoomableBitmapControl()
        {
            InitializeComponent();

            // Setup renderTransform
            TransformGroup group = new TransformGroup();

            _trScale = new ScaleTransform(1, 1);
            group.Children.Add(_trScale);

            _trPan = new TranslateTransform();
            group.Children.Add(_trPan);
            // Scale first, then pan, so an image point p appears at p * Zoom + pan.
            image.RenderTransform = group;
        }

        #endregion //Constructor

        #region private methods

        // Dependency property change handlers
        private static void ZoomChangedHandler(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ZoomableBitmapControl zbCtrl = d as ZoomableBitmapControl;
            if (zbCtrl != null)
            {
                zbCtrl._trScale.ScaleX = (double)e.NewValue;
                zbCtrl._trScale.ScaleY = (double)e.NewValue;
            }
        }

        private static void ImageChangedHandler(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ZoomableBitmapControl zbCtrl = d as ZoomableBitmapControl;
            if (zbCtrl != null)
            {
                // ZoomFit runs after the source changes and reads Bitmap, which already holds the
                // new value.
                zbCtrl.image.Source = Helper.BitmapSourceHelper.ToBitmapSource(e.NewValue as Bitmap);
                zbCtrl.ZoomFit();
            }
        }

        private void MouseWheelHandler(object sender, MouseWheelEventArgs e)
        {
            double oldZoom = this.Zoom;
            // One 1.25 step per wheel event, regardless of the size of Delta.
            double newZoom = (e.Delta > 0) ? oldZoom * 1.25 : oldZoom / 1.25;
            Point pt = System.Windows.Input.Mouse.GetPosition(this);
            // Pan is recomputed so the image point under the cursor stays put. At Zoom 2 with pan
            // 0 and cursor x 200, zooming out to 1.6 gives pan 200 - 200 * 1.6 / 2 = 40, and (200
            // - 40) / 1.6 is still 100.
            double newPanX = pt.X - ((pt.X - _trPan.X) * newZoom / oldZoom);
            double newPanY = pt.Y - ((pt.Y - _trPan.Y) * newZoom / oldZoom);
            this.Zoom = newZoom;
            _trPan.X = newPanX;
            _trPan.Y = newPanY;
        }

        private void MouseLeftDownHandler(object sender, MouseButtonEventArgs e)
        {
            // Records where the drag starts; MouseMoveHandler pans by the change from this point.
            _lastPt = Mouse.GetPosition(this);
            _mouseDown = true;
        }

        private Point ConvertControlPointToImagePoint(Point ctrlPt)
        {
            double zoom = this.Zoom;
            // Inverse of the transform: with pan (40,0) and Zoom 1.6, control point (200,0) maps
            // to image point (100,0).
            return new Point((ctrlPt.X - _trPan.X) / zoom, (ctrlPt.Y - _trPan.Y) / zoom);;
        }

        private void MouseLeftUpHandler(object sender, MouseButtonEventArgs e)
        {
            _mouseDown = false;
        }

        private void MouseMoveHandler(object sender, MouseEventArgs e)
        {
            if (_mouseDown)
            {
                Point pt = Mouse.GetPosition(this);
                Vector dV = pt - _lastPt;
                // Pan is in control pixels and applies after the scale, so it is not divided by
                // Zoom.
                _trPan.X += dV.X;
                _trPan.Y += dV.Y;

                _lastPt = pt;
            }
        }

        #endregion //private methods

        #region Public Methods

        public void ZoomFit()
        {
            System.Drawing.Bitmap bmp = Bitmap;

            if (bmp != null)
            {
                // The smaller ratio keeps the whole bitmap visible, and the pan resets to the
                // top-left; with no bitmap nothing changes.
                double zoom = Math.Min(this.ActualHeight / bmp.Height, this.ActualWidth / bmp.Width);
                this.Zoom = zoom;
                _trPan.X = 0;
                _trPan.Y = 0;
            }
        }

        /// <summary>
        /// Shows one control unit per bitmap pixel, anchored top-left.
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
        /// Fitting needs ActualWidth and ActualHeight, which are set once the control is loaded.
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

        #endregion //Event Handlers

        #region Properties

        public double Zoom
        {
            get { return (double)GetValue(ZoomProperty); }
            set { SetValue(ZoomProperty, value); }
        }

        public Bitmap Bitmap
        {
            get { return (Bitmap)GetValue(ImageProperty); }
            set { SetValue(ImageProperty, value); }
        }

        #endregion //Properties
    }
}
