/*
 * Extends the raw-data plot with pairs of draggable vertical lines that mark regions of interest,
 * markers for detected peaks, and a coloured selection box per panel. CreatePlots(Color[]) builds
 * everything in a fixed order: traces, ROI lines, the paradigm's visible ROIs, marker channels,
 * then selection colours. m_ROIs ties each panel and ROI number to its two line annotations, and
 * the lookup helpers search it. Releasing a line writes both line times to the analyzer and raises
 * MouseUpROI, while PlotDetectedPeaks redraws markers from analyzer results.
 */
using System;
using System.Collections.Generic;
using LTPPropNetDll;
using PlotPanelCtrl;
using Iocomp.Classes;
using Iocomp;
using Iocomp.Types;
using System.Drawing;
using SweepAnalyzerNetDll;
using LTPAnalyzerGlobal;
using System.ComponentModel;
using System.Windows.Forms;


namespace DataPlotCtrl
{
	public class DataPlotRawRoi : DataPlotRaw
	{
		#region Events
		[Category("Action"), Description("Invoked at mouse up of the ROI line")]
		public event MouseUpROIEventHandler MouseUpROI;
		/// <summary>
		/// Raises MouseUpROI; with no subscribers it does nothing.
		/// </summary>
		protected virtual void OnMouseUpROI(object sender, MouseUpROIEventArgs args)
		{
			if (MouseUpROI != null)
			{
				MouseUpROI(sender, args);
			}
		}
		#endregion
	
		#region Construction

		#endregion

		#region Private Fields
	    /// <summary>
	    /// Indexed by the pathway's integer value; PlotDetectedPeaks finds each panel's marker
	    /// channels again by these names, as PeakMarkersCreate assigns them.
	    /// </summary>
	    private readonly string[] PeakMarkerChannelNames = {"PeakMarkerChannel1", "PeakMarkerChannel2" };
        private readonly string[] SlopeMarkerChannelNames = { "SlopeMarkerChannel1", "SlopeMarkerChannel2"};
	
		private CPropAnalyzerNet propAnalyzer;
		private CPropStimulusNet propStimulus;

		/// <summary>
		/// Links one ROI of one panel to its two line annotations. PlotID and ROIID start at
		/// ushort.MaxValue and the line and cursor indexes at -1; these are unset values until
		/// ROIsCreate fills them in.
		/// </summary>
		private class CPlotROI
		{
			public int PlotID;
			public int ROIID;
			public int ROILine1ID;
			public int ROILine2ID;
			public int ManualCursorIndex;

			public CPlotROI()
			{
				PlotID = ushort.MaxValue;
				ROIID = ushort.MaxValue;
				ROILine1ID = -1;
				ROILine2ID = -1;
				ManualCursorIndex = -1;
			}
		}

		/// <summary>
		/// ROIsCreate rebuilds this list in panel-major order. With RoiCount ROIs, ROI r of the
		/// panel at position p sits at index p * RoiCount + r; for example, p 1 and r 0 with three
		/// ROIs gives index 3.
		/// </summary>
		private List<CPlotROI> m_ROIs;
		#endregion

		#region Public Properties
		public CPropAnalyzerNet PropAnalyzer
		{
			get { return propAnalyzer; }
			set { propAnalyzer = value; }
		}
		public CPropStimulusNet PropStimulus
		{
			get
			{
				return propStimulus;
			}
			set
			{
				propStimulus = value;
			}
		}
		#endregion

		#region Public Methods

