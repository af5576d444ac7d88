/*
 * Builds one plot panel per selected channel and arranges them in a grid of Rows by Cols cells,
 * placing each panel by its plot ID. Only panels whose electrode records get a channel label and a
 * double-click handler; the rest are greyed out and disabled. A double-click toggles between the
 * grid and a single plot filling the whole control, and then raises EvtZoom. The Plots list and
 * the zoomed and zoomedPlotID fields are shared by CreatePlots, SizePlots and Plot_DoubleClick.
 * PropChannels, Configuration, MeaLayout, Rows and Cols must be set before CreatePlots is called.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;

using Iocomp.Classes;

using LTPAnalyzerGlobal;
using LTPPropNetDll;
using PlotPanelCtrl;
using HippoDataNetDll;

namespace DataPlotCtrl
{
    public partial class DataPlot : UserControl
    {
        /// <summary>
        /// Carries the new zoom state, the grid position ID of the clicked plot and its index in
        /// Plots, which are two different numbers.
        /// </summary>
        public class ZoomEventArgs : EventArgs
        {
            public bool Zoomed;
            public int ZoomedPlotID;
            public int ZoomedPlotIndex;
            public ZoomEventArgs(bool zoomed, int ID, int index)
            {
                Zoomed = zoomed;
                ZoomedPlotID = ID;
                ZoomedPlotIndex = index;
            }
        }
        public delegate void ZoomEventHandler(object Sender, ZoomEventArgs args);

        [Category("Action"), Description("Invoked at mouse up of the ROI line")]
        public event ZoomEventHandler EvtZoom;
        protected virtual void OnZoom(object sender, ZoomEventArgs args )
        {
            // The event is null when no handler is attached, so it is raised only if there is one.
            if ( EvtZoom != null )
            {
                EvtZoom(sender, args);
            }
        }

        /// <summary>
        /// Kept in creation order, so the list index matches DataPlotPanel.Index; it stays null
        /// until CreatePlots first runs.
        /// </summary>
        protected List<DataPlotPanel> Plots;
        protected CPropChannelsNet propChannels;
        protected CConfigurationNet configuration;
        protected CMeaLayoutNet meaLayout;
        protected CPropUserInterface propUserInterface;
        protected bool zoomed = false;
        /// <summary>
        /// Holds a plot ID (grid position), not a list index; -1 until a plot has been
        /// double-clicked.
        /// </summary>
        protected int zoomedPlotID = -1;
        /// <summary>
        /// Controls the axis scales in grid mode only; the zoomed plot always shows its scales.
        /// </summary>
        protected bool axesVisible;
        /// <summary>
        /// Both must be positive before the grid layout runs, because SizePlots divides by them.
        /// </summary>
        private int rows, cols;
        public int Rows
        {
            get { return rows; }
            set { rows = value; }
        }

        public int Cols
        {
            get { return cols; }
            set { cols = value; }
        }

        protected CPropAnalyzerNet.enAnDataType DataType;

        public CPropChannelsNet PropChannels
        {
            get { return propChannels; }
            set { propChannels = value; }
        }

        public CPropUserInterface PropUserInterface 
        {
            get { return propUserInterface; }
            set { propUserInterface = value; }
        }

        public CConfigurationNet Configuration
        {
            get { return configuration; }
            set { configuration = value; }
        }

        public CMeaLayoutNet MeaLayout
        {
            get { return meaLayout; }
            set { meaLayout = value; }
        }


        public DataPlot()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Populate the plot control with individual plots
        /// </summary>
        public void CreatePlots()
        {

            // Resetting the zoom makes a rebuilt set of plots start in grid layout.
            zoomed = false;

            this.Controls.Clear();
            if (Plots != null)
            {
                foreach (DataPlotPanel p in Plots)
                    p.Dispose();
                Plots.Clear();
            }
            Plots = new List<DataPlotPanel>();

            // Slice IDs are 1-based, which is why ElectrodeNumber is indexed with SliceID - 1
            // below, so slice 3 reads ElectrodeNumber[2].
            ushort[] SelectedSliceIDs = propChannels.GetSelectedSliceIDs();
            // Parallel to SelectedSliceIDs: PlotIDs[i] is the grid position for
            // SelectedSliceIDs[i].
            int[] PlotIDs = propChannels.GetPlotIDs(SelectedSliceIDs);

            // Names are looked up for every channel, including non-recording ones, which never
            // display theirs.
            string[] ChannelNames = new string[PlotIDs.Length];
            //arrange according to PlotID
            for (int i = 0; i < PlotIDs.Length; i++)
            {
                //first get electrode number belonging to the channel
                int electrode = configuration.ElectrodeNumber[SelectedSliceIDs[i] - 1]; 
                ChannelNames[i] = MeaLayout.GetMeaLayoutChannelName(electrode);
            }

            for (int i = 0; i < SelectedSliceIDs.Length; i++)
            {
                DataPlotPanel dataplot = new DataPlotPanel();
                dataplot.ID = PlotIDs[i];
                //plot index: the index in the list of created plots
                dataplot.Index = i;
                dataplot.SliceID = SelectedSliceIDs[i];
                // The toolstrip stays hidden in the grid; Plot_DoubleClick shows it only on the
                // zoomed plot.
                dataplot.SetToolstripVisible(false);

                //make plot visible only if recordin
                int electrode = configuration.ElectrodeNumber[SelectedSliceIDs[i] - 1]; 
                // Only recording electrodes get the double-click handler, so disabled plots can
                // never be zoomed.
                if (meaLayout.IsRecording(electrode))
                {
                    dataplot.plot1.Annotations.Text["AnnotationChannelName"].Text = ChannelNames[i];
                    dataplot.ChannelName = ChannelNames[i];

                    //register event handler                
                    dataplot.EvtPlotDoubleClicked += new DataPlotPanel.ClickEventHandler(Plot_DoubleClick);
                }
                else
                {
                    // Colors come from a new default CPropUserInterface, not from the
                    // PropUserInterface property.
                    CPropUserInterface prop = new CPropUserInterface();
                    dataplot.plot1.BackColor = prop.PlotColorScheme.PlotBackgroundEmpty;

                    dataplot.plot1.XAxes[0].GridLines.Visible = false;
                    dataplot.plot1.YAxes[0].GridLines.Visible = false;
                    dataplot.plot1.Annotations.Text["AnnotationChannelName"].Visible = false;
                    dataplot.Enabled = false;   
                }

                // The export button is wired on every plot; the base handler does nothing, and
                // derived classes supply the behaviour.
                dataplot.tsbExportAscii.Click += tsbExportAscii_Click;
                // Axis tracking and data view editing are switched off, so the axis ranges stay
                // under the control of SetXAxisScale and SetYAxisScale.
                dataplot.plot1.XAxes[0].Tracking.Enabled = false ;
                dataplot.plot1.YAxes[0].Tracking.Enabled = false ;
                dataplot.plot1.DataViews[0].UserCanEdit = false;
                dataplot.plot1.DataViews[0].Enabled = false;
                Plots.Add(dataplot);
                this.Controls.Add(dataplot);
            }

            // Places the new panels right away instead of waiting for the next resize.
            SizePlots();
        }

        /// <summary>
        /// Derived classes can implement this to allow for data export
        /// </summary>
        protected virtual void tsbExportAscii_Click(object sender, EventArgs e)
        {
            // to be implemented in derived class
        }

        protected void SizePlots()
        {
            if ( zoomed )
            {
                foreach (DataPlotPanel p in Plots)
                {
                    // Matches by plot ID because zoomedPlotID stores the ID, not the list index.
                    if (p.ID == zoomedPlotID)
                    {
                        p.plot1.XAxes[0].ScaleDisplay.Visible = true;
                        p.plot1.XAxes[0].ScaleDisplay.TickMajor.TextVisible = true;
                        p.plot1.YAxes[0].ScaleDisplay.Visible = true;
                        p.plot1.YAxes[0].ScaleDisplay.TickMajor.TextVisible = true;

                        p.Left = 0;
                        p.Width = this.Width;
                        p.Top = 0;
                        p.Height = this.Height;
                        // The layout must be recalculated before the data view pixel bounds are
                        // read; otherwise the label would be placed against the old size. It is
                        // put 10 pixels in from the right and 5 pixels below the top of the data
                        // view.
                        p.plot1.ReCalcLayout();
                        p.plot1.Annotations.Text["AnnotationChannelName"].X = 
                            p.plot1.Annotations.Text["AnnotationChannelName"].GetDataViewXPixelsMax() - 10;
                        p.plot1.Annotations.Text["AnnotationChannelName"].Y =
                            p.plot1.Annotations.Text["AnnotationChannelName"].GetDataViewYPixelsMin() + 5;
                    }
                    else
                    {
                        // Other panels are hidden, not removed; the grid branch makes them visible
                        // again.
                        p.Visible = false;
                    }
                }
            }
            else if (meaLayout != null && Plots != null)
            {
                // Example: a width of 325 with Cols = 8 gives cells 40.625 wide. Plot ID 10 then
                // goes to row 1, col 2, with Left = (int)(81.25 + 0.5) = 81 and Width = 41.
                double width = ((double)this.Width) / Cols;
                double height = ((double)this.Height) / Rows;

                foreach (DataPlotPanel p in Plots)
                {
                    p.plot1.XAxes[0].ScaleDisplay.Visible = axesVisible;
                    p.plot1.XAxes[0].ScaleDisplay.TickMajor.TextVisible = axesVisible;
                    p.plot1.YAxes[0].ScaleDisplay.Visible = axesVisible;
                    p.plot1.YAxes[0].ScaleDisplay.TickMajor.TextVisible = axesVisible;

                    // The ID is a row-major grid position, so two plots with the same ID would
                    // overlap, and IDs of Rows * Cols or more fall below the visible area.
                    int row = p.ID / Cols;
                    int col = p.ID % Cols;


                    p.Visible = true;
                    p.Left = (int)(col * width + 0.5);
                    p.Width = (int)(width + 0.5);
                    p.Top = (int)(row * height + 0.5);
                    p.Height = (int)(height + 0.5);
                    p.plot1.ReCalcLayout();
                    p.plot1.Annotations.Text["AnnotationChannelName"].X =
                            p.plot1.Annotations.Text["AnnotationChannelName"].GetDataViewXPixelsMax() - 10;
                    p.plot1.Annotations.Text["AnnotationChannelName"].Y =
                        p.plot1.Annotations.Text["AnnotationChannelName"].GetDataViewYPixelsMin() + 5;
                }
            }
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            // Re-running the layout on each resize keeps the grid, or the single zoomed plot,
            // filling the control.
            SizePlots();
        }
        public void ClearAllData()
        {
            foreach (DataPlotPanel dataplot in Plots)
                dataplot.plot1.ClearAllData();
        }
        /// <summary>
        /// Applies the same range to every plot. The span is Max - Min, so a Max below Min is
        /// passed on as a negative span without a check.
        /// </summary>
        public virtual void SetXAxisScale(double Min, double Max)
        {
            if (Plots == null)
            {
                Trace.WriteLine("DataPlot SetXAxisScale: Plot list is null");
                return;
            }
            foreach (DataPlotPanel dataplot in Plots)
            {
                dataplot.plot1.XAxes[0].Min = Min;
                dataplot.plot1.XAxes[0].Span = Max - Min;
            }
        }

        public virtual void SetYAxisScale(double Min, double Max)
        {
            if (Plots == null)
            {
                Trace.WriteLine("DataPlot SetYAxisScale: Plot list is null");
                return;
            }
            foreach (DataPlotPanel dataplot in Plots)
            {
                dataplot.plot1.YAxes[0].Min = Min;
                dataplot.plot1.YAxes[0].Span = Max - Min;
            }
        }

        /// <summary>
        /// Only the plot whose ID is the slice's plot ID (its grid position) has its range changed.
        /// </summary>
        public virtual void SetYAxisScale(UInt16 SliceID, double Min, double Max)
        {
            if (Plots == null)
            {
                Trace.WriteLine("DataPlot SetYAxisScale: Plot list is null");
                return;
            }
            int PlotID = PropChannels.GetPlotID(SliceID);

            foreach (DataPlotPanel dataplot in Plots)
            {
                if (dataplot.ID == PlotID)
                {
                    dataplot.plot1.YAxes[0].Min = Min;
                    dataplot.plot1.YAxes[0].Span = Max - Min;
                }
            }
        }
        protected void Plot_DoubleClick(object sender, DataPlotPanel.ClickEventArgs e)
        {
            //e.PlotIndex is the index of the channels added to the plot
            //which is different from the S/X/Y coordinate
            //The SliceID has to be fond form this index

            zoomed = !zoomed;
            // Each double-click flips the state, so a second double-click on the zoomed plot
            // returns to the grid. The ID is stored even when zooming out.
            zoomedPlotID = e.PlotID;

            // The index, not the ID, selects the panel here, because Plots is ordered by creation
            // index.
            Plots[e.PlotIndex].SetToolstripVisible(zoomed);

            SizePlots();
            Trace.WriteLine(string.Format("PlotDoubleClick. zoomed: {0}, ID: {1}, Index: {2}", zoomed, zoomedPlotID, e.PlotIndex));
            // Listeners are notified only after the layout has already changed.
            OnZoom(this, new ZoomEventArgs(zoomed, zoomedPlotID, e.PlotIndex));
        }
    }
}
