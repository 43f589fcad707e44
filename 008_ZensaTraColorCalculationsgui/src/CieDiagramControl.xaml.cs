using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ZensaTra.ColorCalculations.gui;

namespace ZensaTra.ColorCalculations.gui
{
    //
    // Interaction logic for CIE Diagram Control
    //
    public partial class CieDiagramControl : UserControl
    {
        #region Member: Scale
        /// <summary>
        /// Identifies the Scale dependency property
        /// </summary>
        public static readonly DependencyProperty ScaleProperty = DependencyProperty.Register(nameof(Scale), typeof(double), typeof(CieDiagramControl));
        /// <summary>
        /// Get/sets the scale
        /// </summary>
        public double Scale
        {
            get { return (double)GetValue(ScaleProperty); }
            set { SetValue(ScaleProperty, value); }
        }
        private ScaleTransform _trScale = new ScaleTransform(1.0, 1.0);
        #endregion

        #region Member: Origin
        /// <summary>
        /// Identifies the Origin dependency property
        /// </summary>
        public static readonly DependencyProperty OriginProperty = DependencyProperty.Register(nameof(Origin), typeof(Point), typeof(CieDiagramControl));
        /// <summary>
        /// Get/sets the origin
        /// </summary>
        public Point Origin
        {
            get { return (Point)GetValue(OriginProperty); }
            set { SetValue(OriginProperty, value); }
        }
        private TranslateTransform _trTranslate = new TranslateTransform(0.0, 0.0);
        #endregion

        #region Members: Coordinates
        /// <summary>
        /// Identifies the CurrentPosition dependency property
        /// </summary>
        /// 
        public static readonly DependencyProperty CurrentPositionXProperty = DependencyProperty.Register(nameof(CurrentPositionX), typeof(double), typeof(CieDiagramControl));
        /// <summary>
        /// Get/sets the x-value of the current position, i.e. the current mouse pointer position
        /// </summary>
        /// 
        public double CurrentPositionX
        {
            get { return (double)GetValue(CurrentPositionXProperty); }
            set { SetValue(CurrentPositionXProperty, value); }
        }

        public static readonly DependencyProperty CurrentPositionYProperty = DependencyProperty.Register(nameof(CurrentPositionY), typeof(double), typeof(CieDiagramControl));
        /// <summary>
        /// Get/sets the y-value of the current position, i.e. the current mouse pointer position
        /// </summary>
        public double CurrentPositionY
        {
            get { return (double)GetValue(CurrentPositionYProperty); }
            set { SetValue(CurrentPositionYProperty, value); }
        }
        #endregion

        #region Members: Show
        /// <summary>
        /// Identifies the ShowCoordinates dependency property
        /// </summary>
        public static readonly DependencyProperty ShowCoordinatesProperty = DependencyProperty.Register(nameof(ShowCoordinates), typeof(bool), typeof(CieDiagramControl),
            new FrameworkPropertyMetadata(true));
        /// <summary>
        /// Get/sets if the coordinates are shown or not
        /// </summary>
        public bool ShowCoordinates
        {
            get { return (bool)GetValue(ShowCoordinatesProperty); }
            set { SetValue(ShowCoordinatesProperty, value); }
        }

        /// <summary>
        /// Identifies the ShowRulers dependency property
        /// </summary>
        public static readonly DependencyProperty ShowRulersProperty = DependencyProperty.Register(nameof(ShowRulers), typeof(bool), typeof(CieDiagramControl),
            new FrameworkPropertyMetadata(true));
        /// <summary>
        /// Get/sets if the rulers are shown or not
        /// </summary>
        public bool ShowRulers
        {
            get => (bool)GetValue(ShowRulersProperty);
            set => SetValue(ShowRulersProperty, value);
        }

        /// <summary>
        /// Identifies the RulerThickness dependency property
        /// </summary>
        public static readonly DependencyProperty RulerThicknessProperty = DependencyProperty.Register(nameof(RulerThickness), typeof(double), typeof(CieDiagramControl),
            new FrameworkPropertyMetadata(25.0d));
        /// <summary>
        /// Space reserved at the edges when ShowRulers is true. Changing it or ShowRulers has no
        /// callback, so the fit scale is recomputed only on the next resize.
        /// </summary>
        public double RulerThickness
        {
            get => (double)GetValue(RulerThicknessProperty);
            set => SetValue(RulerThicknessProperty, value);
        }

