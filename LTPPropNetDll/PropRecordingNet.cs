/*
 * Managed wrappers give .NET callers get, set, save and load access to native recording settings
 * through one native pointer, m_pPropRecording, which is declared in the base class. Each derived
 * wrapper reinterprets that same pointer as its own native type before every call, so the pointer
 * must address an object of the matching native type. Save and Load hand the archive's inner
 * native pointer to the matching native routine and pass its int result straight back. Disposal
 * runs from the most derived class upward: each override runs its own cleanup step, if it has one,
 * and then calls the base Dispose from a finally block.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.ExceptionServices;

namespace LTPPropNetDll
{
    public partial class CPropRecordingNet : IDisposable
    {
        /// <summary>
        /// Native object shared by every class in this hierarchy. Every accessor dereferences it
        /// without a null check, so it must point to a live native object whenever any method is
        /// called.
        /// </summary>
        protected unsafe CPropRecording* m_pPropRecording;

        /// <summary>
        /// The native flag comes back as a byte-sized bool and is returned unchanged.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool IsRecordingEnabled()
        {
            return CLR_PropRecording_IsRecordingEnabled(m_pPropRecording);
        }

        public unsafe void SetRecordingEnabled([MarshalAs(UnmanagedType.U1)] bool bRecordingEnabled)
        {
            CLR_PropRecording_SetRecordingEnabled(m_pPropRecording, bRecordingEnabled);
        }

        /// <summary>
        /// Sweep counts for pathway 1 and pathway 2 are stored separately. The value is passed as
        /// given, with no range check here, so zero or negative counts reach the native side
        /// unchanged.
        /// </summary>
        public unsafe void SetNumberOfSweepsPathway1(int iNumberOfSweepsPathway1)
        {
            CLR_PropRecording_SetNumberOfSweepsPathway1(m_pPropRecording, iNumberOfSweepsPathway1);
        }

        public unsafe void SetNumberOfSweepsPathway2(int iNumberOfSweepsPathway2)
        {
            CLR_PropRecording_SetNumberOfSweepsPathway2(m_pPropRecording, iNumberOfSweepsPathway2);
        }

        /// <summary>
        /// Both XMLArchiveNet and its m_pXMLArchiveDll are dereferenced before the native call. A
        /// null XMLArchiveNet throws NullReferenceException here, and m_pXMLArchiveDll must point
        /// to a live holder.
        /// </summary>
        public unsafe void Save(CXMLArchiveNet XMLArchiveNet)
        {
            CLR_PropRecording_Save(m_pPropRecording, XMLArchiveNet.m_pXMLArchiveDll->pXMLArchive);
        }

        /// <summary>
        /// Returns the native loader's int result without interpreting it.
        /// </summary>
        public unsafe int Load(CXMLArchiveNet XMLArchiveNet)
        {
            return CLR_PropRecording_Load(m_pPropRecording, XMLArchiveNet.m_pXMLArchiveDll->pXMLArchive);
        }

        /// <summary>
        /// With disposing false nothing happens, so DestructClrObject is reached through this
        /// method only by an explicit Dispose().
        /// </summary>
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)]bool disposing)
        {
            if (disposing)
                DestructClrObject();
        }

        /// <summary>
        /// Calls the virtual Dispose(true), so the most derived override starts the chain. It then
        /// tells the runtime not to finalize this object, so no finalizer runs the cleanup a second
        /// time.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }

    public partial class CPropTimingNet : CPropRecordingNet
    {
        /// <summary>
        /// Adds preset and actual recording times and a sound alarm on top of the recording
        /// settings. The constructor sets nothing, so m_pPropRecording must already point to a
        /// native CPropTiming-compatible object before any accessor is used.
        /// </summary>
        public CPropTimingNet()
        {
        }

        /// <summary>
        /// Empty: calling it creates no native object and leaves m_pPropRecording as it was.
        /// </summary>
        private void ConstructClrObject()
        {
        }

        /// <summary>
        /// Every timing accessor casts the shared base pointer to CPropTiming* without a check. The
        /// cast is correct only when the native object really is a timing object or one derived
        /// from it. Times travel as 64-bit longs in both directions with no unit conversion.
        /// </summary>
        public unsafe void SetActualRecordingTime(long i64RecordingTime)
        {
            CLR_PropTiming_SetActualRecordingTime((CPropTiming*)m_pPropRecording, i64RecordingTime);
        }

        public unsafe void SetPresetRecordingTime(long i64RecordingTime)
        {
            CLR_PropTiming_SetPresetRecordingTime((CPropTiming*)m_pPropRecording, i64RecordingTime);
        }

        public unsafe void SetSoundAlarmEnabled([MarshalAs(UnmanagedType.U1)] bool bSoundAlarmEnabled)
        {
            CLR_PropTiming_SetSoundAlarmEnabled((CPropTiming*)m_pPropRecording, bSoundAlarmEnabled);
        }

        /// <summary>
        /// Sets only the alarm time. In this class the enabled flag changes only through
        /// SetSoundAlarmEnabled.
        /// </summary>
        public unsafe void SetSoundAlarmTime(long i64SoundAlarmTime)
        {
            CLR_PropTiming_SetSoundAlarmTime((CPropTiming*)m_pPropRecording, i64SoundAlarmTime);
        }

        public unsafe long GetActualRecordingTime()
        {
            return CLR_PropTiming_GetActualRecordingTime((CPropTiming*)m_pPropRecording);
        }

        public unsafe long GetPresetRecordingTime()
        {
            return CLR_PropTiming_GetPresetRecordingTime((CPropTiming*)m_pPropRecording);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool GetSoundAlarmEnabled()
        {
            return CLR_PropTiming_GetSoundAlarmEnabled((CPropTiming*)m_pPropRecording);
        }

        public unsafe long GetSoundAlarmTime()
        {
            return CLR_PropTiming_GetSoundAlarmTime((CPropTiming*)m_pPropRecording);
        }

        /// <summary>
        /// Hides CPropRecordingNet.Save rather than overriding it, so the native saver that runs
        /// depends on the reference's compile-time type. Through a CPropRecordingNet reference, a
        /// timing object is saved by CLR_PropRecording_Save, and Load behaves the same way.
        /// </summary>
        public unsafe void Save(CXMLArchiveNet XMLArchiveNet)
        {
            CLR_PropTiming_Save((CPropTiming*)m_pPropRecording, XMLArchiveNet.m_pXMLArchiveDll->pXMLArchive);
        }

        public unsafe int Load(CXMLArchiveNet XMLArchiveNet)
        {
            return CLR_PropTiming_Load((CPropTiming*)m_pPropRecording, XMLArchiveNet.m_pXMLArchiveDll->pXMLArchive);
        }

        /// <summary>
        /// The attribute lets this method's finally block run even when the try block ends in a
        /// corrupted-state exception such as an access violation, so base disposal is still
        /// attempted.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose([MarshalAs(UnmanagedType.U1)]bool disposing)
        {
            // This level has no cleanup of its own, and base.Dispose(true) then calls
            // DestructClrObject. With disposing false, the base call returns without doing
            // anything.
            if (disposing)
            {
                try
                {
                    // cleanup managed objects
                }
                finally
                {
                    // call base class Dispose(true):
                    base.Dispose(true);
                }
            }
            else
            {
                // call base class Dispose(false):
                base.Dispose(false);
            }
        }
    }

    public partial class CPropBaselineRecordingNet : CPropTimingNet
    {
        /// <summary>
        /// Routes saving and loading to the CPropBaselineRecording native routines. Like the other
        /// derived Save and Load methods these hide the inherited ones, so only a
        /// CPropBaselineRecordingNet reference reaches CLR_PropBaselineRecording_Save.
        /// </summary>
        public unsafe void Save(CXMLArchiveNet XMLArchiveNet)
        {
            CLR_PropBaselineRecording_Save((CPropBaselineRecording*)m_pPropRecording, XMLArchiveNet.m_pXMLArchiveDll->pXMLArchive);
        }

        public unsafe int Load(CXMLArchiveNet XMLArchiveNet)
        {
            return CLR_PropBaselineRecording_Load((CPropBaselineRecording*)m_pPropRecording, XMLArchiveNet.m_pXMLArchiveDll->pXMLArchive);
        }

        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose([MarshalAs(UnmanagedType.U1)]bool disposing)
        {
            // This level's DestructClrObject runs first. The finally block then hands over to
            // CPropTimingNet, and from there to CPropRecordingNet, even if the first step throws.
            if (disposing)
            {
                try
                {
                    // cleanup managed objects
                    DestructClrObject();
                }
                finally
                {
                    // call base class Dispose(true):
                    base.Dispose(true);
                }
            }
            else
            {
                // call base class Dispose(false):
                base.Dispose(false);
            }
        }
    }

    public partial class CPropDrugRecordingNet : CPropTimingNet
    {
        /// <summary>
        /// Managed mirror of the native unit codes, numbered 0 to 3. GetUnit converts by numeric
        /// value, so this order must match the native codes.
        /// </summary>
        public enum enConcentrationUnit
        {
            mMol = 0,
            muMol,
            nMol,
            pMol
        }

        /// <summary>
        /// i selects which concentration entry is read or written and is passed on with no bounds
        /// check here. Conc is an int, so this call can't express a fractional concentration.
        /// </summary>
        public unsafe void SetConcentration(int i, int Conc)
        {
            CLR_PropDrugRecording_SetConcentration((CPropDrugRecording*)m_pPropRecording, i, Conc);
        }

        public unsafe int GetConcentration(int i)
        {
            return CLR_PropDrugRecording_GetConcentration((CPropDrugRecording*)m_pPropRecording, i);
        }

        /// <summary>
        /// The cast does not validate: a native code of 7, for example, comes back as an
        /// enConcentrationUnit of 7 that matches none of the named units.
        /// </summary>
        public unsafe enConcentrationUnit GetUnit(int i)
        {
            return (enConcentrationUnit)CLR_PropDrugRecording_GetUnit((CPropDrugRecording*)m_pPropRecording, i);
        }

        public unsafe void Save(CXMLArchiveNet XMLArchiveNet)
        {
            CLR_PropDrugRecording_Save((CPropDrugRecording*)m_pPropRecording, XMLArchiveNet.m_pXMLArchiveDll->pXMLArchive);
        }

        /// <summary>
        /// Unlike the other Load methods, this one also takes FileVersion and passes it to the
        /// native loader ahead of the archive pointer. Because its signature differs, it does not
        /// hide the inherited Load(CXMLArchiveNet), which stays callable on this type as an
        /// overload.
        /// </summary>
        public unsafe int Load(int FileVersion, CXMLArchiveNet XMLArchiveNet)
        {
            return CLR_PropDrugRecording_Load((CPropDrugRecording*)m_pPropRecording, FileVersion, XMLArchiveNet.m_pXMLArchiveDll->pXMLArchive);
        }

        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose([MarshalAs(UnmanagedType.U1)]bool disposing)
        {
            // Drug-level DestructClrObject runs first. The finally block guarantees the timing and
            // recording levels are disposed afterwards, even on failure.
            if (disposing)
            {
                try
                {
                    // cleanup managed objects
                    DestructClrObject();
                }
                finally
                {
                    // call base class Dispose(true):
                    base.Dispose(true);
                }
            }
            else
            {
                // call base class Dispose(false):
                base.Dispose(false);
            }
        }
    }

    public partial class CPropHFSNet : CPropRecordingNet
    {
        /// <summary>
        /// Derives directly from CPropRecordingNet, so it has no timing accessors. Every call casts
        /// the shared pointer to CPropHFS*, which must be the object's real native type.
        /// </summary>
        public unsafe void Save(CXMLArchiveNet XMLArchiveNet)
        {
            CLR_PropHFS_Save((CPropHFS*)m_pPropRecording, XMLArchiveNet.m_pXMLArchiveDll->pXMLArchive);
        }

        public unsafe int Load(CXMLArchiveNet XMLArchiveNet)
        {
            return CLR_PropHFS_Load((CPropHFS*)m_pPropRecording, XMLArchiveNet.m_pXMLArchiveDll->pXMLArchive);
        }

        /// <summary>
        /// Selection flags and amplitudes are kept per pathway. Amplitudes are unsigned, so a
        /// negative value can't be passed in.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool GetStimPathway1Selected()
        {
            return CLR_PropHFS_GetStimPathway1Selected((CPropHFS*)m_pPropRecording);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool GetStimPathway2Selected()
        {
            return CLR_PropHFS_GetStimPathway2Selected((CPropHFS*)m_pPropRecording);
        }

        public unsafe uint GetAmplitudeStimPathway1()
        {
            return CLR_PropHFS_GetAmplitudeStimPathway1((CPropHFS*)m_pPropRecording);
        }

        public unsafe uint GetAmplitudeStimPathway2()
        {
            return CLR_PropHFS_GetAmplitudeStimPathway2((CPropHFS*)m_pPropRecording);
        }

        public unsafe void SetStimPathway1Selected([MarshalAs(UnmanagedType.U1)] bool Select)
        {
            CLR_PropHFS_SetStimPathway1Selected((CPropHFS*)m_pPropRecording, Select);
        }

        public unsafe void SetStimPathway2Selected([MarshalAs(UnmanagedType.U1)] bool Select)
        {
            CLR_PropHFS_SetStimPathway2Selected((CPropHFS*)m_pPropRecording, Select);
        }

        public unsafe void SetAmplitudeStimPathway1(uint Amplitude)
        {
            CLR_PropHFS_SetAmplitudeStimPathway1((CPropHFS*)m_pPropRecording, Amplitude);
        }

        public unsafe void SetAmplitudeStimPathway2(uint Amplitude)
        {
            CLR_PropHFS_SetAmplitudeStimPathway2((CPropHFS*)m_pPropRecording, Amplitude);
        }


        /// <summary>
        /// The numeric order must match CPropHFS.EnLTP, because SetLTP_Pattern and GetLTP_Pattern
        /// convert by value: Theta2, for example, crosses as 2 in both directions.
        /// </summary>
        public enum enLTP
        {
            Hfs = 0,
            Theta1,
            Theta2,
            Lfs
        };


        /// <summary>
        /// An out-of-range native value is cast without a check and comes back as an unnamed enLTP
        /// value.
        /// </summary>
        public unsafe enLTP GetLTP_Pattern()
        {
            return (enLTP)CLR_PropHFS_GetLTP_Pattern((CPropHFS*)m_pPropRecording);
        }

        /// <summary>
        /// Each pattern getter reads one native value as an int and returns it unchanged. None of
        /// them checks GetLTP_Pattern, so values for every pattern can be read whichever pattern is
        /// selected.
        /// </summary>
        public unsafe int GetHfsPulseDuration()
        {
            return CLR_PropHFS_GetHfsPulseDuration((CPropHFS*)m_pPropRecording);
        }

        public unsafe int GetHfsPulseFrequency()
        {
            return CLR_PropHFS_GetHfsPulseFrequency((CPropHFS*)m_pPropRecording);
        }

        public unsafe int GetHfsPulseIPImusec()
        {
            return CLR_PropHFS_GetHfsPulseIPImusec((CPropHFS*)m_pPropRecording);
        }

        public unsafe int GetNumHfsTrainPulses()
        {
            return CLR_PropHFS_GetNumHfsTrainPulses((CPropHFS*)m_pPropRecording);
        }

        public unsafe int GetNumThetaTrains()
        {
            return CLR_PropHFS_GetNumThetaTrains((CPropHFS*)m_pPropRecording);
        }

        public unsafe int GetThetaPulseIPImusec()
        {
            return CLR_PropHFS_GetThetaPulseIPImusec((CPropHFS*)m_pPropRecording);
        }

        public unsafe int GetNumPulsesPerThetaTrain()
        {
            return CLR_PropHFS_GetNumPulsesPerThetaTrain((CPropHFS*)m_pPropRecording);
        }

        public unsafe int GetThetaTrainITI()
        {
            return CLR_PropHFS_GetThetaTrainITI((CPropHFS*)m_pPropRecording);
        }

        /// <summary>
        /// The seconds and minutes of the Lfs duration have separate getters and setters, and
        /// nothing in this wrapper combines them.
        /// </summary>
        public unsafe int GetLfsDurationSec()
        {
            return CLR_PropHFS_GetLfsDurationSec((CPropHFS*)m_pPropRecording);
        }

        public unsafe int GetLfsDurationMin()
        {
            return CLR_PropHFS_GetLfsDurationMin((CPropHFS*)m_pPropRecording);
        }

        public unsafe int GetNumLfsTrains()
        {
            return CLR_PropHFS_GetNumLfsTrains((CPropHFS*)m_pPropRecording);
        }

        public unsafe int GetLfsPulseIPImusec()
        {
            return CLR_PropHFS_GetLfsPulseIPImusec((CPropHFS*)m_pPropRecording);
        }

        public unsafe int GetLfsTrainITI()
        {
            return CLR_PropHFS_GetLfsTrainITI((CPropHFS*)m_pPropRecording);
        }

        public unsafe int GetPostHfsTime()
        {
            return CLR_PropHFS_GetPostHfsTime((CPropHFS*)m_pPropRecording);
        }

        public unsafe int GetInterHfsLfsTimeMin()
        {
            return CLR_PropHFS_GetInterHfsLfsTimeMin((CPropHFS*)m_pPropRecording);
        }

        public unsafe int GetInterHfsLfsTimeSec()
        {
            return CLR_PropHFS_GetInterHfsLfsTimeSec((CPropHFS*)m_pPropRecording);
        }

        public unsafe int GetHfsLfsRepeatNumber()
        {
            return CLR_PropHFS_GetHfsLfsRepeatNumber((CPropHFS*)m_pPropRecording);
        }


        /// <summary>
        /// Setters exist for only some of the values that have getters above; the rest can be read
        /// here but not written.
        /// </summary>
        public unsafe void SetLTP_Pattern(enLTP lTP_Pattern)
        {
            CLR_PropHFS_SetLTP_Pattern((CPropHFS*)m_pPropRecording, (CPropHFS.EnLTP)lTP_Pattern);
        }

        public unsafe void SetHfsPulseDuration(int duration)
        {
            CLR_PropHFS_SetHfsPulseDuration((CPropHFS*)m_pPropRecording, duration);
        }

        public unsafe void SetHfsPulseFrequency(int freq)
        {
            CLR_PropHFS_SetHfsPulseFrequency((CPropHFS*)m_pPropRecording, freq);
        }

        public unsafe void SetNumThetaTrains(int numTrains)
        {
            CLR_PropHFS_SetNumThetaTrains((CPropHFS*)m_pPropRecording, numTrains);
        }

        public unsafe void SetLfsDurationSec(int duration)
        {
            CLR_PropHFS_SetLfsDurationSec((CPropHFS*)m_pPropRecording, duration);
        }

        public unsafe void SetLfsDurationMin(int duration)
        {
            CLR_PropHFS_SetLfsDurationMin((CPropHFS*)m_pPropRecording, duration);
        }

        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose([MarshalAs(UnmanagedType.U1)]bool disposing)
        {
            // Same order as the other derived classes: this level's DestructClrObject runs, then
            // the finally block always reaches CPropRecordingNet.Dispose.
            if (disposing)
            {
                try
                {
                    // cleanup managed objects
                    DestructClrObject();
                }
                finally
                {
                    // call base class Dispose(true):
                    base.Dispose(true);
                }
            }
            else
            {
                // call base class Dispose(false):
                base.Dispose(false);
            }
        }
    }

    public partial class CPropLTPRecordingNet : CPropTimingNet
    {
        /// <summary>
        /// Hides the inherited Save and Load, so only a CPropLTPRecordingNet reference reaches the
        /// CPropLTPRecording native routines.
        /// </summary>
        public unsafe void Save(CXMLArchiveNet XMLArchiveNet)
        {
            CLR_PropLTPRecording_Save((CPropLTPRecording*)m_pPropRecording, XMLArchiveNet.m_pXMLArchiveDll->pXMLArchive);
        }

        public unsafe int Load(CXMLArchiveNet XMLArchiveNet)
        {
            return CLR_PropLTPRecording_Load((CPropLTPRecording*)m_pPropRecording, XMLArchiveNet.m_pXMLArchiveDll->pXMLArchive);
        }

        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose([MarshalAs(UnmanagedType.U1)]bool disposing)
        {
            // This level's cleanup runs first, and the finally block then hands over to the timing
            // and recording levels.
            if (disposing)
            {
                try
                {
                    // cleanup managed objects
                    DestructClrObject();
                }
                finally
                {
                    // call base class Dispose(true):
                    base.Dispose(true);
                }
            }
            else
            {
                // call base class Dispose(false):
                base.Dispose(false);
            }
        }
    }

    public partial class CPropWashoutRecordingNet : CPropTimingNet
    {
        /// <summary>
        /// Hides the inherited Save and Load, so only a CPropWashoutRecordingNet reference reaches
        /// the CPropWashoutRecording native routines.
        /// </summary>
        public unsafe void Save(CXMLArchiveNet XMLArchiveNet)
        {
            CLR_PropWashoutRecording_Save((CPropWashoutRecording*)m_pPropRecording, XMLArchiveNet.m_pXMLArchiveDll->pXMLArchive);
        }

        public unsafe int Load(CXMLArchiveNet XMLArchiveNet)
        {
            return CLR_PropWashoutRecording_Load((CPropWashoutRecording*)m_pPropRecording, XMLArchiveNet.m_pXMLArchiveDll->pXMLArchive);
        }

        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose([MarshalAs(UnmanagedType.U1)]bool disposing)
        {
            // This level's cleanup runs first, and the finally block still runs base disposal if
            // it throws.
            if (disposing)
            {
                try
                {
                    // cleanup managed objects
                    DestructClrObject();
                }
                finally
                {
                    // call base class Dispose(true):
                    base.Dispose(true);
                }
            }
            else
            {
                // call base class Dispose(false):
                base.Dispose(false);
            }
        }
    }
}
