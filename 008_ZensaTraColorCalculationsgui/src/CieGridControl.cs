/*
 * Paints a tiled dot grid behind the diagram: a DrawingBrush repeats a one-unit white square at a
 * tile spacing derived from Scale, shifted by Origin so the dots stay put as the view pans. A
 * Scale change rebuilds the brush and its translate, while an Origin change only edits that
 * translate in place. OnRender fills the whole control with the brush when IsGridVisible is true.
 */
using System.Windows;
using System.Windows.Media;

namespace ZensaTra.ColorCalculations.gui
{
  class CieGridControl : FrameworkElement
  {
    private const double GRID_SIZE = 1;

    Brush _brushGrid;

    public double Scale
    {
      get { return (double)GetValue(ScaleProperty); }
      set { SetValue(ScaleProperty, value); }
    }

    public Point Origin
    {
      get { return (Point)GetValue(OriginProperty); }
      set { SetValue(OriginProperty, value); }
    }

    public bool IsGridVisible
    {
      get { return (bool)GetValue(IsGridVisibleProperty); }
      set { SetValue(IsGridVisibleProperty, value); }
    }

    public static DependencyProperty ScaleProperty;
    public static DependencyProperty OriginProperty;
    private readonly Brush BRUSH_GRID_POINTS = (Brush)Brushes.White.GetAsFrozen();

    public static readonly DependencyProperty IsGridVisibleProperty;

    static CieGridControl()
    {
      ScaleProperty = DependencyProperty.Register("Scale", typeof(double), typeof(CieGridControl));
      OriginProperty = DependencyProperty.Register("Origin", typeof(Point), typeof(CieGridControl));
      // showing or hiding the grid draws the control again
      IsGridVisibleProperty = DependencyProperty.Register("IsGridVisible", typeof(bool), typeof(CieGridControl),
        new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender));

      // The default Scale is 10, so UpdateDrawingFields first runs only when Scale is set to
      // another value.
      FrameworkPropertyMetadata fpmScale = new FrameworkPropertyMetadata(10.0, VisualPropertyChangedCB);
      fpmScale.AffectsRender = true;
      ScaleProperty.OverrideMetadata(typeof(CieGridControl), fpmScale);

      FrameworkPropertyMetadata fpmOrigin = new FrameworkPropertyMetadata(OriginChangedCB);
      fpmOrigin.AffectsRender = true;
      OriginProperty.OverrideMetadata(typeof(CieGridControl), fpmOrigin);
    }

    public CieGridControl()
    {
      SnapsToDevicePixels = true; //Force correct drawing of single pixel lines
      // This brush is used until the first Scale change, with a fixed 10-pixel tile and its own
      // translate that Origin changes never touch.
      GeometryDrawing g = new GeometryDrawing(BRUSH_GRID_POINTS, null, new RectangleGeometry(new Rect(0, 0, GRID_SIZE, GRID_SIZE)));
      DrawingBrush b = new DrawingBrush(g);
      b.Stretch = Stretch.None;
      b.TileMode = TileMode.Tile;
      b.ViewportUnits = BrushMappingMode.Absolute;
      b.Viewport = new Rect(0, 0, 10, 10);
      b.AlignmentX = AlignmentX.Left;
      b.AlignmentY = AlignmentY.Top;
      b.Transform = new TranslateTransform(0, 0);
      _brushGrid = b;
    }

    protected override void OnRender(DrawingContext dc)
    {
      //nice but çheap draw - see http://stackoverflow.com/questions/350020/how-to-make-tilebrush-work-with-in-wpf
      //-> harmless: for actual usage only the visual range is required
      if(IsGridVisible)
        dc.DrawRectangle(_brushGrid, null, new Rect(0, 0, RenderSize.Width, RenderSize.Height));
    }

    public static void VisualPropertyChangedCB(DependencyObject depObj, DependencyPropertyChangedEventArgs eArgs)
    {
      ((CieGridControl)depObj).UpdateDrawingFields();
    }

    public static void OriginChangedCB(DependencyObject depObj, DependencyPropertyChangedEventArgs eArgs)
    {
      ((CieGridControl)depObj).UpdateGridPosition();
    }

    private void UpdateDrawingFields()
    {
      // Spacing starts at one unit in pixels and doubles until it reaches at least 10 pixels:
      // Scale 10 gives 0.1, then 0.2, 0.4 and so on up to 6.4 and 12.8.
      double size = 1/Scale;
      while (size < 10) size *= 2; // ensure minimal visible tile-size
      
      // The floor-based remainder keeps the offset in [0, size) even for negative origins:
      // Origin.X 30 with size 12.8 gives 30 - 2*12.8 = 4.4, and -5 gives 7.8.
      double newz = System.Math.Floor(Origin.X / size);
      double oX = Origin.X - newz * size;
      newz = System.Math.Floor(Origin.Y / size);
      double oY = Origin.Y - newz * size;

      GeometryDrawing g = new GeometryDrawing(new SolidColorBrush(Colors.White), null, new RectangleGeometry(new Rect(0, 0, GRID_SIZE, GRID_SIZE)));
      DrawingBrush b = new DrawingBrush(g);
      b.Stretch = Stretch.None;
      b.TileMode = TileMode.Tile;
      b.ViewportUnits = BrushMappingMode.Absolute;
      b.Viewport = new Rect(0, 0, size, size);
      b.AlignmentX = AlignmentX.Left;
      b.AlignmentY = AlignmentY.Top;
      // The same _transTl instance is kept so UpdateGridPosition can move this brush without
      // rebuilding it; the -1 shifts each dot one pixel up and left.
      _transTl = new TranslateTransform(oX-1, oY-1);
      b.Transform = _transTl;
      _brushGrid = b;
    }

    TranslateTransform _transTl = new TranslateTransform(0, 0);

    private void UpdateGridPosition()
    {
      // Repeats the spacing and remainder steps of UpdateDrawingFields, which must stay identical
      // or panning would drift from the spacing the brush was built with.
      double size = 1 / Scale;
      while (size < 10) size *= 2; // ensure minimal visible tile-size

      double newz = System.Math.Floor(Origin.X / size);
      double oX = Origin.X - newz * size;
      newz = System.Math.Floor(Origin.Y / size);
      double oY = Origin.Y - newz * size;

      _transTl.X = oX-1;
      _transTl.Y = oY-1;
    }
  }
}
