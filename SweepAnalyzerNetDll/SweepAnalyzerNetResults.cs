/*
 * The other half of the sweep, pulse, result and analyzer wrappers: reading the detected results
 * of a sweep and its pulses as managed objects, and running the detection on one sweep's samples.
 * The result objects of a sweep and of a pulse are made once, on first request, and kept.
 */
using System;
using CFitResultNet = NrLibNet.CFitResultNet;

namespace SweepAnalyzerNetDll
{
    /// <summary>
    /// The results of one pulse in the common CResultNet shape: the fEPSP (amplitude, latency,
    /// area, RegLine1090/3070, P10..P90) and the largest pop spike (amplitude, latency, area,
    /// RegLine joining its maxima).
    /// </summary>
    public class CParameterResultNet
    {
        public CResultNet fEPSP;
        public CResultNet PopSpike;
    }

    internal static class NativeConvert
    {
        public static CFitResultNet Fit(CLine l)
        {
            CFitResultNet res = new CFitResultNet();
            res.Slope = l.Slope;
            res.Intercept = l.Intercept;
            return res;
        }

        public static CLineNet Line(CLine l)
        {
            CLineNet res = new CLineNet();
            res.Slope = l.Slope;
            res.YIntercept = l.Intercept;
            return res;
        }

        public static C2DPointNet Point(C2DPoint p)
        {
            C2DPointNet res = new C2DPointNet();
            res.X = p.X;
            res.Y = p.Y;
            return res;
        }

        public static CPeakNet Peak(CPeak p)
        {
            CPeakNet res = new CPeakNet();
            res.Amp = p.Amp;
            res.Lat = p.Lat;
            res.Sample = p.Sample;
            res.ExtType = p.ExtType;
            res.Valid = p.Valid;
            return res;
        }

        public static CResponseNet Response(CResponse r)
        {
            CResponseNet res = new CResponseNet();
            res.SlopePeak = new CPeakNet();
            res.FirstPeak = Peak(r.FirstPeak);
            res.SecondPeak = Peak(r.SecondPeak);
            res.ThirdPeak = Peak(r.ThirdPeak);
            res.ResponseType = r.ResponseType;
            res.Valid = r.Valid;
            return res;
        }
    }

    public partial class CPopSpikeNet
    {
        internal unsafe CPopSpikeNet(CPopSpike* ps) : this()
        {
            *m_pPopSpike = *ps;
            Amplitude = ps->Amplitude;
            Latency = ps->Latency;
            Area = ps->Area;
            RegLine = NativeConvert.Line(ps->RegLine);
            Valid = ps->Valid;
        }
    }

    public partial class CfEPSPNet
    {
        internal unsafe CfEPSPNet(CfEPSP* f) : this()
        {
            *m_pfEPSP = *f;
            Amplitude = f->Amplitude;
            Latency = f->Latency;
            AmplitudeMax = f->AmplitudeMax;
            LatencyMax = f->LatencyMax;
            Area = f->Area;
            RegLine1090 = NativeConvert.Fit(f->RegLine1090);
            RegLine3070 = NativeConvert.Fit(f->RegLine3070);
            P10 = NativeConvert.Point(f->P10);
            P30 = NativeConvert.Point(f->P30);
            P70 = NativeConvert.Point(f->P70);
            P90 = NativeConvert.Point(f->P90);
            Valid = f->Valid;
        }
    }

    public partial class CppRatioEPSPNet
    {
        internal unsafe CppRatioEPSPNet(CppRatioEPSP* r) : this()
        {
            *m_pRatioEPSP = *r;
            Amplitude = r->Amplitude;
            Latency = r->Latency;
            Area = r->Area;
            Slope1090 = r->Slope1090;
            Slope3070 = r->Slope3070;
            Valid = r->Valid;
        }
    }

    public partial class CppRatioPSNet
    {
        internal unsafe CppRatioPSNet(CppRatioPS* r) : this()
        {
            *m_pRatioPS = *r;
            Amplitude = r->Amplitude;
            Latency = r->Latency;
            Area = r->Area;
            Valid = r->Valid;
        }
    }

