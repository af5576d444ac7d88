/*
 * The native side of the settings library, written in C#: blittable structs that the wrappers hold
 * by pointer (allocated by Module1.@new, freed by Module1.delete) and the native enums the wrappers
 * cast to. Public instance fields are the settings that Module1.Save and Load write to and read from
 * the XML archive, one attribute each (see README); internal fields are run-time state. A nested
 * struct field named Base is the C++ base class and shares its element; any other nested struct is
 * a child element named after the field. Flags are bytes (0 or 1), strings are zero-ended UTF-8 in
 * fixed sbyte buffers.
 */
using System.Runtime.InteropServices;

namespace LTPPropNetDll
{
    internal enum EnSelStates { SSNormal, SSSelectedLeft, SSSelectedRight, SSEmpty }
    internal enum EnStimulusPathway { Pathway1, Pathway2, PathwayBoth, PathwayNull }
    internal enum EnStimulusParadigm { spNone, spSinglePulse, spPairedPulse }
    internal enum EnResponse { Undefined, Somatic, Dendritic }

    public unsafe struct CXMLArchiveDll
    {
        /// <summary>The enArchiveMode the archive was opened with.</summary>
        internal int m_iMode;
        /// <summary>Handle of the open document in Module1's table.</summary>
        internal int m_hHandle;
        internal CXMLArchive* pXMLArchive;
    }

    internal struct CXMLArchive
    {
        internal int m_hHandle;
    }

    internal unsafe struct CXmlFileHeader
    {
        public int Version;
        public fixed sbyte Guid[40];
        public fixed sbyte Configuration[76];
        public fixed sbyte Layout[76];
    }

    public unsafe struct CPropChannels
    {
        internal const int MAX_SLICES = 256;

        public int MaxExpOnlineElectrodes;
        /// <summary>Per slice ID - 1: selected (recorded and shown), selected for measurement,
        /// stimulation state (EnSelStates) and plot ID (0xFFFF: none).</summary>
        public fixed byte Selected[MAX_SLICES];
        public fixed byte Measurement[MAX_SLICES];
        public fixed int StimState[MAX_SLICES];
        public fixed ushort PlotID[MAX_SLICES];
    }

    internal struct CPropDataAcqDriver
    {
        public int SamplingFrequency;
        public int UsbTransferSize;
        public int MilliSecondsPerBuffer;
        public int PreStimulusDuration;
        public int Gain;
        public double GainFactor;
        public byte InvertedSignal;
        public ushort HWChannelNumber;
        public int FileHeaderVersion;
    }

    internal unsafe struct CPropStimulus
    {
        internal enum EnPhase { Positive, Negative }

        public EnPhase Phase;
        public long PhaseDuration;
        public int PairedPulseISI;
        public int TestPulseIPI;
        public EnStimulusParadigm StimulusParadigm;
        public uint AmplitudeStimPathway1;
        public uint AmplitudeStimPathway2;
        public byte StimPathway1Selected;
        public byte StimPathway2Selected;
        public int StimulationMode;
        public fixed uint SliceAmplitude[CPropChannels.MAX_SLICES];
        internal int MaxChannelNumber;
        internal int MaxSyncNumber;
        internal int MaxTriggerNumber;
        internal int MaxLeftSelectNumber;
        internal int MaxRightSelectNumber;
    }

    internal struct CPropFilter
    {
        internal enum EnFilterType { Undefined, SovitzkyGolay }

        public EnFilterType Type;
        public int Left;
        public int Right;
        public int Order;
    }

    internal struct CPropExpGeneral
    {
        public ulong ExperimentDate;
    }

    internal struct CPropExpAnimal
    {
        public uint Age;
        public uint AgeUnit;
    }

    internal struct CPropExpSlice
    {
        public uint CoordX;
        public uint CoordY;
        public uint CoordZ;
        public int Orientation;
        public int NumberOfSlices;
        public ulong PrepStartTime;
        public ulong PrepEndTime;
        public byte Anaesthesia;
        public int SliceThickness;
        public int CoolingTemp;
        public int RoomTemp;
        public int ExperimentalTemp;
    }

    internal unsafe struct CPropExpMea
    {
        public fixed sbyte Number[32];
        public fixed sbyte Comment[256];
    }

