/*
 * The native side of SweepAnalyzerNetDll, written in C#: blittable structs (plain fields, fixed
 * buffers and pointers into NativeHeap, no managed references) that the wrappers allocate with
 * NativeHeap and reach through raw pointers. Lists (pulses of a sweep, pop spikes and responses of a
 * pulse) are NativeHeap arrays that Clear releases and the copy constructors duplicate.
 * CHippoSweepAnalyzer and CHippoPulseAnalyzer detect the responses of one sweep.
 * Units: times and latencies in microseconds, samples in microvolts, slopes in uV/ms, areas in
 * uV*ms; point X in microseconds and line x in milliseconds, both from the pulse's stimulus.
 */
using System;
using NrLibNet;

namespace SweepAnalyzerNetDll
{
    /// <summary>
    /// Numbered as StimulusParadigm and CExperimentParameterNet.enStimulusParadigm; all three
    /// convert by value.
    /// </summary>
    public enum EnStimulusParadigm
    {
        spNone,
        spSinglePulse,
        spPairedPulse
    }

    internal static unsafe class NativeArray
    {
        /// <summary>
        /// Returns a new block holding the n items of a followed by item, and frees a.
        /// </summary>
        public static T* Append<T>(T* a, int n, T* item) where T : unmanaged
        {
            T* res = (T*)NativeHeap.Alloc(sizeof(T) * (n + 1));
            for (int i = 0; i < n; i++)
                res[i] = a[i];
            res[n] = *item;
            NativeHeap.Free(a);
            return res;
        }

        public static T* Copy<T>(T* a, int n) where T : unmanaged
        {
            if (n == 0)
                return null;
            T* res = (T*)NativeHeap.Alloc(sizeof(T) * n);
            for (int i = 0; i < n; i++)
                res[i] = a[i];
            return res;
        }
    }

    public struct C2DPoint
    {
        public double X;
        public double Y;
    }

    public struct CLine
    {
        public double Slope;
        public double Intercept;
    }

    /// <summary>
    /// Amp is the sample value in uV, Lat the time from the stimulus, Sample the sample index.
    /// </summary>
    public struct CPeak
    {
        public int Amp;
        public int Lat;
        public int Sample;
        public ExtremumTypeNet ExtType;
        public bool Valid;
    }

    public struct CResponse
    {
        public CPeak FirstPeak;
        public CPeak SecondPeak;
        public CPeak ThirdPeak;
        public ResponseTypeNet ResponseType;
        public bool Valid;
    }

    /// <summary>
    /// Amplitude, latency and area of a population spike; RegLine joins its two maxima.
    /// </summary>
    public struct CPopSpike
    {
        public double Amplitude;
        public int Latency;
        public double Area;
        public CLine RegLine;
        public bool Valid;
        int m_nPrecision;

        public static int GetNumParams()
        {
            return 3;
        }

        public void SetPrecision(int prec)
        {
            m_nPrecision = prec;
        }
    }

    public struct CfEPSP
    {
        public double Amplitude;
        public int Latency;
        public double AmplitudeMax;
        public int LatencyMax;
        public double Area;
        public CLine RegLine1090;
        public CLine RegLine3070;
        public C2DPoint P10;
        public C2DPoint P30;
        public C2DPoint P70;
        public C2DPoint P90;
        public bool Valid;
        int m_nPrecision;

        public static int GetNumParams()
        {
            return 5;
        }

        public void SetPrecision(int prec)
        {
            m_nPrecision = prec;
        }
    }

    /// <summary>
    /// Pulse 2 over pulse 1 for each fEPSP parameter; valid when both fEPSPs are.
    /// </summary>
    public unsafe struct CppRatioEPSP
    {
        public double Amplitude;
        public double Latency;
        public double Area;
        public double Slope1090;
        public double Slope3070;
        public bool Valid;
        int m_nPrecision;

        public CppRatioEPSP(CfEPSP* p1, CfEPSP* p2)
        {
            this = new CppRatioEPSP();
            Amplitude = p2->Amplitude / p1->Amplitude;
            Latency = (double)p2->Latency / p1->Latency;
            Area = p2->Area / p1->Area;
            Slope1090 = p2->RegLine1090.Slope / p1->RegLine1090.Slope;
            Slope3070 = p2->RegLine3070.Slope / p1->RegLine3070.Slope;
            Valid = p1->Valid && p2->Valid;
        }

        public static int GetNumParams()
        {
            return 5;
        }

