/*
 * Draws a fixed closed outline through a set of FixedCiePoint corners. It can optionally draw each
 * corner's own marker and label too. It cannot be moved or hit. Drawing maps corner positions to
 * drawing coordinates by scaling them by 1000 and negating y.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace ZensaTra.ColorCalculations.gui.Elements
{
    public class FixedCiePolygon : CieElement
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

        public FixedCiePoint[] Corners { get; private set; }

        //toggle drawing corners or not
        public bool DrawCorners { get; set; }

        /// <summary>
        /// The base call reads corners[0] before the length check runs, so an empty array throws
        /// IndexOutOfRangeException rather than the range exception below.
        /// </summary>
        public FixedCiePolygon(FixedCiePoint[] corners) : base(corners[0].Position, Colors.Black)
        {
            if (corners.Length < 2) throw new ArgumentOutOfRangeException("polygon must have at least two points");

            Corners = corners;
        }

        public FixedCiePolygon(FixedCiePoint[] corners, Color col) : base(corners[0].Position, col)
        {
            if (corners.Length < 2) throw new ArgumentOutOfRangeException("polygon must have at least two points");

            Corners = corners;
        }

        internal override void DrawIntoContext(DrawingContext dc)
        {
            //draws a polygon
            StreamGeometry geom= new StreamGeometry();
            using (StreamGeometryContext ctx = geom.Open())
            {
                //start the first point
                ctx.BeginFigure(new Point( Corners[0].Position.X * 1000, Corners[0].Position.Y * -1000), false, true);
                //add the other points
                for (int i=1; i<Corners.Length; i++)
                {
                    ctx.LineTo(new Point(Corners[i].Position.X * 1000, Corners[i].Position.Y * -1000), true, false);    
                }
            }

            //draw the polygon
            dc.DrawGeometry(null, new Pen(new SolidColorBrush(Color), 1), geom);

            if (DrawCorners)
            {
                for (int i=0; i<Corners.Length; i++)
                {
                    Corners[i].DrawIntoContext(dc);
                }
            }
        }

    }
}
