/*
 * The other halves of the recording phase wrappers: CPropRecordingNet creates the native object
 * of the most derived wrapper (its size given by NativeSize) and frees it last; the CLR_* functions
 * are the native members each level calls. Times are in µs.
 */
using System;

namespace LTPPropNetDll
{
    public partial class CPropRecordingNet
    {
        public unsafe CPropRecordingNet()
        {
            // NativeSize is virtual, so even while this base constructor runs it returns the most
            // derived override; a CPropHFSNet gets sizeof(CPropHFS) here. The memory is not
            // initialized in this constructor.
            m_pPropRecording = (CPropRecording*)Module1.@new(NativeSize);
        }

        /// <summary>
        /// Each level overrides this with its native size; a level that does not gets an object too
        /// small for its fields.
        /// </summary>
        internal virtual unsafe uint NativeSize => (uint)sizeof(CPropRecording);

        private unsafe void DestructClrObject()
        {
            // The one native object of all levels is freed here; the derived levels'
            // DestructClrObject methods do nothing.
            Module1.Free(ref m_pPropRecording);
        }

        /// <summary>Sweeps of pathway 1, of pathway 2, or of both together.</summary>
        public unsafe int GetNumberOfSweeps(CPropStimulusNet.enStimulusPathway pathway)
        {
            // PathwayBoth adds the two counts, e.g. 10 and 12 give 22. Any other value returns 0.
            switch (pathway)
            {
                case CPropStimulusNet.enStimulusPathway.Pathway1: return m_pPropRecording->NumberOfSweepsPathway1;
                case CPropStimulusNet.enStimulusPathway.Pathway2: return m_pPropRecording->NumberOfSweepsPathway2;
                case CPropStimulusNet.enStimulusPathway.PathwayBoth: return m_pPropRecording->NumberOfSweepsPathway1 + m_pPropRecording->NumberOfSweepsPathway2;
                default: return 0;
            }
        }

        /// <summary>
        /// Flags are stored as ints; any nonzero value reads as true.
        /// </summary>
        private static unsafe bool CLR_PropRecording_IsRecordingEnabled(CPropRecording* p) => p->RecordingEnabled != 0;
        private static unsafe void CLR_PropRecording_SetRecordingEnabled(CPropRecording* p, bool b) => p->RecordingEnabled = Module1.ToFlag(b);
        private static unsafe void CLR_PropRecording_SetNumberOfSweepsPathway1(CPropRecording* p, int n) => p->NumberOfSweepsPathway1 = n;
        private static unsafe void CLR_PropRecording_SetNumberOfSweepsPathway2(CPropRecording* p, int n) => p->NumberOfSweepsPathway2 = n;
        /// <summary>
        /// Each level saves and loads through the handle held in the native archive.
        /// </summary>
        private static unsafe void CLR_PropRecording_Save(CPropRecording* p, CXMLArchive* a) => Module1.Save(p, a->m_hHandle);
        private static unsafe int CLR_PropRecording_Load(CPropRecording* p, CXMLArchive* a) => Module1.Load(p, a->m_hHandle);
    }

    public partial class CPropTimingNet
    {
        /// <summary>
        /// Every time in this level is a long.
        /// </summary>
        internal override unsafe uint NativeSize => (uint)sizeof(CPropTiming);

        private static unsafe void CLR_PropTiming_SetActualRecordingTime(CPropTiming* p, long t) => p->ActualRecordingTime = t;
        private static unsafe void CLR_PropTiming_SetPresetRecordingTime(CPropTiming* p, long t) => p->PresetRecordingTime = t;
        private static unsafe void CLR_PropTiming_SetSoundAlarmEnabled(CPropTiming* p, bool b) => p->SoundAlarmEnabled = Module1.ToFlag(b);
        private static unsafe void CLR_PropTiming_SetSoundAlarmTime(CPropTiming* p, long t) => p->SoundAlarmTime = t;
        private static unsafe long CLR_PropTiming_GetActualRecordingTime(CPropTiming* p) => p->ActualRecordingTime;
        private static unsafe long CLR_PropTiming_GetPresetRecordingTime(CPropTiming* p) => p->PresetRecordingTime;
        private static unsafe bool CLR_PropTiming_GetSoundAlarmEnabled(CPropTiming* p) => p->SoundAlarmEnabled != 0;
        private static unsafe long CLR_PropTiming_GetSoundAlarmTime(CPropTiming* p) => p->SoundAlarmTime;
        private static unsafe void CLR_PropTiming_Save(CPropTiming* p, CXMLArchive* a) => Module1.Save(p, a->m_hHandle);
        private static unsafe int CLR_PropTiming_Load(CPropTiming* p, CXMLArchive* a) => Module1.Load(p, a->m_hHandle);
    }