        public void SetPrecision(int prec)
        {
            m_nPrecision = prec;
        }
    }

    /// <summary>
    /// Pulse 2 over pulse 1 for the largest pop spike of each; valid when both spikes are.
    /// </summary>
    public unsafe struct CppRatioPS
    {
        public double Amplitude;
        public double Latency;
        public double Area;
        public bool Valid;
        int m_nPrecision;

        public CppRatioPS(CPopSpike* p1, CPopSpike* p2)
        {
            this = new CppRatioPS();
            Amplitude = p2->Amplitude / p1->Amplitude;
            Latency = (double)p2->Latency / p1->Latency;
            Area = p2->Area / p1->Area;
            Valid = p1->Valid && p2->Valid;
        }

        public static int GetNumParams()
        {
            return 3;
        }

        public void SetPrecision(int prec)
        {
            m_nPrecision = prec;
        }
    }

    /// <summary>
    /// One stimulus pulse of a sweep: baseline, noise level and threshold (uV) and what was
    /// detected: the fEPSP, the largest pop spike, the valid pop spikes and the responses.
    /// </summary>
    public unsafe struct CPulse
    {
        double m_dThreshold;
        double m_dBaseline;
        double m_dNoiseLevel;
        public CfEPSP m_fEPSP;
        public CPopSpike m_MaxPopSpike;
        public CPopSpike* m_pPopSpikes;
        public int m_nPopSpikes;
        public CResponse* m_pResponses;
        public int m_nResponses;

        public CPulse(CPulse* src)
        {
            this = *src;
            m_pPopSpikes = NativeArray.Copy(src->m_pPopSpikes, src->m_nPopSpikes);
            m_pResponses = NativeArray.Copy(src->m_pResponses, src->m_nResponses);
        }

        public void Clear()
        {
            NativeHeap.Free(m_pPopSpikes);
            NativeHeap.Free(m_pResponses);
            this = new CPulse();
        }

        public void SetThreshold(double threshold) { m_dThreshold = threshold; }
        public double GetThreshold() { return m_dThreshold; }
        public void SetBaseline(double baseline) { m_dBaseline = baseline; }
        public double GetBaseline() { return m_dBaseline; }
        public void SetNoiseLevel(double noiseLevel) { m_dNoiseLevel = noiseLevel; }
        public double GetNoiseLevel() { return m_dNoiseLevel; }

        public void AddPopSpike(CPopSpike* ps)
        {
            m_pPopSpikes = NativeArray.Append(m_pPopSpikes, m_nPopSpikes, ps);
            m_nPopSpikes++;
        }

        public void AddResponse(CResponse* r)
        {
            m_pResponses = NativeArray.Append(m_pResponses, m_nResponses, r);
            m_nResponses++;
        }
    }

    /// <summary>
    /// One sweep: time stamp (us), pathway, index (the sweep id), paradigm, its pulses (copies
    /// owned by the sweep) and, for paired pulse, the two ratios.
    /// </summary>
    public unsafe struct CSweep
    {
        long m_i64TimeStamp;
        int m_nPathway;
        int m_nIndex;
        EnStimulusParadigm m_PulseType;
        public CPulse* m_pPulses;
        public int m_nPulses;
        public CppRatioEPSP m_RatioEPSP;
        public CppRatioPS m_RatioPS;

        public CSweep(CSweep* src)
        {
            this = *src;
            m_pPulses = NativeArray.Copy(src->m_pPulses, src->m_nPulses);
            for (int i = 0; i < m_nPulses; i++)
                m_pPulses[i] = new CPulse(&src->m_pPulses[i]);
        }

        /// <summary>
        /// Releases the pulses and ratios; time stamp, pathway, index and paradigm stay.
        /// </summary>
        public void Clear()
        {
            for (int i = 0; i < m_nPulses; i++)
                m_pPulses[i].Clear();
            NativeHeap.Free(m_pPulses);
            m_pPulses = null;
            m_nPulses = 0;
            m_RatioEPSP = new CppRatioEPSP();
            m_RatioPS = new CppRatioPS();
        }

        public long GetTimeStamp() { return m_i64TimeStamp; }
        public void SetTimeStamp(long i64TimeStamp) { m_i64TimeStamp = i64TimeStamp; }
        public int GetPathway() { return m_nPathway; }
        public void SetPathway(int pathway) { m_nPathway = pathway; }
        public int GetIndex() { return m_nIndex; }
        public void SetIndex(int index) { m_nIndex = index; }
        public EnStimulusParadigm GetPulseType() { return m_PulseType; }
        public void SetPulseType(EnStimulusParadigm pulseType) { m_PulseType = pulseType; }

