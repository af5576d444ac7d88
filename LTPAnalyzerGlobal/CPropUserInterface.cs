/*
 * Holds the analyzer's display settings: the raw-data plot's axes and mode, one axes set per
 * analysis parameter for the result plot, and default colours for plots and views. The nested
 * classes are plain containers with public fields. The outer constructor fills them with defaults
 * in a fixed order, and later steps overwrite earlier ones. CPlotRawDefs.SetMode ties the raw
 * plot's X axis to its display mode, and each colour scheme sets its own defaults when
 * constructed. An axis is given by a start value and a span, not by a start and an end.
 */
using System;
using System.Collections.Generic;


using System.Drawing;

using LTPPropNetDll;


namespace LTPAnalyzerGlobal {
	public class CPropUserInterface {
		/// <summary>
		/// The visible range runs from m_dXMin to m_dXMin + m_dXSpan, and likewise for Y. The unit
		/// strings are labels only, and nothing in this file converts values between units.
		/// </summary>
		public class CPlotAxesDefs {
			public double m_dXMin;
			public double m_dXSpan;
			public string m_strXUnit;
			public double m_dYMin;
			public double m_dYSpan;
			public string m_strYUnit;
		}

		//default settings of x-axis range
		const int                       DEFAULT_X_RANGE_MIN = 0;
		/// <summary>
		/// Starting X axis of the raw plot; these values equal the triggered-mode defaults below.
		/// </summary>
		const int                       DEFAULT_X_RANGE_SPAN = 100;
		const string                    DEFAULT_X_UNIT = "ms";

		//default settings of x-axis range continuous mode
		const int                       DEFAULT_CONTINUOUS_X_RANGE_MIN = 0;
		/// <summary>
		/// Continuous mode shows 20 s from 0.
		/// </summary>
		const int                       DEFAULT_CONTINUOUS_X_RANGE_SPAN = 20;
		const string                    DEFAULT_CONTINUOUS_X_UNIT = "s";

		//default settings of x-axis range triggered mode
		const int                       DEFAULT_TRIGGERED_X_RANGE_MIN = 0;
		/// <summary>
		/// Triggered mode shows 100 ms from 0.
		/// </summary>
		const int                       DEFAULT_TRIGGERED_X_RANGE_SPAN = 100;
		const string                    DEFAULT_TRIGGERED_X_UNIT = "ms";

		/*********************************************************
		* classes for configuration of plot of raw data
		*********************************************************/
		public class CPlotRawDefs {
            /// <summary>
            /// Records which mode's X defaults SetMode applied; setting it through SetMode keeps
            /// the unit and range matched to the mode.
            /// </summary>
            public DisplayMode m_Mode;

			//axes definition
			public CPlotAxesDefs m_PlotAxesDefs = new CPlotAxesDefs();

            /// <summary>
            /// Visibility flags for manually set ROI markers and for automatically detected ones;
            /// the outer constructor turns both on.
            /// </summary>
            public bool m_bROIVisible;
            public bool m_bDetectionVisible;

            /// <summary>
            /// Switching mode overwrites the X unit, start and span with that mode's defaults and
            /// leaves the Y settings untouched. A value other than continuous or triggered changes
            /// only m_Mode.
            /// </summary>
            public void SetMode(DisplayMode Mode) {
                m_Mode = Mode;
                if (m_Mode == DisplayMode.continuous) {
                    m_PlotAxesDefs.m_strXUnit = DEFAULT_CONTINUOUS_X_UNIT;
                    m_PlotAxesDefs.m_dXMin = DEFAULT_CONTINUOUS_X_RANGE_MIN;
                    m_PlotAxesDefs.m_dXSpan = DEFAULT_CONTINUOUS_X_RANGE_SPAN;
                }
                if (m_Mode == DisplayMode.triggered) {
                    m_PlotAxesDefs.m_strXUnit = DEFAULT_TRIGGERED_X_UNIT;
                    m_PlotAxesDefs.m_dXMin = DEFAULT_TRIGGERED_X_RANGE_MIN;
                    m_PlotAxesDefs.m_dXSpan = DEFAULT_TRIGGERED_X_RANGE_SPAN;
                }
            }
		}

