using System;
using NrLibNet;
using SweepAnalyzerNetDll;
using Xunit;
using Resp = SweepAnalyzerNetDll.CExperimentParameterNet.enResponse;

public class SweepAnalyzerNetDllTests
{
    // 10 kHz: one sample each 100 us (0.1 ms). Pulse 1's stimulus at 10 ms (sample 100), pulse 2's
    // one ISI of 25 ms later (sample 350); ROIs 100..349 and 350..599.
    const int Stim = 100;

    /// <summary>
    /// 600 samples at 1000 uV; before the stimulus +-2 uV alternating (noise 2 uV); from there the
    /// straight lines joining the knots (index, value, index, value, ...).
    /// </summary>
    static int[] Sweep(params int[] knots)
    {
        int[] s = new int[600];
        for (int i = 0; i < s.Length; i++)
            s[i] = 1000 + (i < Stim ? (i % 2 == 0 ? 2 : -2) : 0);
        for (int k = 0; k + 3 < knots.Length; k += 2)
            for (int i = knots[k]; i <= knots[k + 2]; i++)
                s[i] = knots[k + 1] + (knots[k + 3] - knots[k + 1]) * (i - knots[k]) / (knots[k + 2] - knots[k]);
        return s;
    }

    /// <summary>
    /// Noise threshold factor 5 (threshold 10 uV); manual cursor in us, 0 for automatic detection.
    /// </summary>
    static CSweepNet Analyze(int[] s, bool paired, Resp response, int avgInterval = 1, int manual = 0)
    {
        CExperimentParameterNet ep = new CExperimentParameterNet();
        ep.PreStimulusTime = 10000;
        ep.InterStimulusTime = 25000;
        ep.SampleRate = 10000;
        ep.Response = response;
        ep.StimulusType = paired ? CExperimentParameterNet.enStimulusParadigm.spPairedPulse : CExperimentParameterNet.enStimulusParadigm.spSinglePulse;
        CUserParameterNet up = new CUserParameterNet();
        up.thresholdFactor = 5;
        up.AvgInterval = avgInterval;
        for (int p = 0; p < 2; p++)
        {
            up.Rois[p] = new CRoiNet { roiStart = 10000 + p * 25000, roiEnd = 34900 + p * 25000, valid = true };
            up.ManualCursors[p] = new CManualCursorInfoNet { manual = manual, valid = manual > 0 };
        }
        using (CHippoSweepAnalyzerNet analyzer = new CHippoSweepAnalyzerNet())
        {
            analyzer.SetExperimentParameter(ep);
            analyzer.SetUserParameter(up);
            CSweepNet sweep = new CSweepNet();
            analyzer.Analyze(s, sweep);
            return sweep;
        }
    }

    [Fact]
    public void FieldEpspAmplitudeLatencySlopesAreaAndThreshold()
    {
        // Falls 5 uV per sample from sample 120 to a trough of 800 at 160, back by 2 per sample.
        CSweepNet sweep = Analyze(Sweep(120, 1000, 160, 800, 260, 1000), false, Resp.Dendritic);
        Assert.Equal(StimulusParadigm.spSinglePulse, sweep.GetPulseType());
        Assert.Single(sweep.GetPulses());
        CPulseNet pulse = sweep.GetPulse(0);
        Assert.Equal(1000, pulse.GetBaseline(), 6);
        Assert.Equal(2, pulse.GetNoiseLevel(), 6);
        Assert.Equal(10, pulse.GetThreshold(), 6);
        CfEPSPNet f = pulse.GetfEPSP();
        Assert.True(f.Valid);
        Assert.Equal(200, f.Amplitude, 6);
        Assert.Equal(6000, f.Latency);
        Assert.Equal(-50, f.RegLine1090.Slope, 6);
        Assert.Equal(-50, f.RegLine3070.Slope, 6);
        Assert.Equal(1400, f.Area, 6);
        Assert.Equal(2400, f.P10.X, 6);
        Assert.Equal(5600, f.P90.X, 6);
        CResponseNet r = Assert.Single(pulse.GetResponses());
        Assert.Equal(ResponseTypeNet.SingleMaximum, r.ResponseType);
        Assert.Equal(new[] { 160, 6000, 800 }, new[] { r.FirstPeak.Sample, r.FirstPeak.Lat, r.FirstPeak.Amp });

        // An 8 uV dip stays below the 10 uV threshold.
        CfEPSPNet small = Analyze(Sweep(120, 1000, 124, 992, 132, 1000), false, Resp.Dendritic).GetPulse(0).GetfEPSP();
        Assert.Equal(8, small.Amplitude, 6);
        Assert.False(small.Valid);
    }

