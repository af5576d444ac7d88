/*
 * Managed wrappers each own one native analysis object, allocated on the unmanaged heap and
 * reached only through a private raw pointer. Every wrapper follows the same life cycle: the
 * constructor reserves a block of exactly sizeof(native type) bytes through NativeHeap, assigns a
 * freshly constructed native value into it, forwards getters and setters through the pointer, and
 * releases the block from Dispose(true). Result and settings classes such as peaks, lines, ROIs,
 * cursors and experiment parameters are plain managed data with no native state. Sweeps and pulses
 * are linked natively: CSweepNet.AddPulse hands over the pulse wrapper's raw pointer rather than a
 * managed object.
 */
using System;
using System.Runtime.InteropServices;
using CFitResultNet = NrLibNet.CFitResultNet;
using System.Diagnostics;

namespace SweepAnalyzerNetDll
{
    /// <summary>
    /// Shared allocation layer over the global unmanaged heap, used by every wrapper to back its
    /// native struct; the memory it returns is not zeroed.
    /// </summary>
    internal static unsafe class NativeHeap
    {
        /// <summary>
        /// Marshal.AllocHGlobal throws OutOfMemoryException on failure rather than returning null,
        /// so callers use the pointer without a null check.
        /// </summary>
        public static void* Alloc(int size)
        {
            return (void*)Marshal.AllocHGlobal(size);
        }

        /// <summary>
        /// The null check makes freeing a null pointer a no-op, so cleanup paths can run even when
        /// no block was ever allocated.
        /// </summary>
        public static void Free(void* p)
        {
            if (p != null)
            {
                Marshal.FreeHGlobal((IntPtr)p);
            }
        }
    }

    public enum ExtremumTypeNet
    {
        Minimum,
        Maximum
    }

    public class C2DPointNet
    {
        public double X;
        public double Y;

        public C2DPointNet()
        {
            X = 0;
            Y = 0;
        }
    }

    public class CLineNet
    {
        public double Slope;
        public double YIntercept;

        public CLineNet()
        {
            Slope = 0;
            YIntercept = 0;
        }
    }

    /// <summary>
    /// A detected extremum; the constructor starts it invalid with zero amplitude, latency and
    /// sample, and marks it a minimum by default.
    /// </summary>
    public class CPeakNet
    {
        public int Amp;
        public int Lat;
        public int Sample;
        public ExtremumTypeNet ExtType;
        public bool Valid;
        
        public CPeakNet()
        {
            Valid = false;
            Amp = 0;
            Lat = 0;
            Sample = 0;
            ExtType = ExtremumTypeNet.Minimum;
        }
    }

    public enum ResponseTypeNet
    {
        SingleMaximum,
        DoubleMaximum
    }

    /// <summary>
    /// The empty constructor leaves all four peak references null and Valid false, so callers must
    /// assign the peaks before reading them.
    /// </summary>
    public class CResponseNet
    {
        public CPeakNet SlopePeak;
        public CPeakNet FirstPeak;
        public CPeakNet SecondPeak;
        public CPeakNet ThirdPeak;

        public ResponseTypeNet ResponseType;
        public bool Valid;

        public CResponseNet()
        {
        }
    }

    /// <summary>
    /// Reference fields such as the fit results, the 10/30/70/90 points and RegLine stay null until
    /// assigned, and Valid defaults to false.
    /// </summary>
    public class CResultNet
    {
        public double Amplitude;
        public long Latency;
        public double Area;

        public CFitResultNet RegLine1090;
        public CFitResultNet RegLine3070;
        public C2DPointNet P10;
        public C2DPointNet P30;
        public C2DPointNet P70;
        public C2DPointNet P90;
        public CLineNet RegLine;
        public bool Valid;

        public CResultNet()
        {
        }
    }

    /// <summary>
    /// Population-spike result: the public fields hold values on the managed side, while the
    /// private pointer owns the native CPopSpike.
    /// </summary>
    public partial class CPopSpikeNet : IDisposable
    {
        public double Amplitude;
        public int Latency;
        public double Area;
        public CLineNet RegLine;
        public bool Valid;

