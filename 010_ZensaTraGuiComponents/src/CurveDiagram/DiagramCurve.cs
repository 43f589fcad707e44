using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;

namespace ZensaTra.GuiComponents.CurveDiagram
{
    /// <summary>
    /// A curve of points with x and y in [0, 1], drawn on a CurveDiagram's canvas with a linear
    /// and with a logarithmic y axis (y up).
    /// </summary>
    public class DiagramCurve
    {
        /// <summary>The logarithmic axis spans this many decades, 0.0001 to 1.</summary>
        internal const int LOG_DECADES = 4;
        private const double THICKNESS = 1, THICKNESS_SELECTED = 3;

        /// <summary>Device curve C: its data are not known here, so it is empty.</summary>
        public static readonly Point[] CURVE_C = new Point[0];
        /// <summary>Device curve B: its data are not known here, so it is empty.</summary>
        public static readonly Point[] CURVE_B = new Point[0];
        /// <summary>The sRGB transfer curve (IEC 61966-2-1).</summary>
        public static readonly Point[] CURVE_SRGB = Sample(256, x => x <= 0.04045 ? x / 12.92 : Math.Pow((x + 0.055) / 1.055, 2.4));
        public static readonly Point[] CURVE_LINEAR = Sample(256, x => x);
        /// <summary>The DALI logarithmic dimming curve (IEC 62386): levels 1 to 254 from 0.1 % to 100 %, 0 is off.</summary>
        public static readonly Point[] CURVE_DALI = Enumerable.Range(0, 255)
            .Select(n => new Point(n / 254.0, n == 0 ? 0 : Math.Pow(10, 3 * (n - 1) / 253.0 - 3))).ToArray();

        private readonly Polyline _curve;
        private readonly Polyline _logarithmicCurve;
        private bool _isSelected;

        public DiagramCurve(Point[] points) : this(points, Colors.Black) { }

        public DiagramCurve(Point[] points, Color color)
        {
            _curve = CreatePolyline(points.Select(p => ToCanvas(p.X, p.Y)), color);
            _logarithmicCurve = CreatePolyline(points.Select(p => ToCanvas(p.X, LogarithmicY(p.Y))), color);
        }

        public UIElement Curve => _curve;
        public UIElement LogarithmicCurve => _logarithmicCurve;

        /// <summary>A selected curve is drawn thicker.</summary>
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                _curve.StrokeThickness = _logarithmicCurve.StrokeThickness = value ? THICKNESS_SELECTED : THICKNESS;
            }
        }

        private static Point[] Sample(int count, Func<double, double> f)
        {
            return Enumerable.Range(0, count).Select(i => new Point(i / (count - 1.0), f(i / (count - 1.0)))).ToArray();
        }

        /// <summary>y on the logarithmic axis, 0 at its lowest decade, 1 at the top.</summary>
        private static double LogarithmicY(double y)
        {
            return y <= 0 ? 0 : Math.Max(0, 1 + Math.Log10(y) / LOG_DECADES);
        }

        private static Point ToCanvas(double x, double y)
        {
            return new Point(CurveDiagram.DIAGRAM_OFFSET_X + x * CurveDiagram.DIAGRAM_WIDTH,
                CurveDiagram.DIAGRAM_OFFSET_Y + (1 - y) * CurveDiagram.DIAGRAM_HEIGHT);
        }

        private static Polyline CreatePolyline(System.Collections.Generic.IEnumerable<Point> points, Color color)
        {
            return new Polyline
            {
                Points = new PointCollection(points),
                Stroke = new SolidColorBrush(color),
                StrokeThickness = THICKNESS
            };
        }
    }
}