        /// <summary>
        /// Identifies the IsInteractive dependency property
        /// </summary>
        public static readonly DependencyProperty IsInteractiveProperty = DependencyProperty.Register(nameof(IsInteractive), typeof(bool), typeof(CieDiagramControl),
            new FrameworkPropertyMetadata(true));
        /// <summary>
        /// Get/sets if the mouse and resize interactions are possible or not
        /// </summary>
        public bool IsInteractive
        {
            get => (bool)GetValue(IsInteractiveProperty);
            set => SetValue(IsInteractiveProperty, value);
        }
        #endregion
        /// <summary>
        /// Get the model
        /// </summary>
        public CieDiagramModel Model
        {
            get { return _model; }
        }


        #region Member content
        /// <summary>
        /// Default scale: 1.0
        /// </summary>
        private const double SCALE_DEFAULT = 1.0d;
        /// <summary>
        /// Real-Size-Scale: 0.25 (max zoomed) - Maximaler zoom aufs 0.25 fache
        /// </summary>
        private const double SCALE_MIN = 0.25d;
        /// <summary>
        /// Real-Size-Scale: 5.0d (max zoomed out) - Maximaler und minimaler Zoom aufs 5.0 fache
        /// </summary>
        private const double SCALE_MAX = 5.0d;
        /// <summary>
        /// The size of the drawing bitmap: 750 [lx] x 850 [ly]
        /// </summary>
        private const double DIAGRAM_SIZE_NONSCALED_W = 750.0d;
        /// <summary>
        /// The size of the drawing bitmap: 750 [lx] x 850 [ly]
        /// </summary>
        private const double DIAGRAM_SIZE_NONSCALED_H = 850.0d;
        /// <summary>
        /// Transform group combines scale and translate
        /// </summary>
        private TransformGroup _tg;
        /// <summary>
        /// Mouse down position
        /// </summary>
        private Point _ptMouseDown;
        /// <summary>
        /// Real position from mouse down
        /// </summary>
        private Point _ptMouseDownReal;
        /// <summary>
        /// CIE value from mouse down
        /// </summary>
        private Point _ptMouseDownCie;
        /// <summary>
        /// Last mouse position
        /// </summary>
        private Point _ptLastMouse;
        /// <summary>
        /// Model of this User-Control
        /// </summary>
        private CieDiagramModel _model;
        /// <summary>
        /// Scale is boundby maximum and minimum
        /// </summary>
        private double _currentMaxScale;
        /// <summary>
        /// If an element is hit with the mouse
        /// </summary>
        private bool _elementHit = false;
        /// <summary>
        /// The element that is moved
        /// </summary>
        private Elements.CieElement _movingElement;
        /// <summary>
        /// Private transformation class to move the hit element
        /// </summary>
        private TransformGroup _tgMove;
        /// <summary>
        /// Private translate class to move the hit element
        /// </summary>
        private TranslateTransform _tlMove;
        #endregion
        /// <summary>
        /// Diagram control: Constructor
        /// </summary>
        public CieDiagramControl()
        {
            InitializeComponent();

            // Own model for own instance, drawn by the elements layer
            _model = (CieDiagramModel)Resources["MODEL"];
            _ctrlElements.Model = _model;

            // Combine transforms
            _tg = new TransformGroup();
            _tg.Children.Add(_trScale);
            _tg.Children.Add(_trTranslate);

            _tgMove = new TransformGroup();
            _tgMove.Children.Add(_tg);
            _tlMove = new TranslateTransform();
            _tgMove.Children.Add(_tlMove);

            // Transforms for the diagram-image-icon itself
            _imageDiagram.RenderTransform = _tg;

            // Beim ersten Laden des UserControls rein/raus zoomen, je nach dem ob zu viel weiss ist oder nicht (Initialer Start)
            Loaded += (o, eArgs) => ZoomFit();
        }
        #region Functions
        /// <summary>
        /// Diagram control: Static Constructor
        /// </summary>
        static CieDiagramControl()
        {
            // Define the maximum value of the ScaleProperty.
            PropertyChangedCallback scaleOrOriginChanged = new PropertyChangedCallback(ScaleOrOriginChangedHandler);
            // Static field initializers run before this body, so ScaleProperty and OriginProperty
            // already exist here.
            FrameworkPropertyMetadata metadata = new FrameworkPropertyMetadata(SCALE_DEFAULT);

            // The fit limit is applied first and the fixed 0.25..5 range last, so the fixed range
            // always wins. Before the first SizeChanged, _currentMaxScale is 0, which makes every
            // Scale 0.25.
            metadata.CoerceValueCallback = delegate (DependencyObject depObj, object value) {
                double scale = (double)value;
                CieDiagramControl ctrl = (CieDiagramControl)depObj;
                scale = Math.Min(scale, ctrl._currentMaxScale);
                return scale < SCALE_MIN ? SCALE_MIN : scale > SCALE_MAX ? SCALE_MAX : scale;
            };
            // Changing Scale does not coerce Origin again. Callers that change both set Scale
            // first and Origin after, so Origin is bounded with the new scale.
            metadata.PropertyChangedCallback = scaleOrOriginChanged;
            ScaleProperty.OverrideMetadata(typeof(CieDiagramControl), metadata);

            // Define the PropertyChangedCallback method.
            metadata = new FrameworkPropertyMetadata();
            metadata.PropertyChangedCallback = scaleOrOriginChanged;
            // Origin is kept inside the bounds from CoerceOrigin. If the object is not a
            // CieDiagramControl, the value passes through unchanged.
            metadata.CoerceValueCallback = delegate (DependencyObject depObj, object value) {
                Point orig = (Point)value;
                double originX = orig.X;
                double originY = orig.Y;
                CieDiagramControl ctrl = depObj as CieDiagramControl;
                ctrl?.CoerceOrigin(ref originX, ref originY);
                
                return new Point(originX, originY);
            };
            OriginProperty.OverrideMetadata(typeof(CieDiagramControl), metadata);
        }
        /// <summary>
        /// Zoom in or zoom out
        /// </summary>
        /// <param name="zoomIn">zoom in? else zoom out</param>
        /// <param name="posZoomCenter">position of the zoom-origin</param>
        public void Zoom(bool zoomIn, Point posZoomCenter)
        {
            /// Zoom from/to mouse position
            Point posRealBeforeZoom = ConvertScreenToReal(posZoomCenter);
            // Scale counts diagram units per screen pixel, so zooming in divides it and zooming
            // out multiplies it, by one 1.2 step each time.
            if (zoomIn) Scale = Scale / 1.2;
            else Scale = Scale * 1.2;
            // Read after the assignment, because the Scale coercion may have clamped the new value
            // to the allowed range or to the fit scale.
            Point posRealAfterZoom = ConvertScreenToReal(posZoomCenter);
            // Shifts Origin so the diagram point under posZoomCenter stays under it. Example:
            // Scale 1, Origin (0,500), center (100,400) gives real (100,-100). Zooming in to Scale
            // 0.8333 gives (83.33,-83.33), so Origin moves by (16.67,-16.67)/0.8333 = (20,-20) to
            // (-20,520). Origin coercion can still shift it at the diagram edges.
            Origin = Origin - (posRealBeforeZoom - posRealAfterZoom) / Scale;
        }
        /// <summary>
        /// Zoom on the drawn object and move to zero point
        /// </summary>
        public void ZoomFit()
        {
            // _currentMaxScale is the scale at which the whole bitmap fits. The Scale coercion
            // still limits it to 0.25..5.
            Scale = _currentMaxScale;
            MoveToZeroPoint(RenderSize.Height);
        }
        /// <summary>
        /// Zoom to a defined zoom level
        /// This algorithm converts the zoom position define in cie-coordinates (x,y)
        /// The algorithm has been experimentally developed, not theoretically
        /// </summary>
        /// <param name="zoomScale">The zoom level</param>
        /// <param name="zoomPos">The zoom position</param>
        public void ZoomToPoint(double zoomScale, Point zoomPos)
        {
            // The coerced Scale is the one used below.
            Scale = zoomScale;

            // Calculate current zoom-position
            Point ptMain = new Point(-(zoomPos.X * 1000.0d / Scale), ((zoomPos.Y) * 1000.0d / Scale));
            // Half the control size, multiplied by Scale. The sum is then bounded by the Origin
            // coercion.
            Vector vtNew = ConvertScreenToReal(new Vector(RenderSize.Width / 2, RenderSize.Height / 2));
            Origin = ptMain + vtNew;
        }
        #endregion
        #region Events
        /// <summary>
        /// Left mouse down -> hit test the mouse down position
        /// </summary>
        private void OnMouseDownHandler(object sender, MouseButtonEventArgs e)
        {
            // Only the four mouse-button and wheel handlers check this flag. Enter/leave, resizing
            // and the zoom commands still work.
            if (this.IsInteractive == false)
            {
                return;
            }
            // Positions are taken relative to _drawingSpace, the same space Origin is expressed
            // in.
            _ptMouseDown = e.GetPosition(_drawingSpace);
            _ptMouseDownReal = ConvertScreenToReal(_ptMouseDown);
            _ptMouseDownCie = ConvertScreenToCie(_ptMouseDown);
            _ptLastMouse = _ptMouseDown;
            if (e.ChangedButton == MouseButton.Left)
            {
                // Captured so move and up events still arrive when the pointer leaves the control
                // during a drag.
                Mouse.Capture(this);
                foreach (Elements.CieElement l in _model.Elements.Where(el => el.IsVisible))
                {
                    // IsHit returns the element to move, or null. The first hit among the visible
                    // elements, in model order, wins. If nothing is hit, _movingElement ends as
                    // null.
                    if ((_movingElement = l.IsHit(_ptMouseDownCie)) != null)
                    {
                        _elementHit = true;
                        break;
                    }
                }
                if (_elementHit)
                    Cursor = Cursors.Hand;
                else
                    Cursor = Cursors.ScrollAll;
            }
        }

