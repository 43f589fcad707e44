/*
 * Draws a ruler strip with tick marks and numeric labels along a diagram edge, either horizontal
 * or vertical. UpdateDrawingFields turns Scale, Origin and OriginOffset into a tick spacing of 1,
 * 2 or 5 times a power of ten, the pixel position of the first tick and that tick's label.
 * OnRender then walks ticks across the control from that start. Changes to Scale, Origin and
 * RulerThickness recompute these fields and redraw, and vertical rulers draw in a rotated frame so
 * labels run along the edge.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ZensaTra.ColorCalculations.gui
{
  class CieRulerControl : FrameworkElement
  {
    public const double DEFAULT_RULER_THICKNESS = 25;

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

    public Point OriginOffset
    {
      get { return (Point)GetValue(OriginOffsetProperty); }
      set { SetValue(OriginOffsetProperty, value); }
    }

    readonly Brush BRUSH_BG = new SolidColorBrush(Color.FromRgb(51, 51, 51));
    readonly Brush BRUSH_TEXT = (SolidColorBrush)Brushes.White.GetAsFrozen();
    readonly Pen PEN_MARKER;

    /// <summary>
    /// These start values equal what UpdateDrawingFields computes for Scale 10 with the origin at
    /// zero.
    /// </summary>
    double _tagStart = 0;
    double _tagDelta = 0.5;
    double _markerStartPos = 0;
    double _markerDelta = 50;

    /// <summary>
    /// Set through Orientation, which is a plain property: changing it neither recomputes the tick
    /// fields nor redraws.
    /// </summary>
    bool _horizontal = true;

    public static DependencyProperty ScaleProperty;
    public static DependencyProperty OriginProperty;
    public static DependencyProperty OriginOffsetProperty;
    public static DependencyProperty InvertDirectionProperty;
    public static DependencyProperty RulerThicknessProperty;


    const int MARKER_LENGTH = 15;
    const double ORIGIN_OFFSET = 15;

    static CieRulerControl()
    {
      ScaleProperty = DependencyProperty.Register("Scale", typeof(double), typeof(CieRulerControl));
      OriginProperty = DependencyProperty.Register("Origin", typeof(Point), typeof(CieRulerControl));
      OriginOffsetProperty = DependencyProperty.Register("OriginOffset", typeof(Point), typeof(CieRulerControl));
      InvertDirectionProperty = DependencyProperty.Register("InvertDirection", typeof(bool), typeof(CieRulerControl));
      RulerThicknessProperty = DependencyProperty.Register("RulerThickness", typeof(double), typeof(CieRulerControl));

      FrameworkPropertyMetadata fpmScale = new FrameworkPropertyMetadata(10.0, VisualPropertyChangedCB);
      fpmScale.AffectsRender = true;
      ScaleProperty.OverrideMetadata(typeof(CieRulerControl), fpmScale);

      FrameworkPropertyMetadata fpmOrigin = new FrameworkPropertyMetadata(VisualPropertyChangedCB);
      fpmOrigin.AffectsRender = true;
      OriginProperty.OverrideMetadata(typeof(CieRulerControl), fpmOrigin);

      // OriginOffset and InvertDirection have no change callback and no AffectsRender, so they
      // take effect only on the next recompute or redraw.
      FrameworkPropertyMetadata fpmInvert = new FrameworkPropertyMetadata(false);
      InvertDirectionProperty.OverrideMetadata(typeof(CieRulerControl), fpmInvert);

      FrameworkPropertyMetadata fpmRulerThickness = new FrameworkPropertyMetadata(DEFAULT_RULER_THICKNESS, VisualPropertyChangedCB);
      fpmRulerThickness.AffectsRender = true;
      RulerThicknessProperty.OverrideMetadata(typeof(CieRulerControl), fpmRulerThickness);
    }

    public CieRulerControl()
    {
      PEN_MARKER = new Pen(Brushes.White, 1);
      PEN_MARKER.Freeze();
      ClipToBounds = true;
    }

    protected override void OnRender(DrawingContext dc)
    {
      // build ruler
      dc.DrawRectangle(BRUSH_BG, null, new Rect(0, 0, RenderSize.Width, RenderSize.Height));
      // The baseline runs along the top edge of a horizontal ruler from dThick on, or down the
      // right edge of a vertical one.
      var dThick = RulerThickness;
      if (_horizontal)
        dc.DrawLine(PEN_MARKER, new Point(dThick, 0), new Point(RenderSize.Width, 0));
      else
        dc.DrawLine(PEN_MARKER, new Point(dThick - 1, 0), new Point(dThick - 1, RenderSize.Height));

      double currentTag = _tagStart;

      if(_horizontal)
      {
        // Horizontal ticks start dThick pixels in, leaving the corner square free, and hang 15
        // pixels down from the top, each labelled 4 pixels to its right.
        for (double markerPos = _markerStartPos + dThick; markerPos < RenderSize.Width; markerPos += _markerDelta)
        {
          dc.DrawLine(PEN_MARKER, new Point(markerPos, 0), new Point(markerPos, ORIGIN_OFFSET));
          FormattedText tag = new FormattedText(currentTag.ToString("F2"),
                    System.Globalization.CultureInfo.CurrentCulture,
                    FlowDirection.LeftToRight,
                    new Typeface("Arial"),
                    12,
                    BRUSH_TEXT);
          dc.DrawText(tag, new Point(markerPos + 4, dThick - 18));

          currentTag += _tagDelta;
        }
      }
      else
      {
        // Rotating by -90 maps a drawn point (x, y) to (y, -x), so drawing at (-markerPos, v) puts
        // the tick at height markerPos and the labels read bottom to top.
        RotateTransform trRotate = new RotateTransform(-90, 0,0);
        dc.PushTransform(trRotate);
        if (InvertDirection)
        {
          for (double markerPos = _markerStartPos; markerPos < RenderSize.Height; markerPos += _markerDelta)
          {
            dc.DrawLine(PEN_MARKER, new Point(-markerPos, dThick - ORIGIN_OFFSET), new Point(-markerPos, dThick));
            // Inverted rulers negate each label, so values grow upward while ticks are still
            // placed downward.
            FormattedText tag = new FormattedText((-1*currentTag).ToString("F2"),
                      System.Globalization.CultureInfo.CurrentCulture,
                      FlowDirection.LeftToRight,
                      new Typeface("Arial"),
                      12,
                      BRUSH_TEXT);
            dc.DrawText(tag, new Point(-markerPos + 4, dThick - 18));

            currentTag += _tagDelta;
          }
        }
        else
        {
          for (double markerPos = _markerStartPos; markerPos < RenderSize.Height; markerPos += _markerDelta)
          {
            dc.DrawLine(PEN_MARKER, new Point(-markerPos, dThick - ORIGIN_OFFSET), new Point(-markerPos, dThick));
            FormattedText tag = new FormattedText(currentTag.ToString("F2"),
                      System.Globalization.CultureInfo.CurrentCulture,
                      FlowDirection.LeftToRight,
                      new Typeface("Arial"),
                      12,
                      BRUSH_TEXT);
            dc.DrawText(tag, new Point(-markerPos + 4, dThick - 18));

            currentTag += _tagDelta;
          }
        }
        dc.Pop();
      }

    }

    public System.Windows.Controls.Orientation Orientation
    {
      get { return _horizontal ? System.Windows.Controls.Orientation.Horizontal : System.Windows.Controls.Orientation.Vertical; }
      set { _horizontal = value == System.Windows.Controls.Orientation.Horizontal; }
    }
    public bool InvertDirection
    {
      get { return (bool)GetValue(InvertDirectionProperty); }
      set { SetValue(InvertDirectionProperty, value); }
    }
    public double RulerThickness
    {
      get => (double)GetValue(RulerThicknessProperty);
      set => SetValue(RulerThicknessProperty, value);
    }

    protected override Size MeasureOverride(Size availableSize)
    {
      var dThick = RulerThickness;
      if (_horizontal)
        return new Size(availableSize.Width == double.PositiveInfinity ? 500 : availableSize.Width, dThick);
      else
        return new Size(dThick, availableSize.Height == double.PositiveInfinity ? 500 : availableSize.Height);
    }

    private static void VisualPropertyChangedCB(DependencyObject depObj, DependencyPropertyChangedEventArgs eArgs)
    {
      ((CieRulerControl)depObj).UpdateDrawingFields();
    }

    private void UpdateDrawingFields()
    {
      // aim is the diagram span covered by 70 pixels; the loops bring it into (0.75, 7.5] while
      // counting the power of ten in gradmod.
      double aim = 70 * Scale;
      // size is the pixel position along this ruler where label 0 falls; OriginOffset is divided
      // by Scale before it is added.
      double size = _horizontal ? Origin.X + OriginOffset.X / Scale : Origin.Y + OriginOffset.Y / Scale;

      int gradmod = 0;
      while (aim > 7.5)
      {
        aim /= 10;
        gradmod++;
      }
      while (aim <= 0.75)
      {
        aim *= 10;
        gradmod--;
      }
      // A mantissa below 1.5 gives step 1, below 3.5 step 2, otherwise 5. For Scale 10, aim 700
      // becomes 7 with gradmod 2, so the step is 5*100 = 500 units: ticks 50 pixels apart,
      // labelled 0.5 apart.
      int sizefactor = 5;
      if (aim < 1.5)
        sizefactor = 1;
      else if (aim < 3.5)
        sizefactor = 2;
      _markerDelta = sizefactor * System.Math.Pow(10, gradmod) / Scale;
      _tagDelta = sizefactor * System.Math.Pow(10, gradmod) / 1000;

      // The first tick is the origin stepped back by whole steps into [0, _markerDelta): origin
      // 120 with 50-pixel steps starts at 20 labelled -1.00, and 0.00 lands at 120.
      int tempInt = (int)System.Math.Floor(size / _markerDelta);

      _tagStart = -tempInt * _tagDelta;
      _markerStartPos = size - tempInt * _markerDelta;
    }
  }
}