    public partial class CPropBaselineRecordingNet
    {
        /// <summary>
        /// Same pattern as the other levels: the native size of this level's object.
        /// </summary>
        internal override unsafe uint NativeSize => (uint)sizeof(CPropBaselineRecording);

        /// <summary>This level owns no memory of its own; CPropRecordingNet frees the object.</summary>
        private void DestructClrObject()
        {
        }

        /// <summary>
        /// Baseline recording adds no accessors of its own here, only its own save and load.
        /// </summary>
        private static unsafe void CLR_PropBaselineRecording_Save(CPropBaselineRecording* p, CXMLArchive* a) => Module1.Save(p, a->m_hHandle);
        private static unsafe int CLR_PropBaselineRecording_Load(CPropBaselineRecording* p, CXMLArchive* a) => Module1.Load(p, a->m_hHandle);
    }

    public partial class CPropDrugRecordingNet
    {
        /// <summary>The first file version whose drug section gives the unit of each concentration.</summary>
        internal const int FirstVersionWithUnits = 4;

        /// <summary>
        /// Size of the drug level's native object.
        /// </summary>
        internal override unsafe uint NativeSize => (uint)sizeof(CPropDrugRecording);

        private void DestructClrObject()
        {
        }

        /// <summary>The name of the compound in drug slot i (0 to 2).</summary>
        public unsafe string GetCompound(int i)
        {
            // Compound names lie back to back, NAME characters each, so slot i starts at i * NAME;
            // with i 2 the name starts at 2 * NAME. i is not range-checked.
            return Module1.Str(((CPropDrugRecording*)m_pPropRecording)->Compounds.Compound0 + i * CPropCompounds.NAME, CPropCompounds.NAME);
        }

        /// <summary>
        /// Any value other than the four named units gives an empty string.
        /// </summary>
        public static string ConcUnitToString(enConcentrationUnit unit)
        {
            switch (unit)
            {
                case enConcentrationUnit.mMol: return "mM";
                case enConcentrationUnit.muMol: return "µM";
                case enConcentrationUnit.nMol: return "nM";
                case enConcentrationUnit.pMol: return "pM";
                default: return "";
            }
        }

        /// <summary>
        /// The index goes unchecked into the arrays; concentrations are plain ints.
        /// </summary>
        private static unsafe void CLR_PropDrugRecording_SetConcentration(CPropDrugRecording* p, int i, int c) => p->CompoundsConcentrations.Concentration[i] = c;
        private static unsafe int CLR_PropDrugRecording_GetConcentration(CPropDrugRecording* p, int i) => p->CompoundsConcentrations.Concentration[i];
        /// <summary>
        /// The unit comes back as a raw int, not as enConcentrationUnit.
        /// </summary>
        private static unsafe int CLR_PropDrugRecording_GetUnit(CPropDrugRecording* p, int i) => p->CompoundsConcentrations.Unit[i];
        private static unsafe void CLR_PropDrugRecording_Save(CPropDrugRecording* p, CXMLArchive* a) => Module1.Save(p, a->m_hHandle);

        /// <summary>Files before FirstVersionWithUnits hold concentrations in µM without a unit.</summary>
        private static unsafe int CLR_PropDrugRecording_Load(CPropDrugRecording* p, int FileVersion, CXMLArchive* a)
        {
            // Units are filled only after a successful load (0). A version 3 file gets µM in all
            // three slots, overwriting what was read; version 4 and later keep the file's units.
            int result = Module1.Load(p, a->m_hHandle);
            if (result == 0 && FileVersion < FirstVersionWithUnits)
                for (int i = 0; i < 3; i++)
                    p->CompoundsConcentrations.Unit[i] = (int)enConcentrationUnit.muMol;
            return result;
        }
    }

