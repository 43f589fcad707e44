/*
 * Draws a fixed marker in CIE xy space as a small X, with an optional black text label beside it.
 * Hit tests always return null, so it cannot be picked. Positions are scaled by 1000 and y is
 * negated for drawing. CreateFromCCT builds a labelled marker from a colour temperature.
 */
using System.Windows;
using System.Windows.Media;

namespace ZensaTra.ColorCalculations.gui.Elements
{
    public class FixedCiePoint : CieElement
    {
        /// <summary>
        /// Half-width of the X marker in drawing units, so the whole X spans 6 units.
        /// </summary>
        private const double POINT_SIZE = 3;
        private const double TEXT_OFFSET_X = 5;
        /// <summary>
        /// The negative offset moves the label up, because drawing y grows downward.
        /// </summary>
        private const double TEXT_OFFSET_Y = -5;

        string _text;

        public override bool IsMovable
        {
            get
            {
                return false; 
            }
        }

        public FixedCiePoint(Point p) : base(p, Colors.Black)
        {
            _text = string.Empty;
        }

        public FixedCiePoint(Point p, string text) : base(p, Colors.Black)
        {
            _text = text;       
        }

        public FixedCiePoint(Point p, Color col, string text) : base(p, col)
        {
            _text = text;
        }

        public override CieElement IsHit(Point p)
        {
            return null;
        }

        internal override void DrawIntoContext(DrawingContext dc)
        {
            //draw a little x to represent the point
            double left = 0, right = 0, top = 0, bottom = 0;

            // For Position (0.3, 0.4), the X spans 297 to 303 horizontally and -403 to -397
            // vertically in drawing coordinates.
            left = Position.X * 1000 - POINT_SIZE;
            right = Position.X * 1000 + POINT_SIZE;
            bottom = Position.Y * -1000 - POINT_SIZE;
            top = Position.Y * -1000 + POINT_SIZE;

            Pen p = new Pen(new SolidColorBrush(Color), 1);

            dc.DrawLine(p, new Point(left, bottom), new Point(right, top));
            dc.DrawLine(p, new Point(left, top), new Point(right, bottom));

            //draw text
            if (!string.IsNullOrEmpty(_text))
            {
                // The label is always black Arial at size 12, whatever the marker colour.
                FormattedText ft = new FormattedText(_text, System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface("Arial"), 12, Brushes.Black);
                dc.DrawText(ft, new Point(Position.X * 1000 + TEXT_OFFSET_X, Position.Y * -1000 + TEXT_OFFSET_Y));
            }
        }

        public static FixedCiePoint CreateFromCCT(int cct)
        {
            //convert the cct to a xy point and create a fixed cie point
            CiePoint br = CCTHelper.ConvertCCTToCiePoint(cct);

            // The label is the temperature with a K suffix, so 6500 becomes "6500K".
            return new FixedCiePoint(br.XY, cct.ToString() + "K");
        }
    }
}
