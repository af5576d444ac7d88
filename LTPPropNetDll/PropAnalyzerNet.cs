/*
 * Carries analyzer settings between managed callers and a native CPropAnalyzer. These cover
 * regions of interest per data type, slice and ROI id, the detection method, and noise thresholds,
 * averaging intervals and response kinds per pathway, plus fit, filter and task settings.
 * CTraceRoiNet, CRawDataRoiNet and CAnalyzerParamsNet are plain managed holders with no native
 * link. CPropAnalyzerNet forwards every call through m_pPropAnalyzer and converts managed enums to
 * native ones by numeric value. Init ties the analyzer to a channel set, and Load needs a trace
 * length in milliseconds alongside the archive.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace LTPPropNetDll
{
    /// <summary>
    /// One trace ROI: a pulse kind, begin and end times and a manual cursor time, all plain fields
    /// with no range checks.
    /// </summary>
    public class CTraceRoiNet
    {
        public enAnPulse Pulse;
        public int TBegin;
        public int TEnd;
        public int TManualCursor;

        /// <summary>
        /// Starts as a single-pulse ROI whose begin, end and cursor are all 0, which gives an empty
        /// window.
        /// </summary>
        public CTraceRoiNet()
        {
            Pulse = enAnPulse.single;
            TBegin = 0;
            TEnd = 0;
            TManualCursor = 0;
        }
    }

    /// <summary>
    /// Holds the single-pulse ROI together with the two paired-pulse ROIs. IsSinglePulse is a plain
    /// flag, and all three ROI objects exist whichever way it is set.
    /// </summary>
    public class CRawDataRoiNet
    {
        public CTraceRoiNet RoiSingle;
        public CTraceRoiNet RoiPaired1;
        public CTraceRoiNet RoiPaired2;

        public enDetectionMethod DetectionMethod;
        public bool IsSinglePulse;

        /// <summary>
        /// Defaults to automatic detection and single pulse. Each ROI field gets its own object, so
        /// none is null after construction.
        /// </summary>
        public CRawDataRoiNet()
        {
            RoiSingle = new CTraceRoiNet();
            RoiPaired1 = new CTraceRoiNet();
            RoiPaired2 = new CTraceRoiNet();

            DetectionMethod = enDetectionMethod.dmAutomatic;
            IsSinglePulse = true;
        }
    }

    /// <summary>
    /// Per-pathway analyzer values. With no constructor, every number starts at 0 and each
    /// enResponse field at the member whose value is 0.
    /// </summary>
    public class CAnalyzerParamsNet
    {
        public Double NoiseThreshold_PW1;
        public int AverageInterval_PW1;
        public enResponse Response_PW1;

        public Double NoiseThreshold_PW2;
        public int AverageInterval_PW2;
        public enResponse Response_PW2;
    }

    public unsafe partial class CPropAnalyzerNet : IDisposable
    {
        /// <summary>
        /// Chooses whether an ROI or detection call works on raw data (0) or results (1). The value
        /// is converted by number to CPropAnalyzer.EnAnDataType.
        /// </summary>
        public enum enAnDataType
        {
            rawdata = 0,
            results
        }

        /// <summary>
        /// The explicit values 0 to 5 must match the native EnPropAnalyzerTask, because SetTask and
        /// GetTask convert by number.
        /// </summary>
        public enum enPropAnalyzerTask
        {
            patUnknown = 0,
            patRawDataCursor = 1,
            patExpResCursor = 2,
            patDetectionMethod = 3,
            patNoiseThreshold = 4,
            patOfflineAnalysisParams = 5
        }

        /// <summary>
        /// Limits captured once from the native constants when the class is initialized. The noise
        /// limits are converted to double so they compare directly with threshold values.
        /// </summary>
        public static double MinParamsNoiseThreshold = (double)CPropAnalyzer.nMinParamsNoiseThreshold;
        public static double MaxParamsNoiseThreshold = (double)CPropAnalyzer.nMaxParamsNoiseThreshold;
        public static int MinParamsAverageInterval = CPropAnalyzer.nMinParamsAverageInterval;
        public static int MaxParamsAverageInterval = CPropAnalyzer.nMaxParamsAverageInterval;

        /// <summary>
        /// Private, so only this class reaches the native analyzer. Every method dereferences it
        /// without a check.
        /// </summary>
        private unsafe CPropAnalyzer* m_pPropAnalyzer;

        /// <summary>
        /// PC must not be null, because its GetPropChannels result is passed to native
        /// initialization.
        /// </summary>
        public unsafe void Init(CPropChannelsNet PC)
        {
            CLR_PropAnalyzer_Init(m_pPropAnalyzer, PC.GetPropChannels());
        }

        public unsafe void Clear()
        {
            CLR_PropAnalyzer_Clear(m_pPropAnalyzer);
        }

        public unsafe void Save(CXMLArchiveNet XMLArchiveNet)
        {
            CLR_PropAnalyzer_Save(m_pPropAnalyzer, XMLArchiveNet.m_pXMLArchiveDll->pXMLArchive);
        }

        /// <summary>
        /// millisecPerTrace goes to the native loader together with the archive, and the int result
        /// is returned unchanged.
        /// </summary>
        public unsafe int Load(CXMLArchiveNet XMLArchiveNet, int millisecPerTrace)
        {
            return CLR_PropAnalyzer_Load(m_pPropAnalyzer, XMLArchiveNet.m_pXMLArchiveDll->pXMLArchive, millisecPerTrace);
        }

        /// <summary>
        /// T1, D2T1 and millisecPerTrace are passed unchanged to CLR_PropAnalyzer_RoisInit.
        /// </summary>
        public unsafe void InitRois(int T1, int D2T1, int millisecPerTrace)
        {
            CLR_PropAnalyzer_RoisInit(m_pPropAnalyzer, T1, D2T1, millisecPerTrace);
        }

        public unsafe void ClearROIRawData()
        {
            CLR_PropAnalyzer_ClearROIRawData(m_pPropAnalyzer);
        }

        public unsafe void ROIsSetSinglePulse()
        {
            CLR_PropAnalyzer_ROIsSetSinglePulse(m_pPropAnalyzer);
        }

        public unsafe void ROIsSetPairedPulse()
        {
            CLR_PropAnalyzer_ROIsSetPairedPulse(m_pPropAnalyzer);
        }

        /// <summary>
        /// The count depends on both the data type and the slice, while GetROIMaxCount depends on
        /// the data type only.
        /// </summary>
        public unsafe int GetROICount(enAnDataType DT, UInt16 wSliceID)
        {
            return CLR_PropAnalyzer_GetROICount(m_pPropAnalyzer, (CPropAnalyzer.EnAnDataType)DT, wSliceID);
        }

        public unsafe int GetROIMaxCount(enAnDataType DT)
        {
            return CLR_PropAnalyzer_GetROIMaxCount(m_pPropAnalyzer, (CPropAnalyzer.EnAnDataType)DT);
        }

        /// <summary>
        /// Despite their names, the time arguments are 32-bit ints and are not widened here. The
        /// slice id and ROIID select the entry to change.
        /// </summary>
        public unsafe void SetROI(enAnDataType DT, UInt16 wSliceID, int ROIID, int i64Time1, int i64Time2)
        {
            CLR_PropAnalyzer_SetROI(m_pPropAnalyzer, (CPropAnalyzer.EnAnDataType)DT, wSliceID, ROIID, i64Time1, i64Time2);
        }

        public unsafe void SetManualCursor(enAnDataType DT, UInt16 SliceID, int ROIID, int i64TimeManual)
        {
            CLR_PropAnalyzer_SetManualCursor(m_pPropAnalyzer, (CPropAnalyzer.EnAnDataType)DT, SliceID, ROIID, i64TimeManual);
        }

        public unsafe int GetManualCursor(enAnDataType DT, UInt16 SliceID, int ROIID)
        {
            return CLR_PropAnalyzer_GetManualCursor(m_pPropAnalyzer, (CPropAnalyzer.EnAnDataType)DT, SliceID, ROIID);
        }

        /// <summary>
        /// The setter takes no data type, whereas GetDetectionMethod asks for one, so this wrapper
        /// offers no way to choose a data type when setting.
        /// </summary>
        public unsafe void SetDetectionMethod(enDetectionMethod Method)
        {
            CLR_PropAnalyzer_SetDetectionMethod(m_pPropAnalyzer, (CPropAnalyzer.EnDetectionMethod)Method);
        }

        public unsafe enDetectionMethod GetDetectionMethod(enAnDataType DT)
        {
            return (enDetectionMethod)CLR_PropAnalyzer_GetDetectionMethod(m_pPropAnalyzer, (CPropAnalyzer.EnAnDataType)DT);
        }

        public unsafe enAnPulse GetROIPulse(enAnDataType DT, UInt16 wSliceID, int wROIID)
        {
            return (enAnPulse)CLR_PropAnalyzer_GetROIPulse(m_pPropAnalyzer, (CPropAnalyzer.EnAnDataType)DT, wSliceID, wROIID);
        }

        public unsafe int GetROIBegin(enAnDataType DT, UInt16 wSliceID, int wROIID)
        {
            return CLR_PropAnalyzer_GetROIBegin(m_pPropAnalyzer, (CPropAnalyzer.EnAnDataType)DT, wSliceID, wROIID);
        }

        public unsafe int GetROIEnd(enAnDataType DT, UInt16 wSliceID, int wROIID)
        {
            return CLR_PropAnalyzer_GetROIEnd(m_pPropAnalyzer, (CPropAnalyzer.EnAnDataType)DT, wSliceID, wROIID);
        }

        /// <summary>
        /// The fit function passes as the native EnFitFunction type itself, with no conversion.
        /// </summary>
        public unsafe EnFitFunction GetIOFitFunction()
        {
            return CLR_PropAnalyzer_GetIOFitFunction(m_pPropAnalyzer);
        }

        public unsafe void SetIOFitFunction(EnFitFunction FF)
        {
            CLR_PropAnalyzer_SetIOFitFunction(m_pPropAnalyzer, FF);
        }

        public unsafe int GetIOMinSamples()
        {
            return CLR_PropAnalyzer_GetIOMinSamples(m_pPropAnalyzer);
        }

        public unsafe void SetIOMinSamples(int MinSamples)
        {
            CLR_PropAnalyzer_SetIOMinSamples(m_pPropAnalyzer, MinSamples);
        }

        public unsafe void ClearAnalyzerParams()
        {
            CLR_PropAnalyzer_ClearAnalyzerParams(m_pPropAnalyzer);
        }

        /// <summary>
        /// The Both variants take only a slice. The PWIndex variants pass the pathway index on
        /// unchecked: 0 for pathway 1 and 1 for pathway 2, as the enStimulusPathway overloads below
        /// show.
        /// </summary>
        public unsafe double GetNoiseThresholdBoth(UInt16 slice)
        {
            return CLR_PropAnalyzer_GetNoiseThresholdBoth(m_pPropAnalyzer, slice);
        }

        public unsafe double GetNoiseThreshold(UInt16 slice, int PWIndex)
        {
            return CLR_PropAnalyzer_GetNoiseThreshold(m_pPropAnalyzer, slice, PWIndex);
        }

        public unsafe void SetNoiseThresholdBoth(UInt16 slice, double thr)
        {
            CLR_PropAnalyzer_SetNoiseThresholdBoth(m_pPropAnalyzer, slice, thr);
        }

        public unsafe void SetNoiseThreshold(UInt16 slice, int PWIndex, double thr)
        {
            CLR_PropAnalyzer_SetNoiseThreshold(m_pPropAnalyzer, slice, PWIndex, thr);
        }

        public unsafe int GetAverageIntervalBoth(UInt16 slice)
        {
            return CLR_PropAnalyzer_GetAverageIntervalBoth(m_pPropAnalyzer, slice);
        }

        public unsafe int GetAverageInterval(UInt16 slice, int PWIndex)
        {
            return CLR_PropAnalyzer_GetAverageInterval(m_pPropAnalyzer, slice, PWIndex);
        }

        public unsafe void SetAverageIntervalBoth(UInt16 slice, int avgInterval)
        {
            CLR_PropAnalyzer_SetAverageIntervalBoth(m_pPropAnalyzer, slice, avgInterval);
        }

        public unsafe void SetAverageInterval(UInt16 slice, int PWIndex, int avgInterval)
        {
            CLR_PropAnalyzer_SetAverageInterval(m_pPropAnalyzer, slice, PWIndex, avgInterval);
        }

        public unsafe enResponse GetAnalysisResponseBoth(UInt16 slice)
        {
            return (enResponse)CLR_PropAnalyzer_GetAnalysisResponseBoth(m_pPropAnalyzer, slice);
        }

        /// <summary>
        /// Maps Pathway1 to index 0 and Pathway2 to index 1. Any other value skips the native call:
        /// a debug build stops at Debug.Assert, while a release build, where the assert is compiled
        /// out, just returns enResponse.Undefined.
        /// </summary>
        public unsafe enResponse GetAnalysisResponse(UInt16 slice, CPropStimulusNet.enStimulusPathway pw)
        {
            if (pw == CPropStimulusNet.enStimulusPathway.Pathway1)
                return (enResponse)CLR_PropAnalyzer_GetAnalysisResponse2(m_pPropAnalyzer, slice, 0);

            if (pw == CPropStimulusNet.enStimulusPathway.Pathway2)
                return (enResponse)CLR_PropAnalyzer_GetAnalysisResponse2(m_pPropAnalyzer, slice, 1);

            Debug.Assert(false);
            return enResponse.Undefined;
        }

        public unsafe enResponse GetAnalysisResponse(UInt16 slice, int PWIndex)
        {
            return (enResponse)CLR_PropAnalyzer_GetAnalysisResponse2(m_pPropAnalyzer, slice, PWIndex);
        }

        public unsafe void SetAnalysisResponseBoth(UInt16 slice, enResponse response)
        {
            CLR_PropAnalyzer_SetAnalysisResponseBoth(m_pPropAnalyzer, slice, (CPropAnalyzer.EnResponse)response);
        }

        /// <summary>
        /// Uses the same mapping as the getter. For any other pathway nothing is written, and only
        /// a debug build reports it, through Debug.Assert.
        /// </summary>
        public unsafe void SetAnalysisResponse(UInt16 slice, CPropStimulusNet.enStimulusPathway pw, enResponse response)
        {
            if (pw == CPropStimulusNet.enStimulusPathway.Pathway1)
                CLR_PropAnalyzer_SetAnalysisResponse2(m_pPropAnalyzer, slice, 0, (CPropAnalyzer.EnResponse)response);

            else if (pw == CPropStimulusNet.enStimulusPathway.Pathway2)
                CLR_PropAnalyzer_SetAnalysisResponse2(m_pPropAnalyzer, slice, 1, (CPropAnalyzer.EnResponse)response);

            else
                Debug.Assert(false);
        }

        public unsafe void SetAnalysisResponse(UInt16 slice, int PWIndex, enResponse response)
        {
            CLR_PropAnalyzer_SetAnalysisResponse2(m_pPropAnalyzer, slice, PWIndex, (CPropAnalyzer.EnResponse)response);
        }

        /// <summary>
        /// Converted by value between CPropFilterNet.enFilterOption and the native EnFilterOption,
        /// so both enums must keep the same numbering.
        /// </summary>
        public unsafe void SetFilterOption(CPropFilterNet.enFilterOption fo)
        {
            CLR_PropAnalyzer_SetFilterOption(m_pPropAnalyzer, (CPropAnalyzer.EnFilterOption)fo);
        }

        public unsafe CPropFilterNet.enFilterOption GetFilterOption()
        {
            return (CPropFilterNet.enFilterOption)CLR_PropAnalyzer_GetFilterOption(m_pPropAnalyzer);
        }

        public unsafe void SetTask(enPropAnalyzerTask Task)
        {
            CLR_PropAnalyzer_SetTask(m_pPropAnalyzer, (CPropAnalyzer.EnPropAnalyzerTask)Task);
        }

        /// <summary>
        /// The native value is cast back without validation, so an unknown code such as 9 comes
        /// back as an unnamed enPropAnalyzerTask of 9 rather than as patUnknown.
        /// </summary>
        public unsafe enPropAnalyzerTask GetTask()
        {
            return (enPropAnalyzerTask)CLR_PropAnalyzer_GetTask(m_pPropAnalyzer);
        }

        /// <summary>
        /// Only an explicit Dispose reaches DestructClrObject; Dispose(false) does nothing.
        /// </summary>
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)]bool disposing)
        {
            if (disposing)
                DestructClrObject();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