		/*********************************************************
		* classes for configuration of plot of parameters form analyzer
		*********************************************************/
		public class CPlotParamDefs {
			//axes definition
			public CPlotAxesDefs[] m_PlotAxesDefs = new CPlotAxesDefs[(int)enParameter.__LAST];

            /// <summary>
            /// The parameter the result plot shows; the outer constructor sets PopSpException_p.
            /// </summary>
            public enParameter m_SelectedParameter;

			/// <summary>
			/// Every slot from 0 to __LAST - 1 gets its own CPlotAxesDefs, so lookups by
			/// (int)parameter below __LAST never see null. A value at or above __LAST throws
			/// IndexOutOfRangeException.
			/// </summary>
			public CPlotParamDefs() {
				//initialize axes definition classes
				for (int iVarWalk = 0; iVarWalk < (int)enParameter.__LAST; iVarWalk++) {
					m_PlotAxesDefs[iVarWalk] = new CPlotAxesDefs();
				}

			}
		}


		/*********************************************************
		* class for color scheme customizable
		*********************************************************/
		public class CPlotColorScheme {
			/// <summary>
			/// Static defaults shared by every scheme. Color is a struct, so assigning one to an
			/// instance field copies it, and later changes to the field leave these defaults alone.
			/// </summary>
			private static Color DefaultColorRawPathway1      = Color.FromArgb(255, 0, 0);
			private static Color DefaultColorRawPathway2      = Color.FromArgb(0, 0, 0);
			private static Color DefaultColorRawPathwayBoth   = Color.FromArgb(0, 0, 255);
			private static Color DefaultColorMarkerBaseline   = Color.FromArgb(0, 255, 255);
			private static Color DefaultColorMarkerLTPPhase   = Color.FromArgb(0, 255, 0);
			private static Color DefaultColorMarkerDrugPhase  = Color.FromArgb(255, 0, 0);
			private static Color DefaultColorMarkerWashout    = Color.FromArgb(0, 0, 255);

			/// <summary>
			/// Customisable colours; SetDefaultColors gives each field a value when the scheme is
			/// created.
			/// </summary>
			public Color PlotBackground;
			public Color PlotBackgroundEmpty;
			public Color ElectrodeRawPathway1;
			public Color ElectrodeRawPathway2;
			public Color ElectrodeRawPathwayBoth;
			public Color ElectrodeMarkerBaseline;
			public Color ElectrodeMarkerLTPPhase;
			public Color ElectrodeMarkerDrugPhase;
			public Color ElectrodeMarkerWashout;
            public Color IOCurves;
            public Color FitFunction;
			public Color PhaseLines;
			public Color SelAnnotationBrushSomatic;
			public Color SelAnnotationBrushDendritic;
			public Color AnnotationChannelName;
            /// <summary>
            /// ROILines and ManualCursors get keys 0 and 1, and ExpResROILines is keyed by
            /// enExpEffectDirection cast to int, covering all three directions. Reading any other
            /// key with the indexer throws KeyNotFoundException.
            /// </summary>
            public Dictionary<ushort,Color> ROILines = new Dictionary<ushort,Color>();
            public Dictionary<int, Color> ExpResROILines = new Dictionary<int, Color>();
            public Dictionary<ushort,Color> ManualCursors = new Dictionary<ushort,Color>();
			public Color Axes;
			public Color GridLines;

			public CPlotColorScheme() {
				SetDefaultColors();
			}

