// Stand-in for the Iocomp plot control library, written for this project: the parts of a plot
// (pens, fills, markers, axes, scale texts, flags) and the enums the DataPlot controls name.
// Every change of a painted value repaints the plot that holds the part.
using System;
using System.Collections.Generic;
using System.Drawing;
using Iocomp.Types;

namespace Iocomp.Types
{
    /// <summary>Pixel: control pixels; Axis: pixels as well; Percent: fraction 0..1 of the data
    /// view (from its left and top); Sample: data values of the axes.</summary>
    public enum PlotUnitType { Pixel, Axis, Percent, Sample }
    public enum PlotPenStyle { Solid }
    public enum PlotBrushStyle { Solid }
    public enum PlotClippingStyle { PlotArea }
    /// <summary>Number: fixed point with Precision decimals; TimeHours: values in days shown as
    /// a time of day with DateTimeFormat.</summary>
    public enum TextFormatDoubleStyle { Number, TimeHours }
}

namespace Iocomp.Classes
{
    using PlotControl = Iocomp.Instrumentation.Plot.Plot;

    /// <summary>A part of a plot; Host is set on the top parts, Parent on the parts inside.</summary>
    public class PlotObject
    {
        internal PlotObject Parent;
        internal PlotControl Host;
        internal PlotControl Owner { get { return Host ?? Parent?.Owner; } }

        protected void Set<T>(ref T field, T value)
        {
            field = value;
            Owner?.Changed();
        }

        protected T Part<T>(T part) where T : PlotObject
        {
            part.Parent = this;
            return part;
        }
    }

    /// <summary>A part with a name and a visibility: channels and annotations.</summary>
    public class PlotNamed : PlotObject
    {
        private string name = "";
        private bool visible = true;
        public string Name { get { return name; } set { Set(ref name, value); } }
        public bool Visible { get { return visible; } set { Set(ref visible, value); } }
    }

    public class PlotVisible : PlotObject
    {
        private bool visible = true;
        public bool Visible { get { return visible; } set { Set(ref visible, value); } }
    }

    public class PlotPen : PlotVisible
    {
        private Color color;
        public PlotPenStyle Style { get; set; }
        /// <summary>Color.Empty draws in the channel's colour.</summary>
        public Color Color { get { return color; } set { Set(ref color, value); } }
    }

    public class PlotBrush : PlotVisible
    {
        private Color solidColor;
        public PlotBrushStyle Style { get; set; }
        /// <summary>Color.Empty fills in the channel's colour.</summary>
        public Color SolidColor { get { return solidColor; } set { Set(ref solidColor, value); } }
    }

    public class PlotFill : PlotObject
    {
        public PlotPen Pen { get; }
        public PlotBrush Brush { get; }
        public PlotFill()
        {
            Pen = Part(new PlotPen());
            Brush = Part(new PlotBrush());
        }
    }

    /// <summary>A round marker of radius Size, filled with the brush and outlined with the pen.</summary>
    public class PlotMarker : PlotVisible
    {
        private int size = 3;
        public int Size { get { return size; } set { Set(ref size, value); } }
        public PlotFill Fill { get; }
        public PlotMarker() { Fill = Part(new PlotFill()); }

        internal void Draw(Graphics g, PointF p, Color channelColor)
        {
            RectangleF box = new RectangleF(p.X - size, p.Y - size, 2 * size, 2 * size);
            if (Fill.Brush.Visible)
                using (Brush b = new SolidBrush(Fill.Brush.SolidColor.IsEmpty ? channelColor : Fill.Brush.SolidColor))
                    g.FillEllipse(b, box);
            if (Fill.Pen.Visible)
                using (Pen pen = new Pen(Fill.Pen.Color.IsEmpty ? channelColor : Fill.Pen.Color))
                    g.DrawEllipse(pen, box);
        }
    }

    public class TextFormatDouble : PlotObject
    {
        private int precision = 1;
        private TextFormatDoubleStyle style;
        private string dateTimeFormat = "HH:mm";
        public int Precision { get { return precision; } set { Set(ref precision, value); } }
        public TextFormatDoubleStyle Style { get { return style; } set { Set(ref style, value); } }
        public string DateTimeFormat { get { return dateTimeFormat; } set { Set(ref dateTimeFormat, value); } }

