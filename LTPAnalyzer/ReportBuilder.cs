/*
 * Builds a FastReport document for one analysis session. A report template is found on disk and
 * loaded, then filled with tables copied from the session's XML data file, many named parameters
 * taken from the session's recording, stimulation, drug and perfusion settings, an I/O-curve table
 * and per-electrode trace tables. After that the designer or the preview is opened. DesignReport
 * and PreviewReport run the same sequence of FindReportFile, Load and FillReportData, and the fill
 * must follow Load because it also hides and retitles objects in the loaded template. Nearly every
 * parameter, table, column and object name is fetched from StringTable by numeric id.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Windows.Forms;

using FastReport;
using FastReport.MSChart;
using LTPAnalyzerGlobal;
using LTPPropNetDll;

internal class ReportBuilder
{
    /// <summary>
    /// 60,000,000 microseconds make one minute; recording times from the timing objects are divided
    /// by this before they go into the report.
    /// </summary>
    private const long MicrosecondsPerMinute = 60000000L;

    private static string ReportFileName = StringTable.LookupString(26456);

    private Report m_Report;
    private string m_FilePath;
    private DataSet m_SourceData;
    private AnalysisSession m_Session;
    /// <summary>
    /// The I/O-curve set and table live as long as the builder and are rebuilt on every fill rather
    /// than replaced.
    /// </summary>
    private DataSet m_IoCurveData = new DataSet();
    private DataTable m_IoCurveTable = new DataTable(StringTable.LookupString(28003));

    public ReportBuilder(AnalysisSession session)
    {
        // One Report instance is reused; each design or preview loads the template into it again
        // before filling.
        m_Report = new Report();
        m_Session = session;
        m_FilePath = session.FilePath;
    }

    public void DesignReport()
    {
        // An empty string from FindReportFile means neither search location held the template, so
        // nothing is loaded or shown.
        string ReportFile = FindReportFile();
        if (ReportFile == "")
        {
            MessageBox.Show(StringTable.LookupString(28023) + ReportFile);
            return;
        }
        m_Report.Load(ReportFile);
        FillReportData();
        m_Report.Design();
    }

    public void PreviewReport()
    {
        string ReportFile = FindReportFile();
        if (ReportFile == "")
        {
            MessageBox.Show(StringTable.LookupString(28023) + ReportFile);
            return;
        }
        m_Report.Load(ReportFile);
        FillReportData();
        m_Report.Show();
    }

    private void FillReportData()
    {
        m_SourceData = new DataSet();
        DataSet ReportData = new DataSet();
        // The session file is read again on every fill, so the copied tables reflect its contents
        // at that moment.
        m_SourceData.ReadXml(m_FilePath);

        m_Report.SetParameterValue(StringTable.LookupString(27993), m_FilePath);
        // Selected tables are copied into a separate set, which is registered under one
        // data-source name.
        CopyTable(ReportData, StringTable.LookupString(27948));
        CopyTable(ReportData, StringTable.LookupString(27965));
        CopyTable(ReportData, StringTable.LookupString(27919));
        CopyTable(ReportData, StringTable.LookupString(27906));
        m_Report.RegisterData(ReportData, StringTable.LookupString(27925));

        long PrepStartTime = m_Session.ExpSlice.GetPrepStartTime();
        long PrepEndTime = m_Session.ExpSlice.GetPrepEndTime();
        // Both values are Windows file times converted to local DateTime. Their difference is the
        // preparation duration, written in TimeSpan's default format, for example 01:30:00 for
        // ninety minutes.
        DateTime PrepStart = DateTime.FromFileTime(PrepStartTime);
        TimeSpan PrepDuration = DateTime.FromFileTime(PrepEndTime) - PrepStart;
        m_Report.SetParameterValue(StringTable.LookupString(27901), PrepDuration.ToString());

        // Each task call passes its own parameter-name ids, and these must follow the helper's
        // parameter order, since the helper only looks them up.
        SetRecordingParameters(CPropTaskNet.enTask.BASELINE, 27850, 27866, 27838);
        SetHfsParameters(CPropTaskNet.enTask.HFS1, 27778, 27798, 27753, 27768, 27719, 27732, 27699);
        SetRecordingParameters(CPropTaskNet.enTask.LTP1, 27650, 27670, 27646);
        SetRecordingParameters(CPropTaskNet.enTask.DRUGPHASE, 27590, 27610, 27554);

        CPropDrugRecordingNet DrugRecording = m_Session.DrugRecording;
        // Drug slots 0 to 2 each contribute a compound, a concentration and a unit text.
        m_Report.SetParameterValue(StringTable.LookupString(27530), DrugRecording.GetCompound(0));
        m_Report.SetParameterValue(StringTable.LookupString(27521), DrugRecording.GetConcentration(0));
        string Unit0 = CPropDrugRecordingNet.ConcUnitToString(DrugRecording.GetUnit(0));
        m_Report.SetParameterValue(StringTable.LookupString(27539), Unit0);
        m_Report.SetParameterValue(StringTable.LookupString(27489), DrugRecording.GetCompound(1));
        m_Report.SetParameterValue(StringTable.LookupString(27511), DrugRecording.GetConcentration(1));
        string Unit1 = CPropDrugRecordingNet.ConcUnitToString(DrugRecording.GetUnit(1));
        m_Report.SetParameterValue(StringTable.LookupString(27464), Unit1);
        m_Report.SetParameterValue(StringTable.LookupString(27477), DrugRecording.GetCompound(2));
        m_Report.SetParameterValue(StringTable.LookupString(27435), DrugRecording.GetConcentration(2));
        string Unit2 = CPropDrugRecordingNet.ConcUnitToString(DrugRecording.GetUnit(2));
        m_Report.SetParameterValue(StringTable.LookupString(27452), Unit2);

        CPropPerfusionNet Perfusion = m_Session.Perfusion;
        // Pump indices 0 to 3 each report an on flag and a velocity.
        m_Report.SetParameterValue(StringTable.LookupString(27401), Perfusion.GetPumpOn(0));
        m_Report.SetParameterValue(StringTable.LookupString(27422), Perfusion.GetPumpOn(1));
        m_Report.SetParameterValue(StringTable.LookupString(27411), Perfusion.GetPumpOn(2));
        m_Report.SetParameterValue(StringTable.LookupString(27368), Perfusion.GetPumpOn(3));
        m_Report.SetParameterValue(StringTable.LookupString(27389), Perfusion.GetPumpVelocity(0));
        m_Report.SetParameterValue(StringTable.LookupString(27379), Perfusion.GetPumpVelocity(1));
        m_Report.SetParameterValue(StringTable.LookupString(27337), Perfusion.GetPumpVelocity(2));
        m_Report.SetParameterValue(StringTable.LookupString(27359), Perfusion.GetPumpVelocity(3));

        // For systems other than PPS5 the pump parameters above are still set, but template
        // objects are hidden. Some hidden names share ids with those parameters, and objects
        // missing from the template are skipped.
        if (Perfusion.GetPerfusionSystem() != enKnownPerfusionSystemsNet.enPPS5)
        {
            int[] TextIds = { 27349, 27304, 27323, 27273, 27287, 27242, 27261, 27253, 27208, 27228, 27219, 27178, 27169 };
            foreach (int NameId in TextIds)
                HideObject<TextObject>(NameId);

            int[] CheckBoxIds = { 27401, 27422, 27411, 27368 };
            foreach (int NameId in CheckBoxIds)
                HideObject<CheckBoxObject>(NameId);

            int[] MoreTextIds = { 27389, 27192, 27147, 27166 };
            foreach (int NameId in MoreTextIds)
                HideObject<TextObject>(NameId);
        }

        SetHfsParameters(CPropTaskNet.enTask.HFS2, 27153, 27109, 27128, 27079, 27094, 27043, 27016);
        SetRecordingParameters(CPropTaskNet.enTask.LTP2, 27031, 26987, 26995);
        SetRecordingParameters(CPropTaskNet.enTask.WASHOUT, 26971, 26924, 26929);

        CPropWashoutRecordingNet WashoutRecording = m_Session.WashoutRecording;
        m_Report.SetParameterValue(StringTable.LookupString(26902), WashoutRecording.GetRinger());

        SetHfsParameters(CPropTaskNet.enTask.HFS3, 26863, 26851, 26870, 26821, 26836, 26785, 26758);
        SetRecordingParameters(CPropTaskNet.enTask.LTP3, 26773, 26729, 26737);

        m_Report.SetParameterValue(StringTable.LookupString(26713), ReadReportComment());

        ushort[] Channels = m_Session.Channels.GetSelectedForMeasurement();
        bool IoCurveStarted = false;
        if (m_Session.IoCurveResults != null)
        {
            IoCurveStarted = m_Session.IoCurveResults.WasIOCurveStarted();
        }
        m_Report.SetParameterValue(StringTable.LookupString(26663), IoCurveStarted);

        // A second preview or design of this builder fills the I/O table afresh.
        m_IoCurveData.Tables.Clear();
        // The table was taken out of its set just before this, because a DataTable can belong to
        // only one DataSet and re-adding it would throw. Reset also drops the columns, so they are
        // added again below.
        m_IoCurveTable.Reset();
        m_IoCurveTable.Columns.Add(StringTable.LookupString(28751), typeof(ushort));
        m_IoCurveTable.Columns.Add(StringTable.LookupString(26683), typeof(int));
        m_IoCurveTable.Columns.Add(StringTable.LookupString(26680), typeof(int));
        m_IoCurveTable.Columns.Add(StringTable.LookupString(26639), typeof(string));
        m_IoCurveTable.Columns.Add(StringTable.LookupString(26626), typeof(int));
        m_IoCurveTable.Columns.Add(StringTable.LookupString(26648), typeof(int));
        // When no I/O curve was started, the report still receives an empty table with the same
        // columns. IoCurveResults is non-null whenever IoCurveStarted is true, and AddIoCurveRow
        // relies on that.
        if (IoCurveStarted)
        {
            HideObject<TextObject>(26607);
            FillIoCurveTable(Channels);
        }
        m_IoCurveData.Tables.Add(m_IoCurveTable);
        m_Report.RegisterData(m_IoCurveData, StringTable.LookupString(26617));

        CDataTraceValueMap ValueMap = new CDataTraceValueMap();
        // ElectrodeIndex numbers the selected channels 0, 1, 2 in the order returned, independent
        // of their SliceID values, and keys both the parameter and the trace table in the map.
        int ElectrodeIndex = 0;
        foreach (ushort SliceID in Channels)
        {
            enResponse Response = m_Session.Analyzer.GetAnalyzerParams(SliceID).Response_PW1;
            // Responses other than dendritic or somatic keep this default parameter.
            enParameter Param = enParameter.PopSpException_p;
            int ParamIndex = 0;
            if (Response == enResponse.Dendritic)
            {
                Param = m_Session.Window.GetSelectedParamDendritic(ref ParamIndex);
            }
            else if (Response == enResponse.Somatic)
            {
                Param = m_Session.Window.GetSelectedParamSomatic(ref ParamIndex);
            }
            ValueMap.AddParam(ElectrodeIndex, Param);
            // SliceID is 1-based here: SliceID 1 reads ElectrodeNumber[0], and a SliceID of 0
            // would give index -1 and throw.
            int Electrode = m_Session.Configuration.ElectrodeNumber[SliceID - 1];
            ValueMap.AddSlice(SliceID, m_Session.MeaLayout.GetMeaLayoutChannelName(Electrode));

            CDataTraceValueTable Table = new CDataTraceValueTable();
            Table.Param = Param;
            Table.SliceID = SliceID;
            // A table gets traces only for the selected stimulus pathways; with neither selected
            // it is added empty.
            if (m_Session.Stimulus.GetStimPathway1Selected())
            {
                AddPathwayTraces(Table, SliceID, Param, CPropStimulusNet.enStimulusPathway.Pathway1);
            }
            if (m_Session.Stimulus.GetStimPathway2Selected())
            {
                AddPathwayTraces(Table, SliceID, Param, CPropStimulusNet.enStimulusPathway.Pathway2);
            }
            ValueMap.TraceValueMap.Add(ElectrodeIndex, Table);
            ElectrodeIndex++;
        }

        // Only four chart slots are handled. Channels beyond the fourth get map entries but are
        // neither registered nor charted, and slots without a channel have their charts hidden.
        for (int i = 0; i < 4; i++)
        {
            if (ValueMap.ContainsElectrodeIndex(i))
            {
                string DataName = string.Format(StringTable.LookupString(26575), i + 1);
                m_Report.RegisterData(ValueMap.GetDataTraceValueTable(i), DataName);
            }
            SetChartProperties(i, ValueMap);
        }

        m_Report.SetParameterValue(StringTable.LookupString(28949), m_Session.Configuration.Name);
        m_Report.SetParameterValue(StringTable.LookupString(26586), m_Session.DataAcqDriver.GetSamplingFrequency());
        string DeviceName = m_Session.Perfusion.GetPerfusionDeviceName();
        m_Report.SetParameterValue(StringTable.LookupString(26536), DeviceName);
        m_Report.SetParameterValue(StringTable.LookupString(26555), m_Session.MeaLayout.GetSelectedMeaLayoutDesc().Name);
        m_Report.SetParameterValue(StringTable.LookupString(26545), m_Session.ExpMea.GetNumber());
        m_Report.SetParameterValue(StringTable.LookupString(26503), m_Session.ExpMea.GetComment());

        // For PPS5 the pump parameter gets a fixed looked-up text, and the velocity comes from the
        // non-drug-phase ringer velocity as a string. Other systems report the pump and velocity
        // getters directly.
        if (m_Session.Perfusion.GetPerfusionSystem() != enKnownPerfusionSystemsNet.enPPS5)
        {
            m_Report.SetParameterValue(StringTable.LookupString(26524), m_Session.Perfusion.GetPump());
            m_Report.SetParameterValue(StringTable.LookupString(26478), m_Session.Perfusion.GetVelocity());
        }
        else
        {
            m_Report.SetParameterValue(StringTable.LookupString(26524), StringTable.LookupString(26492));
            int RingerVelocity = m_Session.Perfusion.GetPPS5NonDrugPhaseRingerVelocity();
            m_Report.SetParameterValue(StringTable.LookupString(26478), RingerVelocity.ToString());
        }
    }

    private void SetRecordingParameters(CPropTaskNet.enTask Task, int EnabledId, int PresetTimeId, int ActualTimeId)
    {
        // The as-cast yields null if the task's recording is not a CPropTimingNet, and the next
        // call then throws; the same holds for CPropHFSNet in SetHfsParameters.
        CPropTimingNet Timing = m_Session.GetRecording(Task) as CPropTimingNet;
        m_Report.SetParameterValue(StringTable.LookupString(EnabledId), Timing.IsRecordingEnabled());
        m_Report.SetParameterValue(StringTable.LookupString(PresetTimeId), Timing.GetPresetRecordingTime() / MicrosecondsPerMinute);
        m_Report.SetParameterValue(StringTable.LookupString(ActualTimeId), Timing.GetActualRecordingTime() / MicrosecondsPerMinute);
    }

    private void SetHfsParameters(CPropTaskNet.enTask Task, int PatternId, int PostHfsTimeId, int Pathway1Id, int Pathway2Id,
        int InterTimeId, int InterTimeUnitId, int RepeatId)
    {
        CPropHFSNet Hfs = m_Session.GetRecording(Task) as CPropHFSNet;
        m_Report.SetParameterValue(StringTable.LookupString(PatternId), Hfs.GetCompleteHFSPatternString());
        m_Report.SetParameterValue(StringTable.LookupString(PostHfsTimeId), Hfs.GetPostHfsTime());
        m_Report.SetParameterValue(StringTable.LookupString(Pathway1Id), Hfs.GetStimPathway1Selected());
        m_Report.SetParameterValue(StringTable.LookupString(Pathway2Id), Hfs.GetStimPathway2Selected());
        // A positive GetInterHfsLfsTimeMin value is reported with one unit text; otherwise the
        // GetInterHfsLfsTimeSec value goes out with the other, so only one of the two values
        // appears.
        if (Hfs.GetInterHfsLfsTimeMin() > 0)
        {
            m_Report.SetParameterValue(StringTable.LookupString(InterTimeId), Hfs.GetInterHfsLfsTimeMin());
            m_Report.SetParameterValue(StringTable.LookupString(InterTimeUnitId), StringTable.LookupString(27705));
        }
        else
        {
            m_Report.SetParameterValue(StringTable.LookupString(InterTimeId), Hfs.GetInterHfsLfsTimeSec());
            m_Report.SetParameterValue(StringTable.LookupString(InterTimeUnitId), StringTable.LookupString(27701));
        }
        m_Report.SetParameterValue(StringTable.LookupString(RepeatId), Hfs.GetHfsLfsRepeatNumber());
    }

    private void HideObject<T>(int NameId) where T : ComponentBase
    {
        // An object that is missing, or not of type T, is left alone, so templates lacking some of
        // these objects still fill.
        T ReportObject = m_Report.FindObject(StringTable.LookupString(NameId)) as T;
        if (ReportObject != null)
        {
            ReportObject.Visible = false;
        }
    }

    private void AddPathwayTraces(CDataTraceValueTable Table, ushort SliceID, enParameter Param, CPropStimulusNet.enStimulusPathway Pathway)
    {
        Table.AddDataTrace(GetTraceValues(SliceID, Param, Pathway, CLTPAnalyzerGlobal.PP_INDEX1), Pathway, CLTPAnalyzerGlobal.PP_INDEX1);
        // The first-pulse trace is always added. A second-pulse trace follows only in paired-pulse
        // mode and for parameter values below the count of single-pulse analysis parameters.
        if (m_Session.Stimulus.GetStimulusParadigm() == CPropStimulusNet.enStimulusParadigm.spPairedPulse
            && (int)Param < CenParameterGlobal.NUM_AN_SINGLE_PARAMETERS_NET)
        {
            Table.AddDataTrace(GetTraceValues(SliceID, Param, Pathway, CLTPAnalyzerGlobal.PP_INDEX2), Pathway, CLTPAnalyzerGlobal.PP_INDEX2);
        }
    }

    private List<CDataTraceValue> GetTraceValues(ushort SliceID, enParameter Param, CPropStimulusNet.enStimulusPathway Pathway, int Pulse)
    {
        // While the session is busy, the relative-value query is used with the session's
        // RelativeValues setting; otherwise absolute parameter values are read. Both are
        // restricted to the enabled tasks.
        if (m_Session.IsBusy())
        {
            return m_Session.AnalyzerResults.GetExperimentResultRelParamValues(SliceID, Param, Pathway, Pulse, m_Session.GetEnabledTasks(), m_Session.RelativeValues);
        }
        return m_Session.AnalyzerResults.GetExperimentResultParamValues(SliceID, Param, Pathway, Pulse, m_Session.GetEnabledTasks());
    }

    private void SetChartProperties(int index, CDataTraceValueMap TraceValueMap)
    {
        // Chart names come from a format string with the 1-based slot, so index 0 fills in 1. A
        // template without that chart is skipped.
        string ChartName = string.Format(StringTable.LookupString(26480), index + 1);
        MSChartObject Chart = m_Report.FindObject(ChartName) as MSChartObject;
        if (Chart == null)
            return;

        if (TraceValueMap.ContainsElectrodeIndex(index))
        {
            enParameter Param = TraceValueMap.GetParam(index);
            // Expects at least one chart title, since an empty Titles collection throws here. The
            // title joins the parameter name, a separator text and the slice's MEA channel name.
            Chart.Chart.Titles[0].Text = CLTPAnalyzerGlobal.GetParamName(Param) + StringTable.LookupString(26437) + TraceValueMap.GetSliceName(index);
            Chart.Chart.Titles[0].Visible = true;
            Chart.Visible = true;
        }
        else
        {
            Chart.Visible = false;
        }
    }

    private void CopyTable(DataSet Target, string TableName)
    {
        // Copy is needed because a table owned by m_SourceData cannot be added to a second
        // DataSet. A missing name gives null from Tables, and the Copy call then throws.
        DataTable Table = m_SourceData.Tables[TableName].Copy();
        Target.Tables.Add(Table);
    }

    private string FindReportFile()
    {
        // The common data directory is searched before the application folder, so a template
        // placed there takes precedence over one beside the executable.
        string ReportFile = Path.Combine(AppPaths.CommonDataDirectory(), ReportFileName);
        if (File.Exists(ReportFile))
            return ReportFile;

        ReportFile = Path.Combine(Application.StartupPath, ReportFileName);
        if (File.Exists(ReportFile))
            return ReportFile;

        return "";
    }

    private string ReadReportComment()
    {
        string Comment = "";
        // The comment file sits next to the session file with only its extension changed. A
        // missing file or any read error yields an empty comment.
        string CommentFile = Path.ChangeExtension(m_FilePath, StringTable.LookupString(26435));
        if (File.Exists(CommentFile))
        {
            try
            {
                Comment = File.ReadAllText(CommentFile);
            }
            catch (Exception)
            {
            }
        }
        return Comment;
    }

    private void FillIoCurveTable(ushort[] Channels)
    {
        foreach (ushort SliceID in Channels)
        {
            string Unit = "";
            // The unit text depends only on the stimulation mode; modes other than current and
            // voltage leave it empty.
            if (m_Session.Stimulus.GetStimulationMode() == CPropStimulusNet.enStimulationMode.CurrentMode)
            {
                Unit = StringTable.LookupString(26463);
            }
            else if (m_Session.Stimulus.GetStimulationMode() == CPropStimulusNet.enStimulationMode.VoltageMode)
            {
                Unit = StringTable.LookupString(26459);
            }

            if (m_Session.Stimulus.GetStimPathway1Selected())
            {
                AddIoCurveRow(SliceID, CPropStimulusNet.enStimulusPathway.Pathway1, Unit);
            }
            if (m_Session.Stimulus.GetStimPathway2Selected())
            {
                AddIoCurveRow(SliceID, CPropStimulusNet.enStimulusPathway.Pathway2, Unit);
            }
        }
    }

    private void AddIoCurveRow(ushort SliceID, CPropStimulusNet.enStimulusPathway Pathway, string Unit)
    {
        // Channel and pathway pairs without a valid fit add no row, so the table can stay empty
        // even when the curve was started.
        if (!m_Session.IoCurveResults.HasValidIOCurveFit(SliceID, Pathway))
            return;

        DataRow Row = m_IoCurveTable.NewRow();
        Row[StringTable.LookupString(28751)] = SliceID;
        // The pathway is stored as its enum value plus one, and fit values are read at index 0
        // only.
        Row[StringTable.LookupString(26683)] = (int)Pathway + 1;
        Row[StringTable.LookupString(26680)] = m_Session.IoCurveResults.GetFitAmplitude(SliceID, Pathway, 0);
        Row[StringTable.LookupString(26639)] = Unit;
        Row[StringTable.LookupString(26626)] = m_Session.IoCurveResults.GetFitResponse(SliceID, Pathway, 0);
        Row[StringTable.LookupString(26648)] = m_Session.IoCurveResults.GetFitResponseFraction(SliceID, Pathway, 0);
        m_IoCurveTable.Rows.Add(Row);
    }
}
