/*
 * Draws a vertical fader whose scale runs from MaxRange at the top down to MinRange at the bottom.
 * The scale has major and minor ticks, labels, optional colored bands and a draggable knob, and
 * Value is kept within Minimum..Maximum. OnPaint measures the labels and derives the pixel fields
 * width and height. MoveSlider and CalculateSliderValue use those fields to convert between Value
 * and the knob offset sliderpos. Keys change Value directly, while a mouse drag moves sliderpos
 * and converts it back to Value. Every accepted change of Value raises ValueChanged, and the end
 * of each key press or drag raises ValueChangeFinished.
 */
#region Using Directives

using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;

#endregion

namespace EvvaTo {
    /// <summary>
    /// ValueChanged is the event the forms designer picks when the control is double-clicked.
    /// </summary>
    [DefaultEvent("ValueChanged")]
    public class AVFader : Control {
        /// <summary>
        /// InitializeComponent turns on double buffering, so the full repaint done on every knob
        /// move does not flicker, and it hooks up the focus, key and mouse handlers.
        /// </summary>
        public AVFader() {
            InitializeComponent();
        }
        // Clean up any resources being used.
        protected override void Dispose(bool disposing) {
            if(disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        // Required for Designer support - do not modify
        // the contents of this method with the code editor.
        private void InitializeComponent() {
            this.SuspendLayout();
            this.DoubleBuffered = true;
            this.Size = new System.Drawing.Size(56, 120);
            this.Leave += new System.EventHandler(this.AVFader_Leave);
            this.Enter += new System.EventHandler(this.AVFader_Enter);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.AVFader_KeyDown);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.AVFader_MouseDown);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.AVFader_MouseMove);
            this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.AVFader_MouseUp);
            this.ResumeLayout(false);
        }
        #region Properties
        /*
		 * General
		 * -------
		 * _minValue:	the minimum value of the slider (eg. 0)
		 * _maxValue:   the maximum value of the slider (eg. 100)
		 * value:		the value of the slider
		 * 
		 * ticks
		 * -----
		 * _minRange:	minimum range of the ticks (eg. 0)
		 * _maxRange:	maximum range of the ticks (eg. 120)
		 * TickFrequency is the delta between two Ticks indepents from min-value and max-value
		 * 
		 * MinorTicks: Number of positions between tick marks
		 * 
		 * SmallChange: The number of positions the slider moves in response to key input from
		 * cursor keys.
		 * 
		 * Slider
		 * ------
		 * _format: the format string formating the value of the slider
		 * 
		 * BigChange: The number of positions the slider moves in response to picture up/down
		 * key input.
		 * 
		 * TickColor: Of the ticks
		 * 
		 */
        int _tickFrequency = 5;
        /// <summary>
        /// The number of positions between tick marks
        /// </summary>
        [Bindable(true)]
        [DefaultValue(5)]
        [Category("Appearance")]
        [Description("The number of positions between tick marks")]
        public int TickFrequency {
            get { return _tickFrequency; }
            set {
                // Sets the value units between two neighbouring ticks, counted down from MaxRange:
                // with a scale of 0..100 and 5 there are 20 intervals and 21 ticks. It must be
                // positive, or the label-measuring loop in OnPaint never ends.
                _tickFrequency = value;
                Invalidate();
            }
        }

        double _minValue = 0;
        /// <summary>
        /// The minimum value of the slider
        /// </summary>
        [Category("Behavior")]
        [Description("The minimum value of the slider")]
        [Bindable(true)]
        [DefaultValue(0)]
        public double Minimum {
            get { return _minValue; }
            set {
                _minValue = value;
                // Raising the lower limit above the current Value would leave Value out of range,
                // so Value is pulled up through its setter, which also raises ValueChanged.
                if(_value < _minValue)
                    Value = _minValue;
                // MoveSlider also invalidates, which redraws the colored bands whose edges depend
                // on Minimum.
                MoveSlider();
            }
        }

        double _maxValue = 100;
        /// <summary>
        /// The maximum value of the slider
        /// </summary>
        [Category("Behavior")]
        [Description("The maximum value of the slider")]
        [Bindable(true)]
        [DefaultValue(100)]
        public double Maximum {
            get { return _maxValue; }
            set {
                _maxValue = value;
                // Mirrors Minimum: a Value above the new limit is pulled down through the setter
                // before the knob is repositioned.
                if(_value > _maxValue)
                    Value = _maxValue;
                MoveSlider();
            }
        }

        /// <summary>
        /// MinRange and MaxRange span the drawn scale, which can be wider than Minimum..Maximum.
        /// Their difference divides every pixel conversion, so the two must differ.
        /// </summary>
        double _minRange = 0;
        [Bindable(true)]
        [DefaultValue(0)]
        [Category("Appearance")]
        [Description("The minimum slider range")]
        public double MinRange {
            get { return _minRange; }
            set {
                _minRange = value;
                Invalidate();
            }
        }

        double _maxRange = 100;
        [Bindable(true)]
        [DefaultValue(100)]
        [Category("Appearance")]
        [Description("The minimum slider range")]
        public double MaxRange {
            get { return _maxRange; }
            set {
                _maxRange = value;
                Invalidate();
            }
        }

        /// <summary>
        /// MinArea and MaxArea are scale values bounding the band filled with AreaColor when
        /// ShowArea is set.
        /// </summary>
        double _minArea = 0;
        [Bindable(true)]
        [DefaultValue(0)]
        [Category("Appearance")]
        [Description("The minimum area range")]
        public double MinArea {
            get { return _minArea; }
            set {
                _minArea = value;
                Invalidate();
            }
        }

        double _maxArea = 100;
        [Bindable(true)]
        [DefaultValue(100)]
        [Category("Appearance")]
        [Description("The minimum area range")]
        public double MaxArea {
            get { return _maxArea; }
            set {
                _maxArea = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Numeric format string applied to a major tick's value when no CustomTickLabel handler
        /// supplies a text.
        /// </summary>
        string _format = "#";
        [Bindable(true)]
        [DefaultValue("#")]
        [Category("Appearance")]
        [Description("The number formater")]
        public string LabelFormat {
            get { return _format; }
            set {
                _format = value;
                Invalidate();
            }
        }

        /// <summary>
        /// The number of minor ticks
        /// </summary>
        int _minorTicks = 5;
        /// <summary>
        /// The number of positions between tick marks
        /// </summary>
        [Bindable(true)]
        [DefaultValue(5)]
        [Category("Appearance")]
        [Description("The number of positions between tick marks")]
        public int MinorTicks {
            get { return _minorTicks; }
            set {
                // Every MinorTicks-th tick, counting from the one at MaxRange, is major and gets a
                // label: with 5 these are ticks 0, 5, 10 and so on. The value is a modulo divisor,
                // so it must not be zero.
                _minorTicks = value;
                Invalidate();
            }
        }

        double _smallChange = 1;
        /// <summary>
        /// The number of positions the slider moves in response to key input from cursor keys.
        /// </summary>
        [Bindable(true)]
        [DefaultValue(1)]
        [Category("Appearance")]
        [Description("The number of positions the slider moves in response to cursor key input")]
        public double SmallChange {
            // Sets the step in value units for arrow keys; no repaint is needed because it is only
            // read when a key is pressed.
            get { return _smallChange; }
            set { _smallChange = value; }
        }

        double _bigChange = 10;
        /// <summary>
        /// The number of positions the slider moves in response to picture up/down key input.
        /// </summary>
        [Bindable(true)]
        [DefaultValue(10)]
        [Category("Appearance")]
        [Description("The number of positions the slider moves in response to picture up/down key input")]
        public double BigChange {
            // Sets the step for PageUp and PageDown; like SmallChange it is only read in the key
            // handler.
            get { return _bigChange; }
            set { _bigChange = value; }
        }

        Color _tickColor = SystemColors.WindowText;
        /// <summary>
        /// The base color of Ticks and Labels
        /// </summary>
        [Bindable(true)]
        [DefaultValue(typeof(Color), "System.Drawing.SystemColors.WindowText")]
        [Category("Appearance")]
        [Description("The of the tick marks")]
        public Color TickColor {
            // Colors the ticks, labels and the centre bar while the control is enabled.
            get { return _tickColor; }
            set {
                _tickColor = value;
                Invalidate();
            }
        }

        Color _tickDisabledColor = SystemColors.GrayText;
        /// <summary>
        /// The base color of Ticks and Labels
        /// </summary>
        [Bindable(true)]
        [DefaultValue(typeof(Color), "System.Drawing.SystemColors.GrayText")]
        [Category("Appearance")]
        [Description("The of the disabled tick marks")]
        public Color DisabledTickColor {
            // Replaces TickColor while Enabled is false, and then also colors the dark edges of
            // the knob.
            get { return _tickDisabledColor; }
            set {
                _tickDisabledColor = value;
                Invalidate();
            }
        }

        bool _showArea = false;
        [Bindable(true)]
        [DefaultValue(false)]
        [Category("Appearance")]
        [Description("Show Area")]
        public bool ShowArea {
            // When set, OnPaint fills the band between MinArea and MaxArea with AreaColor, over
            // any min/max bands.
            get { return _showArea; }
            set {
                _showArea = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Show Min Max Area
        /// </summary>
        bool _showOutUpperMinMaxArea = false;
        [Bindable(true)]
        [DefaultValue(false)]
        [Category("Appearance")]
        [Description("Show Out Upper Min Max Area")]
        public bool ShowOutUpperMinMaxArea {
            // When set, OutSideColor fills the scale from the position of Minimum down to the
            // bottom of the scale.
            get { return _showOutUpperMinMaxArea; }
            set {
                _showOutUpperMinMaxArea = value;
                Invalidate();
            }
        }

        bool _showOutLowerMinMaxArea = false;
        [Bindable(true)]
        [DefaultValue(false)]
        [Category("Appearance")]
        [Description("Show Out Lower Min Max Area")]
        public bool ShowOutLowerMinMaxArea {
            // When set, OutSideColor fills the scale from its top down to the position of Maximum.
            get { return _showOutLowerMinMaxArea; }
            set {
                _showOutLowerMinMaxArea = value;
                Invalidate();
            }
        }

        bool _showInMinMaxArea = false;
        [Bindable(true)]
        [DefaultValue(false)]
        [Category("Appearance")]
        [Description("Show In Min Max Area")]
        public bool ShowInMinMaxArea {
            // When set, InSideColor fills the scale between the positions of Maximum and Minimum.
            get { return _showInMinMaxArea; }
            set {
                _showInMinMaxArea = value;
                Invalidate();
            }
        }

        Color _outSideColor = Color.Red;
        [Bindable(true)]
        [DefaultValue(typeof(Color), "System.Drawing.Color.Red")]
        [Category("Appearance")]
        [Description("Color outside min max value")]
        public Color OutSideColor {
            get { return _outSideColor; }
            set {
                _outSideColor = value;
                Invalidate();
            }
        }

        Color _inSideColor = Color.Lime;
        [Bindable(true)]
        [DefaultValue(typeof(Color), "System.Drawing.Color.Lime")]
        [Category("Appearance")]
        [Description("Color inside min max value")]
        public Color InSideColor {
            get { return _inSideColor; }
            set {
                _inSideColor = value;
                Invalidate();
            }
        }

        Color _AreaColor = Color.White;
        [Bindable(true)]
        [DefaultValue(typeof(Color), "System.Drawing.Color.White")]
        [Category("Appearance")]
        [Description("Color inside min max value")]
        public Color AreaColor {
            // Fill color of the MinArea..MaxArea band shown by ShowArea.
            get { return _AreaColor; }
            set {
                _AreaColor = value;
                Invalidate();
            }
        }
        #endregion
        #region Events

        /// <summary>
        /// Fires when the slider is moving
        /// </summary>
        [Description("Occurs when the slider is moving")]
        [Category("Action")]
        public event ValueChangedEventHandler ValueChanged;

        /// <summary>
        /// Fires when slider has been dragged to different location
        /// </summary>
        [Description("Occurs when the slider finished moving")]
        [Category("Action")]
        public event ValueChangeFinishedEventHandler ValueChangeFinished;

        /// <summary>
        /// Raised for every tick on each of the three tick passes of OnPaint, with the tick's
        /// value. The handler may flip major and may return a label text, or null to use
        /// LabelFormat. It should answer the same way each time, or the measured label size will
        /// not match what is drawn.
        /// </summary>
        [Category("Action")]
        [Description("Occurs when the slider finished moving")]
        public event CustomTickLabelEventHandler CustomTickLabel;
        #endregion
        double _value = 0;
        /// <summary>
        /// The value to set the slider to
        /// </summary>
        [Category("Behavior")]
        [Description("The value of the slider")]
        [Bindable(true)]
        [DefaultValue(0)]
        public double Value {
            get { return _value; }
            set {
                // An out-of-range value is refused with a message box and Value stays unchanged,
                // so the key and drag code clamp before assigning.
                if(value < _minValue || value > _maxValue) {
                    MessageBox.Show("Value out of bounds");
                    return;
                }
                // Assigning the current value returns early, so ValueChanged fires only on a real
                // change.
                if(value == _value)
                    return;
                _value = value;
                // The knob offset is updated before ValueChanged is raised, so handlers see the
                // new position.
                MoveSlider();
                OnValueChanged();
            }
        }

        void OnValueChanged() {
            if(ValueChanged != null)
                ValueChanged(this);
        }
        void OnValueChangeFinished() {
            if(ValueChangeFinished != null)
                ValueChangeFinished(this);
        }
        /// <summary>
        /// Returns null when no handler is attached, which leaves major as computed from
        /// MinorTicks.
        /// </summary>
        string OnCustomTickLabel(double value, ref bool major) {
            if(CustomTickLabel != null)
                return CustomTickLabel(this, value, ref major);
            return null;
        }
        /// <summary>
        /// True from mouse down to mouse up: MouseMove ignores motion without it, and OnPaint draws
        /// the knob's middle line red while it is set.
        /// </summary>
        bool _dragModeEnabled;
        /// <summary>
        /// Mouse position at mouse down; drag distance is always measured from here in total, not
        /// per move.
        /// </summary>
        Point _startDragPoint;

        #region Overrides
        /// <summary>
        /// Only invalidates, because width and height are recomputed in the next OnPaint.
        /// </summary>
        protected override void OnResize(EventArgs e) {
            base.OnResize(e);
            Invalidate();
        }
        /// <summary>
        /// Repaints in this order: a pass measuring the major labels, the colored bands, the centre
        /// bar, ticks, labels, the knob at sliderpos and the focus rectangle. It also stores width
        /// and height, the pixel sizes that MoveSlider and CalculateSliderValue rely on.
        /// </summary>
        protected override void OnPaint(System.Windows.Forms.PaintEventArgs e) {
            base.OnPaint(e);
            e.Graphics.Clear(BackColor);
            Color TickColorInUse = _tickColor;
            if(!Enabled)
                TickColorInUse = _tickDisabledColor;
            Pen tickPen = new Pen(TickColorInUse, 1);
            Pen boldTickPen = new Pen(TickColorInUse, 2);
            Pen palePen = new Pen(Color.White, 1);
            Pen blackPen = new Pen(Color.Black, 1);
            // While disabled, the dark edges of the knob take the disabled tick color and the pale
            // edges stay white.
            if(!Enabled) {
                TickColorInUse = _tickDisabledColor;
                palePen.Dispose();
                blackPen.Dispose();
                palePen = new Pen(Color.White, 1);
                blackPen = new Pen(TickColorInUse, 1);
            }
            Pen greyPen = new Pen(Color.DarkGray, 1);
            Pen hilitePen = new Pen(Color.Red, 1);
            int n = 0;
            // Counts the tick intervals on the scale: with MinRange 0, MaxRange 100 and
            // TickFrequency 5 it is 20.
            double tickIntervals = (_maxRange - _minRange) / _tickFrequency;
            double currentValue = _maxRange;
            // Find out the biggest string width/height
            double currentY;
            SizeF biggestLabelSize = new SizeF(0, 10);
            // Walks the tick values from MaxRange down to MinRange only to find the widest and
            // tallest major label. The size starts at a height of 10, so some vertical margin is
            // reserved even without labels.
            while(currentValue >= _minRange) {
                bool major = n % _minorTicks == 0;
                string customString = OnCustomTickLabel(currentValue, ref major);
                if(major) {
                    SizeF curSize = e.Graphics.MeasureString(customString != null ? customString : currentValue.ToString(_format), this.Font);
                    if(curSize.Width > biggestLabelSize.Width) biggestLabelSize.Width = curSize.Width;
                    if(curSize.Height > biggestLabelSize.Height) biggestLabelSize.Height = curSize.Height;
                }
                n++;
                currentValue -= _tickFrequency;
            }
            // The tick area is the control width minus the widest label, which is drawn to its
            // right. For example, Width 56 with a 20.4 px label gives 56 - 21 = 35, rounded down
            // to 32.
            width = Width - (int)(biggestLabelSize.Width + 1);
            width = width / 4 * 4; // must be a multiple of 4,  so let the elements fit in exactly
            // height is -1 until the first paint, so any knob offset computed before then is
            // redone by the MoveSlider call at the end of this method.
            bool recalcHeight = false;
            if(height == -1)
                recalcHeight = true;
            // The scale height leaves room for one label height plus 4 px, split between the top
            // and bottom margins, so the end labels are not clipped. Height 120 with 13 px labels
            // gives 103.
            height = Height - (int)(biggestLabelSize.Height + 4);
            // Calculate step in pixel space
            double delta = height/tickIntervals;

            // The margin uses integer division: Height 120 and height 103 give ytop 8 and ybottom
            // 112. A value v maps to y = ybottom - height * (v - MinRange) / (MaxRange -
            // MinRange).
            double ytop = (Height - height) / 2;
            double ybottom = Height - ytop;
            int maxValueY;
            int minValueY;

            // maxValueY is the y of Maximum, one pixel higher, and minValueY the y of Minimum; y grows
            // downward. For a range of 0..100, height 103 and Maximum 80, maxValueY is
            // (int)(111 - 82.4) = 28. The bands run from x 5 to width - 6.
            if(_showOutUpperMinMaxArea || _showOutLowerMinMaxArea || _showInMinMaxArea) {
                maxValueY = (int)(ybottom - 1 - (height * (_maxValue - _minRange) / (_maxRange - _minRange)));
                minValueY = (int)(ybottom - (height * (_minValue - _minRange) / (_maxRange - _minRange)));

                SolidBrush lSolidBrushOutside = new SolidBrush(_outSideColor);
                SolidBrush lSolidBrushInside = new SolidBrush(_inSideColor);
                if(_showOutUpperMinMaxArea) {
                    e.Graphics.FillRectangle(lSolidBrushOutside, 5, minValueY, width - 11, (float)(ybottom - minValueY));
                }
                if(_showOutLowerMinMaxArea) {
                    e.Graphics.FillRectangle(lSolidBrushOutside, 5, (float)ytop, width - 11, maxValueY - (float)ytop);
                }
                if(_showInMinMaxArea) {
                    e.Graphics.FillRectangle(lSolidBrushInside, 5, maxValueY, width - 11, minValueY - maxValueY);
                }
                lSolidBrushOutside.Dispose();
                lSolidBrushInside.Dispose();
            }

            int maxAreaY;
            int minAreaY;
            // Uses the same mapping for MinArea and MaxArea. This band is drawn after the min/max
            // bands, so it covers them where they overlap.
            if(_showArea) {
                SolidBrush lSolidBrushArea = new SolidBrush(_AreaColor);

                maxAreaY = (int)(ybottom - (height * (_maxArea - _minRange) / (_maxRange - _minRange)));
                minAreaY = (int)(ybottom - (height * (_minArea - _minRange) / (_maxRange - _minRange)));
                e.Graphics.FillRectangle(lSolidBrushArea, 5, maxAreaY, width - 11, minAreaY - maxAreaY);
                lSolidBrushArea.Dispose();
            }

            // Draw backdrop line
            e.Graphics.FillRectangle(tickPen.Brush, width / 2 - 1, (Height - height) / 2, 2, height);

            // Draw ticks
            n = 0;
            currentValue = _maxRange;
            currentY = ytop;
            // Ticks are placed by stepping y by delta, so they spread evenly over height. The
            // value is stepped alongside only to ask CustomTickLabel whether the tick is major.
            while(currentY <= ybottom) {
                bool major = (n % _minorTicks) == 0;
                OnCustomTickLabel(currentValue, ref major);
                // Major ticks are bold and longer than minor ones, and both kinds leave a gap on
                // each side of the 2 px centre bar.
                if(major) {
                    // Draw major tick
                    e.Graphics.DrawLine(boldTickPen, 5, (float)currentY, width / 2 - 5, (float)currentY);
                    e.Graphics.DrawLine(boldTickPen, width / 2 + 4, (float)currentY, width - 6, (float)currentY);
                } else {
                    // Draw minor tick
                    e.Graphics.DrawLine(tickPen, 9, (float)currentY, width / 2 - 6, (float)currentY);
                    e.Graphics.DrawLine(tickPen, width / 2 + 4, (float)currentY, width - 10, (float)currentY);
                }
                n++;
                currentValue -= _tickFrequency;
                currentY += delta;
            }

            // Draw labels
            StringFormat sf = new StringFormat();
            // Labels start at x = width, just right of the tick area, and are vertically centred
            // on their tick's y.
            sf.LineAlignment = StringAlignment.Center;
            n = 0;
            currentValue = _maxRange;
            currentY = ytop;
            while(currentY <= ybottom) {
                bool major = (n % _minorTicks) == 0;
                string customText;
                customText = OnCustomTickLabel(currentValue, ref major);
                if(major) {
                    using(SolidBrush labelBrush = new SolidBrush(TickColorInUse))
                        e.Graphics.DrawString(customText != null ? customText : currentValue.ToString(_format), 
                            this.Font,  labelBrush, width, (float)currentY, sf);
                }
                n++;
                currentValue -= _tickFrequency;
                currentY += delta;
            }

            // The knob is 11 px tall and centred on sliderpos plus the top margin; it is half the
            // tick area wide and centred on the bar. sliderpos 0 puts its middle on the MaxRange
            // tick.
            Rectangle r = new Rectangle(width / 4, sliderpos + (Height - height) / 2 - 5, width / 2, 11);

            // Paint the slider
            e.Graphics.DrawLine(palePen, r.Right - 1, r.Top, r.Left, r.Top);
            e.Graphics.DrawLine(palePen, r.Left, r.Top, r.Left, r.Bottom - 1);
            e.Graphics.DrawLine(blackPen, r.Left, r.Bottom - 1, r.Right - 1, r.Bottom - 1);
            e.Graphics.DrawLine(blackPen, r.Right - 1, r.Bottom - 1, r.Right - 1, r.Top);

            // Each Inflate shrinks the rectangle for the next layer: a BackColor face, then a
            // one-line dark and pale groove, then the middle line.
            r.Inflate(-1, -1);
            // Show a "bevel"
            // Inner area
            using(SolidBrush backBrush = new SolidBrush(this.BackColor))
                e.Graphics.FillRectangle(backBrush, r);
            r.Inflate(-1, -3);
            e.Graphics.DrawLine(blackPen, r.Right - 1, r.Top, r.Left, r.Top);
            e.Graphics.DrawLine(palePen, r.Right - 1, r.Bottom - 1, r.Left, r.Bottom - 1);
            // Middle pebble
            r.Inflate(0, -1);
            // The middle line turns red while a drag is active.
            if(_dragModeEnabled)
                e.Graphics.DrawLine(hilitePen, r.Right - 1, r.Bottom - 1, r.Left, r.Bottom - 1);
            else
                e.Graphics.DrawLine(greyPen, r.Right - 1, r.Bottom - 1, r.Left, r.Bottom - 1);
            // Show if the range control has focus
            if(isFocused && !this.DesignMode) {
                // The focus rectangle sits 2 px inside the client area and is left out in the
                // designer.
                Rectangle focusRect = ClientRectangle;
                focusRect.Inflate(-2, -2);
                ControlPaint.DrawFocusRectangle(e.Graphics, focusRect);
            }
            tickPen.Dispose();
            boldTickPen.Dispose();
            palePen.Dispose();
            blackPen.Dispose();
            greyPen.Dispose();
            hilitePen.Dispose();
            sf.Dispose();
            // Sorting out the right height proportions
            if(recalcHeight)
                MoveSlider();
        }
        #endregion
        #region Key- and Mouseevents
        /// <summary>
        /// Just to find out if the range control has focus.
        /// </summary>
        private bool isFocused;
        /// <summary>
        /// Each key moves Value by SmallChange or BigChange and clamps it to Minimum..Maximum
        /// before assigning, so the setter never refuses it. For example, Value 95 with Maximum 100
        /// and PageUp with BigChange 10 gives 105, clamped to 100. ValueChangeFinished fires after
        /// every handled key, even when Value did not change.
        /// </summary>
        private void AVFader_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e) {
            if(e.KeyCode == Keys.Up || e.KeyCode == Keys.Right) {
                double newPos = Value;
                if(newPos < Maximum)
                    newPos += _smallChange;
                if(newPos > Maximum)
                    newPos = Maximum;
                Value = newPos;
                OnValueChangeFinished();
            }
            // Down and Left decrease the value the same way that Up and Right increase it.
            if(e.KeyCode == Keys.Down || e.KeyCode == Keys.Left) {
                double newPos = Value;
                if(newPos > Minimum)
                    newPos -= _smallChange;
                if(newPos < Minimum)
                    newPos = Minimum;
                Value = newPos;
                OnValueChangeFinished();
            }
            if(e.KeyCode == Keys.PageUp) {
                double newPos = Value;
                if(newPos < Maximum)
                    newPos += _bigChange;
                if(newPos > Maximum)
                    newPos = Maximum;
                Value = newPos;
                OnValueChangeFinished();
            }
            if(e.KeyCode == Keys.PageDown) {
                double newPos = Value;
                if(newPos > Minimum)
                    newPos -= _bigChange;
                if(newPos < Minimum)
                    newPos = Minimum;
                Value = newPos;
                OnValueChangeFinished();
            }
            return;
        }
        /// <summary>
        /// Starts a drag wherever the control is clicked, not only on the knob, and takes a
        /// snapshot of sliderpos so MouseMove can add the total vertical distance to it. Taking
        /// focus lets the arrow keys work after a click.
        /// </summary>
        private void AVFader_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e) {
            _dragModeEnabled = true;
            _startDragPoint = new Point(e.X, e.Y);
            oldsliderpos = sliderpos;
            this.Invalidate();
            Focus();
        }
        private void AVFader_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e) {
            if(!_dragModeEnabled)
                return;
            // Only vertical movement counts. The full offset from the drag start is applied to the
            // snapshot, so rounding in earlier moves does not accumulate.
            int delta = e.Y - _startDragPoint.Y;
            if(delta == 0)
                return;
            MoveSlider(delta);
            return;
        }
        /// <summary>
        /// Ends the drag and raises ValueChangeFinished even when the mouse did not move; the
        /// repaint turns the middle line grey again.
        /// </summary>
        private void AVFader_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e) {
            _dragModeEnabled = false;
            OnValueChangeFinished();
            this.Invalidate();
        }
        /// <summary>
        /// The arrow keys are claimed as input keys so they reach KeyDown instead of moving focus
        /// to another control.
        /// </summary>
        protected override bool IsInputKey(Keys key) {
            if(key != Keys.Left && key != Keys.Up && key != Keys.Right && key != Keys.Down)
                return base.IsInputKey(key);
            return true;
        }
        /// <summary>
        /// Converts Value to a pixel offset below the top of the scale using the height from the
        /// last paint: height 103, range 0..100 and Value 75 give (int)25.75 = 25.
        /// </summary>
        private void MoveSlider() {
            sliderpos = (int)(height * (this._maxRange - _value) / (_maxRange - _minRange));
            Invalidate();
        }
        /// <summary>
        /// width is the tick area width and height the scale height, both set in OnPaint; sliderpos
        /// is the knob's pixel offset below the MaxRange tick, kept within 0..height while
        /// dragging.
        /// </summary>
        int width, sliderpos;
        /// <summary>
        /// Holds the value of sliderpos at mouse down, which the drag offset is added to.
        /// </summary>
        int oldsliderpos;
        /// <summary>
        /// Marks that no paint has happened yet; OnPaint checks it to redo the knob position once.
        /// </summary>
        int height = -1;
        /// <summary>
        /// Applies a drag offset to the snapshot, clamps it to the scale, then derives Value from
        /// the pixel position.
        /// </summary>
        private void MoveSlider(int delta) {
            sliderpos = oldsliderpos + delta;
            if(sliderpos < 0)
                sliderpos = 0;
            if(sliderpos > height)
                sliderpos = height;
            CalculateSliderValue();
            Invalidate();
        }
        /// <summary>
        /// Inverse of MoveSlider: sliderpos 25 on height 100 and range 0..100 gives 75. The result
        /// is clamped to Minimum..Maximum so the setter accepts it. MoveSlider then snaps the knob
        /// to that value, which keeps it out of the part of the scale beyond the limits.
        /// </summary>
        private void CalculateSliderValue() {
            double newValue = _maxRange - (((double)sliderpos / (double)height) * (_maxRange - _minRange));
            if(newValue < _minValue)
                newValue = _minValue;
            if(newValue > _maxValue)
                newValue = _maxValue;
            Value = newValue;
            MoveSlider();
        }
        /// <summary>
        /// Refresh repaints at once, so the focus rectangle appears as soon as focus arrives.
        /// </summary>
        private void AVFader_Enter(object sender, System.EventArgs e) {
            isFocused = true;
            this.Refresh();
        }
        /// <summary>
        /// Repaints at once, so the focus rectangle disappears as soon as focus leaves.
        /// </summary>
        private void AVFader_Leave(object sender, System.EventArgs e) {
            isFocused = false;
            this.Refresh();
        }

        private System.ComponentModel.Container components = null;
        #endregion

    }
}