    internal unsafe struct CPropImageInfo
    {
        /// <summary>The photo of the slice on the MEA.</summary>
        public fixed sbyte ImageFile[80];
        public int IDEl1;
        public int IDEl2;
        public int XPosEl1;
        public int YPosEl1;
        public int XPosEl2;
        public int YPosEl2;
    }

    internal struct IOCurve
    {
        public ushort Slice;
        public EnStimulusPathway Pathway;
        public int Index;
        public byte CurveValid;
        public byte FitValid;
        public int FitAmplitude;
        public double FitResponse;
        public int FitResponseFraction;
    }

    /// <summary>12 bytes, as CPropIOCurveResultsNet allocates; the curves are IOCurve child elements.</summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    internal unsafe struct CPropIOCurveResults
    {
        internal int Count;
        internal IOCurve* Curves;
    }

    /// <summary>40 bytes, as PerfusionDeviceInfoNet allocates.</summary>
    internal unsafe struct PerfusionDeviceInfo
    {
        public enKnownPerfusionSystemsNet System;
        public fixed sbyte Name[36];
    }

    internal unsafe struct CPropPerfusion
    {
        public PerfusionDeviceInfo Device;
        public fixed byte PumpOn[4];
        public fixed int PumpVelocity[4];
        public int PPS5NonDrugPhaseRingerVelocity;
        public fixed sbyte Pump[32];
        public fixed sbyte Velocity[32];
    }

    internal struct CPropUIConfig
    {
    }

    internal struct CTraceRoi
    {
        /// <summary>0 single, 1 paired1, 2 paired2; times in µs from the start of the sweep.</summary>
        public int Pulse;
        public int TBegin;
        public int TEnd;
        public int TManualCursor;
    }

    internal struct CRawDataRoi
    {
        public int HasRoi;
        /// <summary>0: one ROI (RoiSingle); 1: two ROIs (RoiPaired1, RoiPaired2).</summary>
        public int PairedPulse;
        public CTraceRoi RoiSingle;
        public CTraceRoi RoiPaired1;
        public CTraceRoi RoiPaired2;
    }

    internal unsafe struct CAnalyzerParams
    {
        /// <summary>Index 0 pathway 1, index 1 pathway 2; Response holds EnResponse values.</summary>
        public fixed double NoiseThreshold[2];
        public fixed int AverageInterval[2];
        public fixed int Response[2];
    }

    /// <summary>Params first: it starts the slice, so it compares byte by byte.</summary>
    internal struct CAnalyzerSlice
    {
        public CAnalyzerParams Params;
        public CRawDataRoi Roi;
    }

    internal unsafe struct CPropAnalyzer
    {
        internal enum EnAnDataType { rawdata, results }
        internal enum EnDetectionMethod { dmAutomatic, dmIndividual }
        internal enum EnResponse { Undefined, Somatic, Dendritic }
        internal enum EnFilterOption { foFiltered, foRaw, foDetectFilteredDisplayRaw }
        internal enum EnPropAnalyzerTask { patUnknown, patRawDataCursor, patExpResCursor, patDetectionMethod, patNoiseThreshold, patOfflineAnalysisParams }

        internal const int nMinParamsNoiseThreshold = 1;
        internal const int nMaxParamsNoiseThreshold = 20;
        internal const int nMinParamsAverageInterval = 1;
        internal const int nMaxParamsAverageInterval = 20;

        public EnDetectionMethod DetectionMethod;
        public EnFitFunction IOFitFunction;
        public int IOMinSamples;
        public EnFilterOption FilterOption;
        internal EnPropAnalyzerTask Task;
        internal CPropChannels* Channels;
        /// <summary>CPropChannels.MAX_SLICES entries, by slice ID - 1; AnalyzerSlice child elements.</summary>
        internal CAnalyzerSlice* Slices;
    }

    public struct CPropRecording
    {
        public byte RecordingEnabled;
        public int NumberOfSweepsPathway1;
        public int NumberOfSweepsPathway2;
    }

    internal struct CPropTiming
    {
        public CPropRecording Base;
        /// <summary>Times in µs.</summary>
        public long PresetRecordingTime;
        public long ActualRecordingTime;
        public byte SoundAlarmEnabled;
        public long SoundAlarmTime;
    }