			/// <summary>
			/// FromArgb with three arguments sets alpha to 255, so every default is opaque.
			/// Dictionary entries are set through the indexer, which overwrites an existing key
			/// instead of throwing as Add would.
			/// </summary>
			private void SetDefaultColors() {
				//initialize all color variables
				PlotBackground = Color.FromArgb(255, 255, 255);
				PlotBackgroundEmpty = Color.FromArgb(255, 255, 204);
				SelAnnotationBrushSomatic = Color.FromArgb(0, 0, 255);
				SelAnnotationBrushDendritic = Color.FromArgb(0, 255, 0);
				AnnotationChannelName = Color.FromArgb(0,0,0);

				// Some defaults coincide: pathway 1 and the drug-phase marker share one RGB value,
				// and so do the pathway-both trace and the washout marker.
				ElectrodeRawPathway1 = DefaultColorRawPathway1;
				ElectrodeRawPathway2 = DefaultColorRawPathway2;
				ElectrodeRawPathwayBoth = DefaultColorRawPathwayBoth;

				ElectrodeMarkerBaseline = DefaultColorMarkerBaseline;
				ElectrodeMarkerLTPPhase = DefaultColorMarkerLTPPhase;
				ElectrodeMarkerDrugPhase = DefaultColorMarkerDrugPhase;
				ElectrodeMarkerWashout = DefaultColorMarkerWashout;

                IOCurves = Color.FromArgb(0, 0, 0);
                FitFunction = Color.FromArgb(255, 0, 0);
				PhaseLines = Color.FromArgb(255, 0, 0);

                ROILines[0] = Color.FromArgb(0,0,0);
                ROILines[1] = Color.FromArgb(0, 255, 0);

                ManualCursors[0] = Color.FromArgb(0, 255, 0);
                ManualCursors[1] = Color.FromArgb(255, 0, 0);

                ExpResROILines[(int)enExpEffectDirection.eeNone] = Color.FromArgb(0, 0, 0);
                ExpResROILines[(int)enExpEffectDirection.eeEnhancing] = Color.FromArgb(0, 255, 0);
                ExpResROILines[(int)enExpEffectDirection.eeInhibiting] = Color.FromArgb(255, 255, 0);

                Axes = Color.FromArgb(0,0,0);
				GridLines = Color.FromArgb(192, 192, 192);
			}
		}

		/*********************************************************
		* class for view color scheme customizable
		*********************************************************/
		public class CViewColorScheme {
			/// <summary>
			/// Both data views start with the same background colour.
			/// </summary>
			public Color RawDataViewBackground;
			public Color AnalyzerViewBackground;		
			public Color StimSelBackground;
			public Color StimSelectionLeft;
			public Color StimSelectionRight;

			public CViewColorScheme() {
				SetDefaultColors();
			}

			private void SetDefaultColors() {
				RawDataViewBackground = Color.FromArgb(199, 213, 228);
				AnalyzerViewBackground = Color.FromArgb(199, 213, 228);
				StimSelBackground = Color.FromArgb(255, 255, 204);
				StimSelectionLeft = Color.FromArgb(255, 0, 0);
				StimSelectionRight = Color.FromArgb(0, 0, 0);
			}
		}

		//raw data plot configuration
		public CPlotRawDefs m_PlotRawData = new CPlotRawDefs();

		//result data plot configuration
		public CPlotParamDefs m_PlotAnalyzerData = new CPlotParamDefs();

		//color shemes
		public CPlotColorScheme PlotColorScheme = new CPlotColorScheme();
		public CViewColorScheme ViewColorScheme = new CViewColorScheme();

