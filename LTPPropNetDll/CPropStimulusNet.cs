/*
 * Wraps a native stimulus settings object: phase and phase duration, paired-pulse and test-pulse
 * intervals, stimulus paradigm, per-pathway amplitudes and selection, per-slice amplitudes and the
 * stimulation mode. It also reports the native object's maximum channel, sync, trigger and select
 * counts. Managed enums cross to and from native code by numeric cast, so their member order
 * carries meaning. Save and Load use the handle inside a CXMLArchiveNet, and Dispose(true) hands
 * cleanup to BasicDispose.
 */
using System;
using System.Runtime.InteropServices;

namespace LTPPropNetDll
{
    public partial class CPropStimulusNet : System.IDisposable
    {

        // Member variables
        unsafe private CPropStimulus *m_pPropStimulus;

        // Public enums
        public enum enStimulusParadigm
        {
          spNone,         //  0
          spSinglePulse,  //  1
          spPairedPulse,  //  2
        };

        /// <summary>
        /// Filled only by casting the native mode by number. Any native value above 1 comes back
        /// unnamed.
        /// </summary>
        public enum enStimulationMode
        {
          VoltageMode,    //  0
          CurrentMode     //  1
        };

        public enum enStimulusType
        {
          Unknown,        //  0
          SinglePulse,    //  1
          PairedPulse,    //  2
          LTP             //  3
        };
        /// <summary>
        /// Only IntToPathway and PathwayToInt use these values. The enum's default value is 0, so
        /// default(enStimulusPathway) is Pathway1, not PathwayNull.
        /// </summary>
        public enum enStimulusPathway
        {
            Pathway1,        //   0
            Pathway2,        //   1
            PathwayBoth,     //   2
            PathwayNull,     //   3
        };
        /// <summary>
        /// Cast to CPropStimulus.EnPhase by number, so Positive must stay 0 and Negative 1.
        /// </summary>
        public enum enPhase
        {
          Positive,
          Negative
        };
        // CPropStimulus conversions
        public static enStimulusPathway IntToPathway(int pw)
        {
            // Any int converts. For example, 2 gives PathwayBoth, while 7 gives an unnamed value
            // and throws nothing.
            return (enStimulusPathway)pw;
        }
        public static int PathwayToInt(enStimulusPathway pw)
        {
            // The inverse of IntToPathway for named members. For example, PathwayNull gives 3.
            return (int)pw;
        }