        /// <summary>
        /// Mouse move -> Perform move if mouse captured
        /// </summary>
        private void OnMouseMoveHandler(object sender, MouseEventArgs e)
        {
            if (this.IsInteractive == false)
            {
                return;
            }

            Point ptCurMouse = e.GetPosition(_drawingSpace);
            Point ptRealMouse = ConvertScreenToReal(ptCurMouse);
            Point ptCieMouse = ConvertScreenToCie(ptCurMouse);

            // Set the update of the coordinates
            CurrentPositionX = ptCieMouse.X;
            // Updated on every move, including drags, so the overlay follows the pointer. y is in
            // CIE orientation, growing upward.
            CurrentPositionY = ptCieMouse.Y;

            // The middle button always pans, even over an element. The left button pans only when
            // the press missed every element.
            if (e.MiddleButton == MouseButtonState.Pressed ||
                (e.LeftButton == MouseButtonState.Pressed && !_elementHit))
            {
                // Shift-Operation
                Cursor = Cursors.ScrollAll;
                // Origin is coerced, so panning stops at the diagram edges.
                Origin = Origin + (ptCurMouse - _ptLastMouse);
                // Advanced even when the coercion blocked the move, so reversing direction reacts
                // at once.
                _ptLastMouse = ptCurMouse;
                // Marked handled only for panning. Element moves and hovering leave the event
                // unhandled.
                e.Handled = true;
            }
            else if (e.LeftButton == MouseButtonState.Pressed)
            {
                // Element-Move-Operation
                Cursor = Cursors.Hand;

                // Clamp to CIE coordinates
                Point ptCieMouseMove = CieHelper.ClampToCie(ptCieMouse);

                // Move element from current point to new point
                _model.MoveElement(_movingElement, ptCieMouseMove);
            }
            else
            {
                // Hit points over elements under mouse-move
                bool isHit = false;
                // Hover feedback only, over visible elements. Nothing is selected here.
                foreach (Elements.CieElement l in _model.Elements.Where(el => el.IsVisible))
                {
                    if (l.IsHit(ptCieMouse) != null)
                    {
                        isHit = true;
                        break;
                    }
                }
                // null drops the local cursor so the inherited one shows again.
                if (isHit)
                    Cursor = Cursors.Hand;
                else
                    Cursor = null;
            }
        }

