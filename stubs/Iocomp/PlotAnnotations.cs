// Stand-in for the Iocomp plot control library, written for this project: the annotations of a
// plot (text, vertical line, rectangle). Positions are in the unit types of Iocomp.Types; a movable
// line can be dragged along x; an annotation raises MouseUp when the mouse is let go over it.
using System;
using System.Drawing;
using System.Windows.Forms;
using Iocomp.Types;

namespace Iocomp.Classes
{
    using PlotControl = Iocomp.Instrumentation.Plot.Plot;

    public class PlotAnnotationBase : PlotNamed
    {
        private double x, y, width, height;
        private PlotUnitType unitTypeX, unitTypeY, unitTypeWidth, unitTypeHeight;
        private bool enabled = true;

        public double X { get { return x; } set { Set(ref x, value); } }
        public double Y { get { return y; } set { Set(ref y, value); } }
        public double Width { get { return width; } set { Set(ref width, value); } }
        public double Height { get { return height; } set { Set(ref height, value); } }
        public PlotUnitType UnitTypeX { get { return unitTypeX; } set { Set(ref unitTypeX, value); } }
        public PlotUnitType UnitTypeY { get { return unitTypeY; } set { Set(ref unitTypeY, value); } }
        public PlotUnitType UnitTypeWidth { get { return unitTypeWidth; } set { Set(ref unitTypeWidth, value); } }
        public PlotUnitType UnitTypeHeight { get { return unitTypeHeight; } set { Set(ref unitTypeHeight, value); } }
        public PlotUnitType UnitTypeAll
        {
            set { UnitTypeX = UnitTypeY = UnitTypeWidth = UnitTypeHeight = value; }
        }
        public bool Enabled { get { return enabled; } set { Set(ref enabled, value); } }
        /// <summary>Lets the user drag it (lines only).</summary>
        public bool UserCanMove { get; set; }

        /// <summary>Raised when the mouse is let go over the annotation or after dragging it.</summary>
        public event MouseEventHandler MouseUp;

        // The data view bounds of the plot that holds the annotation, in control pixels.
        public int GetDataViewXPixelsMin() { return Owner.DataView.Left; }
        public int GetDataViewXPixelsMax() { return Owner.DataView.Right; }
        public int GetDataViewYPixelsMin() { return Owner.DataView.Top; }

        internal void OnMouseUp(MouseEventArgs e)
        {
            MouseUp?.Invoke(this, e);
        }

        /// <summary>The pixel of a position: Percent from the data view's left or top.</summary>
        protected static float Pos(PlotControl plot, double value, PlotUnitType unit, bool horizontal)
        {
            Rectangle dv = plot.DataView;
            switch (unit)
            {
                case PlotUnitType.Sample:
                    return horizontal ? plot.XPixel(value) : plot.YPixel(value);
                case PlotUnitType.Percent:
                    return (float)(horizontal ? dv.Left + value * dv.Width : dv.Top + value * dv.Height);
                default:
                    return (float)value;
            }
        }

        protected static float Length(PlotControl plot, double value, PlotUnitType unit, bool horizontal)
        {
            return Pos(plot, value, unit, horizontal) - Pos(plot, 0, unit, horizontal);
        }

        /// <summary>Moves X to the given pixel column, kept inside the data view.</summary>
        internal void MoveTo(PlotControl plot, int pixel)
        {
            Rectangle dv = plot.DataView;
            pixel = Math.Max(dv.Left, Math.Min(dv.Right, pixel));
            if (unitTypeX == PlotUnitType.Sample)
                X = plot.XValue(pixel);
            else if (unitTypeX == PlotUnitType.Percent)
                X = (pixel - dv.Left) / (double)dv.Width;
            else
                X = pixel;
        }

        internal virtual bool Hit(PlotControl plot, Point p)
        {
            return false;
        }

        internal virtual void Draw(Graphics g, PlotControl plot)
        {
        }
    }