		/// <summary>
		/// PropStimulus and PropAnalyzer must be set first, and ROIColors needs an entry for every
		/// ROI the analyzer allows. The parameterless CreatePlots call is the inherited one, which
		/// builds the traces and the PlotChInfo that the marker step extends.
		/// </summary>
		public void CreatePlots(Color[] ROIColors)
		{
			axesVisible = true;

			CreatePlots();

			ROIsCreate(ROIColors);
			// Single pulse shows ROI 0 and paired pulse shows ROIs 0 and 1; under any other
			// paradigm every ROI line stays hidden, as SetRoiAnnotationProperties left it.
			if (CPropStimulusNet.enStimulusParadigm.spSinglePulse == propStimulus.GetStimulusParadigm())
				ROIsSinglePulse();
			if (CPropStimulusNet.enStimulusParadigm.spPairedPulse == propStimulus.GetStimulusParadigm())
				ROIsPairedPulse();

			PeakMarkersCreate();
			
			foreach (DataPlotPanel iPlotPnl in Plots)
			{
				iPlotPnl.plot1.Annotations["AnnotationSelect"].Visible = true;
				ushort SliceID = iPlotPnl.SliceID;
				// Somatic and dendritic responses each get their own fill colour; any other
				// response leaves the selection box colour unchanged.
				if (propAnalyzer.GetAnalysisResponseBoth(SliceID) == enResponse.Somatic)
				{
					iPlotPnl.plot1.Annotations.Rectangle["AnnotationSelect"].Fill.Brush.SolidColor = PropUserInterface.PlotColorScheme.SelAnnotationBrushSomatic;
				}
				else if (propAnalyzer.GetAnalysisResponseBoth(SliceID) == enResponse.Dendritic)
				{
					iPlotPnl.plot1.Annotations.Rectangle["AnnotationSelect"].Fill.Brush.SolidColor = PropUserInterface.PlotColorScheme.SelAnnotationBrushDendritic;
				}
			}

			MoveAnnotations();
		}

		private void PeakMarkersCreate()
		{
			foreach (DataPlotPanel iPlotPnl in Plots)
			{
				// The name arrays hold two entries, so this loop relies on MAX_NUM_STIM_PATHWAYS
				// being at most two.
				for (int p = 0; p < CLTPAnalyzerGlobal.MAX_NUM_STIM_PATHWAYS;p++)
				{

					// Peaks use an XY channel because each marker carries its own latency and
					// amplitude.
					PlotChannelTraceXY ChannelTracePeaks = new PlotChannelTraceXY();
					ChannelTracePeaks.Name = PeakMarkerChannelNames[p];
					ChannelTracePeaks.Markers.Fill.Pen.Visible = true;
					ChannelTracePeaks.Markers.Fill.Pen.Style = PlotPenStyle.Solid;
					ChannelTracePeaks.Markers.Fill.Pen.Color = Color.Black;
					ChannelTracePeaks.Markers.Fill.Brush.Visible = true;
					ChannelTracePeaks.Markers.Fill.Brush.Style = PlotBrushStyle.Solid;
					ChannelTracePeaks.Markers.Fill.Brush.SolidColor = Color.Black;

					int ChID = iPlotPnl.plot1.Channels.Add(ChannelTracePeaks);
					PlotChInfo.SetMarkerChannelInfo(iPlotPnl.ID, ChID, p);
				

					PlotChannelTrace ChannelTraceSlopes = new PlotChannelTrace();
					ChannelTraceSlopes.Name = SlopeMarkerChannelNames[p];
					ChannelTraceSlopes.Markers.Fill.Pen.Visible = true;
					ChannelTraceSlopes.Markers.Fill.Pen.Style = PlotPenStyle.Solid;
					ChannelTraceSlopes.Markers.Fill.Pen.Color = Color.Black;
					ChannelTraceSlopes.Markers.Fill.Brush.Visible = true;
					ChannelTraceSlopes.Markers.Fill.Brush.Style = PlotBrushStyle.Solid;
					ChannelTraceSlopes.Markers.Fill.Brush.SolidColor = Color.Black;

					ChID = iPlotPnl.plot1.Channels.Add(ChannelTraceSlopes);
					// Peak and slope channels are both recorded under pathway p, and lookups
					// return the first match, so GetMarkerChannelID yields the peak channel.
					PlotChInfo.SetMarkerChannelInfo(iPlotPnl.ID, ChID, p);
				}
			}
		}