        /// <summary>
        /// Stores a copy of the pulse; the caller keeps its own.
        /// </summary>
        public void AddPulse(CPulse* pulse)
        {
            CPulse copy = new CPulse(pulse);
            m_pPulses = NativeArray.Append(m_pPulses, m_nPulses, &copy);
            m_nPulses++;
        }

        public void SetRatios()
        {
            m_RatioEPSP = new CppRatioEPSP(&m_pPulses[0].m_fEPSP, &m_pPulses[1].m_fEPSP);
            m_RatioPS = new CppRatioPS(&m_pPulses[0].m_MaxPopSpike, &m_pPulses[1].m_MaxPopSpike);
        }
    }

    /// <summary>
    /// Detects the responses of one pulse inside its ROI of the sweep's samples. The threshold is
    /// the noise threshold factor: a result is valid when its amplitude exceeds noise x factor.
    /// Extreme values are averaged over m_nAvgInterval samples centred on the extreme.
    /// </summary>
    public unsafe struct CHippoPulseAnalyzer
    {
        double m_dThreshold;
        public int m_nAvgInterval;
        public int m_nSampleRate;
        public CExperimentParameterNet.enResponse m_Response;
        int* m_pSamples;
        int m_nBegin;
        int m_nEnd;
        int m_nStimulus;
        double m_dTimeStep;

        public void Clear()
        {
            this = new CHippoPulseAnalyzer();
        }

        public void SetThreshold(double threshold)
        {
            m_dThreshold = threshold;
        }

        /// <summary>
        /// Analyses samples begin..end (indexes, either order, clipped to the sweep) of a pulse
        /// whose stimulus is at sample stimulus; manual, when inside the ROI, is the fEPSP trough.
        /// The pulse must hold baseline and noise level; its threshold is set here.
        /// </summary>
        public void Analyze(int* samples, int count, int stimulus, int begin, int end, int manual, CPulse* pulse)
        {
            m_pSamples = samples;
            m_nBegin = Math.Max(Math.Min(begin, end), 0);
            m_nEnd = Math.Min(Math.Max(begin, end), count - 1);
            m_nStimulus = stimulus;
            m_dTimeStep = 1000000.0 / m_nSampleRate;
            pulse->SetThreshold(pulse->GetNoiseLevel() * m_dThreshold);
            if (m_nEnd - m_nBegin < 2)
                return;
            DetectfEPSP(pulse, manual);
            DetectPopSpikes(pulse);
        }

        /// <summary>
        /// Trough = the ROI minimum (or the manual cursor); P10..P90 are the crossings of 10..90 %
        /// of the amplitude below the baseline on the falling edge before it; the area sums the
        /// samples below the baseline.
        /// </summary>
        void DetectfEPSP(CPulse* pulse, int manual)
        {
            int* s = m_pSamples;
            CfEPSP* f = &pulse->m_fEPSP;
            double bl = pulse->GetBaseline(), area = 0;
            int t = m_nBegin, max = m_nBegin;
            for (int i = m_nBegin; i <= m_nEnd; i++)
            {
                if (s[i] < s[t])
                    t = i;
                if (s[i] > s[max])
                    max = i;
                area += Math.Max(0, bl - s[i]);
            }
            if (manual >= m_nBegin && manual <= m_nEnd)
                t = manual;
            f->Amplitude = bl - Average(t);
            f->Latency = Latency(t);
            f->AmplitudeMax = Average(max) - bl;
            f->LatencyMax = Latency(max);
            f->Area = area * m_dTimeStep / 1000;
            double[] x = new double[4], level = { 0.1, 0.3, 0.7, 0.9 };
            for (int k = 0; k < 4; k++)
            {
                level[k] = bl - level[k] * f->Amplitude;
                x[k] = Cross(t, level[k]);
            }
            f->P10 = Point(x[0], level[0]);
            f->P30 = Point(x[1], level[1]);
            f->P70 = Point(x[2], level[2]);
            f->P90 = Point(x[3], level[3]);
            f->RegLine1090 = Fit(x[0], x[3], level[0], level[3]);
            f->RegLine3070 = Fit(x[1], x[2], level[1], level[2]);
            f->Valid = f->Amplitude > pulse->GetThreshold();
            if (m_Response != CExperimentParameterNet.enResponse.Somatic)
            {
                CResponse r = new CResponse();
                r.ResponseType = ResponseTypeNet.SingleMaximum;
                r.FirstPeak = Peak(t, ExtremumTypeNet.Minimum);
                r.Valid = f->Valid;
                pulse->AddResponse(&r);
            }
        }

