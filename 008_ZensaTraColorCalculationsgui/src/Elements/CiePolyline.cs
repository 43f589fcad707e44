/*
 * Draws a fixed open line through a sequence of CIE xy points. It reports itself as not movable
 * and is never hit, so it only renders. DrawIntoContext scales each point by 1000 and negates y,
 * then strokes the path in the element colour with no fill.
 */
using System.Windows;
using System.Windows.Media;

namespace ZensaTra.ColorCalculations.gui.Elements
{
    public class CiePolyline : CieElement
    {
        public override bool IsMovable
        {
            get
            {
                return false; 
            }
        }

        public override CieElement IsHit(Point p)
        {
            return null;
        }

        public Point[] Points { get; }

        /// <summary>
        /// The element position is taken from the first point, so an empty array throws here. The
        /// default colour is red.
        /// </summary>
        public CiePolyline(Point[] points) : base(points[0], Colors.Red)
        {
            Points = points;
        }

        public CiePolyline(Point[] points, Color col) : base(points[0], col)
        {
            Points = points;
        }

        internal sealed override void DrawIntoContext(DrawingContext dc)
        {
            //draws a polyline
            StreamGeometry geom= new StreamGeometry();
            using (StreamGeometryContext ctx = geom.Open())
            {
                //start the first point
                ctx.BeginFigure(new Point( Points[0].X * 1000, Points[0].Y * -1000), false, false);
                //add the other points
                for (int i=1; i<Points.Length; i++)
                {
                    ctx.LineTo(new Point(Points[i].X * 1000, Points[i].Y * -1000), true, false);    
                }
            }

            //draw the polyline
            dc.DrawGeometry(null, new Pen(new SolidColorBrush(Color), 1), geom);
        }
    }
}