    public partial class CPropHFSNet
    {
        /// <summary>
        /// Size of the HFS level's native object.
        /// </summary>
        internal override unsafe uint NativeSize => (uint)sizeof(CPropHFS);

        private void DestructClrObject()
        {
        }

        /// <summary>The induction pattern in one line, for the report.</summary>
        public string GetCompleteHFSPatternString()
        {
            // Hfs and Lfs have their own formats; every other pattern falls to the default, which
            // prints the pattern's enum name.
            switch (GetLTP_Pattern())
            {
                case enLTP.Hfs:
                    // Frequency in Hz and pulse duration in µs.
                    return string.Format("HFS: {0} pulses at {1} Hz, {2} µs each", GetNumHfsTrainPulses(), GetHfsPulseFrequency(), GetHfsPulseDuration());
                case enLTP.Lfs:
                    // Pulse interval in µs, train interval in ms, then duration in minutes and
                    // seconds.
                    return string.Format("LFS: {0} trains, pulse interval {1} µs, train interval {2} ms, {3} min {4} s",
                        GetNumLfsTrains(), GetLfsPulseIPImusec(), GetLfsTrainITI(), GetLfsDurationMin(), GetLfsDurationSec());
                default:
                    return string.Format("{0}: {1} trains of {2} pulses, pulse interval {3} µs, train interval {4} ms",
                        GetLTP_Pattern(), GetNumThetaTrains(), GetNumPulsesPerThetaTrain(), GetThetaPulseIPImusec(), GetThetaTrainITI());
            }
        }

        private static unsafe void CLR_PropHFS_Save(CPropHFS* p, CXMLArchive* a) => Module1.Save(p, a->m_hHandle);
        private static unsafe int CLR_PropHFS_Load(CPropHFS* p, CXMLArchive* a) => Module1.Load(p, a->m_hHandle);
        /// <summary>
        /// Selection flags are ints; nonzero reads as selected.
        /// </summary>
        private static unsafe bool CLR_PropHFS_GetStimPathway1Selected(CPropHFS* p) => p->StimPathway1Selected != 0;
        private static unsafe bool CLR_PropHFS_GetStimPathway2Selected(CPropHFS* p) => p->StimPathway2Selected != 0;
        private static unsafe uint CLR_PropHFS_GetAmplitudeStimPathway1(CPropHFS* p) => p->AmplitudeStimPathway1;
        private static unsafe uint CLR_PropHFS_GetAmplitudeStimPathway2(CPropHFS* p) => p->AmplitudeStimPathway2;
        private static unsafe void CLR_PropHFS_SetStimPathway1Selected(CPropHFS* p, bool b) => p->StimPathway1Selected = Module1.ToFlag(b);
        private static unsafe void CLR_PropHFS_SetStimPathway2Selected(CPropHFS* p, bool b) => p->StimPathway2Selected = Module1.ToFlag(b);
        private static unsafe void CLR_PropHFS_SetAmplitudeStimPathway1(CPropHFS* p, uint v) => p->AmplitudeStimPathway1 = v;
        private static unsafe void CLR_PropHFS_SetAmplitudeStimPathway2(CPropHFS* p, uint v) => p->AmplitudeStimPathway2 = v;
        private static unsafe CPropHFS.EnLTP CLR_PropHFS_GetLTP_Pattern(CPropHFS* p) => p->LTP_Pattern;
        private static unsafe void CLR_PropHFS_SetLTP_Pattern(CPropHFS* p, CPropHFS.EnLTP v) => p->LTP_Pattern = v;
        private static unsafe int CLR_PropHFS_GetHfsPulseDuration(CPropHFS* p) => p->HfsPulseDuration;
        private static unsafe void CLR_PropHFS_SetHfsPulseDuration(CPropHFS* p, int v) => p->HfsPulseDuration = v;
        private static unsafe int CLR_PropHFS_GetHfsPulseFrequency(CPropHFS* p) => p->HfsPulseFrequency;
        private static unsafe void CLR_PropHFS_SetHfsPulseFrequency(CPropHFS* p, int v) => p->HfsPulseFrequency = v;
        /// <summary>
        /// Interval in µs from a frequency in Hz, by integer division: 100 Hz gives 10000, 300 Hz
        /// gives 3333; zero or negative frequency gives 0 instead of dividing by zero.
        /// </summary>
        private static unsafe int CLR_PropHFS_GetHfsPulseIPImusec(CPropHFS* p) => p->HfsPulseFrequency > 0 ? 1000000 / p->HfsPulseFrequency : 0;
        private static unsafe int CLR_PropHFS_GetNumHfsTrainPulses(CPropHFS* p) => p->NumHfsTrainPulses;
        private static unsafe int CLR_PropHFS_GetNumThetaTrains(CPropHFS* p) => p->NumThetaTrains;
        private static unsafe void CLR_PropHFS_SetNumThetaTrains(CPropHFS* p, int v) => p->NumThetaTrains = v;
        private static unsafe int CLR_PropHFS_GetThetaPulseIPImusec(CPropHFS* p) => p->ThetaPulseIPImusec;
        private static unsafe int CLR_PropHFS_GetNumPulsesPerThetaTrain(CPropHFS* p) => p->NumPulsesPerThetaTrain;
        private static unsafe int CLR_PropHFS_GetThetaTrainITI(CPropHFS* p) => p->ThetaTrainITI;
        private static unsafe int CLR_PropHFS_GetLfsDurationSec(CPropHFS* p) => p->LfsDurationSec;
        private static unsafe void CLR_PropHFS_SetLfsDurationSec(CPropHFS* p, int v) => p->LfsDurationSec = v;
        private static unsafe int CLR_PropHFS_GetLfsDurationMin(CPropHFS* p) => p->LfsDurationMin;
        private static unsafe void CLR_PropHFS_SetLfsDurationMin(CPropHFS* p, int v) => p->LfsDurationMin = v;
        private static unsafe int CLR_PropHFS_GetNumLfsTrains(CPropHFS* p) => p->NumLfsTrains;
        private static unsafe int CLR_PropHFS_GetLfsPulseIPImusec(CPropHFS* p) => p->LfsPulseIPImusec;
        private static unsafe int CLR_PropHFS_GetLfsTrainITI(CPropHFS* p) => p->LfsTrainITI;
        private static unsafe int CLR_PropHFS_GetPostHfsTime(CPropHFS* p) => p->PostHfsTime;
        private static unsafe int CLR_PropHFS_GetInterHfsLfsTimeMin(CPropHFS* p) => p->InterHfsLfsTimeMin;
        private static unsafe int CLR_PropHFS_GetInterHfsLfsTimeSec(CPropHFS* p) => p->InterHfsLfsTimeSec;
        private static unsafe int CLR_PropHFS_GetHfsLfsRepeatNumber(CPropHFS* p) => p->HfsLfsRepeatNumber;
    }

