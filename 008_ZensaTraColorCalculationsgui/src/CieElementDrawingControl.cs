/*
 * Hosts the drawings of a model's visible CIE elements as visual children and maps them from
 * diagram units to pixels. Each element supplies its own cached DrawingVisual. UpdateVisuals drops
 * every child and re-adds the visible ones, all sharing one scale-then-translate transform group,
 * so Scale and Origin changes move everything without a redraw. The model's move, list and update
 * events each trigger that rebuild, and MoveElementEnd writes the new position before rebuilding
 * so the element's freshly drawn visual is picked up.
 */
using ZensaTra.ColorCalculations.gui.Elements;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace ZensaTra.ColorCalculations.gui
{
  class CieElementDrawingControl : FrameworkElement
  {
    CieDiagramModel _model;
    public CieDiagramModel Model
    {
      get { return _model; }
      set
      {
        _model = value;
        UpdateVisuals();
        // Each event rebuilds the whole child list, because a moved element's Position setter
        // draws it into a new DrawingVisual that must replace the old child.
        _model.ElementMoved += (d, e) => { UpdateVisuals(); };
        _model.ElementListChanged += (d, e) => { UpdateVisuals(); };
        _model.VisualsNeedUpdate += (d, e) => { UpdateVisuals(); };
      }
    }

    /// <summary>
    /// Scale is applied before translate, so Origin is in pixels: with Scale 10 and Origin (20,40),
    /// a point at (500,300) lands at (70,70).
    /// </summary>
    protected ScaleTransform _trScale = new ScaleTransform(0.1, 0.1);
    protected TranslateTransform _trTranslate = new TranslateTransform(0, 0);

    public Point Origin
    {
      get { return (Point)GetValue(OriginProperty); }
      set { SetValue(OriginProperty, value); }
    }

    public double Scale
    {
      get { return (double)GetValue(ScaleProperty); }
      set { SetValue(ScaleProperty, value); }
    }

    public static DependencyProperty OriginProperty;
    public static DependencyProperty ScaleProperty;

    protected TransformGroup _tg;

    public static readonly Brush BRUSH_FILL;
    static readonly Pen PEN_POINT;
    const double  POINT_SIZE = 3;

    static CieElementDrawingControl()
    //Dependency Properties zu Klasse hinzufügen
    {

      OriginProperty = DependencyProperty.Register("Origin", typeof(Point), typeof(CieElementDrawingControl));
      ScaleProperty = DependencyProperty.Register("Scale", typeof(double), typeof(CieElementDrawingControl));

      FrameworkPropertyMetadata fpmScale = new FrameworkPropertyMetadata(ScaleChangedCB);
      fpmScale.AffectsRender = true;
      ScaleProperty.OverrideMetadata(typeof(CieElementDrawingControl), fpmScale);

      FrameworkPropertyMetadata fpmOrigin = new FrameworkPropertyMetadata(OriginChangedCB);
      fpmOrigin.AffectsRender = true;
      OriginProperty.OverrideMetadata(typeof(CieElementDrawingControl), fpmOrigin);

      BRUSH_FILL = new SolidColorBrush(Colors.White) { Opacity = 0.2 };
      BRUSH_FILL.Freeze();

      PEN_POINT = new Pen(new SolidColorBrush(Colors.Black) { Opacity = 1 }, 1);
    }

    public CieElementDrawingControl()
    {
      ClipToBounds = true;

      _tg = new TransformGroup();
      _tg.Children.Add(_trScale);
      _tg.Children.Add(_trTranslate);

      _tgMove = new TransformGroup();
      _tgMove.Children.Add(_tg);

      UpdateVisuals();
    }

    protected List<Visual> _elementList = new List<Visual>();

    protected virtual void UpdateVisuals()
    {
      // Children are detached before the list is cleared; a visual can have only one parent, so
      // re-adding a still-attached visual would fail.
      foreach (DrawingVisual dv in _elementList)
        RemoveVisualChild(dv);
      _elementList.Clear();

      if (_model != null) {
        foreach (CieElement el in _model.Elements.Where((e) => e.IsVisible)) {
          DrawingVisual dv = el.Visual;
          // With one shared group, Origin and Scale changes reach every child through the
          // transform objects alone.
          dv.Transform = _tg;
          AddVisualChild(dv);
          _elementList.Add(dv);
        }
      }
      InvalidateVisual();
    }

    void VisualNeedUpdate(object sender)
    {
      UpdateVisuals();
    }

    TransformGroup _tgMove;
    TranslateTransform _tlMove;
    internal void MoveElementStart(CieElement el)
    {
      // During a drag the element's visual gets the move group, which wraps the shared group, so
      // it still follows Scale and Origin.
      el.Visual.Transform = _tgMove;
    }

    internal void MoveElementEnd(CieElement el, System.Windows.Point pCie)
    {
      // Setting Position redraws the element into a new DrawingVisual; the rebuild then swaps that
      // new visual in with the shared transform.
      el.Position = pCie;
      UpdateVisuals();
    }

    /// <summary>
    /// Child count and lookup both read _elementList, which must stay in step with the
    /// AddVisualChild and RemoveVisualChild calls.
    /// </summary>
    protected override int VisualChildrenCount
    {
      get { return _elementList.Count; }
    }

    protected override Visual GetVisualChild(int index)
    {
      return _elementList[index];
    }

    static void OriginChangedCB(DependencyObject depObj, DependencyPropertyChangedEventArgs eArgs)
    {
      ((CieElementDrawingControl)depObj).UpdateTranslateTransform();
    }

    void UpdateTranslateTransform()
    {
      _trTranslate.X = Origin.X;
      _trTranslate.Y = Origin.Y;
    }

    static void ScaleChangedCB(DependencyObject depObj, DependencyPropertyChangedEventArgs eArgs)
    {
      ((CieElementDrawingControl)depObj).UpdateScaleTransform();
    }

    void UpdateScaleTransform()
    {
      // Scale counts diagram units per pixel, so the transform uses its reciprocal.
      _trScale.ScaleX = 1 / Scale;
      _trScale.ScaleY = 1 / Scale;
    }

  }
}