        // Additional routines to access member variables
        unsafe public void Save(CXMLArchiveNet XMLArchiveNet)
        {
            // Reads the handle through the archive's native pointer, so the archive must stay
            // undisposed for this call.
            Module1.Save(m_pPropStimulus, XMLArchiveNet.m_pXMLArchiveDll->m_hHandle);
        }
        unsafe public int Load(CXMLArchiveNet XMLArchiveNet)
        {
            return Module1.Load(m_pPropStimulus, XMLArchiveNet.m_pXMLArchiveDll->m_hHandle);
        }
        unsafe public int GetMaxChannelNumber()
        {
            // These maximum counts are read from the native instance, not from constants in this
            // class.
            return Module1.GetMaxChannelNumber(m_pPropStimulus);
        }
        unsafe public int GetMaxSyncNumber()
        {
            return Module1.GetMaxSyncNumber(m_pPropStimulus);
        }
        unsafe public int GetMaxTriggerNumber()
        {
            return Module1.GetMaxTriggerNumber(m_pPropStimulus);
        }
        unsafe public int GetMaxLeftSelectNumber()
        {
            return Module1.GetMaxLeftSelectNumber(m_pPropStimulus);
        }
        unsafe public int GetMaxRightSelectNumber()
        {
            return Module1.GetMaxRightSelectNumber(m_pPropStimulus);
        }
        unsafe public enPhase GetPhase()
        {
            return (enPhase)Module1.GetPhase(m_pPropStimulus);
        }
        unsafe public long GetPhaseDuration()
        {
            // The duration is a 64-bit value in both directions. SetPhaseDuration takes a long,
            // and the getter returns the native value as a long.
            return Module1.GetPhaseDuration(m_pPropStimulus);
        }
        unsafe public int GetPairedPulseISI()
        {
            // The paired-pulse ISI and the test-pulse IPI are separate int settings, each with its
            // own getter and setter.
            return Module1.GetPairedPulseISI(m_pPropStimulus);
        }
        unsafe public int GetTestPulseIPI()
        {
            return Module1.GetTestPulseIPI(m_pPropStimulus);
        }
        unsafe public int GetTestPulseIPImusec()
        {
            // A second getter for the test-pulse interval, named for microseconds. SetTestPulseIPI
            // is the setter shown for the interval.
            return Module1.GetTestPulseIPImusec(m_pPropStimulus);
        }
        unsafe public enStimulusParadigm GetStimulusParadigm()
        {
            return (enStimulusParadigm)Module1.GetStimulusParadigm(m_pPropStimulus);
        }
        unsafe public uint GetAmplitudeStimPathway1()
        {
            // Each pathway has its own uint amplitude, so no negative amplitude can be passed in.
            // SetSliceAmplitude sets one more amplitude for each slice ID.
            return Module1.GetAmplitudeStimPathway1(m_pPropStimulus);
        }
        unsafe public uint GetAmplitudeStimPathway2()
        {
            return Module1.GetAmplitudeStimPathway2(m_pPropStimulus);
        }
        [return: MarshalAs(UnmanagedType.U1)]
        unsafe public bool GetStimPathway1Selected()
        {
            // Pathway 1 and pathway 2 each have their own selected flag, which is set and read
            // independently.
            return Module1.GetStimPathway1Selected(m_pPropStimulus);
        }
        [return: MarshalAs(UnmanagedType.U1)]
        unsafe public bool GetStimPathway2Selected()
        {
            return Module1.GetStimPathway2Selected(m_pPropStimulus);
        }
        unsafe public void SetPhase(enPhase phase)
        {
            // The cast keeps the number, so enPhase must stay aligned with CPropStimulus.EnPhase.
            Module1.SetPhase(m_pPropStimulus, (CPropStimulus.EnPhase)phase);
        }
        unsafe public void SetPhaseDuration(long i64PhaseDuration)
        {
            Module1.SetPhaseDuration(m_pPropStimulus, i64PhaseDuration);
        }
        unsafe public void SetPairedPulseISI(int isi)
        {
            Module1.SetPairedPulseISI(m_pPropStimulus, isi);
        }
        unsafe public void SetTestPulseIPI(int ipi)
        {
            Module1.SetTestPulseIPI(m_pPropStimulus, ipi);
        }
        unsafe public void SetStimulusParadigm(enStimulusParadigm ST)
        {
            // Casts to EnStimulusParadigm by number. A value outside the named members is passed
            // on as its raw number.
            Module1.SetStimulusParadigm(m_pPropStimulus, (EnStimulusParadigm)ST);
        }
        unsafe public void SetAmplitudeStimPathway1(uint Amplitude)
        {
            Module1.SetAmplitudeStimPathway1(m_pPropStimulus, Amplitude);
        }
        unsafe public void SetAmplitudeStimPathway2(uint Amplitude)
        {
            Module1.SetAmplitudeStimPathway2(m_pPropStimulus, Amplitude);
        }
        unsafe public void SetStimPathway1Selected([MarshalAs(UnmanagedType.U1)]bool Select)
        {
            Module1.SetStimPathway1Selected(m_pPropStimulus, Select);
        }
        unsafe public void SetStimPathway2Selected([MarshalAs(UnmanagedType.U1)]bool Select)
        {
            Module1.SetStimPathway2Selected(m_pPropStimulus, Select);
        }
        unsafe public void SetSliceAmplitude(ushort SliceID, uint SliceAmplitude)
        {
            // Takes a ushort slice ID, matching the slice IDs used by CPropChannelsNet.
            Module1.SetSliceAmplitude(m_pPropStimulus, SliceID, SliceAmplitude);
        }
        unsafe public enStimulationMode GetStimulationMode()
        {
            return (enStimulationMode)Module1.GetStimulationMode(m_pPropStimulus);
        }

        // Constructors and Destructors
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)]bool aisDisposing)
        {
            // With false, nothing is released. Only Dispose() reaches BasicDispose.
            if (aisDisposing)
                this.BasicDispose();
        }
        public void Dispose()
        {
            this.Dispose(true);
            // Stops the runtime from running a finalizer for this object once it has been
            // disposed.
            GC.SuppressFinalize(this);
        }
    }
}