    public partial class CPulseNet
    {
        CfEPSPNet m_fEPSP;
        CPopSpikeNet m_MaxPopSpike;
        CPopSpikeNet[] m_PopSpikes;
        CResponseNet[] m_Responses;
        CParameterResultNet m_Results;

        /// <summary>
        /// Makes the result objects of the native pulse unless they are already made; SetPulse and
        /// Clear drop them.
        /// </summary>
        unsafe void MakeResults()
        {
            if (m_fEPSP != null)
                return;
            CPulse* p = m_pPulse;
            m_MaxPopSpike = new CPopSpikeNet(&p->m_MaxPopSpike);
            m_PopSpikes = new CPopSpikeNet[p->m_nPopSpikes];
            for (int i = 0; i < m_PopSpikes.Length; i++)
                m_PopSpikes[i] = new CPopSpikeNet(&p->m_pPopSpikes[i]);
            m_Responses = new CResponseNet[p->m_nResponses];
            for (int i = 0; i < m_Responses.Length; i++)
                m_Responses[i] = NativeConvert.Response(p->m_pResponses[i]);
            CfEPSPNet f = new CfEPSPNet(&p->m_fEPSP);
            CResultNet fr = new CResultNet();
            fr.Amplitude = f.Amplitude;
            fr.Latency = f.Latency;
            fr.Area = f.Area;
            fr.RegLine1090 = f.RegLine1090;
            fr.RegLine3070 = f.RegLine3070;
            fr.P10 = f.P10;
            fr.P30 = f.P30;
            fr.P70 = f.P70;
            fr.P90 = f.P90;
            fr.Valid = f.Valid;
            CResultNet pr = new CResultNet();
            pr.Amplitude = m_MaxPopSpike.Amplitude;
            pr.Latency = m_MaxPopSpike.Latency;
            pr.Area = m_MaxPopSpike.Area;
            pr.RegLine = m_MaxPopSpike.RegLine;
            pr.Valid = m_MaxPopSpike.Valid;
            m_Results = new CParameterResultNet();
            m_Results.fEPSP = fr;
            m_Results.PopSpike = pr;
            m_fEPSP = f;
        }

        public CfEPSPNet GetfEPSP()
        {
            MakeResults();
            return m_fEPSP;
        }

        /// <summary>
        /// The valid pop spikes, in the order of their troughs; empty when none was found.
        /// </summary>
        public CPopSpikeNet[] GetPopSpikes()
        {
            MakeResults();
            return m_PopSpikes;
        }

        /// <summary>
        /// The largest pop spike found, valid or not; with no spike at all an invalid, zero one.
        /// </summary>
        public CPopSpikeNet GetMaxPopSpike()
        {
            MakeResults();
            return m_MaxPopSpike;
        }

        /// <summary>
        /// The peaks to mark: the fEPSP trough (SingleMaximum) unless the response is somatic, and
        /// each valid pop spike (DoubleMaximum: trough, left and right maximum) unless dendritic.
        /// </summary>
        public CResponseNet[] GetResponses()
        {
            MakeResults();
            return m_Responses;
        }

        public CParameterResultNet GetResults()
        {
            MakeResults();
            return m_Results;
        }
    }

    public partial class CSweepNet
    {
        CPulseNet[] m_Pulses;
        CPulseNet m_NoPulse;
        CppRatioEPSPNet m_RatioEPSP;
        CppRatioPSNet m_RatioPS;

        /// <summary>
        /// Drops the wrappers made of the native pulses and ratios after these changed.
        /// </summary>
        internal void ResetPulses()
        {
            m_Pulses = null;
            m_RatioEPSP = null;
            m_RatioPS = null;
        }

        public unsafe CPulseNet[] GetPulses()
        {
            if (m_Pulses == null)
            {
                m_Pulses = new CPulseNet[m_pSweep->m_nPulses];
                for (int i = 0; i < m_Pulses.Length; i++)
                {
                    m_Pulses[i] = new CPulseNet();
                    m_Pulses[i].SetPulse(&m_pSweep->m_pPulses[i]);
                }
            }
            return m_Pulses;
        }

