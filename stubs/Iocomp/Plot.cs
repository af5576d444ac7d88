// Stand-in for the Iocomp plot control library, written for this project from what the DataPlot
// controls call; it is not the maker's code. Plot is a control with one X and one Y axis showing
// Min .. Min + Span, channels that keep their points, annotations and a legend. It paints them
// plainly with GDI+, converts between data and pixels, raises a channel's DataPointClick for a
// click near one of its points, lets a movable line annotation be dragged along x and raises an
// annotation's MouseUp when the mouse is let go over it or after dragging it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Iocomp.Classes;

namespace Iocomp.Classes
{
    using PlotControl = Iocomp.Instrumentation.Plot.Plot;

    /// <summary>The channels or annotations of a plot, by index (the value Add returns) or by Name.</summary>
    public class PlotList<T> : IEnumerable<T> where T : PlotNamed
    {
        internal readonly List<T> Items = new List<T>();
        private readonly PlotControl plot;
        internal PlotList(PlotControl plot) { this.plot = plot; }

        public int Count { get { return Items.Count; } }
        public T this[int index] { get { return Items[index]; } }
        public T this[string name] { get { return Items.Find(i => i.Name == name); } }

        public int Add(T item)
        {
            item.Host = plot;
            Items.Add(item);
            plot.Changed();
            return Items.Count - 1;
        }

        public void Clear()
        {
            Items.Clear();
            plot.Changed();
        }

        public IEnumerator<T> GetEnumerator() { return Items.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    /// <summary>The items of a PlotList as one of their kinds.</summary>
    public class PlotListOf<T> where T : PlotNamed
    {
        private readonly IReadOnlyList<PlotNamed> items;
        internal PlotListOf(IReadOnlyList<PlotNamed> items) { this.items = items; }

        public T this[int index] { get { return (T)items[index]; } }
        public T this[string name]
        {
            get
            {
                foreach (PlotNamed i in items)
                    if (i.Name == name)
                        return (T)i;
                return null;
            }
        }
    }

    public class PlotChannelCollection : PlotList<PlotChannelBase>
    {
        public PlotListOf<PlotChannelTrace> Trace { get; }
        public PlotListOf<PlotChannelTraceXY> TraceXY { get; }
        internal PlotChannelCollection(PlotControl plot) : base(plot)
        {
            Trace = new PlotListOf<PlotChannelTrace>(Items);
            TraceXY = new PlotListOf<PlotChannelTraceXY>(Items);
        }
    }

    public class PlotAnnotationCollection : PlotList<PlotAnnotationBase>
    {
        public PlotListOf<PlotAnnotationText> Text { get; }
        public PlotListOf<PlotAnnotationLine> Line { get; }
        public PlotListOf<PlotAnnotationRectangle> Rectangle { get; }
        internal PlotAnnotationCollection(PlotControl plot) : base(plot)
        {
            Text = new PlotListOf<PlotAnnotationText>(Items);
            Line = new PlotListOf<PlotAnnotationLine>(Items);
            Rectangle = new PlotListOf<PlotAnnotationRectangle>(Items);
        }
    }
}

namespace Iocomp.Instrumentation.Plot
{
    public class Plot : Control
    {
        private int updates;
        private PlotAnnotationBase dragged;
        /// <summary>The area inside the axes, in control pixels, as of the last ReCalcLayout.</summary>
        internal Rectangle DataView { get; private set; }

        public PlotChannelCollection Channels { get; }
        public PlotAnnotationCollection Annotations { get; }
        public PlotAxis[] XAxes { get; }
        public PlotAxis[] YAxes { get; }
        /// <summary>The legend lists the visible channels that hold points; hidden at first.</summary>
        public PlotVisible[] Legends { get; }
        public PlotDataView[] DataViews { get; }

        public Plot()
        {
            SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint |
                     ControlStyles.UserPaint | ControlStyles.ResizeRedraw, true);
            BackColor = Color.White;
            Channels = new PlotChannelCollection(this);
            Annotations = new PlotAnnotationCollection(this);
            XAxes = new[] { new PlotAxis("XAxis1") { Host = this } };
            YAxes = new[] { new PlotAxis("YAxis1") { Host = this } };
            Legends = new[] { new PlotVisible { Host = this, Visible = false } };
            DataViews = new[] { new PlotDataView { Host = this } };
        }

        /// <summary>Holds back repainting until the matching EndUpdate.</summary>
        public void BeginUpdate() { updates++; }

        public void EndUpdate()
        {
            if (updates > 0)
                updates--;
            Changed();
        }

        internal void Changed()
        {
            if (updates == 0)
                Invalidate();
        }

        public void ClearAllData()
        {
            foreach (PlotChannelBase c in Channels)
                c.Clear();
        }

