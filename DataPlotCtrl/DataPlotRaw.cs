/*
 * Shows raw sweep data from slice recordings as traces, one per stimulus pathway, in each plot
 * panel. CreatePlots must run first: after the base setup it adds three trace channels to each
 * panel (Pathway1, Pathway2 and both pathways), colours them from the user interface scheme and
 * records each in PlotChInfo. OnNewRawData then sends each incoming data block to the panel mapped
 * to its slice, but only if that slice is selected and its electrode is recording. There it
 * appends the block to the trace for the block's pathway. PropDataAcqDriver must be set before
 * data arrives, because it supplies the sampling frequency.
 */
using System.Collections.Generic;
using System.Drawing;


using LTPAnalyzerGlobal;
using LTPPropNetDll;
using PlotPanelCtrl;
using Iocomp.Classes;
using SweepAnalyzerNetDll;


namespace DataPlotCtrl
{
	public class DataPlotRaw : DataPlot
	{

		#region Private Field
		/// <summary>
		/// Supplies the sampling frequency that OnNewRawData uses; it stays null until
		/// PropDataAcqDriver is set.
		/// </summary>
		private CPropDataAcqDriverNet propDataAcqDriver;
		
		/// <summary>
		/// IoPlotChInfo lookups return this when no recorded channel matches.
		/// </summary>
		private const int INVALID_CHANNEL_ID = -1;
		/// <summary>
		/// CreatePlots creates this anew, so each call drops the earlier channel records; derived
		/// classes add their marker channels to the same object.
		/// </summary>
		protected IoPlotChInfo PlotChInfo;
		#endregion

		#region Public Properties
		public CPropDataAcqDriverNet PropDataAcqDriver
		{
			get { return propDataAcqDriver; }
			set { propDataAcqDriver = value; }
		}

		#endregion

		#region Construction

		#endregion

		#region Public Methods

		public void CreatePlots()
		{
			// base class provides basic plot initialization
			// we will finish up with channel creation
			base.CreatePlots();			

			PlotChInfo = new IoPlotChInfo();

			// now create a trace plot channel for each pathway
			foreach(DataPlotPanel panel in Plots)
			{
				PlotChannelTrace ChannelTrace1 = new PlotChannelTrace();
				PlotChannelTrace ChannelTrace2 = new PlotChannelTrace();
				PlotChannelTrace ChannelTraceBoth = new PlotChannelTrace();

				ChannelTrace1.Color = GetTraceColor(CPropStimulusNet.enStimulusPathway.Pathway1);
				ChannelTrace1.Name = "Pathway1";
				ChannelTrace1.TitleText = "Pathway 1";
				// Add returns the channel's ID within the panel, and that ID is stored with the
				// panel ID and the pathway's integer value.
				int ChID1 = panel.plot1.Channels.Add(ChannelTrace1);
				PlotChInfo.SetTraceChannelInfo(panel.ID, ChID1, (int)CPropStimulusNet.enStimulusPathway.Pathway1);

				ChannelTrace2.Color = GetTraceColor(CPropStimulusNet.enStimulusPathway.Pathway2);
				ChannelTrace2.Name = "Pathway2";
				ChannelTrace2.TitleText = "Pathway 2";
				int ChID2 = panel.plot1.Channels.Add(ChannelTrace2);
				PlotChInfo.SetTraceChannelInfo(panel.ID, ChID2, (int)CPropStimulusNet.enStimulusPathway.Pathway2);

				ChannelTraceBoth.Color = GetTraceColor(CPropStimulusNet.enStimulusPathway.PathwayBoth);
				ChannelTraceBoth.Name = "PathwayBoth";
				ChannelTraceBoth.TitleText = "Both Pathways";
				int ChIDBoth = panel.plot1.Channels.Add(ChannelTraceBoth);
				PlotChInfo.SetTraceChannelInfo(panel.ID, ChIDBoth, (int)CPropStimulusNet.enStimulusPathway.PathwayBoth);
				
				((TextFormatDouble)panel.plot1.XAxes[0].ScaleDisplay.TextFormatting).Precision = 0;
				((TextFormatDouble)panel.plot1.YAxes[0].ScaleDisplay.TextFormatting).Precision = 0;
			}

		}

