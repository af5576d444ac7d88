/*
 * Plots per-sweep analysis parameter values against sweep time, one panel per slice, and lets the
 * user switch which parameter's traces are shown. Setup gives every panel one trace channel per
 * parameter, stimulus pathway and pulse (a second pulse only for parameters below
 * NUM_AN_SINGLE_PARAMETERS_NET); an IOPlotCh table maps that triple to a channel index, and
 * PlotChannelInfoMap stores each channel's sweep, double sweep and phase per data point.
 * PlotCompoundData and PlotCompoundRelData fetch absolute or relative values from the analyzer
 * results and append a colored marker point plus that point's sweep identity, so a later point
 * click can raise EvtDataPointClicked. Two annotations per panel show the selected parameter's
 * name and a relative-value baseline cursor whose mouse-up raises EvtMouseUpRelValue. The export
 * button writes the zoomed panel's channels that hold data to a tab-separated file.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Forms;
using Iocomp.Classes;
using Iocomp.Delegates;
using Iocomp.Instrumentation;
using Iocomp.Instrumentation.Plot;
using Iocomp.Types;

using LTPPropNetDll;
using LTPAnalyzerGlobal;


using PlotPanelCtrl;
namespace DataPlotCtrl
{
    public class DataPlotParam : DataPlot
    {
        /// <summary>
        /// Carries the identity of a clicked point, read from the parallel lists in
        /// PlotChannelInfoMap at the point's index.
        /// </summary>
        public class DataPointClickEventArgs : EventArgs
        {
            public int PlotID;
            public int Pathway;
            public int SweepID;
            public int DoubleSweepID;
            public CPropTaskNet.enTask Phase;
            /// <summary>
            /// The double sweep argument comes before the sweep argument, so callers must pass them
            /// in that order.
            /// </summary>
            public DataPointClickEventArgs(int plotID , int pw, int doubleSweep, int sweep, CPropTaskNet.enTask ph )
            {
                this.PlotID = plotID;
                this.Pathway = pw;
                this.DoubleSweepID = doubleSweep;
                this.SweepID = sweep;
                this.Phase = ph;
            }
        }
        public delegate void DataPointClickEventHandler(object Sender, DataPointClickEventArgs args);
        [CategoryAttribute("Action"),
       DescriptionAttribute("Invoked when a data point is clicked")]
        public event DataPointClickEventHandler EvtDataPointClicked ;
        /// <summary>
        /// Raises EvtDataPointClicked if any handler is attached; with none, the click is dropped.
        /// </summary>
        protected virtual void OnDataPointClicked(object sender, DataPointClickEventArgs args )
        {
            if (this.EvtDataPointClicked != null)
            {
                this.EvtDataPointClicked(sender, args);
            }
        }

        /// <summary>
        /// Filled by RelValueAnnotation_MouseUp: X is the cursor position as read from the
        /// annotation, and T is that position converted and truncated to an integer.
        /// </summary>
        public class MouseUpRelValueEventArgs : EventArgs
        {
            public int PlotID;
            public int SliceID;
            public double X;
            public int T;
            public MouseUpRelValueEventArgs()
            {
            }
        }

        public delegate void MouseUpRelValueEventHandler(object Sender, MouseUpRelValueEventArgs e );

        [CategoryAttribute("Action"),
       DescriptionAttribute("Invoked at mouse up of the rel. value line")]
        public event MouseUpRelValueEventHandler EvtMouseUpRelValue;


        #region Properties 

        /// <summary>
        /// Read by PlotParamValue when a point's marker is created, so a change affects only points
        /// added afterwards.
        /// </summary>
        public int MarkerSize
        {   
            get { return markerSize; }
            set { markerSize = value; }
        }
        #endregion
        /// <summary>
        /// The order matters: base.CreatePlots fills Plots, the selected parameter must be set
        /// before InitAnnotations writes its name, and the map must exist before AddParamChannel
        /// adds to it.
        /// </summary>
        public void CreatePlots()
        {
            axesVisible = true; 
            base.CreatePlots() ;
            m_SelectedParameter = (enParameter)0 ;
            PlotChannelInfoMap = new Dictionary<PlotChannelBase, PlotChannelInfo>() ;
            InitPlots();
        }

        /// <summary>
        /// Fill color for the next markers; SetCurrentMarkerColor sets it before each batch of
        /// points, and it stays black until then.
        /// </summary>
        private Color m_MarkerColor = Color.Black;
                private int markerSize = 3 ;


        /// <summary>
        /// Metadata per trace channel; the three lists are parallel to the channel's data points,
        /// so entry i describes point i.
        /// </summary>
        private class PlotChannelInfo
        {
            public int PlotID;
            public enParameter Param;
            public CPropStimulusNet.enStimulusPathway Pathway;
            public int PulseIndex;
            public List<int> SweepIDs;
            public List<int> DoubleSweepIDs;
            public List<CPropTaskNet.enTask> Phases;
            public override string ToString()
            {
                return string.Format("Param: {0}, PW: {1}, Pulse: {2}", Param, Pathway, PulseIndex);
            }
        }

        /// <summary>
        /// Shared by all panels: because each panel is built in the same order, one table of
        /// channel indices serves every panel.
        /// </summary>
        private IOPlotCh m_IO = new IOPlotCh() ;
        /// <summary>
        /// Initialize the Plot object..
        /// </summary>
        private void InitPlots()
        {
            // Annotations are created before the axes and channels, and MoveAnnotations at the end
            // places them once the panels are set up.
            InitAnnotations();

            // Only the Y axis is taken from the stored axis definitions here; false leaves X at
            // the values set below.
            SetPlotAxes(PropUserInterface.m_PlotAnalyzerData, false);
 
            // Both lookup tables are emptied so repeated setup does not leave stale entries
            // pointing at removed channels.
            m_IO.Clear();

            PlotChannelInfoMap.Clear();


            for (int p = 0; p < Plots.Count; p++)
            {
                Plots[p].plot1.Channels.Clear();   // Remove any old channels.
                Plots[p].tsbShowTrace.Visible = false;
                // The X axis starts at 0 and cannot be scrolled below 0, since sweep times are
                // plotted from the timestamp origin.
                Plots[p].plot1.XAxes[0].Min = 0 ;
                Plots[p].plot1.XAxes[0].Tracking.Enabled = false;

                Plots[p].plot1.YAxes[0].Tracking.Enabled = false;

              
                Plots[p].plot1.XAxes[0].ScaleRange.LimitMinLowerEnabled  = true; 
                Plots[p].plot1.XAxes[0].ScaleRange.LimitMinLowerValue = 0;


                // X values are shown as time text rather than plain numbers.
                Plots[p].plot1.XAxes[0].ScaleDisplay.TextFormatting.DateTimeFormat = "HH:mm";

                Plots[p].plot1.XAxes[0].ScaleDisplay.TextFormatting.Style = Iocomp.Types.TextFormatDoubleStyle.TimeHours;



                // Enum.GetValues returns the values in ascending order, so channel indices follow
                // parameter order, then pathway, then pulse.
                foreach (enParameter param in (enParameter[])Enum.GetValues(typeof(enParameter)))
                {
                    for (int i = 0; i < CLTPAnalyzerGlobal.MAX_NUM_STIM_PATHWAYS; i++)
                    {
                        // Only parameter 0 starts visible, matching m_SelectedParameter set to 0
                        // in CreatePlots.
                        bool bVisible = true;
                        if (param == (enParameter)0)
                        {
                            bVisible = true; 
                        }
                        else
                        {
                            bVisible = false;
                        }
                            AddParamChannel(p, param, (CPropStimulusNet.enStimulusPathway)i, 0, bVisible);

                        // Parameters below NUM_AN_SINGLE_PARAMETERS_NET also get a channel for the
                        // second pulse (pulse index 1).
                        if ((int)param < CenParameterGlobal.NUM_AN_SINGLE_PARAMETERS_NET)
                        {
                            AddParamChannel(p, param, (CPropStimulusNet.enStimulusPathway)i,1, bVisible);

                        }
                    }
                }

                // The base double-click handler is removed and replaced by this class's one, which
                // calls the base handler itself and then repositions the annotations, so the base
                // logic runs once.
                Plots[p].EvtPlotDoubleClicked -= new DataPlotPanel.ClickEventHandler(base.Plot_DoubleClick);
                Plots[p].EvtPlotDoubleClicked += new DataPlotPanel.ClickEventHandler(this.Plot_DoubleClick);
            }

            MoveAnnotations();
        }
 
        /// <summary>
        /// Add a new Trace Channel to the Plot.
        /// </summary>
     
        private void AddParamChannel( int PlotID, enParameter param, CPropStimulusNet.enStimulusPathway pthwy, int pulseIndex , bool visible )
        {
            // Creates one trace channel, records its metadata and index, and names it after the
            // parameter and pulse index.
            PlotChannelTrace channelTrace = new PlotChannelTrace();
            channelTrace.Visible = visible ;  

            channelTrace.Trace.Visible = true; 
            channelTrace.Markers.Visible = true ;
            channelTrace.DrawCustomDataPointAttributes = true;
            // This base color is replaced for Pathway1 and Pathway2 when PlotParamValue adds a
            // point.
            channelTrace.Color = PropUserInterface.PlotColorScheme.ElectrodeMarkerBaseline ;

            // Clicks on any point of this channel are resolved back to sweep identities through
            // PlotChannelInfoMap.
            channelTrace.DataPointClick +=new PlotChannelDataPointClickEventHandler(plotChannelTrace_DataPointClick);

            PlotChannelInfo PlotInfo = new PlotChannelInfo();
            PlotInfo.PlotID = PlotID;
            PlotInfo.Param = param;
            PlotInfo.Pathway = pthwy; 
            PlotInfo.PulseIndex = pulseIndex; 

            // The channel object itself is the key, so the click handler can look up its metadata
            // from e.Channel.
            PlotChannelInfoMap.Add(channelTrace, PlotInfo);
            PlotChannelInfoMap[channelTrace].SweepIDs = new List<int>(); 
            PlotChannelInfoMap[channelTrace].DoubleSweepIDs = new List<int>();
            PlotChannelInfoMap[channelTrace].Phases = new List<CPropTaskNet.enTask>(); 

            // Channels.Add returns the new channel's index in this panel, which m_IO records for
            // later lookups by parameter, pathway and pulse.
            int ch = Plots[PlotID].plot1.Channels.Add(channelTrace);

            m_IO.Set( param, pthwy, pulseIndex, ch);

            channelTrace.Name = string.Format("{0} ({1})", CLTPAnalyzerGlobal.GetParamName(param), pulseIndex);
        }

        private void plotChannelTrace_DataPointClick(object sender, PlotChannelDataPointClickEventArgs e)
        {
            // An index of -1 means no point was hit and nothing is raised.
            int idx = e.Index;
            if (idx != -1)
            {
                double x = e.Channel.GetX(idx);

                // The index works in these lists only because PlotParamValue appends one entry per
                // list for every AddXY call.
                int sweep = PlotChannelInfoMap[e.Channel].SweepIDs[ idx];
                int doubleSweep = PlotChannelInfoMap[e.Channel].DoubleSweepIDs[idx];
                CPropTaskNet.enTask task = PlotChannelInfoMap[e.Channel].Phases[idx];
                int pw = (int)PlotChannelInfoMap[e.Channel].Pathway;
                int plotID = PlotChannelInfoMap[e.Channel].PlotID;
                System.Diagnostics.Trace.WriteLine(string.Format("Data Point index: {0}, x: {1}, Sweep: {2}", idx, x, sweep ));
                OnDataPointClicked (this , new DataPointClickEventArgs( plotID , pw,  doubleSweep, sweep , task)) ;
            }
        }

        private const string ParameterNameAnnotation = "ParameterNameAnnotation";
        private enParameter m_SelectedParameter;
        private const string ParameterTableGrid = "ParameterTableGrid";
        /// <summary>
        /// Annotation index of the baseline cursor for each panel, stored in the same order as
        /// Plots so index i belongs to Plots[i].
        /// </summary>
        private List<int> RelValueBaselineAnnIDs;
        /// <summary>
        /// Filled by AddParamChannel and appended to by PlotParamValue; it is recreated in
        /// CreatePlots.
        /// </summary>
        private Dictionary<PlotChannelBase, PlotChannelInfo> PlotChannelInfoMap;

        private void InitAnnotations()
        {
            RelValueBaselineAnnIDs = new List<int>() ; 
            for ( int i = 0 ; i < Plots.Count ; i ++ )
            {
                // The layout is recalculated first so the data view pixel bounds read below
                // reflect the current panel size.
                Plots[i].plot1.ReCalcLayout();
                PlotAnnotationText paramName = new PlotAnnotationText();
                // The name shown is that of the currently selected parameter.
                paramName.Text = CLTPAnalyzerGlobal.GetParamName(m_SelectedParameter);
                paramName.ForeColor = Color.Black;
                paramName.FixedSize = true;
                paramName.Font = new Font("Microsoft Sans Serif", 10F);
                // X is a percentage of the width (0.5 centers it) and Y is in pixels.
                paramName.UnitTypeX = PlotUnitType.Percent;
                paramName.UnitTypeY = PlotUnitType.Pixel;
                paramName.X = 0.5;
                // The parameter name is placed 5 pixels below the top of the channel-name
                // annotation's data view, in pixels.
                paramName.Y =
                      (double)Plots[i].plot1.Annotations.Text["AnnotationChannelName"].GetDataViewYPixelsMin() + 5;
                paramName.Name = ParameterNameAnnotation;
                Plots[i].plot1.Annotations.Add(paramName);

                // Baseline cursor for relative values, tagged with the panel index and slice so
                // its mouse-up event can say which panel it belongs to.
                RelValueAnnotation relValue = new RelValueAnnotation();
                relValue.PlotID = i;
                relValue.SliceID = Plots[i].SliceID ;
                relValue.Enabled = true;
                relValue.X = 0.2;
                relValue.Y = 0.95;
                relValue.Width = 10 ;
                relValue.Height =  10 ; 
                relValue.ForeColor = System.Drawing.Color.Black;
                relValue.ClippingStyle = PlotClippingStyle.PlotArea;
                // UnitTypeAll sets pixel units for Width and Height; the later UnitTypeX and
                // UnitTypeY calls switch only the position back to percent, so this order must be
                // kept.
                relValue.UnitTypeAll = PlotUnitType.Pixel;
                relValue.Text = "xxxxxxxxxx";
                relValue.XAxisName = Plots[i].plot1.XAxes[0].Name;
                relValue.YAxisName = Plots[i].plot1.YAxes[0].Name;
                relValue.UnitTypeX = PlotUnitType.Percent;
                relValue.UnitTypeY = PlotUnitType.Percent;
                relValue.FixedSize = true;
                relValue.Name = "RelBaseline";
                // The annotation cannot be dragged by the user; its mouse-up event is still
                // handled.
                relValue.UserCanMove = false;
                relValue.Visible = true  ;
                relValue.MouseUp += new MouseEventHandler(RelValueAnnotation_MouseUp);
                // The index returned by Annotations.Add is what SetRelValueCursorsVisible and
                // SetRelValueBaselinePhaseName later use.
                int AnnID = Plots[i].plot1.Annotations.Add(relValue);
                RelValueBaselineAnnIDs.Add(AnnID); 
            }
    
        }

        private void RelValueAnnotation_MouseUp(object sender, MouseEventArgs e )
        {

            // The sender is always a RelValueAnnotation because this handler is attached only in
            // InitAnnotations.
            int plotID = ((RelValueAnnotation)sender).PlotID;
            double dX = ((RelValueAnnotation)sender).X;

            // X is multiplied back by PARAM_TIME_AXIS_RESOLUTION (the reverse of the division in
            // PlotParamValue), divided by MUSEC_TO_SEC_D and truncated toward zero by the int
            // cast; for example, with a product of 125.9 units per MUSEC_TO_SEC_D, T becomes 125.
            int seconds = (int)(dX * CLTPAnalyzerGlobal.PARAM_TIME_AXIS_RESOLUTION / CLTPAnalyzerGlobal.MUSEC_TO_SEC_D ); 

            MouseUpRelValueEventArgs args = new MouseUpRelValueEventArgs() ; 
            args.PlotID = plotID; 
            args.SliceID = ((RelValueAnnotation)sender).SliceID;
            args.T = seconds ;
            args.X = dX; 

            // Without a subscriber the mouse-up is ignored.
            if (EvtMouseUpRelValue != null)
            {
                EvtMouseUpRelValue(this, args);
            }

        }



        /// <summary>
        /// Clear the sweep, double sweep and phase lists of all plot channels.
        /// </summary>
        public void ResetPlotChannelInfoMap()
        {
            // Only the sweep identity lists are cleared; the channels' plotted points are left as
            // they are, so click lookups stay aligned only if the points are cleared at the same
            // time.
            foreach (PlotChannelInfo p in PlotChannelInfoMap.Values)
            {
                p.SweepIDs.Clear();
                p.DoubleSweepIDs.Clear();
                p.Phases.Clear();
            }
        }

        public void SetRelValueCursorsVisible(bool visible)
        {

            if (Plots != null)
            {
                for (int i = 0; i < Plots.Count; i++)
                {
                    // Relies on RelValueBaselineAnnIDs having one entry for each panel, in the
                    // same order.
                    int id = RelValueBaselineAnnIDs[i] ; 
                    Plots[i].plot1.Annotations[id].Visible = visible;
                }

            }
        }

        public void SetRelValueBaselinePhaseName( UInt16 SliceID, string BaselineName)
        {
            if (Plots != null)
            {
                for (int i = 0; i < Plots.Count; i++)
                {
                    // Every panel whose slice matches gets the new baseline text, so more than one
                    // panel can change.
                    if (Plots[i].SliceID == SliceID)
                    {
                        int id = RelValueBaselineAnnIDs[i];
                        ((PlotAnnotationText)Plots[i].plot1.Annotations[id]).Text = "Baseline Phase: " + BaselineName;
                    }
                }

            }

        }

        /// <summary>
        /// Applies the same X range to all panels; span is the width of the range, not its end.
        /// </summary>
        public void SetXAxesScaleRange(double min, double span)
        {
            foreach (DataPlotPanel panel in Plots)
            {
                panel.plot1.XAxes[0].Min = min;
                panel.plot1.XAxes[0].Span = span;
            }
        }

        /// <summary>
        /// Axis limits come from the entry for def.m_SelectedParameter, not from this class's own
        /// selected parameter.
        /// </summary>
        private void SetPlotAxes(CPropUserInterface.CPlotParamDefs def, bool SetXAxis)
        {
            foreach (DataPlotPanel panel in Plots)
            {
                if (SetXAxis)
                {
                    panel.plot1.XAxes[0].Min = def.m_PlotAxesDefs[(int)def.m_SelectedParameter].m_dXMin;
                    panel.plot1.XAxes[0].Span = def.m_PlotAxesDefs[(int)def.m_SelectedParameter].m_dXSpan;
                }
                panel.plot1.YAxes[0].Min = def.m_PlotAxesDefs[(int)def.m_SelectedParameter].m_dYMin;
                panel.plot1.YAxes[0].Span = def.m_PlotAxesDefs[(int)def.m_SelectedParameter].m_dYSpan;
            }
        }

        /// <summary>
        /// In the zoomed view, only the zoomed panel's annotations are moved and the other panels
        /// are hidden; otherwise all panels are adjusted when a layout is present.
        /// </summary>
        private void MoveAnnotations()
        {
            if (zoomed)
            {
                foreach (DataPlotPanel panel in Plots)
                {
                    if (panel.ID == zoomedPlotID)
                    {
                        panel.plot1.Annotations.Text[ParameterNameAnnotation].Y =
                            panel.plot1.Annotations.Text[ParameterNameAnnotation].GetDataViewYPixelsMin() + 5;
                        panel.plot1.Annotations.Text["AnnotationChannelName"].X =
                            panel.plot1.Annotations.Text["AnnotationChannelName"].GetDataViewXPixelsMax() - 10;
                        panel.plot1.Annotations.Text["AnnotationChannelName"].Y =
                            panel.plot1.Annotations.Text["AnnotationChannelName"].GetDataViewYPixelsMin() + 5;
                    }
                    else
                    {
                        panel.Visible = false;
                    }
                }
            }
            else if (meaLayout != null)
            {
                // Parameter name goes 5 pixels below the data view top; the channel name sits 10
                // pixels left of its right edge and 5 pixels below its top.
                foreach (DataPlotPanel panel in Plots)
                {
                    panel.plot1.Annotations.Text[ParameterNameAnnotation].Y =
                        panel.plot1.Annotations.Text[ParameterNameAnnotation].GetDataViewYPixelsMin() + 5;
                    panel.plot1.Annotations.Text["AnnotationChannelName"].X =
                        panel.plot1.Annotations.Text["AnnotationChannelName"].GetDataViewXPixelsMax() - 10;
                    panel.plot1.Annotations.Text["AnnotationChannelName"].Y =
                        panel.plot1.Annotations.Text["AnnotationChannelName"].GetDataViewYPixelsMin() + 5;
                }
            }
        }

    

        /// <summary>
        /// Runs the base double-click handling first so the zoom state is updated before the
        /// annotations are placed.
        /// </summary>
        protected void Plot_DoubleClick(object sender, DataPlotPanel.ClickEventArgs e)
        {
            base.Plot_DoubleClick(sender, e);
            MoveAnnotations();
        }



        /// <summary>
        /// Plots relative values for a slice's sweep; unlike PlotCompoundData it does not wrap the
        /// work in BeginUpdate and EndUpdate.
        /// </summary>
        public void PlotCompoundRelData(CPropTaskNet.enTask Task,
                        UInt16 SliceID,
                        int DoubleSweepIndex,
                        int SweepID, 
                        CPropStimulusNet.enStimulusPathway pw,
                        CPropStimulusNet.enStimulusParadigm StimulusParadigm,
                        CAnalyzerResults AnalyzerResults,
                        CRelativeValues RelValues
                        )
        {
            // The slice ID is mapped to a panel index that is then used directly to index Plots.
            int plotID = PropChannels.GetPlotID(SliceID );

            SetCurrentMarkerColor( Task , pw) ; 
            PlotElectrodeRelResults(Task, SliceID, DoubleSweepIndex , SweepID,  pw, StimulusParadigm , plotID , AnalyzerResults, RelValues);

        }


        /// <summary>
        /// Plots absolute parameter values for one sweep on the slice's panel.
        /// </summary>
        public void PlotCompoundData(CPropTaskNet.enTask Task,
                                     UInt16 SliceID,
                                     int DoubleSweepIndex,
                                     int SweepID,
                                     CPropStimulusNet.enStimulusPathway pw,
                                     CPropStimulusNet.enStimulusParadigm StimulusParadigm,
                                     CAnalyzerResults AnalyzerResults
            )
        {
            int plotID = PropChannels.GetPlotID(SliceID);
            // Drawing is suspended until all of this sweep's points are added, so the panel
            // redraws once.
            Plots[plotID].plot1.BeginUpdate();
            SetCurrentMarkerColor(Task, pw) ; 
            PlotElectrodeResults(Task, SliceID, DoubleSweepIndex , SweepID , pw, StimulusParadigm, plotID, AnalyzerResults );

            Plots[plotID].plot1.EndUpdate();
        }

        /// <summary>
        /// Chooses the marker color from the task phase; Pathway1 uses the scheme color and any
        /// other pathway uses the same color shifted darker by 50. Tasks not listed keep the
        /// previous color.
        /// </summary>
        private void SetCurrentMarkerColor(CPropTaskNet.enTask Task,   CPropStimulusNet.enStimulusPathway pw )
        {
            switch (Task)
            {
                case CPropTaskNet.enTask.BASELINE:
                    if (pw == CPropStimulusNet.enStimulusPathway.Pathway1)
                    {
                        m_MarkerColor = PropUserInterface.PlotColorScheme.ElectrodeMarkerBaseline;
                    }
                    else
                    {
                        m_MarkerColor = HSBColor.ShiftBrighness(PropUserInterface.PlotColorScheme.ElectrodeMarkerBaseline, -50 ) ;
                    }
                    break;

                case CPropTaskNet.enTask.LTP1:
                case CPropTaskNet.enTask.LTP2:
                case CPropTaskNet.enTask.LTP3:
                    if (pw == CPropStimulusNet.enStimulusPathway.Pathway1)
                    {
                        m_MarkerColor = PropUserInterface.PlotColorScheme.ElectrodeMarkerLTPPhase;
                    }
                    else
                    {
                        m_MarkerColor = HSBColor.ShiftBrighness(PropUserInterface.PlotColorScheme.ElectrodeMarkerLTPPhase, -50);
                    }
                    break;
                case CPropTaskNet.enTask.DRUGPHASE:
                    if (pw == CPropStimulusNet.enStimulusPathway.Pathway1)
                    {
                        m_MarkerColor = PropUserInterface.PlotColorScheme.ElectrodeMarkerDrugPhase;
                    }
                    else
                    {
                        m_MarkerColor = HSBColor.ShiftBrighness(PropUserInterface.PlotColorScheme.ElectrodeMarkerDrugPhase, -50);
                    }
                    break; 

                case CPropTaskNet.enTask.WASHOUT:
                    if (pw == CPropStimulusNet.enStimulusPathway.Pathway1)
                    {
                        m_MarkerColor = PropUserInterface.PlotColorScheme.ElectrodeMarkerWashout;
                    }
                    else
                    {
                        m_MarkerColor = HSBColor.ShiftBrighness(PropUserInterface.PlotColorScheme.ElectrodeMarkerWashout, -50);
                    }
                    break; 
            }

        }

   
    

        /// <summary>
        /// Plots every applicable parameter of one sweep, once for pulse 0 and, in the paired-pulse
        /// paradigm, again for pulse 1.
        /// </summary>
        private void PlotElectrodeResults(CPropTaskNet.enTask  CurrentTask,
                               UInt16 SliceID,
                               int DoubleSweepIndex,
                               int SweepID, 
                               CPropStimulusNet.enStimulusPathway StimulusPathway, 
                               CPropStimulusNet.enStimulusParadigm StimulusParadigm,
                               int PlotID ,
                               CAnalyzerResults AnalyzerResults 
            )
        {
             CAnalyzerResults.CSlice Slice = AnalyzerResults.GetSlice(SliceID);
             SweepAnalyzerNetDll.CSweepNet S = null;
            // The sweep is looked up only for experiment recording tasks; for those, a missing
            // sweep ends the method without plotting.
            if (CPropTaskNet.IsExperimentRecordingTask(CurrentTask))
            {
                S = Slice.GetElectrode().GetSweepExperiment(CurrentTask, SweepID);
                if (S != null)
                {
                    S.GetTimeStamp();
                }
                else
                {
                    return;
                }
            }
           
            foreach (enParameter param in (enParameter[])Enum.GetValues(typeof(enParameter)))
            {
                // Since parameters come in ascending order, the first parameter at or above
                // NUM_AN_SINGLE_PARAMETERS_NET ends the loop for single-pulse sweeps, skipping all
                // later ones.
                if (StimulusParadigm == CPropStimulusNet.enStimulusParadigm.spSinglePulse &&
                    (int)param >= CenParameterGlobal.NUM_AN_SINGLE_PARAMETERS_NET )
                {
                    break ; 
                }
                PlotParam(   SliceID , CurrentTask, param, StimulusPathway,
                                PlotID, DoubleSweepIndex, SweepID, S, AnalyzerResults, 0 );
                if (StimulusParadigm == CPropStimulusNet.enStimulusParadigm.spPairedPulse)
                {
                    PlotParam(SliceID, CurrentTask, param, StimulusPathway,
                                    PlotID, DoubleSweepIndex, SweepID, S, AnalyzerResults, 1);
                }
            }
        }


        /// <summary>
        /// Same walk as PlotElectrodeResults but with relative values; parameters are plotted only
        /// for recording tasks with a found sweep.
        /// </summary>
        private void PlotElectrodeRelResults(CPropTaskNet.enTask CurrentTask,
                               UInt16 SliceID,
                               int DoubleSweepIndex,
                               int SweepID, 
                               CPropStimulusNet.enStimulusPathway StimulusPathway, 
                               CPropStimulusNet.enStimulusParadigm StimulusParadigm,
                                int PlotID , 
                               CAnalyzerResults AnalyzerResults, 
                               CRelativeValues RelValues 
                )
        {
            CAnalyzerResults.CSlice Slice = AnalyzerResults.GetSlice(SliceID);
            SweepAnalyzerNetDll.CSweepNet S = null;


            if (CPropTaskNet.IsExperimentRecordingTask(CurrentTask))
            {
                S = Slice.GetElectrode().GetSweepExperiment(CurrentTask, SweepID);
                if (S != null)
                {
                    foreach (enParameter param in (enParameter[])Enum.GetValues(typeof(enParameter)))
                    {
                        if (StimulusParadigm == CPropStimulusNet.enStimulusParadigm.spSinglePulse &&
                            (int)param >= CenParameterGlobal.NUM_AN_SINGLE_PARAMETERS_NET)
                        {
                            break;
                        }
                        PlotRelParam(SliceID, CurrentTask, param, StimulusPathway,
                                        PlotID, DoubleSweepIndex, SweepID, S, AnalyzerResults, RelValues, 0);
                        if (StimulusParadigm == CPropStimulusNet.enStimulusParadigm.spPairedPulse)
                        {
                            PlotRelParam(SliceID, CurrentTask, param, StimulusPathway,
                                            PlotID, DoubleSweepIndex, SweepID, S, AnalyzerResults, RelValues, 1);
                        }
                    }
                }
                else
                {
                    return;
                }
            }

        }

        private void PlotRelParam(UInt16 SliceID, CPropTaskNet.enTask CurrentTask,
                                     enParameter param, CPropStimulusNet.enStimulusPathway StimulusPathway,
                                     int PlotID, int DoubleSweepIndex, int SweepID, SweepAnalyzerNetDll.CSweepNet S,
                                     CAnalyzerResults AnalyzerResults, CRelativeValues RelValues,
                                     int PulseIndex)
        {


            // Points are added only when the relative value is found and not NaN; these values are
            // plotted without any scaling.
            if (AnalyzerResults.GetResultRelParamValue(SliceID, SweepID, CurrentTask, StimulusPathway, PulseIndex, param, RelValues, out double dValue))
            {
                if (!double.IsNaN(dValue))
                {
                    dValue = PlotParamValue(CurrentTask, param, StimulusPathway,
                                PulseIndex, PlotID, DoubleSweepIndex, SweepID, S, dValue);
                }
            }


        }


        /// <summary>
        /// Fetches one absolute parameter value for the sweep and pulse and plots it if it is found
        /// and not NaN.
        /// </summary>
        private void PlotParam(UInt16 SliceID,  CPropTaskNet.enTask CurrentTask,
                                        enParameter param, CPropStimulusNet.enStimulusPathway StimulusPathway,
                                        int PlotID, int DoubleSweepIndex, int SweepID, SweepAnalyzerNetDll.CSweepNet S, 
                                        CAnalyzerResults AnalyzerResults, int PulseIndex )
        {

            if( AnalyzerResults.GetResultParamValue( S, PulseIndex, param, out double dValue) )
            {
                if (!double.IsNaN(dValue))
                {
                    if (param == enParameter.fEPSPSlope3070_p ||
                        param == enParameter.fEPSPSlope1090_p ||
                        param == enParameter.PopSpLatency_p ||
                        param == enParameter.fEPSPLatency_p )
                    {
                        // The two slopes (µV/ms) and the two latencies (µs) are divided by 1000 before
                        // plotting, giving V/s and ms. For example, a value of 250 is plotted as 0.25.
                        // No other parameter is scaled, and relative values, being ratios, are not
                        // scaled either.
                        dValue = dValue / 1000.0;
                    }

                    dValue = PlotParamValue(CurrentTask, param, StimulusPathway,
                                PulseIndex, PlotID, DoubleSweepIndex, SweepID, S, dValue);
                }
                }


        }

        /// <summary>
        /// Adds one point at the sweep's time, records its sweep identity and gives it its own
        /// marker; the value is returned unchanged.
        /// </summary>
        private double PlotParamValue(CPropTaskNet.enTask CurrentTask,
            enParameter param, CPropStimulusNet.enStimulusPathway StimulusPathway,
             int PulseIndex, int PlotID, int DoubleSweepIndex, int SweepID,SweepAnalyzerNetDll.CSweepNet S, double dValue
            )
        {
           // The timestamp is divided by PARAM_TIME_AXIS_RESOLUTION to get the X value, which
           // RelValueAnnotation_MouseUp reverses.
           double dX = (((double)S.GetTimeStamp())/ CLTPAnalyzerGlobal.PARAM_TIME_AXIS_RESOLUTION);

            int ch = m_IO.GetIOCh(param, StimulusPathway, PulseIndex) ; 
            // AddXY returns the new point's index, used below for its marker and matching the
            // position of the entries appended next.
            int idx  = Plots[PlotID].plot1.Channels[ch].AddXY ( dX , dValue); 
            PlotChannelInfoMap[Plots[PlotID].plot1.Channels[ch]].SweepIDs.Add(SweepID);
            PlotChannelInfoMap[Plots[PlotID].plot1.Channels[ch]].DoubleSweepIDs.Add(DoubleSweepIndex );
            PlotChannelInfoMap[Plots[PlotID].plot1.Channels[ch]].Phases.Add(CurrentTask);
            Plots[PlotID].plot1.Channels.Trace[ch].DrawCustomDataPointAttributes = true ;
            // Every point gets its own marker so points from different phases and pathways can
            // keep different colors on one trace.
            Iocomp.Classes.PlotMarker marker = new Iocomp.Classes.PlotMarker() ;
            marker.Fill.Pen.Visible = true; 
            marker.Fill.Pen.Style = Iocomp.Types.PlotPenStyle.Solid;
            marker.Fill.Pen.Color = m_MarkerColor;

            marker.Fill.Brush.Visible = true; 
            marker.Fill.Brush.Style = Iocomp.Types.PlotBrushStyle.Solid;
            marker.Fill.Brush.SolidColor = m_MarkerColor;

            Plots[PlotID].plot1.Channels.Trace[ch][idx].Marker = marker ; 
            Plots[PlotID].plot1.Channels.Trace[ch][idx].Marker.Size = MarkerSize;
            // The trace line color follows the pathway; for other pathways the color set in
            // AddParamChannel stays.
            if (StimulusPathway == CPropStimulusNet.enStimulusPathway.Pathway1)
            {
            Plots[PlotID].plot1.Channels[ch].Color = PropUserInterface.PlotColorScheme.ElectrodeRawPathway1;
            }else if ( StimulusPathway == CPropStimulusNet.enStimulusPathway.Pathway2 )
            {
                Plots[PlotID].plot1.Channels[ch].Color = PropUserInterface.PlotColorScheme.ElectrodeRawPathway2;
            }

            return dValue; 

        }

        /// <summary>
        /// Shows the chosen parameter's pulse channels on the slice's panel and hides all others
        /// there, then refits the X range of every panel.
        /// </summary>
        public void SwitchToSelectedParameter(UInt16 SliceID ,  enParameter param )
        {
            // The selection is stored for all panels, though only the slice's panel has its
            // annotation text and channel visibility changed.
            m_SelectedParameter = param;
            enParameter[] SweepParams = (enParameter[])Enum.GetValues(typeof(enParameter));
            int ID = PropChannels.GetPlotID(SliceID);
            ((PlotAnnotationText)Plots[ID].plot1.Annotations[ParameterNameAnnotation]).Text =
                                                CLTPAnalyzerGlobal.GetParamName(m_SelectedParameter);

            // Mirrors the channel layout built in InitPlots: pulse 0 for every parameter, pulse 1
            // only below NUM_AN_SINGLE_PARAMETERS_NET.
            foreach (enParameter pm in SweepParams )
            {
                for (int pw = 0; pw < CLTPAnalyzerGlobal.MAX_NUM_STIM_PATHWAYS; pw++)
                {
                    int ch = m_IO.GetIOCh(pm, (CPropStimulusNet.enStimulusPathway)pw, 0);
                    if (pm == m_SelectedParameter)
                    {
                        Plots[ID].plot1.Channels[ch].Visible = true;
                        System.Diagnostics.Trace.WriteLine(string.Format("SwitchToSelectedParameter: param: {0}, channel: {1}, pathway: {2}", pm, ch, pw));
                    }
                    else
                    {
                        Plots[ID].plot1.Channels[ch].Visible = false;
                    }
                    if ((int)pm < CenParameterGlobal.NUM_AN_SINGLE_PARAMETERS_NET)
                    {
                        ch = m_IO.GetIOCh(pm, (CPropStimulusNet.enStimulusPathway)pw, 1);
                        if (pm == m_SelectedParameter)
                        {
                            Plots[ID].plot1.Channels[ch].Visible = true;
                        }
                        else
                        {
                            Plots[ID].plot1.Channels[ch].Visible = false;
                        }
                    }
                }
                    
            }

            // Done after visibility changes so the fit uses only the newly visible channels.
            ZoomToFitX();

        }

        /// <summary>
        /// Sets every panel's X range from 0 to the largest XMax of its visible channels.
        /// </summary>
        public void ZoomToFitX()
        {
            foreach (DataPlotPanel  panel in Plots )
            {
                    // Starting at 0 means a panel with no visible channel, or only non-positive X
                    // values, gets a span of 0.
                    double xmax = 0;
                    foreach (Iocomp.Classes.PlotChannelBase channel in panel.plot1.Channels)
                    {
                        if (channel.Visible && channel.XMax > xmax)
                        {
                            xmax = channel.XMax;
                        }
                    }
                    panel.plot1.XAxes[0].Min = 0;
                    panel.plot1.XAxes[0].Span = xmax;
            }
        }

        /// <summary>
        /// Fits each panel's Y range to the visible channels; for example, ranges of -1 to 3 and 0
        /// to 5 give Min -1 and Span 6.
        /// </summary>
        public void ZoomToFitY()
        {
            foreach (DataPlotPanel panel in Plots)
            {
                    double ymax = double.MinValue;
                    double ymin = double.MaxValue;
                    foreach (Iocomp.Classes.PlotChannelBase channel in panel.plot1.Channels)
                    {
                        if (channel.Visible)
                        {
                            if (channel.YMax > ymax)
                            {
                                ymax = channel.YMax;
                            }
                            if (channel.YMin < ymin)
                            {
                                ymin = channel.YMin;
                            }
                        }
                    }

                    // The sentinels are still in place when no channel is visible, and the axis is
                    // then left as it was.
                    if ((ymax != double.MinValue) && (ymin != double.MaxValue))
                    {
                        panel.plot1.YAxes[0].Min = ymin;
                        panel.plot1.YAxes[0].Span = ymax - ymin;
                    }
            }
        }

        /// <summary>
        /// Only the zoomed panel's legend is changed.
        /// </summary>
        public void ShowLegend(bool show )
        {
            foreach (DataPlotPanel panel in Plots)
            {
                if (panel.ID == zoomedPlotID)
                {
                    panel.plot1.Legends[0].Visible = show; 
                }
            }
        }





        #region IO

        /// <summary>
        /// List of (parameter, pathway, pulse, channel index) entries filled in the order channels
        /// are added.
        /// </summary>
        private class IOPlotCh
        {
            private class CChMap
            {
                public enParameter Parameter; 
                public CPropStimulusNet.enStimulusPathway Pathway; 
                public int IOChannelID;
                public int PulseIndex; 
            }

            private List<CChMap> m_Map = new List<CChMap>();
            ~IOPlotCh()
            {
                this.Clear();
            }
            public void Clear()
            { m_Map.Clear(); }
            /// <summary>
            /// Appends without checking for an existing entry, so repeated setup for several panels
            /// adds duplicates.
            /// </summary>
            public void Set(enParameter par, CPropStimulusNet.enStimulusPathway pthwy, int pulseIndex, int IOCh)
            {

                CChMap outMap = new CChMap();

                outMap.Parameter = par;
                outMap.Pathway = pthwy; 
                outMap.IOChannelID = IOCh;
                outMap.PulseIndex = pulseIndex;
              m_Map.Add(outMap); 
            }
            /// <summary>
            /// Linear search returning the first matching entry, which is the one recorded for the
            /// first panel.
            /// </summary>
            public int GetIOCh(enParameter par, CPropStimulusNet.enStimulusPathway pthwy , int pulseIndex)
            {
                for (int i = 0; i < m_Map.Count; i ++ )
                {
                    if ((m_Map[i].Parameter == par) &&
                         (m_Map[i].Pathway == pthwy) &&
                         (m_Map[i].PulseIndex == pulseIndex) )
                        {
                            return m_Map[i].IOChannelID;
                        }
                }
                // With no matching entry, channel 0 is returned rather than an error.
                return 0 ; 
            }


        }

     
        #endregion


        /// <summary>
        /// The export button writes all channels with data, not only the visible ones.
        /// </summary>
        protected override void tsbExportAscii_Click(object sender, EventArgs e)
        {
            ExportAllChannels(); 
        }

        /// <summary>
        /// Writes the selected parameter's pulse channels of the zoomed panel, with a header line
        /// holding the parameter name and a line of column names.
        /// </summary>
        private void ExportVisibleChannels()
        {
            if (saveFileDialog1.ShowDialog() == DialogResult.OK)
            {
                List<int> channels = new List<int>();
                List<string> descriptions = new List<string>();

                // Each channel adds a Time column and a value column; with two pathways and two
                // pulses the line reads "# Time\tpw1_1\tTime\tpw1_2\tTime\tpw2_1\tTime\tpw2_2\t".
                string columns = "# ";
                foreach (DataPlotPanel panel in Plots)
                {
                    if (panel.ID == zoomedPlotID)
                    {
                        for (int pw = 0; pw < CLTPAnalyzerGlobal.MAX_NUM_STIM_PATHWAYS; pw++)
                        {
                            int ch = m_IO.GetIOCh(m_SelectedParameter, (CPropStimulusNet.enStimulusPathway)pw, 0);
                            channels.Add(ch);
                            columns += string.Format("Time\tpw{0}_{1}\t", pw + 1, 1);
                            if ((int)m_SelectedParameter < CenParameterGlobal.NUM_AN_SINGLE_PARAMETERS_NET)
                            {
                                ch = m_IO.GetIOCh(m_SelectedParameter, (CPropStimulusNet.enStimulusPathway)pw, 1);
                                channels.Add(ch);
                                columns += string.Format("Time\tpw{0}_{1}\t", pw + 1, 2);
                            }
                        }
                            descriptions.Add("# " + CLTPAnalyzerGlobal.GetParamName(m_SelectedParameter));
                        descriptions.Add(columns); 
                        // The loop stops after the zoomed panel, so at most one file is written;
                        // if no panel matches, nothing is written.
                        panel.ExportChannelData(saveFileDialog1.FileName, channels, descriptions);
                       
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Writes every parameter channel of the zoomed panel that holds data, with a line of
        /// parameter names above the column names.
        /// </summary>
        private void ExportAllChannels()
        {
            if (saveFileDialog1.ShowDialog() == DialogResult.OK)
            {
                List<int> channels = new List<int>();
                List<string> descriptions = new List<string>();

                string columns = "# ";
                string names = "# ";
                foreach (DataPlotPanel panel in Plots)
                {
                    if (panel.ID == zoomedPlotID)
                    {
                        foreach (enParameter param in (enParameter[]) Enum.GetValues(typeof(enParameter)))
                        {
                            for (int pw = 0; pw < CLTPAnalyzerGlobal.MAX_NUM_STIM_PATHWAYS; pw++)
                            {
                                int ch = m_IO.GetIOCh(param, (CPropStimulusNet.enStimulusPathway)pw, 0);
                                // A pathway is exported only when its pulse-0 channel has points;
                                // its pulse-1 channel is then added without a count check.
                                if (panel.plot1.Channels[ch].Count > 0)
                                {
                                    channels.Add(ch);
                                    columns += string.Format("Time\tpw{0}_{1}\t", pw + 1, 1);
                                    // Each name is followed by two tabs so it sits over both its
                                    // Time and value columns.
                                    names += CLTPAnalyzerGlobal.GetParamName(param) + "\t\t";
                                    if ((int)param < CenParameterGlobal.NUM_AN_SINGLE_PARAMETERS_NET)
                                    {
                                        ch = m_IO.GetIOCh(param, (CPropStimulusNet.enStimulusPathway)pw, 1);
                                        channels.Add(ch);
                                        columns += string.Format("Time\tpw{0}_{1}\t",  pw + 1, 2);
                                        names += CLTPAnalyzerGlobal.GetParamName(param) + "\t\t";
                                    }
                                }
                            }
                        }
                        // Trailing tabs from the last channel are trimmed from both header lines.
                        char[] trimChars = { '\t' };
                        descriptions.Add(names.TrimEnd(trimChars));
                        descriptions.Add(columns.TrimEnd(trimChars));
                        panel.ExportChannelData(saveFileDialog1.FileName, channels, descriptions);

                        // Only the zoomed panel is exported; the search stops once it is found.
                        break;
                    }
                }
            }
        }

    }
}
