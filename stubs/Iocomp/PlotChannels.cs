// Stand-in for the Iocomp plot control library, written for this project: the channels of a plot.
// A channel keeps its points (x, y) in the order they were added; a trace channel draws them as a
// line and/or markers, a point may carry a marker of its own.
using System;
using System.Collections.Generic;
using System.Drawing;
using Iocomp.Delegates;

namespace Iocomp.Delegates
{
    public delegate void PlotChannelDataPointClickEventHandler(object sender, Iocomp.Classes.PlotChannelDataPointClickEventArgs e);
}

namespace Iocomp.Classes
{
    using PlotControl = Iocomp.Instrumentation.Plot.Plot;

    public class PlotChannelDataPointClickEventArgs : EventArgs
    {
        public PlotChannelBase Channel { get; }
        /// <summary>Index of the clicked point in the channel.</summary>
        public int Index { get; }
        public PlotChannelDataPointClickEventArgs(PlotChannelBase channel, int index)
        {
            Channel = channel;
            Index = index;
        }
    }

    public class PlotChannelBase : PlotNamed
    {
        internal readonly List<double> Xs = new List<double>();
        internal readonly List<double> Ys = new List<double>();
        private Color color = Color.Blue;
        private string titleText;
        private double xMin = double.NaN, xMax = double.NaN, yMin = double.NaN, yMax = double.NaN;

        public Color Color { get { return color; } set { Set(ref color, value); } }
        /// <summary>The legend text; the Name when not set.</summary>
        public string TitleText { get { return titleText; } set { Set(ref titleText, value); } }
        public int Count { get { return Xs.Count; } }
        // The extremes of the points; NaN while the channel is empty.
        public double XMin { get { return xMin; } }
        public double XMax { get { return xMax; } }
        public double YMin { get { return yMin; } }
        public double YMax { get { return yMax; } }

        /// <summary>Raised for a click near one of the channel's points.</summary>
        public event PlotChannelDataPointClickEventHandler DataPointClick;

        public double GetX(int index) { return Xs[index]; }
        public double GetY(int index) { return Ys[index]; }

        /// <summary>Appends a point and returns its index.</summary>
        public int AddXY(double x, double y)
        {
            bool first = Xs.Count == 0;
            Xs.Add(x);
            Ys.Add(y);
            xMin = first ? x : Math.Min(xMin, x);
            xMax = first ? x : Math.Max(xMax, x);
            yMin = first ? y : Math.Min(yMin, y);
            yMax = first ? y : Math.Max(yMax, y);
            Owner?.Changed();
            return Xs.Count - 1;
        }

        /// <summary>Appends the samples as points at x = offset, offset + step, ...</summary>
        public void AddDataArray(double offset, double step, int[] data)
        {
            for (int i = 0; i < data.Length; i++)
                AddXY(offset + i * step, data[i]);
        }

        public virtual void Clear()
        {
            Xs.Clear();
            Ys.Clear();
            xMin = xMax = yMin = yMax = double.NaN;
            Owner?.Changed();
        }

        internal PointF PixelOf(PlotControl plot, int index)
        {
            return new PointF(plot.XPixel(Xs[index]), plot.YPixel(Ys[index]));
        }

        /// <summary>Takes this channel's point nearest to p when it is closer than best (squared pixels).</summary>
        internal void Nearest(PlotControl plot, Point p, ref PlotChannelBase hit, ref int index, ref double best)
        {
            if (!Visible || DataPointClick == null)
                return;
            for (int i = 0; i < Count; i++)
            {
                PointF q = PixelOf(plot, i);
                double d = (q.X - p.X) * (q.X - p.X) + (q.Y - p.Y) * (q.Y - p.Y);
                if (d < best)
                {
                    best = d;
                    hit = this;
                    index = i;
                }
            }
        }

        internal void OnDataPointClick(int index)
        {
            DataPointClick?.Invoke(this, new PlotChannelDataPointClickEventArgs(this, index));
        }

        internal virtual void Draw(Graphics g, PlotControl plot)
        {
        }
    }

    /// <summary>A point of a trace channel, for its own marker.</summary>
    public class PlotDataPoint
    {
        private readonly PlotChannelTrace channel;
        private readonly int index;
        internal PlotDataPoint(PlotChannelTrace channel, int index)
        {
            this.channel = channel;
            this.index = index;
        }

        /// <summary>Drawn instead of the channel's markers when DrawCustomDataPointAttributes is set.</summary>
        public PlotMarker Marker
        {
            get
            {
                PlotMarker m;
                channel.PointMarkers.TryGetValue(index, out m);
                return m;
            }
            set
            {
                value.Parent = channel;
                channel.PointMarkers[index] = value;
                channel.Owner?.Changed();
            }
        }
    }

    /// <summary>Draws its points joined by a line (Trace) and, when Markers is visible, as markers.</summary>
    public class PlotChannelTrace : PlotChannelBase
    {
        internal readonly Dictionary<int, PlotMarker> PointMarkers = new Dictionary<int, PlotMarker>();
        private bool drawCustom;
        public PlotVisible Trace { get; }
        public PlotMarker Markers { get; }
        public bool DrawCustomDataPointAttributes { get { return drawCustom; } set { Set(ref drawCustom, value); } }
        public PlotDataPoint this[int index] { get { return new PlotDataPoint(this, index); } }

        public PlotChannelTrace()
        {
            Trace = Part(new PlotVisible());
            Markers = Part(new PlotMarker());
            Markers.Visible = false;
        }

        public override void Clear()
        {
            PointMarkers.Clear();
            base.Clear();
        }

        internal override void Draw(Graphics g, PlotControl plot)
        {
            PointF[] points = new PointF[Count];
            for (int i = 0; i < Count; i++)
                points[i] = PixelOf(plot, i);
            if (Trace.Visible && points.Length > 1)
                using (Pen pen = new Pen(Color))
                    g.DrawLines(pen, points);
            for (int i = 0; i < points.Length; i++)
            {
                PlotMarker m = null;
                if (drawCustom)
                    PointMarkers.TryGetValue(i, out m);
                if (m == null && Markers.Visible)
                    m = Markers;
                if (m != null && m.Visible)
                    m.Draw(g, points[i], Color);
            }
        }
    }

    /// <summary>A trace channel that shows its points as markers only.</summary>
    public class PlotChannelTraceXY : PlotChannelTrace
    {
        public PlotChannelTraceXY()
        {
            Trace.Visible = false;
            Markers.Visible = true;
        }
    }
}