        /// <summary>Places the data view inside the room the axis scales take.</summary>
        public void ReCalcLayout()
        {
            PlotScaleDisplay xs = XAxes[0].ScaleDisplay, ys = YAxes[0].ScaleDisplay;
            int left = !ys.Visible ? 2 : ys.TickMajor.TextVisible ? 46 : 6;
            int bottom = !xs.Visible ? 2 : xs.TickMajor.TextVisible ? 18 : 6;
            int right = xs.Visible && xs.TickMajor.TextVisible ? 12 : 2;
            DataView = new Rectangle(left, 4, Math.Max(1, Width - left - right), Math.Max(1, Height - 4 - bottom));
        }

        internal float XPixel(double x) { return XAxes[0].ToPixel(x, DataView.Left, DataView.Right); }
        internal float YPixel(double y) { return YAxes[0].ToPixel(y, DataView.Bottom, DataView.Top); }
        internal double XValue(float pixel) { return XAxes[0].FromPixel(pixel, DataView.Left, DataView.Right); }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            ReCalcLayout();
            Graphics g = e.Graphics;
            DrawAxis(g, XAxes[0], true);
            DrawAxis(g, YAxes[0], false);
            g.SetClip(DataView);
            foreach (PlotChannelBase c in Channels)
                if (c.Visible)
                    c.Draw(g, this);
            g.ResetClip();
            foreach (PlotAnnotationBase a in Annotations)
                if (a.Visible)
                    a.Draw(g, this);
            g.DrawRectangle(Pens.Gray, DataView);
            if (Legends[0].Visible)
                DrawLegend(g);
        }

        private void DrawAxis(Graphics g, PlotAxis axis, bool horizontal)
        {
            Rectangle dv = DataView;
            using (Pen grid = new Pen(Color.LightGray) { DashStyle = DashStyle.Dot })
            using (Brush text = new SolidBrush(ForeColor))
                foreach (double t in axis.Ticks(horizontal ? dv.Width : dv.Height))
                {
                    float p = horizontal ? XPixel(t) : YPixel(t);
                    if (axis.GridLines.Visible)
                    {
                        if (horizontal)
                            g.DrawLine(grid, p, dv.Top, p, dv.Bottom);
                        else
                            g.DrawLine(grid, dv.Left, p, dv.Right, p);
                    }
                    if (!axis.ScaleDisplay.Visible)
                        continue;
                    if (horizontal)
                        g.DrawLine(Pens.Gray, p, dv.Bottom, p, dv.Bottom + 4);
                    else
                        g.DrawLine(Pens.Gray, dv.Left - 4, p, dv.Left, p);
                    if (!axis.ScaleDisplay.TickMajor.TextVisible)
                        continue;
                    string s = axis.ScaleDisplay.TextFormatting.Format(t);
                    SizeF size = g.MeasureString(s, Font);
                    if (horizontal)
                        g.DrawString(s, Font, text, p - size.Width / 2, dv.Bottom + 3);
                    else
                        g.DrawString(s, Font, text, dv.Left - 4 - size.Width, p - size.Height / 2);
                }
        }

        private void DrawLegend(Graphics g)
        {
            float y = DataView.Top + 4;
            foreach (PlotChannelBase c in Channels)
            {
                if (!c.Visible || c.Count == 0)
                    continue;
                using (Pen pen = new Pen(c.Color, 2))
                    g.DrawLine(pen, DataView.Left + 6, y + Font.Height / 2, DataView.Left + 20, y + Font.Height / 2);
                g.DrawString(c.TitleText ?? c.Name, Font, Brushes.Black, DataView.Left + 24, y);
                y += Font.Height + 2;
            }
        }

        /// <summary>The topmost annotation under the point (a movable one only when movable), or null.</summary>
        private PlotAnnotationBase MovableAt(Point p, bool movable = true)
        {
            for (int i = Annotations.Count - 1; i >= 0; i--)
            {
                PlotAnnotationBase a = Annotations[i];
                if (a.Visible && a.Enabled && (a.UserCanMove || !movable) && a.Hit(this, p))
                    return a;
            }
            return null;
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (e.Button == MouseButtons.Left)
                dragged = MovableAt(e.Location);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (dragged != null)
                dragged.MoveTo(this, e.X);
            else
                Cursor = MovableAt(e.Location) != null ? Cursors.VSplit : Cursors.Default;
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            PlotAnnotationBase a = dragged ?? MovableAt(e.Location, false);
            dragged = null;
            if (a != null)
                a.OnMouseUp(e);
        }

        /// <summary>A click within 6 pixels of a point raises DataPointClick of its channel.</summary>
        protected override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);
            PlotChannelBase hit = null;
            int index = -1;
            double best = 36;
            foreach (PlotChannelBase c in Channels)
                c.Nearest(this, e.Location, ref hit, ref index, ref best);
            if (hit != null)
                hit.OnDataPointClick(index);
        }
    }
}
