/*
 * Draws a draggable point as a circle of radius 3 drawing units. It reports itself as hit when a
 * query point falls within that radius.
 */
using System.Windows;
using System.Windows.Media;

namespace ZensaTra.ColorCalculations.gui.Elements
{
    public class MovableCiePoint : CieElement
    {
        private const double POINT_SIZE = 3;

        public override bool IsMovable
        {
            get
            {
                return true;
            }       
        }

        public MovableCiePoint(Point p) : base(p, Colors.Aqua)
        {   
        }

        public MovableCiePoint(Point p, Color col) : base(p, col)
        {
        }

        public override CieElement IsHit(Point p)
        {
            //check if point is in range
            double length = (p - Position).Length * 1000;
            if (length <= POINT_SIZE) return this;
            else return null;
        }

        internal override void DrawIntoContext(DrawingContext dc)
        {
            //just draw an ellipse
            dc.DrawEllipse(null, new Pen(new SolidColorBrush(Color), 1), new Point(Position.X * 1000, Position.Y * -1000), POINT_SIZE, POINT_SIZE);
        }
    }
}
