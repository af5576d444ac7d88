/*
 * Lets the user pick slices for measurement by clicking plot panels in a raw-data grid, marking
 * each pick as somatic or dendritic, while a bounded insertion-ordered set caps how many slices
 * stay selected and drops the oldest pick when full. CreatePlots wires each panel's click to
 * Plot_Click and swaps the base double-click handler for one that blocks zooming while selection
 * is enabled. Selection state lives in three places kept in step: the SelRing set, the slice flags
 * in propChannels and the response kind in PropAnalyzer. SelRing exists only after
 * MaxNumberOfSelElectrodes is set, and CreatePlots turns selection off, so EnableSelection(true)
 * must follow it. Two annotation subclasses only carry plot and slice or line IDs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Forms;
using System.Drawing;
using Iocomp.Classes;
using PlotPanelCtrl;
using LTPPropNetDll;

namespace DataPlotCtrl
{
    public class DataPlotRawSelect : DataPlotRaw
    {
        /// <summary>
        /// Set with no duplicates, kept in insertion order and capped at m_MaxSize; a full set
        /// evicts its oldest element to make room.
        /// </summary>
        private class LimitedSet<T>
        {
            private int m_MaxSize;

            private LinkedList<T> m_Cont;
            /// <summary>
            /// Records whether the latest successful Add evicted an element, so the caller can undo
            /// the evicted element's side effects.
            /// </summary>
            private bool m_LastAddRemoved;
            private T m_LastRemovedElement;

            public LimitedSet()
            {
                m_LastAddRemoved = false;
                m_MaxSize = 0;
                m_Cont = new LinkedList<T>();
            }

            public LimitedSet(int MaxSize)
            {
                m_LastAddRemoved = false;
                m_MaxSize = MaxSize;
                m_Cont = new LinkedList<T>();
            }

            public void SetSize(int MaxSize)
            {
                // Changing the cap empties the set rather than trimming it to the new size.
                m_Cont.Clear();
                m_MaxSize = MaxSize;
            }

            public T Get(int Index)
            {
                                    
                // Copies the list to an array on each call, so Index 0 is the oldest element; an
                // index outside the count throws.
                T[] data = new T[m_Cont.Count]; 
                m_Cont.CopyTo(data, 0);
                    return data[Index];
                
                
            }

            public bool Add(T x)
            {
                // A duplicate is rejected before the flag is updated, so LastAddRemoved still
                // reports the previous successful Add.
                if (m_Cont.Find(x) != null)
                    return false;
                
                // Example with cap 2 holding [4, 7]: Add(9) evicts 4, leaving [7, 9], and
                // GetLastRemoved returns 4.
                if (m_Cont.Count == m_MaxSize)
                {
                    m_LastAddRemoved = true;
                    m_LastRemovedElement = m_Cont.First.Value;
                    m_Cont.RemoveFirst();
                    m_Cont.AddLast(x);
                }
                else
                {
                    m_LastAddRemoved = false;
                    m_Cont.AddLast(x);
                }
                return true;
            }

            public bool Remove(T x)
            {
                return m_Cont.Remove(x);
            }

            public bool LastAddRemoved()
            {
                return m_LastAddRemoved;
            }

            public T GetLastRemoved()
            {
                return m_LastRemovedElement;
            }

            public int GetCount()
            {
                return m_Cont.Count;
            }
        }

        private LimitedSet<int> SelRing;
        private bool SelectionEnabled = false;
        
        public delegate void ElectrodeSelectedEventHandler(object sender);
        [Category("Action"),
         Description("Invoked when an electrode was selected")]
        public event ElectrodeSelectedEventHandler EvtElectrodeSelected;
        public CPropAnalyzerNet PropAnalyzer { get; set; }

        int _maxNumberOfSelElectrodes;
        
        public int MaxNumberOfSelElectrodes {
            get { return _maxNumberOfSelElectrodes; }
            set {
                // Assigning replaces the set with an empty one, but slices already flagged in
                // propChannels stay flagged.
                SelRing = new LimitedSet<int>(value);
                _maxNumberOfSelElectrodes = value;
            }
        }

        public new void CreatePlots()
        {
            base.CreatePlots();
            foreach (DataPlotPanel Plot in Plots)
            {
                ShowAnnotation(Plot);
                Plot.EvtPlotClicked += new DataPlotPanel.ClickEventHandler(Plot_Click);

                // The base handler is removed so a double click reaches only the override, which
                // can ignore it while selecting.
                Plot.EvtPlotDoubleClicked -= base.Plot_DoubleClick;
                Plot.EvtPlotDoubleClicked += new DataPlotPanel.ClickEventHandler(Plot_DoubleClick);
            }
            MoveAnnotations();

            // Rebuilt plots start with selection off, whatever EnableSelection set before.
            SelectionEnabled = false;
        }

        private void ShowAnnotation(DataPlotPanel Plot)
        {
            UInt16 SliceID = propChannels.GetSliceID(Plot.ID);

            // The fill colour changes only for somatic or dendritic responses; any other response
            // keeps the brush the annotation already had.
            if (propChannels.IsSliceSelectedForMeasurement(SliceID))
            {
                Plot.plot1.Annotations["AnnotationSelect"].Visible = true;
                if (PropAnalyzer.GetAnalysisResponseBoth(SliceID) == enResponse.Somatic)
                    ((PlotAnnotationRectangle)Plot.plot1.Annotations["AnnotationSelect"]).Fill.Brush.SolidColor = PropUserInterface.PlotColorScheme.SelAnnotationBrushSomatic;
                else if (PropAnalyzer.GetAnalysisResponseBoth(SliceID) == enResponse.Dendritic)
                    ((PlotAnnotationRectangle)Plot.plot1.Annotations["AnnotationSelect"]).Fill.Brush.SolidColor = PropUserInterface.PlotColorScheme.SelAnnotationBrushDendritic;
            }
            else
                Plot.plot1.Annotations["AnnotationSelect"].Visible = false;
        }

        private void MoveAnnotations()
        {
            // In zoomed mode every panel except the zoomed one is hidden, so only that one needs
            // its annotation repositioned.
            if (!zoomed)
            {
                if (meaLayout != null && Plots != null)
                {
                    foreach (DataPlotPanel Plot in Plots)
                        Plot.RepositionAnnotationSelect();
                }
            }
            else
            {
                foreach (DataPlotPanel Plot in Plots)
                    if (Plot.ID == zoomedPlotID)
                        Plot.RepositionAnnotationSelect();
                    else
                        Plot.Visible = false;
            }
        }

        public void EnableSelection(Boolean enable) {
            SelectionEnabled = enable;
        }

        private void Plot_Click(object sender, DataPlotPanel.ClickEventArgs e)
        {
            if (!SelectionEnabled)
                return;

            // Only a plain click or Shift alone acts; Ctrl or Alt combinations are ignored.
            if (Control.ModifierKeys == Keys.None || Control.ModifierKeys == Keys.Shift)
            {
                DataPlotPanel Plot = (DataPlotPanel)sender;
                UInt16 PlotID = (UInt16)Plot.ID;
                UInt16 SliceID = propChannels.GetSliceID(PlotID);

                if (propChannels.IsSliceSelectedForMeasurement(SliceID))
                {
                    // For a slice already selected, a plain click deselects a somatic slice and
                    // turns a dendritic one somatic, while Shift turns a somatic slice dendritic
                    // and deselects a dendritic one.
                    if (PropAnalyzer.GetAnalysisResponseBoth(SliceID) == enResponse.Somatic)
                        if (Control.ModifierKeys == Keys.None)
                        {
                            SelRing.Remove(SliceID);
                            Plot.plot1.Annotations["AnnotationSelect"].Visible = false;
                            propChannels.SetSelectForMeasurement(SliceID, false);
                        }
                        else
                        {
                            PropAnalyzer.SetAnalysisResponseBoth(SliceID, enResponse.Dendritic);
                            ((PlotAnnotationRectangle)Plot.plot1.Annotations["AnnotationSelect"]).Fill.Brush.SolidColor = PropUserInterface.PlotColorScheme.SelAnnotationBrushDendritic;
                        }
                    else if (PropAnalyzer.GetAnalysisResponseBoth(SliceID) == enResponse.Dendritic)
                        if (Control.ModifierKeys == Keys.None)
                        {
                            PropAnalyzer.SetAnalysisResponseBoth(SliceID, enResponse.Somatic);
                            ((PlotAnnotationRectangle)Plot.plot1.Annotations["AnnotationSelect"]).Fill.Brush.SolidColor = PropUserInterface.PlotColorScheme.SelAnnotationBrushSomatic;
                        }
                        else
                        {
                            SelRing.Remove(SliceID);
                            Plot.plot1.Annotations["AnnotationSelect"].Visible = false;
                            propChannels.SetSelectForMeasurement(SliceID, false);
                        }
                }
                else if (meaLayout.IsRecording(configuration.ElectrodeNumber[SliceID - 1]))
                {
                    Plot.plot1.Annotations["AnnotationSelect"].Visible = true;
                    // Shift picks a dendritic response and a plain click a somatic one.
                    SelRing.Add(SliceID);
                    if (Control.ModifierKeys == Keys.Shift)
                    {
                        PropAnalyzer.SetAnalysisResponseBoth(SliceID, enResponse.Dendritic);
                        ((PlotAnnotationRectangle)Plot.plot1.Annotations["AnnotationSelect"]).Fill.Brush.SolidColor = PropUserInterface.PlotColorScheme.SelAnnotationBrushDendritic;
                    }
                    else
                    {
                        PropAnalyzer.SetAnalysisResponseBoth(SliceID, enResponse.Somatic);
                        ((PlotAnnotationRectangle)Plot.plot1.Annotations["AnnotationSelect"]).Fill.Brush.SolidColor = PropUserInterface.PlotColorScheme.SelAnnotationBrushSomatic;
                    }

                    // When the cap evicted an older slice, its annotation is hidden, its
                    // measurement flag cleared and its response reset to Undefined. Example with a
                    // cap of 2: picking slices A, B and then C evicts A.
                    if (SelRing.LastAddRemoved())
                    {
                        UInt16 SliceIDLastRemoved = (UInt16)SelRing.GetLastRemoved();
                        int PlotIDLastRemoved = propChannels.GetPlotID(SliceIDLastRemoved);
                        // The evicted slice's panel is found by comparing plot IDs, because the
                        // list position need not match the ID.
                        for (int i = 0; i < Plots.Count; i++)
                        {
                            if (Plots[i].ID == PlotIDLastRemoved)
                            {
                                Plots[i].plot1.Annotations["AnnotationSelect"].Visible = false;
                                break;
                            }
                        }
                        propChannels.SetSelectForMeasurement(SliceIDLastRemoved, false);
                        PropAnalyzer.SetAnalysisResponseBoth(SliceIDLastRemoved, enResponse.Undefined);
                    }
                }

                // Re-flags every slice still in the set so propChannels matches SelRing after the
                // add or removal above.
                for (int i = 0; i < SelRing.GetCount(); i++) {
                    propChannels.SetSelectForMeasurement((UInt16)SelRing.Get(i), true);
                }

                if (EvtElectrodeSelected != null)
                    EvtElectrodeSelected(this);
            }
        }

        protected void Plot_DoubleClick(object sender, DataPlotPanel.ClickEventArgs e) {
            // While selection is enabled a double click does nothing, so the view cannot zoom in
            // or out in the middle of a selection.
            if (SelectionEnabled)
                return;

            base.Plot_DoubleClick(sender, e);
            // After the base handler zooms in or out, the annotations are placed again for the new
            // layout.
            MoveAnnotations();
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            // Annotation rectangles depend on panel size, so they are placed again after every
            // resize.
            MoveAnnotations();
        }

        public override void SetXAxisScale(double Min, double Max)
        {
            if (Plots == null)
            {
                Trace.WriteLine("DataPlotRawSelect SetXAxisScale: Plot list is null");
                return;
            }

            if (!zoomed)
                foreach (DataPlotPanel Plot in Plots)
                {
                    Plot.plot1.XAxes[0].Min = Min;
                    // The axis takes a start and a width, so Min 10 and Max 50 give Min 10 and
                    // Span 40. A Max below Min gives a negative span.
                    Plot.plot1.XAxes[0].Span = Max - Min;
                }
            else
                foreach (DataPlotPanel Plot in Plots)
                {
                    if (Plot.ID == zoomedPlotID)
                    {
                        Plot.plot1.XAxes[0].Min = Min;
                        Plot.plot1.XAxes[0].Span = Max - Min;
                    }
                }

        }

        public override void SetYAxisScale(double Min, double Max)
        {
            if (Plots == null)
            {
                Trace.WriteLine("DataPlotRawSelect SetYAxisScale: Plot list is null");
                return;
            }

            // As with the X axis, zoomed mode rescales only the zoomed panel and leaves the hidden
            // panels unchanged.
            if (!zoomed)
                foreach (DataPlotPanel Plot in Plots)
                {
                    Plot.plot1.YAxes[0].Min = Min;
                    Plot.plot1.YAxes[0].Span = Max - Min;
                }
            else
                foreach (DataPlotPanel Plot in Plots)
                {
                    if (Plot.ID == zoomedPlotID)
                    {
                        Plot.plot1.YAxes[0].Min = Min;
                        Plot.plot1.YAxes[0].Span = Max - Min;
                    }
                }
        }

        protected override void tsbExportAscii_Click(object sender, EventArgs e)
        {
            if (saveFileDialog1.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // Exports only the zoomed panel. ChID counts every channel, so the saved indices
                // keep their positions: channel counts [5, 0, 3] give indices [0, 2].
                List<int> NonEmptyIDs = new List<int>();
                int ChID = 0;
                foreach (DataPlotPanel Plot in Plots)
                {
                    if (Plot.ID == zoomedPlotID)
                    {
                        foreach (PlotChannelBase Channel in Plot.plot1.Channels)
                        {
                            if (Channel.Count > 0)
                                NonEmptyIDs.Add(ChID);
                            ChID++;
                        }
                        Plot.SaveRawDataChannels(saveFileDialog1.FileName, NonEmptyIDs);
                        // Returns after the first panel that matches; if no panel has
                        // zoomedPlotID, nothing is written.
                        return;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Line annotation that stores a plot ID and a ROILineID beside its drawing; the class adds no
    /// other behaviour.
    /// </summary>
    public class RoiAnnotation : PlotAnnotationLine
    {
        private int _PlotID;
        private int _ROILineID;

        public int PlotID
        {
            get { return _PlotID; }
            set { _PlotID = value; }
        }
        public int ROILineID
        {
            get { return _ROILineID; }
            set { _ROILineID = value; }
        }
    }

    public class RelValueAnnotation : PlotAnnotationText
    {
        /// <summary>
        /// Plot ID of the associated plot
        /// </summary>
        public int PlotID { get; set; }
        /// <summary>
        /// Slice ID of the associated plot
        /// </summary>
        public int SliceID { get; set; }
    }
}