		public void ROIsCreate(Color[] RoiColors)
		{
			m_ROIs = new List<CPlotROI>();

			int RoiCount = propAnalyzer.GetROIMaxCount(DataType);

			for (int p = 0; p < Plots.Count; p++)
			{
				for (int r = 0; r < RoiCount; r++)
				{

					CPlotROI ROI = new CPlotROI();

					ROI.PlotID = Plots[p].ID;
					ROI.ROIID = r;

					RoiAnnotation ROIAnnotation = new RoiAnnotation();
					int AnnID = Plots[p].plot1.Annotations.Add(ROIAnnotation);
					// p is the panel's position in Plots, not its ID, and RoiColors[r] must exist
					// for every ROI number.
					SetRoiAnnotationProperties(p, AnnID, r, RoiColors[r]);
					
					ROI.ROILine1ID = AnnID;
					ROIAnnotation.PlotID = ROI.PlotID;
					ROIAnnotation.ROILineID = ROI.ROILine1ID;
					// MouseUp on either line reports to OnROIChanged, which finds the ROI from the
					// annotation's PlotID and ROILineID.
					ROIAnnotation.MouseUp += new MouseEventHandler(OnROIChanged);
					
					ROIAnnotation = new RoiAnnotation();
					AnnID = Plots[p].plot1.Annotations.Add(ROIAnnotation);
					SetRoiAnnotationProperties(p, AnnID, r, RoiColors[r]);
					
					ROI.ROILine2ID = AnnID;
					ROIAnnotation.PlotID = ROI.PlotID;
					ROIAnnotation.ROILineID = ROI.ROILine2ID;
					ROIAnnotation.MouseUp += new MouseEventHandler(OnROIChanged);

					m_ROIs.Add(ROI);
				}
			}
		}
		
		/// <summary>
		/// Places ROI 0 of every panel at the analyzer's stored begin and end times and hides every
		/// other ROI.
		/// </summary>
		public void ROIsSinglePulse()
		{
			for (int iROI = 0; iROI < m_ROIs.Count; iROI++)
			{
				if (m_ROIs[iROI].ROIID == 0)
				{
					ushort SliceID = propChannels.GetSliceID(m_ROIs[iROI].PlotID);
					long T1 = propAnalyzer.GetROIBegin(DataType, SliceID, m_ROIs[iROI].ROIID);
					long T2 = propAnalyzer.GetROIEnd(DataType, SliceID, m_ROIs[iROI].ROIID);
					long ManualCursor = propAnalyzer.GetManualCursor(DataType, SliceID, m_ROIs[iROI].ROIID);
						
					bool individualDetection = (propAnalyzer.GetDetectionMethod(
                    CPropAnalyzerNet.enAnDataType.rawdata) == enDetectionMethod.dmIndividual);

					SetupROI(iROI,T1,T2,ManualCursor, individualDetection);
				}
				else
				{
					// Plots is indexed here by the stored panel ID, so this relies on each panel's
					// ID equalling its position in Plots.
					Plots[m_ROIs[iROI].PlotID].plot1.Annotations[m_ROIs[iROI].ROILine1ID].Visible = false;
					Plots[m_ROIs[iROI].PlotID].plot1.Annotations[m_ROIs[iROI].ROILine2ID].Visible = false;
				}

				// The second line of every ROI is left movable, whether or not it is shown.
				Plots[m_ROIs[iROI].PlotID].plot1.Annotations[m_ROIs[iROI].ROILine2ID].UserCanMove = true;
			}
		}

		/// <summary>
		/// Follows the same steps as ROIsSinglePulse, but shows both ROI 0 and ROI 1.
		/// </summary>
		public void ROIsPairedPulse()
		{		
			for (int iROI = 0; iROI < m_ROIs.Count; iROI++)
			{
				if ((m_ROIs[iROI].ROIID == 0) || (m_ROIs[iROI].ROIID == 1))
				{
					ushort SliceID = propChannels.GetSliceID(m_ROIs[iROI].PlotID);
					long T1 = propAnalyzer.GetROIBegin(DataType, SliceID, m_ROIs[iROI].ROIID);
					long T2 = propAnalyzer.GetROIEnd(DataType, SliceID, m_ROIs[iROI].ROIID);
					long ManualCursor = propAnalyzer.GetManualCursor(DataType, SliceID, m_ROIs[iROI].ROIID);
                    SetupROI(iROI, T1, T2, ManualCursor, (propAnalyzer.GetDetectionMethod(CPropAnalyzerNet.enAnDataType.rawdata) == enDetectionMethod.dmIndividual));
				}
				else
				{
					Plots[m_ROIs[iROI].PlotID].plot1.Annotations[m_ROIs[iROI].ROILine1ID].Visible = false;
					Plots[m_ROIs[iROI].PlotID].plot1.Annotations[m_ROIs[iROI].ROILine2ID].Visible = false;
				}
			}
		}
		#endregion