    public partial class CPropLTPRecordingNet
    {
        /// <summary>
        /// Size of the LTP level's native object.
        /// </summary>
        internal override unsafe uint NativeSize => (uint)sizeof(CPropLTPRecording);

        private void DestructClrObject()
        {
        }

        /// <summary>
        /// The LTP level only saves and loads here; it adds no accessors.
        /// </summary>
        private static unsafe void CLR_PropLTPRecording_Save(CPropLTPRecording* p, CXMLArchive* a) => Module1.Save(p, a->m_hHandle);
        private static unsafe int CLR_PropLTPRecording_Load(CPropLTPRecording* p, CXMLArchive* a) => Module1.Load(p, a->m_hHandle);
    }

    public partial class CPropWashoutRecordingNet
    {
        /// <summary>
        /// Size of the washout level's native object.
        /// </summary>
        internal override unsafe uint NativeSize => (uint)sizeof(CPropWashoutRecording);

        private void DestructClrObject()
        {
        }

        /// <summary>The ringer solution the slice is washed with.</summary>
        public unsafe string GetRinger()
        {
            // The ringer name is read from a fixed native buffer of 64 characters.
            return Module1.Str(((CPropWashoutRecording*)m_pPropRecording)->Ringer, 64);
        }

        private static unsafe void CLR_PropWashoutRecording_Save(CPropWashoutRecording* p, CXMLArchive* a) => Module1.Save(p, a->m_hHandle);
        private static unsafe int CLR_PropWashoutRecording_Load(CPropWashoutRecording* p, CXMLArchive* a) => Module1.Load(p, a->m_hHandle);
    }
}