        unsafe CPopSpike* m_pPopSpike;

        /// <summary>
        /// AllocHGlobal returns uninitialised bytes, so assigning a default-constructed CPopSpike
        /// into the block is what gives it a defined state before any call through the pointer.
        /// </summary>
        public unsafe CPopSpikeNet()
        {
            m_pPopSpike = (CPopSpike*)NativeHeap.Alloc(sizeof(CPopSpike));
            *m_pPopSpike = new CPopSpike();
        }

        unsafe void Delete()
        {
            NativeHeap.Free(m_pPopSpike);
        }

        /// <summary>
        /// Static, so it needs no instance and no native allocation; it forwards to the native
        /// type's static member.
        /// </summary>
        public static int GetNumParams()
        {
            unsafe
            {
                return CPopSpike.GetNumParams();
            }
        }

        /// <summary>
        /// prec is forwarded unchanged; no range is enforced on this side.
        /// </summary>
        public unsafe void SetPrecision(int prec)
        {
            m_pPopSpike->SetPrecision(prec);
        }

        /// <summary>
        /// The block is freed only when disposing is true; this class declares no finalizer, so the
        /// false branch does nothing.
        /// </summary>
        protected virtual unsafe void Dispose(bool disposing)
        {
            if (disposing)
            {
                NativeHeap.Free(m_pPopSpike);
                m_pPopSpike = null;
            }
        }

        /// <summary>
        /// Runs the standard dispose sequence and tells the garbage collector that no finalization
        /// is needed for this object.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }

    /// <summary>
    /// Field-EPSP result: besides amplitude and latency it keeps a maximum amplitude and latency,
    /// plus regression fits over the 10–90 % and 30–70 % ranges with their anchor points.
    /// </summary>
    public partial class CfEPSPNet : IDisposable
    {
        public double Amplitude;
        public int Latency;
        public double AmplitudeMax;
        public int LatencyMax;
        public double Area;

        public CFitResultNet RegLine1090;
        public CFitResultNet RegLine3070;
        public C2DPointNet P10;
        public C2DPointNet P30;
        public C2DPointNet P70;
        public C2DPointNet P90;
        public bool Valid;

        unsafe CfEPSP* m_pfEPSP;

        /// <summary>
        /// As with the other wrappers, the native value is assigned into the raw block because the
        /// memory starts uninitialised.
        /// </summary>
        public unsafe CfEPSPNet()
        {
            m_pfEPSP = (CfEPSP*)NativeHeap.Alloc(sizeof(CfEPSP));
            *m_pfEPSP = new CfEPSP();
        }

        unsafe void Delete()
        {
            NativeHeap.Free(m_pfEPSP);
        }

        public static int GetNumParams()
        {
            unsafe
            {
                return CfEPSP.GetNumParams();
            }
        }

        public unsafe void SetPrecision(int prec)
        {
            m_pfEPSP->SetPrecision(prec);
        }