		/// <summary>
		/// Of the arguments, only SliceID, Pathway and Data are read, and every block is drawn
		/// starting at x = 0.
		/// </summary>
		public void OnNewRawData(ushort SliceID, int index, CPropStimulusNet.enStimulusPathway Pathway, int[] Data, long TimeStamp, int SweepID)
		{
			// This is the x spacing between samples, 1000 divided by the sampling frequency; for
			// example, a frequency of 10000 gives a step of 0.1.
			double step = 1000.0 / (double)propDataAcqDriver.GetSamplingFrequency();
			double offset = 0.0;

			ushort[] iPlotSliceIDs = propChannels.GetSelectedSliceIDs();
			// PlotIDs is read in step with iPlotSliceIDs, so entry i gives the panel for selected
			// slice i.
			int[] PlotIDs = propChannels.GetPlotIDs(iPlotSliceIDs);

			for (int i = 0; i < iPlotSliceIDs.Length; i++)
			{
				if (SliceID == iPlotSliceIDs[i])
				{
					// ElectrodeNumber is indexed from zero while slice IDs start at 1, so slice 1
					// reads entry 0.
					int electrode = configuration.ElectrodeNumber[SliceID - 1];

					if (meaLayout.IsRecording(electrode))
					{
						int PlotID = PlotIDs[i];

						for (int p = 0; p < Plots.Count; p++)
						{
							if (Plots[p].ID == PlotID)
							{
								// BeginUpdate and EndUpdate wrap the append so the panel redraws
								// once per block.
								Plots[p].plot1.BeginUpdate();

								// Channel indexes 0, 1 and 2 follow the order in which CreatePlots
								// adds the Pathway1, Pathway2 and both-pathway traces to each
								// panel.
								if (Pathway == CPropStimulusNet.enStimulusPathway.Pathway1)
								{
									Plots[p].plot1.Channels[0].AddDataArray(offset, step, Data);
								}
								else if (Pathway == CPropStimulusNet.enStimulusPathway.Pathway2)
								{
									Plots[p].plot1.Channels[1].AddDataArray(offset, step, Data);
								}
								else if (Pathway == CPropStimulusNet.enStimulusPathway.PathwayBoth)
								{
									Plots[p].plot1.Channels[2].AddDataArray(offset, step, Data);
								}

								Plots[p].plot1.EndUpdate();

								// Only the first panel with a matching ID receives the block.
								break;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Each call builds a fresh CPropUserInterface and returns its colour for the pathway; any
		/// pathway value not listed falls back to the Pathway1 colour.
		/// </summary>
		protected Color GetTraceColor(CPropStimulusNet.enStimulusPathway Pathway)
		{
		    CPropUserInterface uiprop = new CPropUserInterface();
            switch (Pathway)
			{
				case CPropStimulusNet.enStimulusPathway.Pathway1:
				    {
				        return uiprop.PlotColorScheme.ElectrodeRawPathway1;
				    }
				case CPropStimulusNet.enStimulusPathway.Pathway2:
				    {
				        return uiprop.PlotColorScheme.ElectrodeRawPathway2;
				    }
				case CPropStimulusNet.enStimulusPathway.PathwayBoth:
                    {
				        return uiprop.PlotColorScheme.ElectrodeRawPathwayBoth;
				    }
				default:
				    {
				        return uiprop.PlotColorScheme.ElectrodeRawPathway1;
				    }
			}

		}

		#endregion

		#region Private Methods
		private void InitializeComponent()
		{
			// 
			// DataPlotRaw
			// 
            this.SuspendLayout();
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.Name = "DataPlotRaw";
			this.ResumeLayout( false );
		}
		#endregion

		#region Local Class Function
		/// <summary>
		/// Keeps one list of (panel ID, channel ID, pathway) records for traces and another for
		/// markers. Lookups scan in insertion order and return the first match, so a later record
		/// with the same panel and pathway is never returned; a miss gives INVALID_CHANNEL_ID.
		/// </summary>
		protected class IoPlotChInfo
		{
		            private struct ChInfo
		            {
		                public int PlotID;
		                public int ChID;
		                public int Pathway;
		            }

		            private List<ChInfo> TraceChannels;
		            private List<ChInfo> MarkerChannels;

		            public IoPlotChInfo()
		            {
		                TraceChannels = new List<ChInfo>();
		                MarkerChannels = new List<ChInfo>();
		            }

		            public void SetTraceChannelInfo(int PlotID, int ChID, int Pathway)
		            {
		                ChInfo CI = new ChInfo();
		                CI.PlotID = PlotID;
		                CI.ChID = ChID;
		                CI.Pathway = Pathway;
		                TraceChannels.Add(CI);
		            }

		            public int GetTraceChannelID(int PlotID, int Pathway)
		            {
		                foreach (ChInfo iCI in TraceChannels)
		                {
		                    if (iCI.PlotID == PlotID && iCI.Pathway == Pathway)
		                    {
		                        return iCI.ChID;
		                    }
		                }
		                return INVALID_CHANNEL_ID;
		            }

		            public void SetMarkerChannelInfo(int PlotID, int ChID, int Pathway)
		            {
		                ChInfo CI = new ChInfo();
		                CI.PlotID = PlotID;
		                CI.ChID = ChID;
		                CI.Pathway = Pathway;
		                MarkerChannels.Add(CI);
		            }

		            public int GetMarkerChannelID(int PlotID, int Pathway)
		            {
		                foreach (ChInfo iCI in MarkerChannels)
		                {
		                    if (iCI.PlotID == PlotID && iCI.Pathway == Pathway)
		                    {
		                        return iCI.ChID;
		                    }
		                }
		                return INVALID_CHANNEL_ID;
		            }
		}
		#endregion
	}
}
