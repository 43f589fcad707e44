/*
 * Draws a closed outline through MovableCiePoint corners and redraws it whenever one of them
 * raises ElementMoved. Corner positions are read at draw time, so dragging a corner reshapes the
 * outline on the next UpdateVisual. Hit tests are passed on to the corners, so a drag picks up a
 * single corner rather than the whole polygon.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace ZensaTra.ColorCalculations.gui.Elements
{
    public class MovableCiePolygon : CieElement
    {

        public override bool IsMovable
        {
            get
            {
                return true;
            }
        }

        public MovableCiePoint[] Corners { get; private set; }

        /// <summary>
        /// The base position comes from corners[0], so an empty array throws here. The default
        /// colour is white.
        /// </summary>
        public MovableCiePolygon(MovableCiePoint[] corners) : base(corners[0].Position, Colors.White)
        {
            Corners = corners;

            //redraw when a element is moved
            for (int i=0; i<corners.Length; i++)
            {
                corners[i].ElementMoved += ElementMovedHandler;
            }
        }

        public MovableCiePolygon(MovableCiePoint[] corners, Color col) : base(corners[0].Position, col)
        {
            Corners = corners;

            //redraw when a element is moved
            for (int i = 0; i < corners.Length; i++)
            {
                corners[i].ElementMoved += ElementMovedHandler;
            }
        }

        private void ElementMovedHandler(object sender, EventArgs eArgs)
        {
            //triggers visible redraw
            UpdateVisual();
        }

        public override CieElement IsHit(Point p)
        {
            // Corners are tested in array order, so where corners overlap, the earliest one wins.
            foreach (MovableCiePoint point in Corners)
            {
                if (point.IsHit(p) != null) return point;
            }

            return null;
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

            //draw each corner
            for (int i=0; i<Corners.Length; i++)
            {
                Corners[i].DrawIntoContext(dc);
            }

        }
    }
}
