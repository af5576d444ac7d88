/*
 * Holds the state of one opened recording and drives its offline analysis and plotting in the main
 * window. OpenDataFile must run first. It reads the configuration and layout, loads each parameter
 * block from the file's XML archive in a fixed order, builds the analyzer, results store, recorder
 * and smoothing filter, and sets up the raw data plot. ConfigureRoiAndParamPlots then prepares the
 * ROI and parameter plots and replaces Analyzer. RunAnalysis reads, smooths and analyzes each
 * sweep of the enabled tasks, filling AnalyzerResults and a sweep-info cache that PlotAllPeaks,
 * UpdateParamPlots and SetBaselinePhaseNames later read back. ProcessSweep shows a single sweep
 * for browsing, and a file's analyzer settings are saved under its path and id when another file
 * is opened or SaveResults is called.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

using DataPlotCtrl;
using HippoDataNetDll;
using LTPAnalyzerGlobal;
using LTPPropNetDll;
using LTP_Analyzer;
using Nini.Config;
using SweepAnalyzerNetDll;

/// <summary>
/// Most members dereference objects that only OpenDataFile creates, so they expect a successful
/// open first; GetEnabledTasks checks for a missing file and returns an empty list.
/// </summary>
class AnalysisSession
{
    /// <summary>
    /// Built in OpenDataFile from the channels' slice-to-electrodes map and shared with the sweep
    /// recorder; RunAnalysis clears its experiment sweeps before filling it again.
    /// </summary>
    public CAnalyzerResults AnalyzerResults
    {
        get { return m_AnalyzerResults; }
        private set { m_AnalyzerResults = value; }
    }
    /// <summary>
    /// Replaced on each open; its selected layout gives the raw plot its rows and columns and maps
    /// electrode numbers to layout positions.
    /// </summary>
    public HippoDataNetDll.CMeaLayoutNet MeaLayout
    {
        get { return m_MeaLayout; }
        private set { m_MeaLayout = value; }
    }
    /// <summary>
    /// Read-only view of the configuration selected for the open file; BuildSelectionStates
    /// refreshes the backing field from the selected configuration.
    /// </summary>
    public HippoDataNetDll.CConfigurationNet Configuration
    {
        get { return m_Configuration; }
    }
    public CPropDataAcqDriverNet DataAcqDriver
    {
        get { return m_DataAcq; }
        private set { m_DataAcq = value; }
    }

    /// <summary>
    /// The public setters here and on Filter, DrugRecording, WashoutRecording, Perfusion and
    /// IoCurveResults let callers swap the objects, but OpenDataFile overwrites all of them with
    /// freshly loaded ones on each open.
    /// </summary>
    public CPropStimulusNet Stimulus
    {
        get { return m_PropStimulus; }
        set { m_PropStimulus = value; }
    }

    public CPropFilterNet Filter
    {
        get { return m_PropFilter; }
        set { m_PropFilter = value; }
    }
    public CPropDrugRecordingNet DrugRecording
    {
        get { return m_DrugRecording; }
        set { m_DrugRecording = value; }
    }
    public CPropWashoutRecordingNet WashoutRecording
    {
        get { return m_WashoutRecording; }
        set { m_WashoutRecording = value; }
    }
    public CPropUserInterface UserInterface
    {
        get { return m_PropUI; }
        private set { m_PropUI = value; }
    }
    /// <summary>
    /// Replaced twice per file: OpenDataFile creates it and loads it from the archive, and
    /// ConfigureRoiAndParamPlots swaps in a new analyzer, which is why ProcessSweep and RunAnalysis
    /// hand the current instance to the recorder each time.
    /// </summary>
    public CPropAnalyzerNet Analyzer
    {
        get { return m_PropAnalyzer; }
        private set { m_PropAnalyzer = value; }
    }
    public CPropExpSliceNet ExpSlice
    {
        get { return m_PropExperimentSlice; }
        private set { m_PropExperimentSlice = value; }
    }
    public CPropExpMeaNet ExpMea
    {
        get { return m_PropExpMea; }
        private set { m_PropExpMea = value; }
    }
    public CPropPerfusionNet Perfusion
    {
        get { return m_PropPerfusion; }
        set { m_PropPerfusion = value; }
    }
    /// <summary>
    /// Null after opening a file whose archive has no IO curve block (Load returned non-zero), so
    /// callers need a null check.
    /// </summary>
    public CPropIOCurveResultsNet IoCurveResults
    {
        get { return m_PropIOCurveResults; }
        set { m_PropIOCurveResults = value; }
    }
    public CPropChannelsNet Channels
    {
        get { return m_Channels; }
        private set { m_Channels = value; }
    }
    public CPropImageInfoNet ImageInfo
    {
        get { return m_ImageInfo; }
    }

    //objects
    private bool m_ShowSmoothedPathway1 = true;
    /// <summary>
    /// Together with the pathway 1 flag above, defaults to true and is read again from the settings
    /// INI each time a file is opened.
    /// </summary>
    private bool m_ShowSmoothedPathway2 = true;
    /// <summary>
    /// When true, RunAnalysis clears the ROI plot before each sweep and LoadSweep draws each
    /// smoothed sweep into it; when false only the parameter plot is updated. Read from the results
    /// INI on each open.
    /// </summary>
    private bool m_PlotEachAnalysedSweep = true;

    public MainForm Window;
    /// <summary>
    /// Polled by RunAnalysis before each task and after each sweep index; setting it from elsewhere
    /// stops the run once the sweep in progress has been read for all slices. RunAnalysis resets it
    /// to false on entry.
    /// </summary>
    public bool StopRequested;
    /// <summary>
    /// Path of the file currently open; null or empty means none, which makes saveAnalyzerSettings
    /// return without writing.
    /// </summary>
    public string FilePath;
    /// <summary>
    /// Filled by PlotRelativeValues with relative values per slice and per task, and cleared at the
    /// start of each such replot.
    /// </summary>
    public CAllRelativeValues RelativeValues;

    /// <summary>
    /// Available configurations, read from the common data directory on each open; the one named in
    /// the data file is selected on it.
    /// </summary>
    private CConfigurationsNet m_ConfigurationsNet;
    private HippoDataNetDll.CConfigurationNet m_Configuration;

    /// <summary>
    /// Reader of the open file; closed and disposed before a new file replaces it, and used for all
    /// sweep reads.
    /// </summary>
    private CHippoDataReaderNet m_DataReaderNet;

    private CPropExpGeneralNet m_PropExpGeneral;
    private CPropExpAnimalNet m_PropExpAnimal;
    private CPropImageInfoNet m_ImageInfo;

    private CPropBaselineRecordingNet m_PropBaselineRecording;
    /// <summary>
    /// Three HFS and, below, three LTP recordings, loaded in archive order and also entered in
    /// m_PropRecordings under the task that GetHFSTask or GetLTPTask returns for index 0 to 2.
    /// </summary>
    private CPropHFSNet[] m_PropHFS;
    private CPropLTPRecordingNet[] m_PropLTPRecordings;
    private CPropDrugRecordingNet m_DrugRecording;
    private CPropWashoutRecordingNet m_WashoutRecording;
    /// <summary>
    /// Maps each experiment phase to its recording: BASELINE, three HFS tasks, DRUGPHASE, three LTP
    /// tasks and WASHOUT, nine entries per opened file. Null before the first open.
    /// </summary>
    private Dictionary<CPropTaskNet.enTask, CPropRecordingNet> m_PropRecordings;

    private HippoDataNetDll.CMeaLayoutNet m_MeaLayout;

    private CPropDataAcqDriverNet m_DataAcq;
    private CPropStimulusNet m_PropStimulus;
    private CPropFilterNet m_PropFilter;
    private CPropUserInterface m_PropUI;
    private CPropAnalyzerNet m_PropAnalyzer;
    private CPropExpSliceNet m_PropExperimentSlice;
    private CPropExpMeaNet m_PropExpMea;
    private CPropPerfusionNet m_PropPerfusion;
    private CPropIOCurveResultsNet m_PropIOCurveResults;
    private CPropChannelsNet m_Channels;
    private CAnalyzerResults m_AnalyzerResults;

    /// <summary>
    /// Created with AnalyzerResults; ProcessResponse on it analyzes a slice held in a frame, and
    /// the peak and parameter plots are handed AnalyzerResults right after.
    /// </summary>
    private ExperimentRecorder m_SweepAnalyzer;
    /// <summary>
    /// Configured from the file's filter interval and order, and again by SetFilterParams; it
    /// smooths a slice inside a frame, which GetSliceSmoothed then returns.
    /// </summary>
    private SmoothingFilter m_Filter;

    /// <summary>
    /// Id read from the file; together with the file path it names the per-file analyzer settings
    /// file, so it must still hold the previous file's id when saveAnalyzerSettings runs during the
    /// next open.
    /// </summary>
    private Guid m_GuidNum;

    /// <summary>
    /// Plain flag set through SetBusy and read through IsBusy; nothing in this class changes it on
    /// its own.
    /// </summary>
    private bool m_IsBusy;

    /// <summary>
    /// Sweep infos per slice (sweep id, index, task, pathway, timestamp) collected by LoadSweep
    /// during RunAnalysis and cleared at its start; SetBaselinePhaseNames reads the middle of the
    /// baseline phase from it.
    /// </summary>
    private CAllSweepInfoCache m_CacheCalcSweepInfos = new CAllSweepInfoCache();

    /// <summary>
    /// ctor
    /// </summary>
    /// <param name="window"></param>
    public AnalysisSession(MainForm window)
    {
        // Only the window, user interface properties and relative values exist after construction;
        // each file-dependent object is created by OpenDataFile.
        Window = window;

        UserInterface = new CPropUserInterface();

        RelativeValues = new CAllRelativeValues();
    }

    /// <summary>
    /// Opens the data file and fills all data with the recording parameters, after reading the file.
    /// </summary>
    /// <param name="filename"></param>
    /// <returns></returns>
    public bool OpenDataFile(string filename)
    {
        // A new configuration list is built on every open; failing to read it from the common data
        // directory returns false before the previous reader is closed.
        m_ConfigurationsNet = new CConfigurationsNet();
        string lstr_CommonDataDir;
        int li_Retval = 1;

        lstr_CommonDataDir = AppPaths.CommonDataDirectory();
        li_Retval = m_ConfigurationsNet.ReadAvailableConfigurations(lstr_CommonDataDir);
        if (li_Retval != 0)
        {
            MessageBox.Show(string.Format(StringTable.LookupString(32554), lstr_CommonDataDir));
            return false;
        }

        // The previous reader's raw files are closed and the reader disposed before the new one
        // replaces it.
        if (null != m_DataReaderNet)
        {
            m_DataReaderNet.CloseRawDataFiles();
            m_DataReaderNet.Dispose();
        }
        m_DataReaderNet = new CHippoDataReaderNet();
        m_DataReaderNet.SetFilename(filename);

        try
        {
            // A parameter file error from the reader is shown and ends the open with false;
            // exceptions of other types are not caught here.
            m_DataReaderNet.ReadParameterFile();
        }
        catch (ExcDataReaderNet lE_ReadError)
        {
            MessageBox.Show(lE_ReadError.Message);
            return false;
        }

        // Raw data files are opened only after the parameter file was read without error.
        m_DataReaderNet.OpenRawDataFiles();

        // store the settings of the previously opened file
        saveAnalyzerSettings();

        // FilePath and m_GuidNum still describe the previous file when saveAnalyzerSettings runs
        // just above, so these assignments must stay after that call; on the first open FilePath
        // is null and nothing is saved.
        FilePath = filename;

        string selectedConfiguration;

        // The id string from the file is parsed into a Guid; the Guid constructor throws
        // FormatException if the string is not in a Guid format.
        m_GuidNum = new System.Guid(m_DataReaderNet.GetGuidAsString());

        AnalyzerConfigFile vlocConfigFile = new AnalyzerConfigFile();
        string vlocFileNameUIConfig;
        bool vlocIsUIConfigAvail = false;

        // Saved settings for this file are looked up by path and id; when LoadConfig fails, the
        // analyzer keeps what the archive holds and only a trace line is written.
        vlocFileNameUIConfig = AppPaths.GetAnalyzerSettingsFilePath(filename, m_GuidNum);
        vlocConfigFile.PropAnalyzer = Analyzer;
        if (vlocConfigFile.LoadConfig(vlocFileNameUIConfig))
        {
            vlocIsUIConfigAvail = true;
        }
        else
        {
            vlocIsUIConfigAvail = false;
            Trace.WriteLine(string.Format(StringTable.LookupString(32516), vlocFileNameUIConfig));
        }


        // Get the configuration and load the layouts accordingly
        selectedConfiguration = m_DataReaderNet.GetNameOfSelectedConfiguration();

        // The layout named by the file is searched next among the layouts for the amplifier of
        // this selected configuration.
        m_ConfigurationsNet.SelectConfigurationFromName(selectedConfiguration);

        string selectedLayout = m_DataReaderNet.GetNameOfSelectedLayout();

        m_Configuration = m_ConfigurationsNet.GetSelectedConfiguration();
        MeaLayout = new CMeaLayoutNet();

        // load all layouts (necessary to display amplifier name)
        m_MeaLayout.ReadAvailableLayouts(lstr_CommonDataDir);
        // The first layout whose name matches is selected; a non-zero return from SelectMeaLayout
        // aborts with a message, and no match at all aborts as well.
        bool layoutFileFound = false;
        foreach (LayoutDescNet ldn in m_MeaLayout.GetAvailableMeaLayouts(m_Configuration.Amplifier))
        {
            if (ldn.Name == selectedLayout)
            {
                if (0 == m_MeaLayout.SelectMeaLayout(ldn))
                {
                    layoutFileFound = true;
                    break;
                }
                else
                {
                    MessageBox.Show("Layout File not found: " + ldn.FileName);
                    return false;
                }
            }
        }
        if (!layoutFileFound)
        {
            MessageBox.Show("Error: Requested Layout(" + selectedLayout + ") for file '" + filename + "' not available.");
            return false;
        }


        // The archive is read strictly in sequence, so the order of the Load calls below must
        // match the order in which the blocks were written; moving or skipping one shifts each
        // later block.
        CXMLArchiveNet lArchive = new CXMLArchiveNet(filename, enArchiveMode.enModeRead);
        lArchive.SkipHeader();

        /////////////////////////////
        // File header
        /////////////////////////////
        CXmlFileHeaderNet lHeader = new CXmlFileHeaderNet();
        // The header's file version decides below which blocks exist: the filter block from
        // version 3, the MEA block from version 2, and the drug recording load receives it too.
        lHeader.Load(lArchive);



        /////////////////////////////
        // Recording parameters
        /////////////////////////////

        // CHANNELS
        lArchive.ReadNext();
        Channels = new CPropChannelsNet();
        Channels.Load(lArchive);

        // TASKS level
        DataAcqDriver = new CPropDataAcqDriverNet();
        DataAcqDriver.Load(lArchive);

        int li_TimeStep = DataAcqDriver.GetTimeStepInMuSec();

        Stimulus = new CPropStimulusNet();
        Stimulus.Load(lArchive);

        uint li_StimMode = (uint)Stimulus.GetStimulationMode();

        Filter = new CPropFilterNet();
        // Files before version 3 have no filter block, so nothing is read from the archive and
        // fixed filter parameters are set instead.
        if (lHeader.GetFileVersion() >= 3)
            Filter.Load(lArchive);
        else
            Filter.SetFilterParams(4, 4, 1); //previous default filter params


        m_PropExpGeneral = new CPropExpGeneralNet();
        m_PropExpGeneral.Load(lArchive);

        m_PropExpAnimal = new CPropExpAnimalNet();
        m_PropExpAnimal.Load(lArchive);

        ExpSlice = new CPropExpSliceNet();
        ExpSlice.Load(lArchive);

        ExpMea = new CPropExpMeaNet();
        // Before version 2 the MEA experiment object stays as constructed and no block is
        // consumed.
        if (lHeader.GetFileVersion() >= 2)
            ExpMea.Load(lArchive);

        m_ImageInfo = new CPropImageInfoNet();
        m_ImageInfo.Load(lArchive);

        // PHASES
        m_PropRecordings = new Dictionary<CPropTaskNet.enTask, CPropRecordingNet>();

        // Each phase is loaded in file order and registered under its task, so task-based lookups
        // such as sweep counts, enabled tasks and recording time all go through this map.
        m_PropBaselineRecording = new CPropBaselineRecordingNet();
        m_PropBaselineRecording.Load(lArchive);
        m_PropRecordings.Add(CPropTaskNet.enTask.BASELINE, m_PropBaselineRecording);

        m_PropHFS = new CPropHFSNet[3];

        for (ushort lusI = 0; lusI < 3; ++lusI)
        {
            m_PropHFS[lusI] = new CPropHFSNet();
            m_PropHFS[lusI].Load(lArchive);
            m_PropRecordings.Add(CPropTaskNet.GetHFSTask(lusI), m_PropHFS[lusI]);
        }

        DrugRecording = new CPropDrugRecordingNet();
        DrugRecording.Load(lHeader.GetFileVersion(), lArchive);
        // The header is disposed here because the drug recording is the last reader of its version
        // number.
        lHeader.Dispose();
        m_PropRecordings.Add(CPropTaskNet.enTask.DRUGPHASE, m_DrugRecording);

        m_PropLTPRecordings = new CPropLTPRecordingNet[3];

        for (ushort lusI = 0; lusI < 3; ++lusI)
        {
            m_PropLTPRecordings[lusI] = new CPropLTPRecordingNet();
            m_PropLTPRecordings[lusI].Load(lArchive);
            m_PropRecordings.Add(CPropTaskNet.GetLTPTask(lusI), m_PropLTPRecordings[lusI]);
        }

        WashoutRecording = new CPropWashoutRecordingNet();
        WashoutRecording.Load(lArchive);
        m_PropRecordings.Add(CPropTaskNet.enTask.WASHOUT, m_WashoutRecording);

        /////////////////////////////
        // Data Analysis
        /////////////////////////////
        int li_MilliSecPerBuffer = DataAcqDriver.GetMilliSecondsPerBuffer();

        // Built for the loaded channels with no source analyzer, single pulse and automatic
        // detection, then filled from the archive using the buffer length in milliseconds.
        Analyzer = new CPropAnalyzerNet(Channels, null, true, enDetectionMethod.dmAutomatic);
        Analyzer.Load(lArchive, li_MilliSecPerBuffer);

        // With saved settings, each saved channel's noise threshold overrides the loaded one and
        // the window's dendritic and somatic parameter selections are restored; saved ROIs and
        // parameters are pushed later in SetPlotPropertiesRawData.
        if (vlocIsUIConfigAvail)
        {
            foreach (KeyValuePair<ushort, PulseWidthParams> vloc_Keypair in vlocConfigFile.ChannelSettings.ParamSets)
            {
                Analyzer.SetNoiseThresholdBoth(vloc_Keypair.Key, vloc_Keypair.Value.NoiseThresholdPw1);
            }

            Window.SetSelectedParamDendritic(vlocConfigFile.ChannelSettings.UiConfig.ParamSelectDendritic.ParamSelectIndex);
            Window.SetSelectedParamSomatic(vlocConfigFile.ChannelSettings.UiConfig.ParamSelectSomatic.ParamSelectIndex);
        }



        Perfusion = new CPropPerfusionNet();
        Perfusion.Load(lArchive);

        ///////////////////
        // IO curve
        IoCurveResults = new CPropIOCurveResultsNet();
        if (IoCurveResults.Load(lArchive) != 0)
        {
            IoCurveResults = null; //for old files
        }

        int lActCh = m_ConfigurationsNet.GetSelectedConfiguration().NumberOfHWChannelsPerMEA;
        // Plot ids of the channels are reset from the selected layout's description before the
        // slice-electrodes map is built from the channels.
        Channels.ResetPlotIDs(m_MeaLayout.GetSelectedMeaLayoutDesc().PlotIDs);

        Dictionary<ushort, ushort[]> sliceElectrodesMap = Channels.CreateSliceElectrodesMap();

        // Results and recorder are rebuilt for each file, so results of a previous file are not
        // carried over.
        AnalyzerResults = new CAnalyzerResults(sliceElectrodesMap);

        m_SweepAnalyzer = new ExperimentRecorder(AnalyzerResults);


        m_Filter = new SmoothingFilter();
        // Interval and order come from the file's filter properties, including the fixed values
        // set for files before version 3.
        m_Filter.Configure(Filter.GetInterval(), Filter.GetOrder());


        //read user interface settings from INI
        IniConfigSource vlocSource = new IniConfigSource(AppPaths.ResultsFilePath());
        // GetBoolean falls back to true when the key is absent.
        m_PlotEachAnalysedSweep = vlocSource.Configs[StringTable.LookupString(32444)].GetBoolean(StringTable.LookupString(32432),
            true);

        IniConfigSource vlocOfflineAnalysisSource = new IniConfigSource(AppPaths.SettingsFilePath());
        // The pathway display flags come from the settings INI, not from the results INI read just
        // above.
        m_ShowSmoothedPathway1 = vlocOfflineAnalysisSource.Configs[StringTable.LookupString(32408)].GetBoolean(StringTable.LookupString(32367),
            true);
        m_ShowSmoothedPathway2 = vlocOfflineAnalysisSource.Configs[StringTable.LookupString(32408)]
            .GetBoolean(StringTable.LookupString(32352), true);

        // Runs last, since it configures the raw plot with the driver, channels, analyzer,
        // stimulus, configuration and layout loaded above.
        SetPlotPropertiesRawData(vlocIsUIConfigAvail, vlocConfigFile);

        return true;
    }

    /// <summary>
    /// Reads one sweep of all selected slices and shows it in the active raw data plot
    /// </summary>
    /// <param name="SelTask"></param>
    /// <param name="sweepIndex"></param>
    public void ProcessSweep(CPropTaskNet.enTask SelTask, int sweepIndex)
    {
        // The recorder gets the current driver, analyzer and stimulus objects because
        // ConfigureRoiAndParamPlots may have replaced Analyzer since the last call.
        m_SweepAnalyzer.DataAcqDriver = DataAcqDriver;
        m_SweepAnalyzer.Analyzer = Analyzer;
        m_SweepAnalyzer.Stimulus = Stimulus;

        // Separate frames for the two pathways keep pathway 1 data from being overwritten by the
        // pathway 2 read when both are stimulated.
        ChannelAcquisition vlocFrame_Path1 = new ChannelAcquisition();
        vlocFrame_Path1.ConfigureAcquisition(Channels, DataAcqDriver);

        ChannelAcquisition vlocFrame_Path2 = new ChannelAcquisition();
        vlocFrame_Path2.ConfigureAcquisition(Channels, DataAcqDriver);

        DataPlotRaw vlocPlot;
        // On the analyzer tab the ROI plot is the target and responses are also analyzed and their
        // peaks drawn; otherwise only the raw data plot is filled.
        if (Window.AnalyzerTabIsSelected())
            vlocPlot = Window.RoiPlot;
        else
            vlocPlot = Window.RawDataPlotSelect;

        vlocPlot.ClearAllData();
        // Slices come from the chosen plot's own channel object, which for the ROI plot is the one
        // built in ConfigureRoiAndParamPlots.
        ushort[] vlocSelSlices = vlocPlot.PropChannels.GetSelectedSliceIDs();

        for (int vlocSliceIdx = 0; vlocSliceIdx < vlocSelSlices.Length; vlocSliceIdx++)
        {
            ushort vlocSlice = vlocSelSlices[vlocSliceIdx];

            // HFS sweeps are read for both pathways at once and plotted unsmoothed and unanalyzed,
            // and the rest of the loop body is skipped.
            if (CPropTaskNet.IsHFSTask(SelTask))
            {
                int[] li_data;
                long ll_timestamp;
                int li_sweepId;

                m_DataReaderNet.ReadSweep(vlocSlice, SelTask, sweepIndex, false, out li_data, out ll_timestamp, out li_sweepId);
                vlocPlot.OnNewRawData(vlocSlice, sweepIndex, CPropStimulusNet.enStimulusPathway.PathwayBoth, li_data, ll_timestamp, li_sweepId);
                continue;
            }

            // At most one of the three pathway cases applies per slice: pathway 1 only, pathway 2
            // only, or both; with neither selected only HFS data is plotted.
            if (Stimulus.GetStimPathway1Selected() && !Stimulus.GetStimPathway2Selected())
            {
                int liSweepId;
                long llTimestamp;
                ReadAndFilterSweep(SelTask, false, sweepIndex, vlocFrame_Path1, CPropStimulusNet.enStimulusPathway.Pathway1, false,
                    vlocSelSlices, vlocSliceIdx, out liSweepId, out llTimestamp);
                // These flags choose between the smoothed trace and the plain samples of the
                // frame, one flag for each pathway.
                if (m_ShowSmoothedPathway1)
                    vlocPlot.OnNewRawData(vlocSlice, sweepIndex, CPropStimulusNet.enStimulusPathway.Pathway1, vlocFrame_Path1.GetSliceSmoothed(vlocSlice), llTimestamp, liSweepId);
                else
                    vlocPlot.OnNewRawData(vlocSlice, sweepIndex, CPropStimulusNet.enStimulusPathway.Pathway1, vlocFrame_Path1.GetSliceSamples(vlocSlice), llTimestamp, liSweepId);

                // vlocPlot is RoiPlot here, so the cast relies on the ROI plot being a
                // DataPlotRawRoi.
                if (Window.AnalyzerTabIsSelected())
                {
                    m_SweepAnalyzer.ProcessResponse(vlocSlice, vlocFrame_Path1);
                    ((DataPlotRawRoi)vlocPlot).PlotDetectedPeaks(SelTask, CPropStimulusNet.enStimulusPathway.Pathway1, vlocSlice, AnalyzerResults, liSweepId);
                }
            }

            if (!Stimulus.GetStimPathway1Selected() && Stimulus.GetStimPathway2Selected())
            {
                int liSweepId;
                long llTimestamp;
                ReadAndFilterSweep(SelTask, false, sweepIndex, vlocFrame_Path2, CPropStimulusNet.enStimulusPathway.Pathway2, false,
                    vlocSelSlices, vlocSliceIdx, out liSweepId, out llTimestamp);
                if (m_ShowSmoothedPathway2)
                    vlocPlot.OnNewRawData(vlocSlice, sweepIndex, CPropStimulusNet.enStimulusPathway.Pathway2, vlocFrame_Path2.GetSliceSmoothed(vlocSlice), llTimestamp, liSweepId);
                else
                    vlocPlot.OnNewRawData(vlocSlice, sweepIndex, CPropStimulusNet.enStimulusPathway.Pathway2, vlocFrame_Path2.GetSliceSamples(vlocSlice), llTimestamp, liSweepId);

                if (Window.AnalyzerTabIsSelected())
                {
                    m_SweepAnalyzer.ProcessResponse(vlocSlice, vlocFrame_Path2);
                    ((DataPlotRawRoi)vlocPlot).PlotDetectedPeaks(SelTask, CPropStimulusNet.enStimulusPathway.Pathway2, vlocSlice, AnalyzerResults, liSweepId);
                }
            }

            // Leaves the iteration unless both pathways are stimulated, which ends the
            // single-pathway cases handled above.
            if (!Stimulus.GetStimPathway1Selected() || !Stimulus.GetStimPathway2Selected())
                continue;

            int liBothSweepId;
            long llBothTimestamp;
            // With both pathways, pathway 1 is read with the both flag set; a return of 0 samples
            // only writes a trace line, and the pathway 2 read is still tried.
            if (ReadAndFilterSweep(SelTask, true, sweepIndex, vlocFrame_Path1, CPropStimulusNet.enStimulusPathway.Pathway1, false,
                vlocSelSlices, vlocSliceIdx, out liBothSweepId, out llBothTimestamp) == 0)
            {
                Trace.WriteLine(string.Format(StringTable.LookupString(32369), SelTask, liBothSweepId));
            }
            else
            {
                if (m_ShowSmoothedPathway1)
                    vlocPlot.OnNewRawData(vlocSlice, sweepIndex, CPropStimulusNet.enStimulusPathway.Pathway1, vlocFrame_Path1.GetSliceSmoothed(vlocSlice), llBothTimestamp, liBothSweepId);
                else
                    vlocPlot.OnNewRawData(vlocSlice, sweepIndex, CPropStimulusNet.enStimulusPathway.Pathway1, vlocFrame_Path1.GetSliceSamples(vlocSlice), llBothTimestamp, liBothSweepId);

                if (Window.AnalyzerTabIsSelected())
                {
                    m_SweepAnalyzer.ProcessResponse(vlocSlice, vlocFrame_Path1);
                    ((DataPlotRawRoi)vlocPlot).PlotDetectedPeaks(SelTask, CPropStimulusNet.enStimulusPathway.Pathway1, vlocSlice, AnalyzerResults, liBothSweepId);
                }
            }

            // Pathway 2 may have fewer sweeps than pathway 1; with 10 and 9 sweeps, index 9 has no
            // pathway 2 sweep and is skipped here.
            if (sweepIndex >= GetSweepCount(SelTask, CPropStimulusNet.enStimulusPathway.Pathway2))
                continue;

            // The pathway 2 read uses aReadNext, so it takes the sweep that follows the pathway 1
            // read just done for this slice and does not use sweepIndex.
            if (ReadAndFilterSweep(SelTask, true, sweepIndex, vlocFrame_Path2, CPropStimulusNet.enStimulusPathway.Pathway2, true,
                vlocSelSlices, vlocSliceIdx, out liBothSweepId, out llBothTimestamp) == 0)
            {
                Trace.WriteLine(string.Format(StringTable.LookupString(32314), SelTask, liBothSweepId));
                continue;
            }

            if (m_ShowSmoothedPathway2)
                vlocPlot.OnNewRawData(vlocSlice, sweepIndex, CPropStimulusNet.enStimulusPathway.Pathway2, vlocFrame_Path2.GetSliceSmoothed(vlocSlice), llBothTimestamp, liBothSweepId);
            else
                vlocPlot.OnNewRawData(vlocSlice, sweepIndex, CPropStimulusNet.enStimulusPathway.Pathway2, vlocFrame_Path2.GetSliceSamples(vlocSlice), llBothTimestamp, liBothSweepId);

            if (Window.AnalyzerTabIsSelected())
            {
                m_SweepAnalyzer.ProcessResponse(vlocSlice, vlocFrame_Path2);
                ((DataPlotRawRoi)vlocPlot).PlotDetectedPeaks(SelTask, CPropStimulusNet.enStimulusPathway.Pathway2, vlocSlice, AnalyzerResults, liBothSweepId);
            }
        }
    }

    /// <summary>
    /// reads one sweep of a slice into the frame and smooths it
    /// </summary>
    private int ReadAndFilterSweep(CPropTaskNet.enTask SelTask, bool aBothPathways, int sweepIndex, ChannelAcquisition aFrame,
        CPropStimulusNet.enStimulusPathway aSelPathway, bool aReadNext, ushort[] aSelChannels, int aSelChannelIndex,
        out int sweepIdOneSweep, out long timeOneSweep)
    {
        // Returns the number of samples read; an empty read is not smoothed, and callers treat 0
        // as a failed read.
        int vlocSweepSize = ReadOneSweepIntoFrame(aSelChannels[aSelChannelIndex], out sweepIdOneSweep, out timeOneSweep,
            aReadNext, SelTask, aSelPathway, sweepIndex, aBothPathways, aFrame);
        if (vlocSweepSize > 0)
        {
            m_Filter.SmoothSlice(aSelChannels[aSelChannelIndex], aFrame);
        }
        return vlocSweepSize;
    }

    /// <summary>
    /// Updates both the stored filter properties and the live smoothing filter, so later reads in
    /// ProcessSweep and RunAnalysis use the new values without reopening the file.
    /// </summary>
    public void SetFilterParams(int aOrder, int aInterval)
    {
        Filter.SetFilterParams(aInterval, aInterval, aOrder);
        m_Filter.Configure(aInterval, aOrder);
    }

    /// <summary>
    /// calculate the total recording time of the recorded tasks
    /// </summary>
    /// <returns></returns>
    private long GetTotalRecordingTime()
    {
        long llTotalRecordingTime = 0;

        // Sums GetActualRecordingTime over the enabled non-HFS tasks; with BASELINE, HFS1 and LTP1
        // enabled only BASELINE and LTP1 add time. Each summed recording must be a CPropTimingNet
        // for the cast to succeed.
        List<CPropTaskNet.enTask> listTasks = GetEnabledTasks();
        foreach (var vlocTask in listTasks)
        {
            if (vlocTask == CPropTaskNet.enTask.HFS1)
                continue;

            if (vlocTask == CPropTaskNet.enTask.HFS2)
                continue;

            if (vlocTask == CPropTaskNet.enTask.HFS3)
                continue;

            llTotalRecordingTime += ((CPropTimingNet)m_PropRecordings[vlocTask]).GetActualRecordingTime();
        }

        return llTotalRecordingTime;
    }

    public List<CPropTaskNet.enTask> GetEnabledTasks()
    {
        List<CPropTaskNet.enTask> outputList = new List<CPropTaskNet.enTask>();

        // Before any file is open the map is null and the list is empty.
        if (m_PropRecordings == null)
            return outputList;

        // Order follows GetExperimentPhases rather than the map, and FindBaselineTask relies on it
        // to pick the first baseline-like phase.
        foreach (var vloctask in CPropTaskNet.GetExperimentPhases())
        {
            if (!m_PropRecordings.ContainsKey(vloctask))
                continue;
            if (m_PropRecordings[vloctask].IsRecordingEnabled())
                outputList.Add(vloctask);
        }

        return outputList;
    }

    /// <summary>
    /// returns the recording of the task
    /// </summary>
    /// <returns></returns>
    public CPropRecordingNet GetRecording(CPropTaskNet.enTask aTask)
    {
        // The dictionary indexer throws KeyNotFoundException for a task that is not in the map,
        // unlike GetSweepCount, which returns 0.
        return m_PropRecordings[aTask];
    }

    public int GetTotalSweepCount()
    {
        // Adds GetSweepCountForTask for each enabled task; a task with 20 pathway 1 and 19 pathway
        // 2 sweeps adds 20, not 39.
        int output = 0;

        List<CPropTaskNet.enTask> listTasks = GetEnabledTasks();
        foreach (var vlocTask in listTasks)
        {
            output += GetSweepCountForTask(vlocTask);
        }

        return output;

    }

    /// <summary>
    /// Needs an opened file, since m_PropRecordings is used without a null check; the count is for
    /// the one pathway asked for.
    /// </summary>
    public int GetSweepCount(CPropTaskNet.enTask SelTask, CPropStimulusNet.enStimulusPathway aCurSelPath)
    {
        // A task that is not in the map, such as NIL, counts as having no sweeps.
        if (!m_PropRecordings.ContainsKey(SelTask))
            return 0;
        return m_PropRecordings[SelTask].GetNumberOfSweeps(aCurSelPath);
    }

    /// <summary>
    /// builds the stimulation selection state of every layout position
    /// </summary>
    public CPropChannelsNet.enSelStates[] BuildSelectionStates(LayoutNet[] aLayout)
    {
        // Positions whose layout entry has a zero Stim value start as empty, all others as normal.
        CPropChannelsNet.enSelStates[] vlocStates = new CPropChannelsNet.enSelStates[aLayout.Length];

        for (int vlocIdx = 0; vlocIdx < aLayout.Length; ++vlocIdx)
        {
            if (aLayout[vlocIdx].Stim != 0)
                vlocStates[vlocIdx] = CPropChannelsNet.enSelStates.SSNormal;
            else
                vlocStates[vlocIdx] = CPropChannelsNet.enSelStates.SSEmpty;
        }

        // Refreshes m_Configuration from the selected configuration before it maps channels to
        // electrodes.
        m_Configuration = m_ConfigurationsNet.GetSelectedConfiguration();

        ushort[] vlocSelForStim = Channels.GetSelectedForStimPathway1();
        for (int vlocIdx = 0; vlocIdx < vlocSelForStim.Length; ++vlocIdx)
        {
            // Channel ids are 1-based while GetElectrodeNumber takes a 0-based index: channel 5
            // becomes index 4, whose electrode number is then mapped to its position in the
            // layout.
            int vlocChannelIdx = vlocSelForStim[vlocIdx] - 1;
            int vlocElectrode = m_Configuration.GetElectrodeNumber(vlocChannelIdx);
            int vlocLayoutIdx = m_MeaLayout.GetMeaLayoutIndex(vlocElectrode);
            vlocStates[vlocLayoutIdx] = CPropChannelsNet.enSelStates.SSSelectedLeft;
        }

        // Pathway 2 is applied after pathway 1, so a position selected for both ends up as
        // SSSelectedRight.
        vlocSelForStim = Channels.GetSelectedForStimPathway2();
        for (int vlocIdx = 0; vlocIdx < vlocSelForStim.Length; ++vlocIdx)
        {
            int vlocChannelIdx = vlocSelForStim[vlocIdx] - 1;
            int vlocElectrode = m_Configuration.GetElectrodeNumber(vlocChannelIdx);
            int vlocLayoutIdx = m_MeaLayout.GetMeaLayoutIndex(vlocElectrode);
            vlocStates[vlocLayoutIdx] = CPropChannelsNet.enSelStates.SSSelectedRight;
        }

        return vlocStates;
    }

    /// <summary>
    /// Set the layout for the raw data plot window, calculate rows and columns and initialize ROIs
    /// </summary>
    /// <param name="aHasSavedSettings"></param>
    /// <param name="aConfigFile"></param>
    private void SetPlotPropertiesRawData(bool aHasSavedSettings, AnalyzerConfigFile aConfigFile)
    {
        // The raw data plot gets driver and channels first; the buffer length is needed for ROI
        // initialisation below.
        Window.RawDataPlotSelect.PropDataAcqDriver = DataAcqDriver;
        Window.RawDataPlotSelect.PropChannels = Channels;
        int li_buffMsec = DataAcqDriver.GetMilliSecondsPerBuffer();

        // With saved settings, the saved ROIs and analyzer parameters replace those loaded from
        // the archive; otherwise ROIs come from the paradigm and the stimulus timing.
        if (aHasSavedSettings)
        {
            NetDataMapper.PushRawDataRois(Analyzer, aConfigFile.ChannelSettings.RawDataRois);
            NetDataMapper.PushAnalyzerParams(Analyzer, aConfigFile.ChannelSettings.ParamSets);
        }
        else //Wenn die Daten von einer neuen Messung sind, dann die Analyzer einstellen
        {
            if (Stimulus.GetStimulusParadigm() == CPropStimulusNet.enStimulusParadigm.spSinglePulse)
            {
                Analyzer.ROIsSetSinglePulse();
            }
            else if (Stimulus.GetStimulusParadigm() == CPropStimulusNet.enStimulusParadigm.spPairedPulse)
            {
                Analyzer.ROIsSetPairedPulse();
            }

            // The ROI window runs from the pre-stimulus duration to that plus the paired-pulse
            // interval; with 10 and 50 it covers 10 to 60. A paradigm that is neither single nor
            // paired pulse gets no ROI preset but still gets this window.
            int liStimStartTimeIndex = DataAcqDriver.GetPreStimulusDuration();
            int liStimEndTimeIndex = DataAcqDriver.GetPreStimulusDuration() + Stimulus.GetPairedPulseISI();

            Analyzer.InitRois(liStimStartTimeIndex, liStimEndTimeIndex, li_buffMsec);

        }



        Window.RawDataPlotSelect.PropUserInterface = UserInterface;
        Window.RawDataPlotSelect.PropAnalyzer = Analyzer;
        Window.RawDataPlotSelect.Configuration = m_Configuration;
        Window.RawDataPlotSelect.MeaLayout = MeaLayout;

        //rows / cols
        int rows = MeaLayout.GetDisplayRows();    // rows
        // Grid size comes from the selected layout; CreatePlots must follow the Rows and Cols
        // assignments.
        int cols = MeaLayout.GetDisplayCols();    // cols

        Window.RawDataPlotSelect.Rows = rows;
        Window.RawDataPlotSelect.Cols = cols;
        Window.RawDataPlotSelect.CreatePlots();
        Window.RawDataPlotSelect.MaxNumberOfSelElectrodes = 4;
    }

    /// <summary>
    /// create the ROI and parameter plots
    /// </summary>
    public void ConfigureRoiAndParamPlots()
    {
        // A separate channel object built from Channels is changed below and given to the ROI and
        // parameter plots; Channels itself is only read.
        CPropChannelsNet vlocChannels = new CPropChannelsNet(Channels);
        ushort[] vlocSelForMeas = Channels.GetSelectedForMeasurement();
        ushort[] vlocSelForStimPath1 = Channels.GetSelectedForStimPathway1();
        ushort[] vlocSelForStimPath2 = Channels.GetSelectedForStimPathway2();

        // Slice ids run from 1 to GetMaxSliceNumber; each slice is first deselected, marked normal
        // for stimulation and given plot id ushort.MaxValue, a value the measured slices below do
        // not get.
        uint vlocMaxSliceNum = Channels.GetMaxSliceNumber();

        //init all first
        for (uint vlocIdx = 0; vlocIdx < vlocMaxSliceNum; ++vlocIdx)
        {
            vlocChannels.SetSelect((ushort)(vlocIdx + 1), false);
            vlocChannels.SetSelectForStimulation((ushort)(vlocIdx + 1), CPropChannelsNet.enSelStates.SSNormal);
            vlocChannels.SetPlotID((ushort)(vlocIdx + 1), ushort.MaxValue);
        }

        //stim sliceIds
        for (uint vlocIdx = 0; vlocIdx < vlocSelForStimPath1.Length; ++vlocIdx)
        {
            vlocChannels.SetSelectForStimulation(vlocSelForStimPath1[vlocIdx], CPropChannelsNet.enSelStates.SSSelectedLeft);
        }
        // Applied after pathway 1, so a slice stimulated on both pathways ends as SSSelectedRight.
        for (uint vlocIdx = 0; vlocIdx < vlocSelForStimPath2.Length; ++vlocIdx)
        {
            vlocChannels.SetSelectForStimulation(vlocSelForStimPath2[vlocIdx], CPropChannelsNet.enSelStates.SSSelectedRight);
        }

        //selected for measurement sliceIds
        ushort vlocPlotId;
        ushort vlocPlotCount;
        // Measured slices get plot ids in list order: with [3, 7], slice 3 gets 0 and slice 7 gets
        // 1, and only these are selected.
        for (vlocPlotCount = (ushort)vlocSelForMeas.Length, vlocPlotId = 0; vlocPlotId < vlocPlotCount; ++vlocPlotId)
        {
            vlocChannels.SetPlotID(vlocSelForMeas[vlocPlotId], vlocPlotId);
            vlocChannels.SetSelect(vlocSelForMeas[vlocPlotId], true);
        }

        Window.RoiPlot.PropUserInterface = UserInterface;
        Window.RoiPlot.PropDataAcqDriver = DataAcqDriver;
        Window.RoiPlot.PropChannels = vlocChannels;
        Window.RoiPlot.PropStimulus = Stimulus;

        // Paired pulse gives false; single pulse and any other paradigm keep the default true.
        bool vlocIsSinglePulse = true;
        if (Stimulus.GetStimulusParadigm() == CPropStimulusNet.enStimulusParadigm.spSinglePulse)
        {
            vlocIsSinglePulse = true;
        }
        else if (Stimulus.GetStimulusParadigm() == CPropStimulusNet.enStimulusParadigm.spPairedPulse)
        {
            vlocIsSinglePulse = false;
        }

        // Analyzer is replaced here by one built from the channel object above and the raw data
        // plot's analyzer; the ROI plot gets the new one, while the raw data plot is not given it
        // here.
        Analyzer = new CPropAnalyzerNet(vlocChannels, Window.RawDataPlotSelect.PropAnalyzer, vlocIsSinglePulse, enDetectionMethod.dmAutomatic);
        Window.RoiPlot.PropAnalyzer = Analyzer;
        Window.RoiPlot.Configuration = m_Configuration;
        Window.RoiPlot.MeaLayout = MeaLayout;

        //rows / cols
        int vlocRows = Channels.GetSelectedForMeasurement().Length;    // rows
        int vlocCols = 1;    // cols


        Window.RoiPlot.Rows = vlocRows;
        Window.RoiPlot.Cols = vlocCols;

        //plot colors
        string vlocAppIni = AppPaths.ResultsFilePath();
        IniConfigSource vlocAppSource = new IniConfigSource(vlocAppIni);

        Color[] plotcolor = new Color[2];
        // Colors are read as ARGB integers from the results INI, with fixed fallbacks when the key
        // is missing.
        Color roiColor1 = Color.FromArgb(vlocAppSource.Configs[StringTable.LookupString(32220)].GetInt(StringTable.LookupString(32212), -65536)); //Red
        Color roiColor2 = Color.FromArgb(vlocAppSource.Configs[StringTable.LookupString(32220)].GetInt(StringTable.LookupString(32170), -16711936)); // Lime

        plotcolor[0] = roiColor1;
        plotcolor[1] = roiColor2;

        Window.RoiPlot.CreatePlots(plotcolor);//Oscilloscope-Grid

        DataPlotParam dpParam = Window.ParamPlot;

        dpParam.PropUserInterface = UserInterface;

        dpParam.PropChannels = vlocChannels;

        dpParam.Configuration = m_Configuration;
        dpParam.MeaLayout = MeaLayout;
        dpParam.Rows = Channels.GetSelectedForMeasurement().Length; // Plotrows = slices
        dpParam.Cols = 1;

        IniConfigSource vlocPlotSource = new IniConfigSource(vlocAppIni);

        // Marker size falls back to 2 when the key is missing.
        int plot_point_size = vlocPlotSource.Configs[StringTable.LookupString(32160)].GetInt(StringTable.LookupString(32182), 2);


        dpParam.MarkerSize = plot_point_size;
        dpParam.CreatePlots();
        // PARAM_TIME_AXIS_RESOLUTION is a day in microseconds. If the recording time is in
        // microseconds, the x axis ends at the total in days; for example, 4.32e10 gives 0.5.
        dpParam.SetXAxesScaleRange(0.0, GetTotalRecordingTime() / CLTPAnalyzerGlobal.PARAM_TIME_AXIS_RESOLUTION);
    }

    /// <summary>
    /// event to propagate the index of the last completed sweep (e.g. to show the progress)
    /// </summary>
    public event SweepCompletedHandler SweepCompleted;
    private void OnSweepCompleted(object sender, int sweepIndex)
    {
        // With no subscribers nothing is called; sweepIndex restarts at 0 for each task, so
        // receivers get indices within the current task.
        if (SweepCompleted != null)
        {
            SweepCompleted(sender, sweepIndex);
        }
    }

    /// <summary>
    /// Load and analyze all recorded sweeps and plot them into the plot windows
    /// </summary>
    public void RunAnalysis()
    {
        // The stop flag is cleared first, so a stop requested before this call has no effect.
        StopRequested = false;

        // Hands the recorder the current objects, as ConfigureRoiAndParamPlots may have replaced
        // Analyzer.
        m_SweepAnalyzer.DataAcqDriver = DataAcqDriver;
        m_SweepAnalyzer.Analyzer = Analyzer;
        m_SweepAnalyzer.Stimulus = Stimulus;

        // Slices come from the ROI plot's channel object, so ConfigureRoiAndParamPlots must have
        // run before.
        ushort[] vlocSelSlices = Window.RoiPlot.PropChannels.GetSelectedSliceIDs();
        List<CPropTaskNet.enTask> listTasks = GetEnabledTasks();

        //need to reset plot
        Window.ParamPlot.ClearAllData();
        // Previous results, parameter points and cached sweep infos are cleared so each run starts
        // from an empty state.
        AnalyzerResults.ClearSweepsExperiment();
        m_CacheCalcSweepInfos.Clear();

        foreach (CPropTaskNet.enTask vlocTaskPath in listTasks)
        {
            if (StopRequested)
            {
                break;
            }
            // The loop runs to the larger of the two pathway counts, and the separate counts are
            // kept to detect a last index that has no pathway 2 sweep.
            int sweepCount = GetSweepCountForTask(vlocTaskPath);

            int sweepCountPathway1 = GetSweepCount(vlocTaskPath, CPropStimulusNet.enStimulusPathway.Pathway1);
            int sweepCountPathway2 = GetSweepCount(vlocTaskPath, CPropStimulusNet.enStimulusPathway.Pathway2);


            for (int sweepIndex = 0; sweepIndex < sweepCount; sweepIndex++)
            {
                // New frames for each sweep index, shared by all slices of that index.
                ChannelAcquisition vlocFrame_Path1 = new ChannelAcquisition();
                vlocFrame_Path1.ConfigureAcquisition(Channels, DataAcqDriver);

                ChannelAcquisition vlocFrame_Path2 = new ChannelAcquisition();
                vlocFrame_Path2.ConfigureAcquisition(Channels, DataAcqDriver);

                if (m_PlotEachAnalysedSweep)
                {
                    Window.RoiPlot.ClearAllData();
                }

                for (int vlocSliceIdx = 0; vlocSliceIdx < vlocSelSlices.Length; vlocSliceIdx++)
                {
                    // HFS sweeps only go through the reader here; they are not stored in a frame,
                    // analyzed or plotted.
                    if (CPropTaskNet.IsHFSTask(vlocTaskPath))
                    {
                        int[] vlocSweep_Samps;
                        long vlocTimestamp;
                        int vlocSweepId;
                        m_DataReaderNet.ReadSweep(vlocSelSlices[vlocSliceIdx], vlocTaskPath, sweepIndex, false, out vlocSweep_Samps, out vlocTimestamp, out vlocSweepId);
                    }
                    else
                    {
                        if (Stimulus.GetStimPathway1Selected() && !Stimulus.GetStimPathway2Selected())
                        {
                            LoadSweep(vlocSelSlices[vlocSliceIdx], vlocTaskPath, CPropStimulusNet.enStimulusPathway.Pathway1, false, sweepIndex, vlocFrame_Path1, false);
                        }

                        if (!Stimulus.GetStimPathway1Selected() && Stimulus.GetStimPathway2Selected())
                        {
                            LoadSweep(vlocSelSlices[vlocSliceIdx], vlocTaskPath, CPropStimulusNet.enStimulusPathway.Pathway2, false, sweepIndex, vlocFrame_Path2, false);
                        }

                        // With both pathways, pathway 1 is read by index and pathway 2 by
                        // ReadNextSweep right after it, so this order must be kept.
                        if (Stimulus.GetStimPathway1Selected() && Stimulus.GetStimPathway2Selected())
                        {
                            LoadSweep(vlocSelSlices[vlocSliceIdx], vlocTaskPath, CPropStimulusNet.enStimulusPathway.Pathway1, true, sweepIndex, vlocFrame_Path1, false);
                            // When the pathway counts differ, the last index gets no pathway 2
                            // read: with 10 and 9 sweeps, sweepCount is 10 and index 9 reads
                            // pathway 1 only.
                            if ((sweepIndex != sweepCount - 1) || (sweepCountPathway1 == sweepCountPathway2))
                            {
                                LoadSweep(vlocSelSlices[vlocSliceIdx], vlocTaskPath, CPropStimulusNet.enStimulusPathway.Pathway2, true, sweepIndex, vlocFrame_Path2, true);
                            }
                        }
                    }
                }

                // A stop takes effect only after all slices of the current index are done; no
                // progress event is raised for that index, and the task loop's own check then ends
                // the outer loop.
                if (StopRequested)
                {
                    break;
                }

                //forward progress
                OnSweepCompleted(this, sweepIndex);
            } // for (int sweepIndex
        }

        // Baseline phase names are set only after a run that was not stopped, while zooming and
        // jumping to the last sweep below happen in either case.
        if (!StopRequested)
            SetBaselinePhaseNames();

        Window.ParamPlot.ZoomToFitX();
        Window.ParamPlot.ZoomToFitY();
        Window.SetNavigationToVeryLastSweep();
    }

    /// <summary>
    /// plots the parameters of all analyzed sweeps
    /// </summary>
    public void PlotAllPeaks()
    {
        // Redraws the parameter plot from AnalyzerResults alone, without reading the file, so it
        // shows what the last RunAnalysis stored.
        Window.ParamPlot.ClearAllData();

        ushort[] vlocSelSlices = Window.RoiPlot.PropChannels.GetSelectedSliceIDs();
        foreach (CPropTaskNet.enTask vlocTaskPath in GetEnabledTasks())
        {
            if (CPropTaskNet.IsHFSTask(vlocTaskPath))
                continue;

            int sweepCount = GetSweepCountForTask(vlocTaskPath);
            int sweepCountPathway1 = GetSweepCount(vlocTaskPath, CPropStimulusNet.enStimulusPathway.Pathway1);
            int sweepCountPathway2 = GetSweepCount(vlocTaskPath, CPropStimulusNet.enStimulusPathway.Pathway2);

            for (int sweepIndex = 0; sweepIndex < sweepCount; sweepIndex++)
            {
                for (int vlocSliceIdx = 0; vlocSliceIdx < vlocSelSlices.Length; vlocSliceIdx++)
                {
                    if (Stimulus.GetStimPathway1Selected() && !Stimulus.GetStimPathway2Selected())
                    {
                        PlotSweepParams(vlocSelSlices[vlocSliceIdx], vlocTaskPath, sweepIndex, CPropStimulusNet.enStimulusPathway.Pathway1);
                    }

                    if (!Stimulus.GetStimPathway1Selected() && Stimulus.GetStimPathway2Selected())
                    {
                        PlotSweepParams(vlocSelSlices[vlocSliceIdx], vlocTaskPath, sweepIndex, CPropStimulusNet.enStimulusPathway.Pathway2);
                    }

                    if (Stimulus.GetStimPathway1Selected() && Stimulus.GetStimPathway2Selected())
                    {
                        PlotSweepParams(vlocSelSlices[vlocSliceIdx], vlocTaskPath, sweepIndex, CPropStimulusNet.enStimulusPathway.Pathway1);
                        // Same last-index rule as RunAnalysis; the pathway 2 sweep sits at the odd
                        // experiment index, so sweepIndex 4 gives 9, next to 8 for pathway 1.
                        if ((sweepIndex != sweepCount - 1) || (sweepCountPathway1 == sweepCountPathway2))
                        {
                            CSweepNet vlocExperSweep = AnalyzerResults.GetSlice(vlocSelSlices[vlocSliceIdx]).GetElectrode().GetSweepExperiment(vlocTaskPath, sweepIndex * 2 + 1);
                            // A missing stored sweep is skipped, and the pathway plotted is the
                            // one stored in the sweep.
                            if (vlocExperSweep != null)
                            {
                                Window.ParamPlot.PlotCompoundData(vlocTaskPath, vlocSelSlices[vlocSliceIdx], sweepIndex, vlocExperSweep.GetIndex(), CPropStimulusNet.IntToPathway(vlocExperSweep.GetPathway()),
                                    Stimulus.GetStimulusParadigm(), AnalyzerResults);
                            }
                        }
                    }
                }
            }
        }

        Window.ParamPlot.ZoomToFitX();
        Window.ParamPlot.ZoomToFitY();
    }

    private void PlotSweepParams(ushort aSlice, CPropTaskNet.enTask SelTask, int sweepIndex, CPropStimulusNet.enStimulusPathway aSelPathway)
    {
        // Looks up the experiment sweep at the even index 2 × sweepIndex whatever aSelPathway is,
        // and plots with the pathway stored in that sweep; a null lookup plots nothing.
        CSweepNet vlocExperSweep = AnalyzerResults.GetSlice(aSlice).GetElectrode().GetSweepExperiment(SelTask, sweepIndex * 2);
        if (vlocExperSweep == null)
            return;

        Window.ParamPlot.PlotCompoundData(SelTask, aSlice, sweepIndex, vlocExperSweep.GetIndex(), CPropStimulusNet.IntToPathway(vlocExperSweep.GetPathway()),
            Stimulus.GetStimulusParadigm(), AnalyzerResults);
    }

    public void SetBusy(bool request)
    {
        m_IsBusy = request;
    }

    public bool IsBusy()
    {
        return m_IsBusy;
    }

    /// <summary>
    /// replots the parameters relative to the baseline phase
    /// </summary>
    public void UpdateParamPlots()
    {
        CPropTaskNet.enTask vlocBaselineTask = CPropTaskNet.enTask.NIL;
        // Without an enabled baseline, drug or washout phase there is nothing to relate values to,
        // so a message is shown and the plot is left as it is.
        if (!FindBaselineTask(ref vlocBaselineTask))
        {
            MessageBox.Show(StringTable.LookupString(32139));
            return;
        }

        Window.ParamPlot.ResetPlotChannelInfoMap();
        Window.ParamPlot.ClearAllData();
        ushort[] vlocSelSlices = Window.RoiPlot.PropChannels.GetSelectedSliceIDs();
        PlotRelativeValues(vlocSelSlices, vlocBaselineTask);
        Window.ParamPlot.ZoomToFitX();
        Window.ParamPlot.ZoomToFitY();
    }

    public void SetBaselinePhaseNames()
    {
        CPropTaskNet.enTask vlocBaselineTask = CPropTaskNet.enTask.NIL;
        if (!FindBaselineTask(ref vlocBaselineTask))
            return;

        ushort[] vlocSelSlices = Window.RoiPlot.PropChannels.GetSelectedSliceIDs();

        long vlocMiddleOfPhase = 0;
        bool vlocFound = false;
        foreach (ushort vlocSlice in vlocSelSlices)
        {
            // The middle of the baseline phase is taken from the first selected slice that has it
            // in the cache; it is only traced, and each slice gets the task's enum name, such as
            // BASELINE, as its phase name.
            if (m_CacheCalcSweepInfos.GetMiddleOfPhase(vlocSlice, vlocBaselineTask, ref vlocMiddleOfPhase))
            {
                vlocFound = true;
                break;
            }
        }
        // Before any RunAnalysis the cache is empty, so no names are set.
        if (!vlocFound)
            return;

        foreach (ushort vlocSlice in vlocSelSlices)
        {
            Trace.WriteLine(string.Format(StringTable.LookupString(32147), vlocSlice, vlocBaselineTask, vlocMiddleOfPhase));
            Window.ParamPlot.SetRelValueBaselinePhaseName(vlocSlice, vlocBaselineTask.ToString());
        }
    }

    /// <summary>
    /// finds the first recorded task that serves as baseline (baseline, drug or washout)
    /// </summary>
    private bool FindBaselineTask(ref CPropTaskNet.enTask aTask)
    {
        List<CPropTaskNet.enTask> listTasks = GetEnabledTasks();
        bool vlocFound = false;
        // aTask is NIL when nothing is found; otherwise it is the first BASELINE, DRUGPHASE or
        // WASHOUT in GetEnabledTasks order.
        aTask = CPropTaskNet.enTask.NIL;
        foreach (CPropTaskNet.enTask vlocTask in listTasks)
        {
            if (vlocTask == CPropTaskNet.enTask.BASELINE
                || vlocTask == CPropTaskNet.enTask.DRUGPHASE
                || vlocTask == CPropTaskNet.enTask.WASHOUT)
            {
                vlocFound = true;
                aTask = vlocTask;
                break;
            }
        }
        return vlocFound;
    }

    private void PlotRelativeValues(ushort[] aSelSlices, CPropTaskNet.enTask aBaselineTask)
    {
        // Two passes: relative values for each slice and task are computed and stored first, then
        // plotted sweep by sweep.
        RelativeValues.Clear();
        List<CPropTaskNet.enTask> listTasks = GetEnabledTasks();

        foreach (ushort vlocSlice in aSelSlices)
        {
            CRelativeValues vlocRelValues = new CRelativeValues();
            // The first pulse's baseline average for this slice is computed once and used for
            // every task.
            CAnalyzerResults.CBaselineAverage vlocAverage1 = AnalyzerResults.CalcBaselineAverage(aBaselineTask, vlocSlice, CLTPAnalyzerGlobal.PP_INDEX1);
            foreach (CPropTaskNet.enTask vlocTask in listTasks)
            {
                if (!CPropTaskNet.IsHFSTask(vlocTask))
                {
                    AnalyzerResults.CalcRelativeValues(vlocTask, vlocSlice, CLTPAnalyzerGlobal.PP_INDEX1, vlocAverage1, vlocRelValues);
                }
                // In paired-pulse mode the second pulse gets its own baseline average, and its
                // relative values go into the same object.
                if (Stimulus.GetStimulusParadigm() == CPropStimulusNet.enStimulusParadigm.spPairedPulse)
                {
                    CAnalyzerResults.CBaselineAverage vlocAverage2 = AnalyzerResults.CalcBaselineAverage(aBaselineTask, vlocSlice, CLTPAnalyzerGlobal.PP_INDEX2);
                    if (!CPropTaskNet.IsHFSTask(vlocTask))
                    {
                        AnalyzerResults.CalcRelativeValues(vlocTask, vlocSlice, CLTPAnalyzerGlobal.PP_INDEX2, vlocAverage2, vlocRelValues);
                    }
                }
                // HFS tasks still get an entry, although no relative values are computed for them.
                RelativeValues.AddRelValues(vlocSlice, vlocTask, vlocRelValues);
            }
        }

        foreach (ushort vlocSlice in aSelSlices)
        {
            foreach (CPropTaskNet.enTask vlocTask in listTasks)
            {
                if (CPropTaskNet.IsHFSTask(vlocTask))
                    continue;

                int sweepCount = GetSweepCountForTask(vlocTask);
                int sweepCountPathway1 = GetSweepCount(vlocTask, CPropStimulusNet.enStimulusPathway.Pathway1);
                int sweepCountPathway2 = GetSweepCount(vlocTask, CPropStimulusNet.enStimulusPathway.Pathway2);

                for (int sweepIndex = 0; sweepIndex < sweepCount; sweepIndex++)
                {
                    if (Stimulus.GetStimPathway1Selected() && !Stimulus.GetStimPathway2Selected())
                    {
                        // Same experiment index scheme and last-index rule as RunAnalysis: pathway
                        // 1 or a single pathway uses 2 × sweepIndex, and pathway 2 with both
                        // pathways uses 2 × sweepIndex + 1.
                        PlotRelValue(vlocTask, vlocSlice, sweepIndex, sweepIndex * 2, CPropStimulusNet.enStimulusPathway.Pathway1,
                            AnalyzerResults, RelativeValues.GetRelValues(vlocSlice, vlocTask));
                    }

                    if (!Stimulus.GetStimPathway1Selected() && Stimulus.GetStimPathway2Selected())
                    {
                        PlotRelValue(vlocTask, vlocSlice, sweepIndex, sweepIndex * 2, CPropStimulusNet.enStimulusPathway.Pathway2,
                            AnalyzerResults, RelativeValues.GetRelValues(vlocSlice, vlocTask));
                    }

                    if (Stimulus.GetStimPathway1Selected() && Stimulus.GetStimPathway2Selected())
                    {
                        PlotRelValue(vlocTask, vlocSlice, sweepIndex, sweepIndex * 2, CPropStimulusNet.enStimulusPathway.Pathway1,
                            AnalyzerResults, RelativeValues.GetRelValues(vlocSlice, vlocTask));
                        if ((sweepIndex != sweepCount - 1) || (sweepCountPathway1 == sweepCountPathway2))
                        {
                            PlotRelValue(vlocTask, vlocSlice, sweepIndex, sweepIndex * 2 + 1, CPropStimulusNet.enStimulusPathway.Pathway2,
                                AnalyzerResults, RelativeValues.GetRelValues(vlocSlice, vlocTask));
                        }
                    }
                }
            }
        }
    }

    private void PlotRelValue(CPropTaskNet.enTask SelTask, ushort aSlice, int sweepIndex, int aSweepExperIndex,
        CPropStimulusNet.enStimulusPathway aSelPathway, CAnalyzerResults aResults, CRelativeValues aRelValues)
    {
        Window.ParamPlot.PlotCompoundRelData(SelTask, aSlice, sweepIndex, aSweepExperIndex, aSelPathway,
            Stimulus.GetStimulusParadigm(), AnalyzerResults, aRelValues);
    }

    /// <summary>
    /// loads and smooths one sweep, stores its info in the cache and plots its parameters
    /// </summary>
    private void LoadSweep(ushort aSlice, CPropTaskNet.enTask SelTask, CPropStimulusNet.enStimulusPathway aSelPathway, bool aBothPathways,
        int sweepIndex, ChannelAcquisition aFrame, bool aReadNext)
    {
        int liSweepId;
        long ll_timestamp;
        // The read comes first, then the sweep info goes into the cache even when no samples were
        // returned, so the cache also holds entries for empty sweeps.
        int vlocSweepSize = ReadOneSweepIntoFrame(aSlice, out liSweepId, out ll_timestamp, aReadNext, SelTask, aSelPathway, sweepIndex, aBothPathways, aFrame);

        CSweepInfoCache vlocSweepInfo = new CSweepInfoCache(liSweepId, sweepIndex, SelTask, aSelPathway, ll_timestamp);
        m_CacheCalcSweepInfos.Add(aSlice, vlocSweepInfo);

        // Empty sweeps are traced and skip smoothing, analysis and plotting.
        if (vlocSweepSize == 0)
        {
            Trace.WriteLine(string.Format(StringTable.LookupString(32067), aSelPathway, SelTask, liSweepId));
            return;
        }

        // The frame is smoothed before it is plotted and analyzed, and ProcessResponse runs before
        // PlotCompoundData is handed AnalyzerResults.
        m_Filter.SmoothSlice(aSlice, aFrame);

        if (m_PlotEachAnalysedSweep)
        {
            Window.RoiPlot.OnNewRawData(aSlice, sweepIndex, aSelPathway, aFrame.GetSliceSmoothed(aSlice), ll_timestamp, liSweepId);
        }

        m_SweepAnalyzer.ProcessResponse(aSlice, aFrame);

        Window.ParamPlot.PlotCompoundData(SelTask, aSlice, sweepIndex, liSweepId, aSelPathway,
            Stimulus.GetStimulusParadigm(), AnalyzerResults);
    }

    /// <summary>
    /// read a sweep of one slice into the frame
    /// </summary>
    /// <returns>number of samples read</returns>
    private int ReadOneSweepIntoFrame(ushort aSlice, out int aSweepId, out long ll_Timestamp, bool aReadNext,
        CPropTaskNet.enTask aTask, CPropStimulusNet.enStimulusPathway Pathway, int sweepIndex, bool aBothPathways,
        ChannelAcquisition aFrame)
    {
        int[] li_data;
        int li_Retval;

        // With aReadNext the reader continues after its last read, so task, index and the both
        // flag are not passed to it; the frame is still tagged with aTask.
        if (!aReadNext)
        {
            li_Retval = m_DataReaderNet.ReadSweep(aSlice, aTask, sweepIndex, aBothPathways, out li_data, out ll_Timestamp, out aSweepId);
        }
        else
        {
            li_Retval = m_DataReaderNet.ReadNextSweep(aSlice, out li_data, out ll_Timestamp, out aSweepId);
        }

        // The frame is tagged with task, pathway and stimulus type before the samples are stored;
        // the returned count is the length of the sample array.
        aFrame.SetTask(aTask);
        aFrame.SetPathway(Pathway);
        aFrame.SetStimulusType(GetStimType(aTask));
        aFrame.StoreSweepData(aSlice, li_data, li_data.Length, ll_Timestamp, aSweepId, false);

        return li_data.Length;
    }

    public int GetSweepCountForTask(CPropTaskNet.enTask aSelTask)
    {
        // HFS tasks count sweeps of both pathways together; other tasks use the larger pathway
        // count, so 12 and 11 give 12.
        if (CPropTaskNet.IsHFSTask(aSelTask))
        {
            return GetSweepCount(aSelTask, CPropStimulusNet.enStimulusPathway.PathwayBoth);
        }

        int po_PathNr1 = GetSweepCount(aSelTask, CPropStimulusNet.enStimulusPathway.Pathway1);
        int po_PathNr2 = GetSweepCount(aSelTask, CPropStimulusNet.enStimulusPathway.Pathway2);

        return System.Math.Max(po_PathNr1, po_PathNr2);
    }

    private CPropStimulusNet.enStimulusType GetStimType(CPropTaskNet.enTask task)
    {
        bool isHFSTask = CPropTaskNet.IsHFSTask(task);
        // HFS tasks always map to the LTP stimulus type, whatever the paradigm.
        if (isHFSTask)
        {
            return CPropStimulusNet.enStimulusType.LTP;
        }

        if (Stimulus.GetStimulusParadigm() == CPropStimulusNet.enStimulusParadigm.spSinglePulse)
            return CPropStimulusNet.enStimulusType.SinglePulse;
        else if (Stimulus.GetStimulusParadigm() == CPropStimulusNet.enStimulusParadigm.spPairedPulse)
            return CPropStimulusNet.enStimulusType.PairedPulse;
        else
            return CPropStimulusNet.enStimulusType.Unknown;
    }

    public void SwitchParameter(enParameter aParameter, enResponse aResponse)
    {
        // Returns without effect while the ROI plot has no channel object.
        if (Window.RoiPlot.PropChannels == null)
            return;

        ushort[] vlocSelSlices = Window.RoiPlot.PropChannels.GetSelectedSliceIDs();
        foreach (ushort vlocSlice in vlocSelSlices)
        {
            // Only slices whose analysis response equals aResponse switch their parameter.
            if (Analyzer.GetAnalysisResponseBoth(vlocSlice) == aResponse)
            {
                Window.ParamPlot.SwitchToSelectedParameter(vlocSlice, aParameter);
            }
        }
    }

    public void SetParamYAxisScale(double aMin, double aMax, enResponse aResponse)
    {
        if (Window.RoiPlot.PropChannels == null)
            return;

        ushort[] vlocSelSlices = Window.RoiPlot.PropChannels.GetSelectedSliceIDs();
        foreach (ushort vlocSlice in vlocSelSlices)
        {
            if (Analyzer.GetAnalysisResponseBoth(vlocSlice) == aResponse)
            {
                Window.ParamPlot.SetYAxisScale(vlocSlice, aMin, aMax);
            }
        }
    }

    public void SetNoiseThreshold(ushort aSlice, double aThreshold)
    {
        Analyzer.SetNoiseThresholdBoth(aSlice, aThreshold);
    }

    //save analyzer user settings of the current file to the config folder.
    private void saveAnalyzerSettings()
    {
        // Without an open file there is nothing to save.
        if (FilePath == null || FilePath == "")
            return;

        // The settings file is named from the file path and its id, the same pair OpenDataFile
        // uses to load it.
        string vlocFileNameUIConfig = AppPaths.GetAnalyzerSettingsFilePath(FilePath, m_GuidNum);
        AnalyzerConfigFile vlocConfig = new AnalyzerConfigFile();
        vlocConfig.PropAnalyzer = Analyzer;
        vlocConfig.PropChannels = Channels;
        vlocConfig.GeneralSettings.Creator = Configuration.Name;
        vlocConfig.GeneralSettings.Owner = FilePath;
        vlocConfig.GeneralSettings.Id = m_GuidNum;

        CPropUIConfigOffline vlocOfflineConf = new CPropUIConfigOffline();
        // The same index variable is reused: the dendritic query fills it and it is copied before
        // the somatic query overwrites it.
        int vlocParamIndex = 0;
        vlocOfflineConf.ParamSelectDendritic.SelectedParam = Window.GetSelectedParamDendritic(ref vlocParamIndex);
        vlocOfflineConf.ParamSelectDendritic.ParamSelectIndex = vlocParamIndex;
        vlocOfflineConf.ParamSelectSomatic.SelectedParam = Window.GetSelectedParamSomatic(ref vlocParamIndex);
        vlocOfflineConf.ParamSelectSomatic.ParamSelectIndex = vlocParamIndex;
        vlocConfig.ChannelSettings.SetUiConfig(vlocOfflineConf);

        //save
        try
        {
            // Each exception from SaveConfig is caught and only shown in a message box, so a
            // failed save never stops OpenDataFile or SaveResults.
            vlocConfig.SaveConfig(vlocFileNameUIConfig);
        }
        catch (System.UnauthorizedAccessException e)
        {
            MessageBox.Show(e.Message);
        }
        catch (System.IO.DirectoryNotFoundException e)
        {
            MessageBox.Show(e.Message);
        }
        catch (System.IO.IOException e)
        {
            MessageBox.Show(e.Message);
        }
        catch (System.Security.SecurityException e)
        {
            MessageBox.Show(e.Message);
        }
        catch (Exception e)
        {
            MessageBox.Show(e.Message);
        }
    }

    public void SaveResults()
    {
        // Only the analyzer user settings are written; AnalyzerResults is not saved here.
        saveAnalyzerSettings();
    }

    public class SweepEventArgs : EventArgs
    {
        public int SweepIndex;
        public int PathwayIndex;
        public SweepEventArgs(int aSweepIndex, int aPathwayIndex)
        {
            SweepIndex = aSweepIndex;
            PathwayIndex = aPathwayIndex;
        }
    }
    /// <summary>
    /// Signature of SweepCompleted; receivers get the sender and the sweep index within the current
    /// task.
    /// </summary>
    public delegate void SweepCompletedHandler(object sender, int sweepIndex);
}
