/*
 * Base for a diagram element that keeps a position, colour and visibility flag and caches its
 * drawing in a DrawingVisual. Subclasses supply DrawIntoContext, hit testing and IsMovable.
 * UpdateVisual renders into a brand-new DrawingVisual each time, so holders of the old Visual must
 * fetch it again. Position changes redraw and raise ElementMoved, visibility changes raise
 * VisibilityChanged, and a colour change only redraws.
 */
using System.Windows;
using System.Windows.Media;

namespace ZensaTra.ColorCalculations.gui.Elements
{
  public abstract class CieElement
  {
    protected Point _position;
    internal DrawingVisual _visualCache = null;
    private Color _color;
    private bool _isVisible = true;

    public event System.EventHandler ElementMoved;
    public event System.EventHandler VisibilityChanged;

    protected CieElement(Point p, Color col)
    {
      _position = p;
      _color = col;
    }

    public Point Position
    {
      get { return _position; }
      set
      {
        // Equal positions are ignored, so no redraw or event follows.
        if (_position != value)
        {
          _position = value;
          UpdateVisual();
          ElementMoved?.Invoke(this, null);
        }
      }
    }

    public bool IsVisible
    {
      get { return _isVisible; }
      set
      {
        _isVisible = value;
        VisibilityChanged?.Invoke(this, null);
      }
    }

    public DrawingVisual Visual
    {
      get
      {
        if (_visualCache == null)
          //Zeichne neu, wenn _visualCache nicht vorhanden
          UpdateVisual();
        return _visualCache;
      }
    }

    public Color Color
    {
      get { return _color; }
      set
      {
        _color = value;
        UpdateVisual();
      }
    }

    public abstract bool IsMovable { get; }

    internal void UpdateVisual()
    {
      DrawingVisual dv = new DrawingVisual();
      using (DrawingContext dc = dv.RenderOpen())
      {
        DrawIntoContext(dc);
      }
      _visualCache = dv;
    }

    internal abstract void DrawIntoContext(DrawingContext dc);

    public abstract CieElement IsHit(Point p);

  }
}