    internal struct CPropBaselineRecording
    {
        public CPropTiming Base;
    }

    internal unsafe struct CPropCompounds
    {
        internal const int NAME = 64;

        public fixed sbyte Compound0[NAME];
        public fixed sbyte Compound1[NAME];
        public fixed sbyte Compound2[NAME];
    }

    internal unsafe struct CPropCompoundsConcentrations
    {
        /// <summary>Unit holds CPropDrugRecordingNet.enConcentrationUnit values.</summary>
        public fixed int Concentration[3];
        public fixed int Unit[3];
    }

    internal struct CPropDrugRecording
    {
        public CPropTiming Base;
        public CPropCompounds Compounds;
        public CPropCompoundsConcentrations CompoundsConcentrations;
    }

    internal struct CPropLTPRecording
    {
        public CPropTiming Base;
    }

    internal unsafe struct CPropWashoutRecording
    {
        public CPropTiming Base;
        public fixed sbyte Ringer[64];
    }

    internal struct CPropHFS
    {
        internal enum EnLTP { Hfs, Theta1, Theta2, Lfs }

        public CPropRecording Base;
        public byte StimPathway1Selected;
        public byte StimPathway2Selected;
        public uint AmplitudeStimPathway1;
        public uint AmplitudeStimPathway2;
        public EnLTP LTP_Pattern;
        public int HfsPulseDuration;
        public int HfsPulseFrequency;
        public int NumHfsTrainPulses;
        public int NumThetaTrains;
        public int ThetaPulseIPImusec;
        public int NumPulsesPerThetaTrain;
        public int ThetaTrainITI;
        public int LfsDurationSec;
        public int LfsDurationMin;
        public int NumLfsTrains;
        public int LfsPulseIPImusec;
        public int LfsTrainITI;
        public int PostHfsTime;
        public int InterHfsLfsTimeMin;
        public int InterHfsLfsTimeSec;
        public int HfsLfsRepeatNumber;
    }

    internal struct CPropTask
    {
        internal enum Task { Initial, TESTMODE, START, BASELINE, HFS1, LTP1, DRUGPHASE, HFS2, LTP2, WASHOUT, HFS3, LTP3, FINISHED, REPORTSHEET, NIL }
        internal enum EnTaskState { tsUnknown, Running, ExperimentStopped, ExperimentFinished }

        internal Task CurrentTask;
        internal EnTaskState CurrentTaskState;
    }

    /// <summary>
    /// The axis presets of the plots: raw X in ms, raw Y in µV, parameter Y in the parameter's
    /// unit. Not saved.
    /// </summary>
    public unsafe struct CPropPlotUI
    {
        internal enum EnParameter
        {
            PopSpException_p, PopSpLatency_p, PopSpArea_p, fEPSPAmplitude_p, fEPSPLatency_p, fEPSPSlope1090_p, fEPSPSlope3070_p, fEPSPArea_p,
            PpRatioPopSpAmplitude_p, PpRatioPopSpLatency_p, PpRatioPopSpArea_p, PpRatiofEPSPAmplitude_p, PpRatiofEPSPLatency_p, PpRatiofEPSPArea_p,
            PpRatiofEPSPSlope1090_p, PpRatiofEPSPSlope3070_p, __LAST
        }

        /// <summary>A string with a 16-byte inline buffer that holds a pointer instead once
        /// capacity() exceeds 15.</summary>
        public struct StdString
        {
            internal fixed byte Buf[16];
            internal nint Size;
            internal nint Res;

            public nint capacity()
            {
                return Res;
            }
        }

        public struct CAxisSettings
        {
            public double dMin;
            public double dMax;
            public StdString strLabel;
            public StdString strUnit;
            public int iUnitIndex;
            public int iTag;
        }

        public struct CAxisSettingsVector
        {
            public CAxisSettings* pS;
            internal int n;

            public int size()
            {
                return n;
            }
        }

        internal struct CAllParamYAxisSettings
        {
            internal CAxisSettingsVector vAxisSettings;
        }

        internal int iXAxisPopupDefaultIndex;
        internal int iRawYAxisPopupDefaultIndex;
        internal CAxisSettingsVector vAxisSettingsX;
        internal CAxisSettingsVector vAxisSettingsY1;
        internal CAxisSettingsVector vAxisSettingsY2;
    }
}