		#region Private Methods
		/// <summary>
		/// PlotID here is the panel's position in Plots. Each line starts hidden at X = 0 and
		/// movable, with coordinates in sample units and a name copied from the panel's first
		/// channel; SetupROI later places and shows it.
		/// </summary>
		private void SetRoiAnnotationProperties(int PlotID, int AnnID, int ROIID, Color color)
		{
			Plots[PlotID].plot1.Annotations[AnnID].UnitTypeX = PlotUnitType.Sample;
			Plots[PlotID].plot1.Annotations[AnnID].UnitTypeWidth = PlotUnitType.Sample;
			Plots[PlotID].plot1.Annotations[AnnID].UnitTypeY = PlotUnitType.Sample;
			Plots[PlotID].plot1.Annotations[AnnID].UnitTypeHeight = PlotUnitType.Sample;
			Plots[PlotID].plot1.Annotations[AnnID].Name = Plots[PlotID].plot1.Channels[0].Name;
			Plots[PlotID].plot1.Annotations[AnnID].Enabled = true;
			Plots[PlotID].plot1.Annotations[AnnID].UserCanMove = true;
			Plots[PlotID].plot1.Annotations[AnnID].Visible = false;
			Plots[PlotID].plot1.Annotations.Line[AnnID].Pen.Color = color;
			Plots[PlotID].plot1.Annotations[AnnID].X = 0 ;
		}

		/// <summary>
		/// Returns the ROI number of the panel's first entry whose manual cursor index matches, or
		/// 0 when none does, which cannot be told apart from ROI 0.
		/// </summary>
		private int ROIGetIDFromManualCursor(int wPlotID, int CursorIndex)
		{
			int RoiIndex = 0;
			for (int iROI = 0; iROI < m_ROIs.Count; iROI++)
			{
				if (m_ROIs[iROI].PlotID == wPlotID && m_ROIs[iROI].ManualCursorIndex == CursorIndex)
				{
					RoiIndex = m_ROIs[iROI].ROIID;
					break;
				}
			}
			return RoiIndex;
		}

		/// <summary>
		/// Finds the ROI that owns the given line annotation on the panel; like the cursor lookup,
		/// it returns 0 when nothing matches.
		/// </summary>
		private int ROIGetID(int wPlotID, int ROILineID)
		{
			int RoiIndex = 0;
			for (int iROI = 0; iROI < m_ROIs.Count; iROI++)
			{
				if (m_ROIs[iROI].PlotID == wPlotID)
				{
					if (m_ROIs[iROI].ROILine1ID == ROILineID)
					{
						RoiIndex = m_ROIs[iROI].ROIID;
						break;
					}
					else if (m_ROIs[iROI].ROILine2ID == ROILineID)
					{
						RoiIndex = m_ROIs[iROI].ROIID;
						break;
					}
				}
			}
			return RoiIndex;
		}

		/// <summary>
		/// Returns -1 when the panel has no ROI with that number, the same value that unset ROIs
		/// hold.
		/// </summary>
		private int ROIGetManualCursorIndex(int PlotID, int RoiIndex)
		{
			for (int iROI = 0; iROI < m_ROIs.Count; iROI++)
			{
				if (m_ROIs[iROI].PlotID == PlotID && m_ROIs[iROI].ROIID == RoiIndex)
				{
					return m_ROIs[iROI].ManualCursorIndex;
				}
			}
			return -1;
		}