        protected virtual unsafe void Dispose(bool disposing)
        {

            if (disposing)
            {
                NativeHeap.Free(m_pfEPSP);
                m_pfEPSP = null;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }

    /// <summary>
    /// Paired-pulse ratio for fEPSPs; unlike the single-response classes, latency is a double and
    /// the constructor explicitly zeroes every field and clears Valid.
    /// </summary>
    public partial class CppRatioEPSPNet : IDisposable
    {
        public double Amplitude;
        public double Latency;
        public double Area;
        public double Slope1090;
        public double Slope3070;
        public bool Valid;

        unsafe CppRatioEPSP* m_pRatioEPSP;

        public unsafe CppRatioEPSPNet()
        {
            Amplitude = 0;
            Latency = 0;
            Area = 0;
            Slope1090 = 0;
            Slope3070 = 0;
            Valid = false;
            m_pRatioEPSP = (CppRatioEPSP*)NativeHeap.Alloc(sizeof(CppRatioEPSP));
            *m_pRatioEPSP = new CppRatioEPSP();
        }

        unsafe void Delete()
        {
            NativeHeap.Free(m_pRatioEPSP);
        }

        public static int GetNumParams()
        {
            unsafe
            {
                return CppRatioEPSP.GetNumParams();
            }
        }

        public unsafe void SetPrecision(int prec)
        {
            m_pRatioEPSP->SetPrecision(prec);
        }

        protected virtual unsafe void Dispose(bool disposing)
        {
            if (disposing)
            {
                NativeHeap.Free(m_pRatioEPSP);
                m_pRatioEPSP = null;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }

    /// <summary>
    /// Paired-pulse ratio for population spikes, with the same zeroed starting state and native
    /// ownership pattern as the fEPSP ratio.
    /// </summary>
    public partial class CppRatioPSNet : IDisposable
    {
        public double Amplitude;
        public double Latency;
        public double Area;
        public bool Valid;

        unsafe CppRatioPS* m_pRatioPS;

        public unsafe CppRatioPSNet()
        {
            Amplitude = 0;
            Latency = 0;
            Area = 0;
            Valid = false;
            m_pRatioPS = (CppRatioPS*)NativeHeap.Alloc(sizeof(CppRatioPS));
            *m_pRatioPS = new CppRatioPS();
        }

        unsafe void Delete()
        {
            NativeHeap.Free(m_pRatioPS);
        }

        public static int GetNumParams()
        {
            unsafe
            {
                return CppRatioPS.GetNumParams();
            }
        }

        public unsafe void SetPrecision(int prec)
        {
            m_pRatioPS->SetPrecision(prec);
        }

        protected virtual unsafe void Dispose(bool disposing)
        {
            if (disposing)
            {
                NativeHeap.Free(m_pRatioPS);
                m_pRatioPS = null;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }

    /// <summary>
    /// Wraps one native stimulus pulse; threshold, baseline and noise level are stored natively,
    /// and each getter reads back through the pointer.
    /// </summary>
    public partial class CPulseNet : IDisposable
    {
        unsafe CPulse* m_pPulse;

        public unsafe CPulseNet()
        {
            m_pPulse = (CPulse*)NativeHeap.Alloc(sizeof(CPulse));
            *m_pPulse = new CPulse();
        }

        /// <summary>
        /// Clear runs before the block is freed so that the native pulse can release whatever it
        /// holds before its own memory goes.
        /// </summary>
        void Delete()
        {
            unsafe
            {
                CPulse* p = m_pPulse;
                if (p != null)
                {
                    p->Clear();
                    NativeHeap.Free(p);
                    m_pPulse = null;
                }
            }
        }

        public void Clear()
        {
            unsafe
            {
                m_pPulse->Clear();
            }
            m_fEPSP = null;
        }

        public void SetThreshold(double threshold)
        {
            unsafe
            {
                m_pPulse->SetThreshold(threshold);
            }
        }

        public double GetThreshold()
        {
            unsafe
            {
                return m_pPulse->GetThreshold();
            }
        }

        public void SetBaseline(double baseline)
        {
            unsafe
            {
                m_pPulse->SetBaseline(baseline);
            }
        }

        public double GetBaseline()
        {
            unsafe
            {
                return m_pPulse->GetBaseline();
            }
        }

        public void SetNoiseLevel(double noiseLevel)
        {
            unsafe
            {
                m_pPulse->SetNoiseLevel(noiseLevel);
            }
        }

        public double GetNoiseLevel()
        {
            unsafe
            {
                return m_pPulse->GetNoiseLevel();
            }
        }

        /// <summary>
        /// The current pulse is cleared and freed first, and then a new block is filled with a
        /// CPulse built from the given pointer; this code never frees the argument, so the caller
        /// keeps ownership of it.
        /// </summary>
        public unsafe void SetPulse(CPulse* pulse)
        {
            CPulse* p = m_pPulse;
            if (p != null)
            {
                p->Clear();
                NativeHeap.Free(p);
            }

            m_pPulse = (CPulse*)NativeHeap.Alloc(sizeof(CPulse));
            *m_pPulse = new CPulse(pulse);
            m_fEPSP = null;
        }

        /// <summary>
        /// Returns the internal pointer without handing over ownership; the pointer is freed when
        /// SetPulse replaces the pulse or when the wrapper is disposed.
        /// </summary>
        public unsafe CPulse* GetPulse()
        {
            return m_pPulse;
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                Delete();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    };

    public enum ManualCursorTypeNet
    {
        mctRightPeak
    }

    /// <summary>
    /// SetPulseType and GetPulseType cast this enum to and from the native EnStimulusParadigm by
    /// numeric value, so the member order none, single, paired must stay aligned with the native
    /// type.
    /// </summary>
    public enum StimulusParadigm
    {
        spNone,
        spSinglePulse,
        spPairedPulse
    }

    /// <summary>
    /// Wraps one native sweep that carries a timestamp, its pulses, the stimulus paradigm, a
    /// pathway and an index.
    /// </summary>
    public partial class CSweepNet : IDisposable
    {
        unsafe CSweep* m_pSweep;
        CPulseNet m_Pulse;
        int m_Index;
        int m_Pathway;

        public unsafe CSweepNet()
        {
            m_pSweep = (CSweep*)NativeHeap.Alloc(sizeof(CSweep));
            *m_pSweep = new CSweep();
        }

        void Delete()
        {
            unsafe
            {
                CSweep* p = m_pSweep;
                if (p != null)
                {
                    p->Clear();
                    NativeHeap.Free(p);
                    m_pSweep = null;
                }
            }

        }

        public unsafe Int64 GetTimeStamp()
        {
            return m_pSweep->GetTimeStamp();
        }
        public unsafe void SetTimeStamp(Int64 i64TimeStamp)
        {
            m_pSweep->SetTimeStamp(i64TimeStamp);
        }

        /// <summary>
        /// Passes the pulse wrapper's raw native pointer to the sweep; a null Pulse argument throws
        /// NullReferenceException before any native call.
        /// </summary>
        public unsafe void AddPulse(CPulseNet Pulse)
        {
            m_pSweep->AddPulse(Pulse.GetPulse());
            ResetPulses();
        }

        public unsafe void SetPulseType(StimulusParadigm pulseType)
        {
            m_pSweep->SetPulseType((EnStimulusParadigm)pulseType);
        }

        public unsafe StimulusParadigm GetPulseType()
        {
            return (StimulusParadigm)m_pSweep->GetPulseType();
        }

        /// <summary>
        /// Same replace pattern as CPulseNet.SetPulse: clear and free the current sweep, then build
        /// a new one from the given pointer, which the caller still owns.
        /// </summary>
        public unsafe void SetSweep(CSweep* Sweep)
        {
            CSweep* p = m_pSweep;
            if (p != null)
            {
                p->Clear();
                NativeHeap.Free(p);
            }
            m_pSweep = (CSweep*)NativeHeap.Alloc(sizeof(CSweep));
            *m_pSweep = new CSweep(Sweep);
            ResetPulses();
        }

        public unsafe CSweep* GetSweep()
        {
            return m_pSweep;
        }

        /// <summary>
        /// Reads the pathway from the native sweep, not from the m_Pathway copy that SetPathway
        /// also writes.
        /// </summary>
        public unsafe int GetPathway()
        {
            return m_pSweep->GetPathway();
        }

        public unsafe void SetPathway(int pathway)
        {
            m_Pathway = pathway;
            m_pSweep->SetPathway(pathway);
        }

        /// <summary>
        /// Like GetPathway, this returns the native value rather than the managed m_Index field.
        /// </summary>
        public unsafe int GetIndex()
        {
            return m_pSweep->GetIndex();
        }

        public unsafe void SetIndex(int SweepIndex)
        {
            m_pSweep->SetIndex(SweepIndex);
            m_Index = SweepIndex;
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                Delete();
            }
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    };

    /// <summary>
    /// Region of interest kept twice: as start and end values and as start and end sample indexes;
    /// valid defaults to false.
    /// </summary>
    public class CRoiNet
    {
        public int roiStart;
        public int roiEnd;
        public int roiStartIndex;
        public int roiEndIndex;
        public bool valid;

        public CRoiNet()
        {

        }
    }

    /// <summary>
    /// Manual cursor placement; mctRightPeak is the only cursor type declared.
    /// </summary>
    public class CManualCursorInfoNet
    {
        public ManualCursorTypeNet manualType;
        public int interval;
        public int manual;
        public int manualIndex;
        public bool valid;
        public CManualCursorInfoNet()
        { 
        }
    }

    /// <summary>
    /// Per-user analysis settings, with two ROI slots and two manual-cursor slots.
    /// </summary>
    public class CUserParameterNet
    {
        public CRoiNet[] Rois;
        public CManualCursorInfoNet[] ManualCursors;
        public double thresholdFactor;
        public int AvgInterval;
        public int LeftOfPulseDistanceIndex;
        public int NoiseBeginIndex;
        public int NoiseEndIndex;

        /// <summary>
        /// The arrays always have two slots, but their entries are null until SetRoi or a direct
        /// assignment fills them.
        /// </summary>
        public CUserParameterNet()
        {
            Rois = new CRoiNet[2];
            ManualCursors = new CManualCursorInfoNet[2];
        }
        /// <summary>
        /// The assert checks only the upper bound and only in debug builds; in release an index
        /// below 0 or of 2 or more throws IndexOutOfRangeException from the array instead, and roi
        /// is stored by reference rather than copied.
        /// </summary>
        public void SetRoi(int roiIndex, CRoiNet roi)
        {
            System.Diagnostics.Debug.Assert (roiIndex < 2);
            Rois[roiIndex] = roi;
        }
    }

    /// <summary>
    /// Its nested enStimulusParadigm has the same members as the top-level StimulusParadigm but is
    /// a separate type, so converting between them needs an explicit cast.
    /// </summary>
    public class CExperimentParameterNet
    {
        public enum enResponse
        {
            Undefined,
            Somatic,
            Dendritic
        };
        public enum enStimulusParadigm
        {
            spNone,
            spSinglePulse,
            spPairedPulse
        };

        public int PreStimulusTime;
        public int InterStimulusTime;
        public enResponse Response;
        public enStimulusParadigm StimulusType;
        public int SampleRate;
        public int[] StimulusIndex;

        /// <summary>
        /// StimulusIndex starts as an empty array rather than null, so callers can read Length
        /// before any stimulus indexes are set.
        /// </summary>
        public CExperimentParameterNet()
        {
            StimulusIndex = new int[0];
        }
    }

    /// <summary>
    /// Owns a native pulse analyzer with the same alloc, assign and Clear-then-free life cycle as
    /// the other wrappers.
    /// </summary>
    public class CHippoPulseAnalyzerNet : IDisposable
    {
        unsafe CHippoPulseAnalyzer* m_pAnalyzer;

        public unsafe CHippoPulseAnalyzerNet()
        {
            m_pAnalyzer = (CHippoPulseAnalyzer*)NativeHeap.Alloc(sizeof(CHippoPulseAnalyzer));
            *m_pAnalyzer = new CHippoPulseAnalyzer();
        }

        void Delete()
        {
            unsafe
            {
                CHippoPulseAnalyzer* p = m_pAnalyzer;
                if (p != null)
                {
                    p->Clear();
                    NativeHeap.Free(p);
                    m_pAnalyzer = null;
                }
            }
        }


        /// <summary>
        /// The threshold is forwarded unchanged to the native analyzer; this wrapper keeps no
        /// managed copy of it.
        /// </summary>
        public unsafe void SetThreshold(double threshold)
        {
            m_pAnalyzer->SetThreshold(threshold);
        }


        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                Delete();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }

    /// <summary>
    /// The constructor (in the other half of this partial class) creates the native analyzer,
    /// which Dispose releases.
    /// </summary>
    public partial class CHippoSweepAnalyzerNet : IDisposable
    {
        unsafe CHippoSweepAnalyzer* m_pAnalyzer;

        void Delete()
        {
            unsafe
            {
                CHippoSweepAnalyzer* p = m_pAnalyzer;
                if (p != null)
                {
                    p->Clear();
                    NativeHeap.Free(p);
                    m_pAnalyzer = null;
                }
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                Delete();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    };
}