		/// <summary>
		/// Order matters here. The result-plot Y axes are set, then reset, then partly set again,
		/// and SetMode later overwrites the raw plot's X axis, so changing one step alone may not
		/// change the outcome.
		/// </summary>
		public CPropUserInterface() {
            //set default y-axis setting of plot of result data
            for (enParameter eParam = 0; eParam < enParameter.__LAST; eParam++) {
                m_PlotAnalyzerData.m_PlotAxesDefs[(int)eParam].m_strXUnit = "hh:mm";
                m_PlotAnalyzerData.m_PlotAxesDefs[(int)eParam].m_dXMin = 0;
                // 1/60/24*5 = 5/1440 ≈ 0.00347, which is five minutes when one day is 1.0 on the
                // "hh:mm" axis.
                m_PlotAnalyzerData.m_PlotAxesDefs[(int)eParam].m_dXSpan = (double)1/60/24*5;
                m_PlotAnalyzerData.m_PlotAxesDefs[(int)eParam].m_dYMin = 0;
            }

            // The reset loop that follows overwrites these Y units and spans; the settings that
            // take effect are the ones repeated after it.
            m_PlotAnalyzerData.m_PlotAxesDefs[(int)enParameter.PopSpException_p].m_strYUnit = "µV";
            m_PlotAnalyzerData.m_PlotAxesDefs[(int)enParameter.PopSpException_p].m_dYSpan = 2000;
            m_PlotAnalyzerData.m_PlotAxesDefs[(int)enParameter.PopSpLatency_p].m_strYUnit = "ms";
            m_PlotAnalyzerData.m_PlotAxesDefs[(int)enParameter.PopSpLatency_p].m_dYSpan = 10;
            m_PlotAnalyzerData.m_PlotAxesDefs[(int)enParameter.PopSpArea_p].m_strYUnit = "µVms";
            m_PlotAnalyzerData.m_PlotAxesDefs[(int)enParameter.PopSpArea_p].m_dYSpan = 20;

            m_PlotAnalyzerData.m_PlotAxesDefs[(int)enParameter.fEPSPAmplitude_p].m_strYUnit = "µV";
            m_PlotAnalyzerData.m_PlotAxesDefs[(int)enParameter.fEPSPAmplitude_p].m_dYSpan = 2000;
            m_PlotAnalyzerData.m_PlotAxesDefs[(int)enParameter.fEPSPLatency_p].m_strYUnit = "ms";
            m_PlotAnalyzerData.m_PlotAxesDefs[(int)enParameter.fEPSPLatency_p].m_dYSpan = 10;
            m_PlotAnalyzerData.m_PlotAxesDefs[(int)enParameter.fEPSPArea_p].m_strYUnit = "µVms";
            m_PlotAnalyzerData.m_PlotAxesDefs[(int)enParameter.fEPSPArea_p].m_dYSpan = 20;

            m_PlotAnalyzerData.m_PlotAxesDefs[(int)enParameter.fEPSPSlope1090_p].m_strYUnit = "V/s";
            m_PlotAnalyzerData.m_PlotAxesDefs[(int)enParameter.fEPSPSlope1090_p].m_dYSpan = 1;
            m_PlotAnalyzerData.m_PlotAxesDefs[(int)enParameter.fEPSPSlope3070_p].m_strYUnit = "V/s";
            m_PlotAnalyzerData.m_PlotAxesDefs[(int)enParameter.fEPSPSlope3070_p].m_dYSpan = 1;

            //clear custom setting of plot of result data
            for (enParameter eParam = 0; eParam < enParameter.__LAST; eParam++) {
                // Every parameter now gets no unit and a Y range of -2 to +2 (start -2, span 4);
                // parameters not named below keep that range.
                m_PlotAnalyzerData.m_PlotAxesDefs[(int)eParam].m_strYUnit = "";
                m_PlotAnalyzerData.m_PlotAxesDefs[(int)eParam].m_dYMin = -2;
                m_PlotAnalyzerData.m_PlotAxesDefs[(int)eParam].m_dYSpan = 4;
            }

            m_PlotAnalyzerData.m_PlotAxesDefs[(int)enParameter.PopSpException_p].m_strYUnit = "µV";
            // They keep y-min -2 from the loop above, so PopSpException_p shows -2 to 1998 µV.
            m_PlotAnalyzerData.m_PlotAxesDefs[(int)enParameter.PopSpException_p].m_dYSpan = 2000;
            m_PlotAnalyzerData.m_PlotAxesDefs[(int)enParameter.PopSpLatency_p].m_strYUnit = "ms";
            m_PlotAnalyzerData.m_PlotAxesDefs[(int)enParameter.PopSpLatency_p].m_dYSpan = 10;
            m_PlotAnalyzerData.m_PlotAxesDefs[(int)enParameter.PopSpArea_p].m_strYUnit = "µVms";
            m_PlotAnalyzerData.m_PlotAxesDefs[(int)enParameter.PopSpArea_p].m_dYSpan = 20;

            m_PlotAnalyzerData.m_PlotAxesDefs[(int)enParameter.fEPSPAmplitude_p].m_strYUnit = "µV";
            m_PlotAnalyzerData.m_PlotAxesDefs[(int)enParameter.fEPSPAmplitude_p].m_dYSpan = 2000;
            m_PlotAnalyzerData.m_PlotAxesDefs[(int)enParameter.fEPSPLatency_p].m_strYUnit = "ms";
            m_PlotAnalyzerData.m_PlotAxesDefs[(int)enParameter.fEPSPLatency_p].m_dYSpan = 10;
            m_PlotAnalyzerData.m_PlotAxesDefs[(int)enParameter.fEPSPArea_p].m_strYUnit = "µVms";
            m_PlotAnalyzerData.m_PlotAxesDefs[(int)enParameter.fEPSPArea_p].m_dYSpan = 20;

            // Only spans change after the reset, so the start stays -2. The two slopes show -2 to
            // -1 V/s and the latencies -2 to 8 ms.
            m_PlotAnalyzerData.m_PlotAxesDefs[(int)enParameter.fEPSPSlope1090_p].m_strYUnit = "V/s";
            m_PlotAnalyzerData.m_PlotAxesDefs[(int)enParameter.fEPSPSlope1090_p].m_dYSpan = 1;
            m_PlotAnalyzerData.m_PlotAxesDefs[(int)enParameter.fEPSPSlope3070_p].m_strYUnit = "V/s";
            m_PlotAnalyzerData.m_PlotAxesDefs[(int)enParameter.fEPSPSlope3070_p].m_dYSpan = 1;

            // The result plot opens on PopSpException_p, and the same assignment is made again
            // further down.
            m_PlotAnalyzerData.m_SelectedParameter = enParameter.PopSpException_p;

            //set default x-y-axis setting of plot of raw data
            m_PlotRawData.m_PlotAxesDefs.m_strXUnit = DEFAULT_X_UNIT;
            // SetMode(triggered) further down rewrites these X settings with the triggered
            // defaults. Those currently hold the same values, so changing DEFAULT_X_* alone does
            // not change the raw plot.
            m_PlotRawData.m_PlotAxesDefs.m_dXMin = DEFAULT_X_RANGE_MIN;
            m_PlotRawData.m_PlotAxesDefs.m_dXSpan = DEFAULT_X_RANGE_SPAN;

            m_PlotRawData.m_PlotAxesDefs.m_strYUnit = "µV";
            // Raw Y axis spans -1000 to +1000 µV (start -1000, span 2000); SetMode leaves it as it
            // is.
            m_PlotRawData.m_PlotAxesDefs.m_dYMin = -1000;
            m_PlotRawData.m_PlotAxesDefs.m_dYSpan = 2000;

            //set default plot configuration
            m_PlotAnalyzerData.m_SelectedParameter = enParameter.PopSpException_p;

            //set default modus of raw data plot configuraton
            m_PlotRawData.SetMode(DisplayMode.triggered);

            // set default visibility of manually set ROI markers
            m_PlotRawData.m_bROIVisible = true;
            // set default visibility of automaitcally detected ROI markers
            m_PlotRawData.m_bDetectionVisible = true;
        }

		~CPropUserInterface()
		{
		}
	}
}