        internal string Format(double value)
        {
            if (style == TextFormatDoubleStyle.Number)
                return value.ToString("F" + precision);
            string time = new DateTime(0).AddDays(Math.Abs(value)).ToString(dateTimeFormat);
            return value < 0 ? "-" + time : time;
        }
    }

    public class PlotTickMajor : PlotObject
    {
        private bool textVisible = true;
        public bool TextVisible { get { return textVisible; } set { Set(ref textVisible, value); } }
    }

    public class PlotScaleDisplay : PlotVisible
    {
        public PlotTickMajor TickMajor { get; }
        public TextFormatDouble TextFormatting { get; }
        public PlotScaleDisplay()
        {
            TickMajor = Part(new PlotTickMajor());
            TextFormatting = Part(new TextFormatDouble());
        }
    }

    /// <summary>When LimitMinLowerEnabled, the axis never starts below LimitMinLowerValue.</summary>
    public class PlotScaleRange : PlotObject
    {
        private bool limitMinLowerEnabled;
        private double limitMinLowerValue;
        public bool LimitMinLowerEnabled { get { return limitMinLowerEnabled; } set { Set(ref limitMinLowerEnabled, value); } }
        public double LimitMinLowerValue { get { return limitMinLowerValue; } set { Set(ref limitMinLowerValue, value); } }
    }

    /// <summary>Automatic scaling flag; kept, the axes only follow Min and Span.</summary>
    public class PlotTracking : PlotObject
    {
        public bool Enabled { get; set; } = true;
    }

    /// <summary>Data view flags; kept, they change nothing in this stand-in.</summary>
    public class PlotDataView : PlotObject
    {
        public bool Enabled { get; set; } = true;
        public bool UserCanEdit { get; set; } = true;
    }

    /// <summary>An axis showing Min .. Min + Span.</summary>
    public class PlotAxis : PlotObject
    {
        private double min;
        private double span = 10;
        public string Name { get; set; }
        public double Min { get { return min; } set { Set(ref min, value); } }
        public double Span { get { return span; } set { Set(ref span, value); } }
        public PlotVisible GridLines { get; }
        public PlotTracking Tracking { get; }
        public PlotScaleDisplay ScaleDisplay { get; }
        public PlotScaleRange ScaleRange { get; }

        public PlotAxis(string name)
        {
            Name = name;
            GridLines = Part(new PlotVisible());
            Tracking = Part(new PlotTracking());
            ScaleDisplay = Part(new PlotScaleDisplay());
            ScaleRange = Part(new PlotScaleRange());
        }

        private double Lo
        {
            get { return ScaleRange.LimitMinLowerEnabled ? Math.Max(min, ScaleRange.LimitMinLowerValue) : min; }
        }

        private double Range { get { return span == 0 ? 1 : span; } }

        /// <summary>The pixel of a value, Min at p0 and Min + Span at p1.</summary>
        internal float ToPixel(double value, int p0, int p1)
        {
            double p = p0 + (value - Lo) / Range * (p1 - p0);
            return (float)Math.Max(-1e5, Math.Min(1e5, p));
        }

        internal double FromPixel(float pixel, int p0, int p1)
        {
            return Lo + (pixel - p0) / (p1 - p0) * Range;
        }

        /// <summary>Tick values at steps of 1, 2 or 5 times a power of ten (of hours for a time
        /// scale), about one per 50 pixels.</summary>
        internal IEnumerable<double> Ticks(int pixels)
        {
            double k = ScaleDisplay.TextFormatting.Style == TextFormatDoubleStyle.TimeHours ? 24 : 1;
            double lo = Math.Min(Lo, Lo + span) * k, hi = Math.Max(Lo, Lo + span) * k;
            if (!(hi > lo) || double.IsInfinity(hi - lo))
                yield break;
            double raw = (hi - lo) / Math.Max(2, pixels / 50);
            double mag = Math.Pow(10, Math.Floor(Math.Log10(raw)));
            double step = raw / mag > 5 ? 10 * mag : raw / mag > 2 ? 5 * mag : raw / mag > 1 ? 2 * mag : mag;
            for (long i = (long)Math.Ceiling(lo / step); i * step <= hi; i++)
                yield return i * step / k;
        }
    }
}