        /// <summary>
        /// Every local minimum is a candidate trough, bounded by the highest sample on each side
        /// before the signal falls below it again; its amplitude is the mean of the two maxima
        /// minus the trough, and it is valid when both maxima rise above the trough by more than
        /// the threshold. The valid ones are listed; the largest valid one (else the largest
        /// candidate) is the pulse's maximal pop spike.
        /// </summary>
        void DetectPopSpikes(CPulse* pulse)
        {
            int* s = m_pSamples;
            bool found = false;
            for (int t = m_nBegin + 1; t < m_nEnd; t++)
            {
                if (!(s[t] < s[t - 1] && s[t] <= s[t + 1]))
                    continue;
                int l = t, r = t;
                for (int j = t - 1; j >= m_nBegin && s[j] >= s[t]; j--)
                    if (s[j] > s[l])
                        l = j;
                for (int j = t + 1; j <= m_nEnd && s[j] >= s[t]; j++)
                    if (s[j] > s[r])
                        r = j;
                CPopSpike ps = PopSpike(l, t, r, pulse->GetThreshold());
                CPopSpike* max = &pulse->m_MaxPopSpike;
                if (!found || ps.Valid && !max->Valid || ps.Valid == max->Valid && ps.Amplitude > max->Amplitude)
                    *max = ps;
                found = true;
                if (!ps.Valid)
                    continue;
                pulse->AddPopSpike(&ps);
                if (m_Response != CExperimentParameterNet.enResponse.Dendritic)
                {
                    CResponse resp = new CResponse();
                    resp.ResponseType = ResponseTypeNet.DoubleMaximum;
                    resp.FirstPeak = Peak(t, ExtremumTypeNet.Minimum);
                    resp.SecondPeak = Peak(l, ExtremumTypeNet.Maximum);
                    resp.ThirdPeak = Peak(r, ExtremumTypeNet.Maximum);
                    resp.Valid = true;
                    pulse->AddResponse(&resp);
                }
            }
        }

        CPopSpike PopSpike(int l, int t, int r, double threshold)
        {
            double vl = Average(l), vr = Average(r), vt = Average(t);
            CPopSpike ps = new CPopSpike();
            ps.Amplitude = (vl + vr) / 2 - vt;
            ps.Latency = Latency(t);
            ps.RegLine.Slope = (vr - vl) / (Ms(r) - Ms(l));
            ps.RegLine.Intercept = vl - ps.RegLine.Slope * Ms(l);
            for (int i = l; i <= r; i++)
                ps.Area += ps.RegLine.Intercept + ps.RegLine.Slope * Ms(i) - m_pSamples[i];
            ps.Area *= m_dTimeStep / 1000;
            ps.Valid = Math.Min(vl, vr) - vt > threshold;
            return ps;
        }

        double Average(int i)
        {
            int h = m_nAvgInterval / 2, a = Math.Max(i - h, m_nBegin), b = Math.Min(i + h, m_nEnd);
            double sum = 0;
            for (int j = a; j <= b; j++)
                sum += m_pSamples[j];
            return sum / (b - a + 1);
        }

        /// <summary>
        /// The fractional sample index where the signal, walking back from the trough, last
        /// comes up to level; the ROI begin when it never does.
        /// </summary>
        double Cross(int t, double level)
        {
            int* s = m_pSamples;
            for (int k = t - 1; k >= m_nBegin; k--)
                if (s[k] >= level)
                    return s[k + 1] < level ? k + (s[k] - level) / (s[k] - s[k + 1]) : k + 1;
            return m_nBegin;
        }

        /// <summary>
        /// Least-squares line over the samples between the fractional indexes xa and xb, or
        /// through the two points when fewer than two samples lie between them.
        /// </summary>
        CLine Fit(double xa, double xb, double ya, double yb)
        {
            int i0 = (int)Math.Ceiling(xa), i1 = (int)Math.Floor(xb), n = Math.Max(i1 - i0 + 1, 2);
            double[] x = new double[n], y = new double[n];
            if (i1 - i0 < 1)
            {
                x[0] = Ms(xa);
                y[0] = ya;
                x[1] = Ms(xb);
                y[1] = yb;
            }
            else
            {
                for (int i = i0; i <= i1; i++)
                {
                    x[i - i0] = Ms(i);
                    y[i - i0] = m_pSamples[i];
                }
            }
            CFitResultNet fit = CFitResultNet.Fit(x, y, n);
            CLine line = new CLine();
            line.Slope = fit.Slope;
            line.Intercept = fit.Intercept;
            return line;
        }