    /// <summary>Text whose top is at Y and whose left, centre or right (Alignment) is at X.</summary>
    public class PlotAnnotationText : PlotAnnotationBase
    {
        private string text = "";
        private Color foreColor = Color.Black;
        private Font font;
        private StringAlignment alignment = StringAlignment.Center;

        public string Text { get { return text; } set { Set(ref text, value ?? ""); } }
        public Color ForeColor { get { return foreColor; } set { Set(ref foreColor, value); } }
        /// <summary>The plot's font when not set.</summary>
        public Font Font { get { return font; } set { Set(ref font, value); } }
        public StringAlignment Alignment { get { return alignment; } set { Set(ref alignment, value); } }
        // Kept; the text is always drawn at its own size, unclipped, against the plot's one pair of axes.
        public bool FixedSize { get; set; }
        public PlotClippingStyle ClippingStyle { get; set; }
        public string XAxisName { get; set; }
        public string YAxisName { get; set; }

        private RectangleF Box(Graphics g, PlotControl plot)
        {
            SizeF size = g.MeasureString(text, font ?? plot.Font);
            float left = Pos(plot, X, UnitTypeX, true);
            if (alignment == StringAlignment.Center)
                left -= size.Width / 2;
            else if (alignment == StringAlignment.Far)
                left -= size.Width;
            return new RectangleF(new PointF(left, Pos(plot, Y, UnitTypeY, false)), size);
        }

        internal override bool Hit(PlotControl plot, Point p)
        {
            using (Graphics g = plot.CreateGraphics())
                return Box(g, plot).Contains(p);
        }

        internal override void Draw(Graphics g, PlotControl plot)
        {
            using (Brush b = new SolidBrush(foreColor))
                g.DrawString(text, font ?? plot.Font, b, Box(g, plot).Location);
        }
    }

    /// <summary>A vertical line at X across the data view (Y, Width and Height are not used).</summary>
    public class PlotAnnotationLine : PlotAnnotationBase
    {
        public PlotPen Pen { get; }
        public PlotAnnotationLine() { Pen = Part(new PlotPen()); }

        internal override bool Hit(PlotControl plot, Point p)
        {
            return Math.Abs(Pos(plot, X, UnitTypeX, true) - p.X) <= 4 && plot.DataView.Contains(p);
        }

        internal override void Draw(Graphics g, PlotControl plot)
        {
            Rectangle dv = plot.DataView;
            float x = Pos(plot, X, UnitTypeX, true);
            if (Pen.Visible && x >= dv.Left && x <= dv.Right)
                using (System.Drawing.Pen pen = new System.Drawing.Pen(Pen.Color.IsEmpty ? Color.Black : Pen.Color))
                    g.DrawLine(pen, x, dv.Top, x, dv.Bottom);
        }
    }

    /// <summary>A rectangle from (X, Y) of Width and Height, filled with Fill.Brush, outlined with Fill.Pen.</summary>
    public class PlotAnnotationRectangle : PlotAnnotationBase
    {
        public PlotFill Fill { get; }
        public PlotAnnotationRectangle() { Fill = Part(new PlotFill()); }

        internal override void Draw(Graphics g, PlotControl plot)
        {
            float left = Pos(plot, X, UnitTypeX, true), top = Pos(plot, Y, UnitTypeY, false);
            float w = Length(plot, Width, UnitTypeWidth, true), h = Length(plot, Height, UnitTypeHeight, false);
            RectangleF r = RectangleF.FromLTRB(Math.Min(left, left + w), Math.Min(top, top + h),
                Math.Max(left, left + w), Math.Max(top, top + h));
            if (Fill.Brush.Visible)
                using (Brush b = new SolidBrush(Fill.Brush.SolidColor.IsEmpty ? Color.Gray : Fill.Brush.SolidColor))
                    g.FillRectangle(b, r);
            if (Fill.Pen.Visible)
                using (Pen pen = new Pen(Fill.Pen.Color.IsEmpty ? Color.Black : Fill.Pen.Color))
                    g.DrawRectangle(pen, r.X, r.Y, r.Width, r.Height);
        }
    }
}