        /// <summary>
        /// Left mouse up -> release mouse capture
        /// </summary>
        private void OnMouseUpHandler(object sender, MouseButtonEventArgs e)
        {
            if (this.IsInteractive == false)
            {
                return;
            }
            // Capture is released for any button. Drag state is reset only for the left button.
            Mouse.Capture(null);
            Point ptCurMouse = e.GetPosition(_drawingSpace);
            Point ptRealMouse = ConvertScreenToReal(ptCurMouse);
            Point ptCieMouse = ConvertScreenToCie(ptCurMouse);
            if (e.ChangedButton == MouseButton.Left)
            {
                if (_elementHit)
                {
                    // Cleared here only, so _elementHit stays false for presses that missed, and
                    // left-drag pans.
                    _elementHit = false;
                    _movingElement = null;
                }
            }
        }
        /// <summary>
        /// Mouse wheel -> Perform zoom
        /// </summary>
        private void OnMouseWheelHandler(object sender, MouseWheelEventArgs e)
        {
            if (this.IsInteractive == false)
            {
                return;
            }
            Point ptCurMouse = e.GetPosition(_drawingSpace);
            // Any positive delta zooms in by exactly one step, whatever its size.
            Zoom(e.Delta > 0, ptCurMouse);
            // Handled so enclosing scroll containers do not also scroll.
            e.Handled = true;
        }
        /// <summary>
        /// Mouse enter -> show coordinates info
        /// </summary>
        private void OnMouseEnterHandler(object sender, MouseEventArgs e)
        {
            // Checked only on entry. Changing ShowCoordinates while the pointer is inside takes
            // effect on the next entry.
            if (ShowCoordinates)
                borderCoordinates.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Mouse leave -> hide coordinates info
        /// </summary>
        private void OnMouseLeaveHandler(object sender, MouseEventArgs e)
        {
            borderCoordinates.Visibility = Visibility.Hidden;
        }
        #endregion
        #region Internal functions

        /// <summary>
        /// Convert POINT from SCREEN to REAL coordinates
        /// </summary>
        private Point ConvertScreenToReal(Point p)
        {
            // Example: Scale 2, Origin (0,500), p (100,400) gives (200,-200).
            var v = p - Origin;
            return new Point(v.X * Scale, v.Y * Scale);
        }

        /// <summary>
        /// Convert VECTOR from SCREEN to REAL coordinates
        /// </summary>
        private Vector ConvertScreenToReal(Vector vScreen)
        {
            return new Vector(vScreen.X * Scale, vScreen.Y * Scale);
        }

        /// <summary>
        /// Convert POINT from REAL to SCREEN coordinates
        /// </summary>
        private Point ConvertRealToScreen(Point p)
        {
            return new Point(p.X / Scale + Origin.X, p.Y / Scale + Origin.Y);
        }

        /// <summary>
        /// Convert POINT from SCREEN to CIE coordinates
        /// </summary>
        private Point ConvertScreenToCie(Point p)
        {
            Vector v = p - Origin;
            // 1000 diagram units per CIE unit. y is negated because screen y grows downward.
            // Example: Scale 1, Origin (0,600), p (300,150) gives (0.3, 0.45).
            return new Point((v.X * Scale) / 1000.0d, -(v.Y * Scale) / 1000.0d);
        }

        /// <summary>
        /// Convert VECTOR from SCREENN to CIE coordinates
        /// </summary>
        private Vector ConvertScreenToCie(Vector vScreen)
        {
            return new Vector((vScreen.X * Scale) / 1000.0d, (vScreen.Y * Scale) / 1000.0d);
        }

        /// <summary>
        /// Convert POINT from CIE to SCREEN coordinates
        /// </summary>
        private Point ConvertCieToScreen(Point p)
        {
            return ConvertRealToScreen(new Point(p.X * 1000.0d, p.Y * 1000.0d));
        }

        /// <summary>
        /// OriginProperty PropertyChangedCallback call back static function.
        /// </summary>
        /// <param name="d">The object</param>
        /// <param name="e">arguments</param>
        private static void ScaleOrOriginChangedHandler(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CieDiagramControl target = d as CieDiagramControl;
            // Scale and Origin both redraw through here. Each change applies all four transform
            // values from the current pair.
            target?.UpdateImageTransforms();
        }

        /// <summary>
        /// The diagram control changed it's size
        /// </summary>
        private void OnSizeChangedHandler(object sender, SizeChangedEventArgs e)
        {
            // Must be updated before Scale is set, because the Scale coercion reads
            // _currentMaxScale.
            _currentMaxScale = CalculateMaxScale(e.NewSize.Width, e.NewSize.Height);
            Scale = Math.Min(Scale, _currentMaxScale);
            double originX = Origin.X;
            double originY = Origin.Y;
            // RenderSize has changed, so the old Origin may lie outside the new bounds. It is
            // re-coerced with the Scale set just above.
            CoerceOrigin(ref originX, ref originY);
            Origin = new Point(originX, originY);
        }
        #endregion

        #region ZoomIn-Out-Fit-Commands
        /// <summary>
        /// Zoom commands
        /// </summary>
        public static RoutedCommand ZoomInCommand = new RoutedCommand("ZoomIn", typeof(CieDiagramControl));
        /// <summary>
        /// Zoom commands
        /// </summary>
        public static RoutedCommand ZoomOutCommand = new RoutedCommand("ZoomOut", typeof(CieDiagramControl));
        /// <summary>
        /// Zoom commands
        /// </summary>
        public static RoutedCommand ZoomFitCommand = new RoutedCommand("ZoomFit", typeof(CieDiagramControl));

        /// <summary>
        /// Zoom in command
        /// </summary>
        private void ZoomInExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            Zoom(true, new Point(RenderSize.Width / 2, RenderSize.Height / 2));
        }
        /// <summary>
        /// Zoom out command
        /// </summary>
        private void ZoomOutExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            Zoom(false, new Point(RenderSize.Width / 2, RenderSize.Height / 2));
        }
        /// <summary>
        /// Zoom fit command
        /// </summary>
        private void ZoomFitExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            ZoomFit();
        }
        #endregion

        #region Helper-Functions

        /// <summary>
        /// Private helper function that updates the images transforms
        /// </summary>
        private void UpdateImageTransforms()
        {
            // The translate comes after the scale in _tg, so these offsets are in screen pixels.
            // The bitmap top is placed 900/Scale pixels above Origin.Y.
            _trTranslate.X = Origin.X;
            _trTranslate.Y = Origin.Y - 900.0d / Scale;
            // At Scale 1 the bitmap is drawn at 0.61 of its pixel size. This shrinks as Scale
            // grows.
            _trScale.ScaleX = 0.61 / Scale;
            _trScale.ScaleY = 0.61 / Scale;
            // The elements layer draws with the same scale and origin.
            _ctrlElements.Scale = Scale;
            _ctrlElements.Origin = Origin;
        }
        /// <summary>
        /// Private helper function that coerces the origin_x and origin_y position
        /// </summary>
        private void CoerceOrigin(ref double originX, ref double originY)
        {
            double rulerThickness = ShowRulers ? RulerThickness : 0;
            Size sz = RenderSize;
            double scale = Scale;
            // Diagram size in screen pixels at this scale. Example: Scale 1, control 600x500,
            // ruler 25 gives X in [-175, 0] and Y in [475, 850].
            double immg_w = DIAGRAM_SIZE_NONSCALED_W / scale;
            double immg_h = DIAGRAM_SIZE_NONSCALED_H / scale;
            originX = Math.Max(originX, sz.Width - immg_w - rulerThickness);
            // Applied after the lower bound, so originX is never above 0, even when the diagram is
            // narrower than the control.
            originX = Math.Min(originX, 0);

            // Reduces to originY <= immg_h.
            originY = Math.Min(originY, sz.Height + (immg_h - sz.Height));
            // Applied last, so originY is never below the control height minus the ruler, even if
            // that exceeds immg_h.
            originY = Math.Max(originY, sz.Height - rulerThickness);
        }

        private void MoveToZeroPoint(double height)
        {
            var rulerThickness = ShowRulers ? RulerThickness : 0;
            // Puts the diagram zero point at the left edge, one ruler thickness above the bottom.
            // Only RenderSize is used here.
            Origin = new Point(0, RenderSize.Height - rulerThickness);
        }

        /// <summary>
        /// Calculate the maximum scale/zoom-level that fits into the current control size
        /// </summary>
        private double CalculateMaxScale(double width, double height)
        {
            double rulerThickness = ShowRulers ? RulerThickness : 0;
            // Scale at which the full bitmap fits each dimension. The larger one fits both.
            // Example: 400x450 with ruler 25 gives 750/375 = 2 and 850/425 = 2, so the result is
            // 2.
            double scaleWidthMax = DIAGRAM_SIZE_NONSCALED_W / (width - rulerThickness);
            double scaleHeightMax = DIAGRAM_SIZE_NONSCALED_H / (height - rulerThickness);
            // If a dimension is at or below the ruler thickness, its ratio is infinite or
            // negative. The Scale coercion still brings the result into 0.25..5.
            return Math.Max(scaleWidthMax, scaleHeightMax);
        }
        #endregion

    }
}