    [Fact]
    public void PopSpikesBetweenTwoMaximaAndTheLargest()
    {
        // Slopes of 30 uV per sample: maxima 1300 at 120, 130 and 170, troughs 1150 at 125 and
        // 700 at 150. Averaged over 3 samples a maximum reads 1280 and a trough 20 higher.
        CPulseNet pulse = Analyze(Sweep(110, 1000, 120, 1300, 125, 1150, 130, 1300, 150, 700, 170, 1300, 180, 1000),
            false, Resp.Somatic, 3).GetPulse(0);
        CPopSpikeNet[] spikes = pulse.GetPopSpikes();
        Assert.Equal(2, spikes.Length);
        Assert.True(spikes[0].Valid && spikes[1].Valid);
        Assert.Equal(110, spikes[0].Amplitude, 6);
        Assert.Equal(560, spikes[1].Amplitude, 6);
        Assert.Equal(5000, spikes[1].Latency);
        Assert.Equal(1118, spikes[1].Area, 6);
        CPopSpikeNet max = pulse.GetMaxPopSpike();
        Assert.Equal(new[] { 560.0, 5000 }, new[] { max.Amplitude, max.Latency });
        Assert.Equal(560, pulse.GetResults().PopSpike.Amplitude, 6);
        CResponseNet[] responses = pulse.GetResponses();
        Assert.Equal(2, responses.Length);
        Assert.Equal(ResponseTypeNet.DoubleMaximum, responses[1].ResponseType);
        Assert.Equal(new[] { 150, 130, 170 }, new[] { responses[1].FirstPeak.Sample, responses[1].SecondPeak.Sample, responses[1].ThirdPeak.Sample });
        Assert.Equal(3000, responses[1].SecondPeak.Lat);
    }

    [Fact]
    public void PairedPulseRatiosAndTheirValidity()
    {
        // Pulse 2 (stimulus at 350) falls twice as deep and twice as steep, with the same latency.
        CSweepNet sweep = Analyze(Sweep(120, 1000, 160, 800, 260, 1000, 370, 1000, 410, 600, 510, 1000), true, Resp.Dendritic);
        Assert.Equal(2, sweep.GetPulses().Length);
        CppRatioEPSPNet epsp = sweep.GetPpRatioEPSP();
        Assert.True(epsp.Valid);
        double[] ratios = { epsp.Amplitude, epsp.Latency, epsp.Area, epsp.Slope1090, epsp.Slope3070 };
        Assert.All(ratios, (r, i) => Assert.Equal(i == 1 ? 1 : 2, r, 9));
        CppRatioPSNet ps = sweep.GetPpRatioPS();
        Assert.True(ps.Valid);
        Assert.Equal(2.0, ps.Amplitude, 6);

        // No response to pulse 2: neither ratio is valid.
        CSweepNet single = Analyze(Sweep(120, 1000, 160, 800, 260, 1000), true, Resp.Dendritic);
        Assert.False(single.GetPulse(1).GetfEPSP().Valid);
        Assert.False(single.GetPpRatioEPSP().Valid);
        Assert.False(single.GetPpRatioPS().Valid);
    }

    [Fact]
    public void WrappersDisposedTwiceReleaseTheirBlockOnce()
    {
        CSweepNet sweep = Analyze(Sweep(120, 1000, 160, 800, 260, 1000, 370, 1000, 410, 600, 510, 1000), true, Resp.Dendritic);
        CPulseNet pulse = sweep.GetPulse(0);
        IDisposable[] wrappers = { pulse.GetfEPSP(), pulse.GetMaxPopSpike(), sweep.GetPpRatioEPSP(), sweep.GetPpRatioPS(), pulse, sweep,
            new CHippoPulseAnalyzerNet(), new CHippoSweepAnalyzerNet() };
        foreach (IDisposable wrapper in wrappers)
        {
            wrapper.Dispose();
            wrapper.Dispose();
        }
        Assert.Equal(200, Analyze(Sweep(120, 1000, 160, 800, 260, 1000), false, Resp.Dendritic).GetPulse(0).GetfEPSP().Amplitude, 6);
    }

    [Fact]
    public void IndividualDetectionTakesTheManualCursor()
    {
        CfEPSPNet f = Analyze(Sweep(120, 1000, 160, 800, 260, 1000), false, Resp.Dendritic, 1, 14000).GetPulse(0).GetfEPSP();
        Assert.Equal(4000, f.Latency);
        Assert.Equal(100, f.Amplitude, 6);
    }

    [Fact]
    public void SavgolReproducesPolynomialsInWindowOrder()
    {
        // Asymmetric window, 2 left and 5 right, cubic: the weights applied left to right to a
        // cubic give its value at the centre.
        double[] c = new double[8];
        CNrFilterNet.savgol(ref c, 8, 2, 5, 0, 3);
        Func<double, double> p = x => 3 - 2 * x + 0.5 * x * x + 0.25 * x * x * x;
        double sum = 0, value = 0;
        for (int k = 0; k < c.Length; k++)
        {
            sum += c[k];
            value += c[k] * p(7 - 2 + k);
        }
        Assert.Equal(1, sum, 9);
        Assert.Equal(p(7), value, 9);

        double[] q = new double[9];
        CNrFilterNet.savgol(ref q, 9, 4, 4, 0, 2);
        Assert.Equal(59.0 / 231, q[4], 9);
        Assert.Equal(-21.0 / 231, q[0], 9);
        Assert.Throws<ArgumentException>(() => CNrFilterNet.savgol(ref q, 9, 4, 4, 0, 9));
    }
}
