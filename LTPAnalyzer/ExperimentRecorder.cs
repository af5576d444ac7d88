/*
 * Runs the response detection of SweepAnalyzerNetDll on one slice's smoothed sweep, with the
 * slice's ROIs and parameters from the analyzer settings, and keeps the detected sweep in the
 * session's results under its phase and sweep id.
 */
using LTPAnalyzerGlobal;
using LTPPropNetDll;
using SweepAnalyzerNetDll;

class ExperimentRecorder
{
    public CAnalyzerResults AnalyzerResults { get; private set; }
    public CPropDataAcqDriverNet DataAcqDriver { get; set; }
    public CPropAnalyzerNet Analyzer { get; set; }
    public CPropStimulusNet Stimulus { get; set; }

    public ExperimentRecorder(CAnalyzerResults results)
    {
        AnalyzerResults = results;
    }

    /// <summary>
    /// Detects the responses in the frame's smoothed samples of the slice (pulse 0 is the single or
    /// first paired pulse, pulse 1 the second) and stores the sweep.
    /// </summary>
    public void ProcessResponse(ushort slice, ChannelAcquisition frame)
    {
        const CPropAnalyzerNet.enAnDataType raw = CPropAnalyzerNet.enAnDataType.rawdata;
        CPropStimulusNet.enStimulusPathway pathway = frame.GetPathway();
        int pwIndex = pathway == CPropStimulusNet.enStimulusPathway.Pathway2 ? 1 : 0;

        CExperimentParameterNet ep = new CExperimentParameterNet();
        ep.PreStimulusTime = DataAcqDriver.GetPreStimulusDuration();
        ep.InterStimulusTime = Stimulus.GetPairedPulseISI();
        ep.SampleRate = DataAcqDriver.GetSamplingFrequency();
        ep.Response = (CExperimentParameterNet.enResponse)Analyzer.GetAnalysisResponse(slice, pwIndex);
        ep.StimulusType = (CExperimentParameterNet.enStimulusParadigm)Stimulus.GetStimulusParadigm();

        CUserParameterNet up = new CUserParameterNet();
        up.thresholdFactor = Analyzer.GetNoiseThreshold(slice, pwIndex);
        up.AvgInterval = Analyzer.GetAverageInterval(slice, pwIndex);
        bool individual = Analyzer.GetDetectionMethod(raw) == enDetectionMethod.dmIndividual;
        for (int p = 0; p < Analyzer.GetROICount(raw, slice); p++)
        {
            CRoiNet roi = new CRoiNet();
            roi.roiStart = Analyzer.GetROIBegin(raw, slice, p);
            roi.roiEnd = Analyzer.GetROIEnd(raw, slice, p);
            roi.valid = true;
            up.SetRoi(p, roi);
            CManualCursorInfoNet cursor = new CManualCursorInfoNet();
            cursor.manual = Analyzer.GetManualCursor(raw, slice, p);
            cursor.valid = individual && cursor.manual > 0;
            up.ManualCursors[p] = cursor;
        }

        CSweepNet sweep = new CSweepNet();
        sweep.SetTimeStamp(frame.GetTimeStamp());
        sweep.SetPathway(CPropStimulusNet.PathwayToInt(pathway));
        sweep.SetIndex(frame.GetSweepId());
        using (CHippoSweepAnalyzerNet analyzer = new CHippoSweepAnalyzerNet())
        {
            analyzer.SetExperimentParameter(ep);
            analyzer.SetUserParameter(up);
            analyzer.Analyze(frame.GetSliceSmoothed(slice), sweep);
        }
        AnalyzerResults.GetSlice(slice).GetElectrode().AddSweepExperiment(frame.GetTask(), sweep, frame.GetSweepId());
    }
}