		/// <summary>
		/// Returns true when Index equals the manual cursor index of any ROI on the panel; because
		/// unset ROIs hold -1, an Index of -1 matches them.
		/// </summary>
		private bool IsCursorManualCursor(int PlotID, int Index)
		{
			for (int iROI = 0; iROI < m_ROIs.Count; iROI++)
			{
				if (m_ROIs[iROI].PlotID == PlotID && Index == ROIGetManualCursorIndex(PlotID, m_ROIs[iROI].ROIID))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Given one line of an ROI, returns the annotation ID of its partner line, or 0 if the
		/// pair is not found.
		/// </summary>
		private int ROIGetOtherLineID(int wPlotID, int ROIID, int ROILineID)
		{
			int OtherLineID = 0;
			for (int iROI = 0; iROI < m_ROIs.Count; iROI++)
			{
				if (m_ROIs[iROI].PlotID == wPlotID && m_ROIs[iROI].ROIID == ROIID)
				{
					if (m_ROIs[iROI].ROILine1ID == ROILineID)
					{
						OtherLineID = m_ROIs[iROI].ROILine2ID;
						break;
					}
					else if (m_ROIs[iROI].ROILine2ID == ROILineID)
					{
						OtherLineID = m_ROIs[iROI].ROILine1ID;
						break;
					}
				}
			}
			return OtherLineID;
		}



		
		/// <summary>
		/// When zoomed, only the zoomed panel's selection box is repositioned and every other panel
		/// is hidden. Otherwise every panel is repositioned, but only once meaLayout is set.
		/// </summary>
		private void MoveAnnotations()
		{
			if (zoomed)
			{
				foreach (DataPlotPanel iPlotPnl in Plots)
				{
					if (iPlotPnl.ID == zoomedPlotID)
					{
						iPlotPnl.RepositionAnnotationSelect();
					}
					else
					{
						iPlotPnl.Visible = false;
					}
				}
			}
			else if (meaLayout != null)
			{
				foreach (DataPlotPanel iPlotPnl in Plots)
				{
					iPlotPnl.RepositionAnnotationSelect();
				}
			}
		}
		#endregion

		#region Event Handlers

		private void OnROIChanged(object sender, MouseEventArgs e)
		{
			// Only RoiAnnotation objects are wired to this handler in ROIsCreate, so the cast
			// holds for those events.
			RoiAnnotation roi = (RoiAnnotation)sender;

			int roiID = ROIGetID(roi.PlotID,roi.ROILineID);
			int otherRoiLineID = ROIGetOtherLineID(roi.PlotID, roiID, roi.ROILineID);
					
				// Multiplying X by MUSEC_TO_MSEC reverses the division done in SetupROI, and the
				// int cast drops any fraction that remains.
				int T1 = (int)(Plots[roi.PlotID].plot1.Annotations[Math.Min(roi.ROILineID, otherRoiLineID)].X * CLTPAnalyzerGlobal.MUSEC_TO_MSEC);
				int T2 = (int)(Plots[roi.PlotID].plot1.Annotations[Math.Max(roi.ROILineID, otherRoiLineID)].X * CLTPAnalyzerGlobal.MUSEC_TO_MSEC);

				// T1 comes from the ROI's first line and T2 from its second (added right after it,
				// so with the higher ID), whichever of the two was dragged.
				propAnalyzer.SetROI(DataType, propChannels.GetSliceID(roi.PlotID), roiID, T1, T2);
				// This is set after SetROI, so the raw-data cursor task is requested with the new
				// bounds already stored.
				propAnalyzer.SetTask(CPropAnalyzerNet.enPropAnalyzerTask.patRawDataCursor);

				MouseUpROIEventArgs args = new MouseUpROIEventArgs();
				args.PlotID = roi.PlotID;
				args.RoiID = roiID;
				args.LineID = roi.ROILineID;
				args.T1 = T1;
				args.T2 = T2;
				// Subscribers receive the panel, the ROI, the dragged line and the new bounds, in
				// the same units sent to the analyzer.
				OnMouseUpROI(this, args);
		}

		/// <summary>
		/// Shows the ROI's two lines as movable markers at T1 and T2, converted to plot units by
		/// dividing by MUSEC_TO_MSEC.
		/// </summary>
		private void SetupROI(int RoiIndex, long T1, long T2, long ManualCursor, bool ShowCursor)
		{
			int PlotID = m_ROIs[RoiIndex].PlotID;

			Plots[PlotID].plot1.Annotations[m_ROIs[RoiIndex].ROILine1ID].Enabled = true;
			Plots[PlotID].plot1.Annotations[m_ROIs[RoiIndex].ROILine2ID].Enabled = true;

			Plots[PlotID].plot1.Annotations[m_ROIs[RoiIndex].ROILine1ID].UserCanMove = true;
			Plots[PlotID].plot1.Annotations[m_ROIs[RoiIndex].ROILine2ID].UserCanMove = true;

			Plots[PlotID].plot1.Annotations[m_ROIs[RoiIndex].ROILine1ID].Visible = true;
			Plots[PlotID].plot1.Annotations[m_ROIs[RoiIndex].ROILine2ID].Visible = true;

			Plots[PlotID].plot1.Annotations.Line[m_ROIs[RoiIndex].ROILine1ID].X = (double)T1 / CLTPAnalyzerGlobal.MUSEC_TO_MSEC;
			Plots[PlotID].plot1.Annotations.Line[m_ROIs[RoiIndex].ROILine2ID].X = (double)T2 / CLTPAnalyzerGlobal.MUSEC_TO_MSEC;

			// Zero width, Y at 0 and the largest possible height draw each line as a vertical bar
			// through the whole plot.
			Plots[PlotID].plot1.Annotations[m_ROIs[RoiIndex].ROILine1ID].Width = 0;
			Plots[PlotID].plot1.Annotations[m_ROIs[RoiIndex].ROILine2ID].Width = 0;

			Plots[PlotID].plot1.Annotations[m_ROIs[RoiIndex].ROILine1ID].Y = 0;
			Plots[PlotID].plot1.Annotations[m_ROIs[RoiIndex].ROILine2ID].Y = 0;
		
			Plots[PlotID].plot1.Annotations[m_ROIs[RoiIndex].ROILine1ID].Height = double.MaxValue;
			Plots[PlotID].plot1.Annotations[m_ROIs[RoiIndex].ROILine2ID].Height = double.MaxValue;
		}

		/// <summary>
		/// Acts only on the panel mapped to SliceID and only for the listed tasks; when the results
		/// hold no sweep for this task and SweepID, nothing is drawn.
		/// </summary>
		public void PlotDetectedPeaks(CPropTaskNet.enTask Task, CPropStimulusNet.enStimulusPathway Pathway, ushort SliceID, CAnalyzerResults AnalyzerResults, int SweepID)
		{
			// The pre-stimulus duration and the paired-pulse interval are converted from µs to ms
			// before they are added to the peak latencies.
			double PreStimDuration = this.PropDataAcqDriver.GetPreStimulusDuration() / CLTPAnalyzerGlobal.MUSEC_TO_MSEC_D;
			
			int wPlotID = propChannels.GetPlotID(SliceID);
			for (int p = 0; p < Plots.Count; p++)
			{
				if (Plots[p].ID == wPlotID)
				{
                    if ((CPropTaskNet.enTask.TESTMODE == Task) ||
                        (CPropTaskNet.enTask.BASELINE == Task) ||
                        (CPropTaskNet.enTask.DRUGPHASE == Task) ||
                        (CPropTaskNet.enTask.WASHOUT == Task) ||
                        (CPropTaskNet.enTask.LTP3 == Task) ||
                        (CPropTaskNet.enTask.LTP1 == Task) ||
                        (CPropTaskNet.enTask.LTP1 == Task) ||
                        (CPropTaskNet.enTask.LTP2 == Task) ||
                        (CPropTaskNet.enTask.DRUGPHASE == Task))
					{
                        CAnalyzerResults.CSlice Slice = AnalyzerResults.GetSlice(SliceID);
                        CAnalyzerResults.CElectrode elec = Slice.GetElectrode();
                        CSweepNet sweep = elec.GetSweepExperiment(Task, SweepID);

						if (null != sweep)
						{
							Plots[p].plot1.BeginUpdate();

							// The pathway's integer value indexes the two-entry name arrays, so it
							// must be 0 or 1; the markers take the pathway's trace colour.
							Plots[p].plot1.Channels.TraceXY[PeakMarkerChannelNames[(int)Pathway]].Markers.Fill.Pen.Color = GetTraceColor(Pathway);
							Plots[p].plot1.Channels.TraceXY[PeakMarkerChannelNames[(int)Pathway]].Markers.Fill.Brush.SolidColor = GetTraceColor(Pathway);
					
							CPulseNet[] Pulses = sweep.GetPulses();
							PlotChannelTraceXY chPlotMarkers = Plots[p].plot1.Channels.TraceXY[PeakMarkerChannelNames[(int)Pathway]];
							// Both marker channels are cleared first, so each call replaces the
							// previous sweep's markers.
							chPlotMarkers.Clear();

						    PlotChannelBase chPlotSlopes = Plots[p].plot1.Channels[SlopeMarkerChannelNames[(int) Pathway]];
						    chPlotSlopes.Clear();

							double PairedPulseInterval = this.PropStimulus.GetPairedPulseISI() / CLTPAnalyzerGlobal.MUSEC_TO_MSEC_D;

							for (int iPulse = 0; iPulse < Pulses.Length; iPulse++)
							{

								CResponseNet[] Responses = Pulses[iPulse].GetResponses();
                                // Each marker's x is the response latency in ms, plus the
                                // pre-stimulus time, plus one paired-pulse interval per earlier
                                // pulse. For example, a 2 ms latency in the second pulse, with 10
                                // ms pre-stimulus and a 50 ms interval, lands at 62 ms.
                                for (uint iResponse = 0; iResponse < Responses.Length; iResponse++)
								{
									//first peak
									double wLat1 = ((double)Responses[iResponse].FirstPeak.Lat / CLTPAnalyzerGlobal.MUSEC_TO_MSEC) + PreStimDuration + (iPulse * PairedPulseInterval);
								    chPlotMarkers.AddXY(wLat1, (double) Responses[iResponse].FirstPeak.Amp);

									// Double-maximum responses also add their second and third
									// peaks, giving three markers for the response instead of one.
									if (Responses[iResponse].ResponseType == ResponseTypeNet.DoubleMaximum)
									{
											//second peak
										double wLat2 = ((double)Responses[iResponse].SecondPeak.Lat / CLTPAnalyzerGlobal.MUSEC_TO_MSEC) + PreStimDuration + (iPulse * PairedPulseInterval);
										double wLat3 = ((double)Responses[iResponse].ThirdPeak.Lat / CLTPAnalyzerGlobal.MUSEC_TO_MSEC) + PreStimDuration + (iPulse * PairedPulseInterval);
								        chPlotMarkers.AddXY(wLat2, (double) Responses[iResponse].SecondPeak.Amp);
                                        chPlotMarkers.AddXY(wLat3, (double) Responses[iResponse].ThirdPeak.Amp);
									}
								} // loop over responses

                                var plotData = new CPropUserInterface().m_PlotAnalyzerData;       // get plot data


                                int OutputParameter = (int)plotData.m_SelectedParameter;
                                CParameterResultNet Slopes = Pulses[iPulse].GetResults();

							} // loop over pulses

							Plots[p].plot1.EndUpdate();
						}
					}
				}
			}
		}
		#endregion

		#region Local Functions
		/// <summary>
		/// Carries the panel ID, ROI number, annotation ID of the dragged line and the ROI bounds
		/// computed in OnROIChanged.
		/// </summary>
		public class MouseUpROIEventArgs : EventArgs
		{
			public int PlotID;
			public int RoiID;
			public int LineID;
			public long T1;
			public long T2;
		}
		public delegate void MouseUpROIEventHandler(Object Sender, MouseUpROIEventArgs args);
		#endregion

        /// <summary>
        /// Runs only when the save dialog returns OK, and saves only the first panel whose ID
        /// equals zoomedPlotID; if none matches, no file is written. Candidate IDs counted up from
        /// 0 are kept when they equal the trace channel that PlotChInfo recorded for a pathway on
        /// that panel.
        /// </summary>
        protected override void tsbExportAscii_Click(object sender, EventArgs e)
        {

            if (saveFileDialog1.ShowDialog() == DialogResult.OK)
            {
                List<int> ChIDs = new List<int>();

			    int ChID = 0;
				foreach (DataPlotPanel iPlotPnlTarget in Plots)
				{
					if (iPlotPnlTarget.ID == zoomedPlotID)
					{
						foreach (PlotChannelBase channel in iPlotPnlTarget.plot1.Channels)
						{
							for (int p = 0; p < CLTPAnalyzerGlobal.MAX_NUM_STIM_PATHWAYS; p++)
							{
								if (ChID == PlotChInfo.GetTraceChannelID(iPlotPnlTarget.ID, p))
								{
									ChIDs.Add(ChID);
								}
                                ChID++;
							}

						}

				        iPlotPnlTarget.SaveRawDataChannels(saveFileDialog1.FileName, ChIDs);
				        break;
					}
                }
            }

        }
        #region Default Constructor

		#endregion
	}
}