        /// <summary>
        /// A pulse the sweep does not hold (as in a sweep never analysed) reads as an empty pulse
        /// whose results are zero and not valid.
        /// </summary>
        public CPulseNet GetPulse(int index)
        {
            CPulseNet[] pulses = GetPulses();
            if (index >= 0 && index < pulses.Length)
                return pulses[index];
            return m_NoPulse ?? (m_NoPulse = new CPulseNet());
        }

        public unsafe CppRatioEPSPNet GetPpRatioEPSP()
        {
            return m_RatioEPSP ?? (m_RatioEPSP = new CppRatioEPSPNet(&m_pSweep->m_RatioEPSP));
        }

        public unsafe CppRatioPSNet GetPpRatioPS()
        {
            return m_RatioPS ?? (m_RatioPS = new CppRatioPSNet(&m_pSweep->m_RatioPS));
        }
    }

    public partial class CHippoSweepAnalyzerNet
    {
        public unsafe CHippoSweepAnalyzerNet()
        {
            m_pAnalyzer = (CHippoSweepAnalyzer*)NativeHeap.Alloc(sizeof(CHippoSweepAnalyzer));
            *m_pAnalyzer = new CHippoSweepAnalyzer();
        }

        /// <summary>
        /// PreStimulusTime and InterStimulusTime (the paired-pulse ISI) in us, SampleRate in samples
        /// per second, Response and StimulusType; StimulusIndex, when it holds values, gives the
        /// stimulus sample of each pulse instead of the times.
        /// </summary>
        public unsafe void SetExperimentParameter(CExperimentParameterNet ep)
        {
            CHippoSweepAnalyzer* a = m_pAnalyzer;
            a->m_nPreStimulusTime = ep.PreStimulusTime;
            a->m_nInterStimulusTime = ep.InterStimulusTime;
            a->m_Paradigm = (EnStimulusParadigm)ep.StimulusType;
            a->m_PulseAnalyzer.m_Response = ep.Response;
            a->m_PulseAnalyzer.m_nSampleRate = ep.SampleRate;
            a->m_nStimulusIndex = Math.Min(ep.StimulusIndex.Length, 2);
            for (int i = 0; i < a->m_nStimulusIndex; i++)
                a->m_StimulusIndex[i] = ep.StimulusIndex[i];
        }

        /// <summary>
        /// thresholdFactor (noise threshold), AvgInterval (samples), the noise window and
        /// LeftOfPulseDistanceIndex (samples), and per pulse (0, and 1 for paired pulse) the ROI
        /// (roiStart, roiEnd in us, used when valid) and the manual cursor (manual in us, used
        /// when valid: individual detection).
        /// </summary>
        public unsafe void SetUserParameter(CUserParameterNet up)
        {
            CHippoSweepAnalyzer* a = m_pAnalyzer;
            a->m_PulseAnalyzer.SetThreshold(up.thresholdFactor);
            a->m_PulseAnalyzer.m_nAvgInterval = up.AvgInterval;
            a->m_nLeftOfPulseIndex = up.LeftOfPulseDistanceIndex;
            a->m_nNoiseBeginIndex = up.NoiseBeginIndex;
            a->m_nNoiseEndIndex = up.NoiseEndIndex;
            for (int p = 0; p < 2; p++)
            {
                CRoiNet roi = up.Rois[p];
                a->m_RoiValid[p] = roi != null && roi.valid;
                a->m_RoiBegin[p] = roi != null ? roi.roiStart : 0;
                a->m_RoiEnd[p] = roi != null ? roi.roiEnd : 0;
                CManualCursorInfoNet mc = up.ManualCursors[p];
                a->m_ManualValid[p] = mc != null && mc.valid;
                a->m_Manual[p] = mc != null ? mc.manual : 0;
            }
        }

        /// <summary>
        /// Detects the responses in one sweep's samples (uV, one per time step, sample 0 at the
        /// sweep start) and puts the pulses, paradigm and ratios into sweep, replacing what it held;
        /// its time stamp, pathway and index stay as the caller set them.
        /// </summary>
        public unsafe void Analyze(int[] samples, CSweepNet sweep)
        {
            fixed (int* s = samples)
            {
                m_pAnalyzer->Analyze(s, samples.Length, sweep.GetSweep());
            }
            sweep.ResetPulses();
        }
    }
}