        CPeak Peak(int i, ExtremumTypeNet type)
        {
            CPeak p = new CPeak();
            p.Amp = m_pSamples[i];
            p.Lat = Latency(i);
            p.Sample = i;
            p.ExtType = type;
            p.Valid = true;
            return p;
        }

        C2DPoint Point(double index, double y)
        {
            C2DPoint p = new C2DPoint();
            p.X = (index - m_nStimulus) * m_dTimeStep;
            p.Y = y;
            return p;
        }

        int Latency(int i)
        {
            return (int)Math.Round((i - m_nStimulus) * m_dTimeStep);
        }

        double Ms(double index)
        {
            return (index - m_nStimulus) * m_dTimeStep / 1000;
        }
    }

    /// <summary>
    /// Detects the responses of every pulse of one sweep. Pulse 1's stimulus is at the
    /// pre-stimulus time, pulse 2's one inter-stimulus time later (us, unless stimulus indexes
    /// are given); baseline and noise come from the noise window (sample indexes), or, when it
    /// is empty, from the samples before the first stimulus less LeftOfPulseIndex. A pulse
    /// without a valid ROI (us) is analysed from its stimulus to the next one or the sweep end.
    /// </summary>
    public unsafe struct CHippoSweepAnalyzer
    {
        public CHippoPulseAnalyzer m_PulseAnalyzer;
        public int m_nPreStimulusTime;
        public int m_nInterStimulusTime;
        public EnStimulusParadigm m_Paradigm;
        public fixed int m_StimulusIndex[2];
        public int m_nStimulusIndex;
        public int m_nLeftOfPulseIndex;
        public int m_nNoiseBeginIndex;
        public int m_nNoiseEndIndex;
        public fixed int m_RoiBegin[2];
        public fixed int m_RoiEnd[2];
        public fixed bool m_RoiValid[2];
        public fixed int m_Manual[2];
        public fixed bool m_ManualValid[2];

        public void Clear()
        {
            this = new CHippoSweepAnalyzer();
        }

        int Index(long time)
        {
            return (int)(time * m_PulseAnalyzer.m_nSampleRate / 1000000);
        }

        public void Analyze(int* s, int count, CSweep* sweep)
        {
            sweep->Clear();
            sweep->SetPulseType(m_Paradigm);
            int pulses = m_Paradigm == EnStimulusParadigm.spPairedPulse ? 2 : 1;
            int* stim = stackalloc int[2];
            for (int p = 0; p < 2; p++)
                stim[p] = p < m_nStimulusIndex ? m_StimulusIndex[p] : Index(m_nPreStimulusTime + (long)p * m_nInterStimulusTime);
            int nb = m_nNoiseBeginIndex, ne = m_nNoiseEndIndex;
            if (ne <= nb)
            {
                nb = 0;
                ne = stim[0] - m_nLeftOfPulseIndex;
            }
            nb = Math.Max(nb, 0);
            ne = Math.Min(ne, count);
            double mean = 0, sumSquares = 0;
            for (int i = nb; i < ne; i++)
                mean += s[i];
            mean = ne > nb ? mean / (ne - nb) : 0;
            for (int i = nb; i < ne; i++)
                sumSquares += (s[i] - mean) * (s[i] - mean);
            double noise = ne > nb ? Math.Sqrt(sumSquares / (ne - nb)) : 0;
            for (int p = 0; p < pulses; p++)
            {
                CPulse pulse = new CPulse();
                pulse.SetBaseline(mean);
                pulse.SetNoiseLevel(noise);
                int b = m_RoiValid[p] ? Index(m_RoiBegin[p]) : stim[p];
                int e = m_RoiValid[p] ? Index(m_RoiEnd[p]) : (p + 1 < pulses ? stim[p + 1] : count) - 1;
                m_PulseAnalyzer.Analyze(s, count, stim[p], b, e, m_ManualValid[p] ? Index(m_Manual[p]) : -1, &pulse);
                sweep->AddPulse(&pulse);
                pulse.Clear();
            }
            if (pulses == 2)
                sweep->SetRatios();
        }
    }
}
