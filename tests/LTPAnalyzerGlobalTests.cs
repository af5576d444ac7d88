/*
 * Tests the results store for one electrode of one slice. Detect builds sweeps from knots and runs
 * them through the real CHippoSweepAnalyzerNet detector; Epsp then stores them by task and sweep
 * id. The tests read these back as single parameter values, baseline averages, values relative to
 * a baseline and time series over phases. A sweep's id is also its slot in its task's list, so a
 * skipped id leaves an empty slot. The remaining tests cover the keyed sets of relative values,
 * the four-column trace table and the mapping between parameter names and enParameter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LTPAnalyzerGlobal;
using LTPPropNetDll;
using SweepAnalyzerNetDll;
using Xunit;
using Resp = SweepAnalyzerNetDll.CExperimentParameterNet.enResponse;
using Task = LTPPropNetDll.CPropTaskNet.enTask;
using PW = LTPPropNetDll.CPropStimulusNet.enStimulusPathway;

namespace LTPAnalyzer.Tests
{
    public class LTPAnalyzerGlobalTests
    {
        const ushort Slice = 1;

        /// <summary>
        /// A sweep detected by SweepAnalyzerNetDll at 10 kHz: 600 samples at 1000 uV (+-2 uV noise before the
        /// stimulus at sample 100, pulse 2's at 350), then the lines joining the knots (index, value).
        /// </summary>
        static CSweepNet Detect(bool paired, Resp response, int avg, params int[] knots)
        {
            int[] s = new int[600];
            // Samples before 100 alternate between 1002 and 998, which gives ±2 µV of pre-stimulus
            // noise; from the stimulus on, the line stays flat unless a knot segment covers it.
            for (int i = 0; i < s.Length; i++)
                s[i] = 1000 + (i < 100 ? (i % 2 == 0 ? 2 : -2) : 0);
            // Knots are (index, value) pairs, and each is joined to the next by a straight line
            // using integer division. For example, knots (120, 1000) and (160, 800) give 1000 -
            // 200 * 20 / 40 = 900 at sample 140.
            for (int k = 0; k + 3 < knots.Length; k += 2)
                for (int i = knots[k]; i <= knots[k + 2]; i++)
                    s[i] = knots[k + 1] + (knots[k + 3] - knots[k + 1]) * (i - knots[k]) / (knots[k + 2] - knots[k]);
            // Times are in microseconds at 10 kHz: 10000 puts the stimulus at sample 100, and
            // 25000 more puts pulse 2 at sample 350.
            CExperimentParameterNet ep = new CExperimentParameterNet { PreStimulusTime = 10000, InterStimulusTime = 25000, SampleRate = 10000, Response = response };
            ep.StimulusType = paired ? CExperimentParameterNet.enStimulusParadigm.spPairedPulse : CExperimentParameterNet.enStimulusParadigm.spSinglePulse;
            // thresholdFactor 5 applies against the ±2 µV noise; the tests below rely on the
            // resulting 10 µV threshold.
            CUserParameterNet up = new CUserParameterNet { thresholdFactor = 5, AvgInterval = avg };
            // ROI p covers 10 to 34.9 ms for pulse 1 and 35 to 59.9 ms for pulse 2, that is
            // samples 100-349 and 350-599, without overlap.
            for (int p = 0; p < 2; p++)
                up.Rois[p] = new CRoiNet { roiStart = 10000 + p * 25000, roiEnd = 34900 + p * 25000, valid = true };
            // The analyzer is disposed after each sweep, and the returned CSweepNet still carries
            // the results.
            using (CHippoSweepAnalyzerNet a = new CHippoSweepAnalyzerNet())
            {
                a.SetExperimentParameter(ep);
                a.SetUserParameter(up);
                CSweepNet sweep = new CSweepNet();
                a.Analyze(s, sweep);
                return sweep;
            }
        }

        /// <summary>
        /// A paired-pulse fEPSP sweep whose pulses fall d1 and d2 uV, stored in r under its id.
        /// </summary>
        static CSweepNet Epsp(CAnalyzerResults r, Task task, int id, PW pw, int d1, int d2, long time = 0)
        {
            // Each pulse falls linearly from 1000 to 1000 - d over 4 ms (samples 120 to 160 and
            // 370 to 410) and returns over 10 ms. So d1 = 200 falls at 50 µV/ms, with its trough 6
            // ms after the stimulus.
            CSweepNet s = Detect(true, Resp.Dendritic, 1, 120, 1000, 160, 1000 - d1, 260, 1000, 370, 1000, 410, 1000 - d2, 510, 1000);
            s.SetIndex(id);
            s.SetPathway((int)pw);
            s.SetTimeStamp(time);
            // The id serves as both the sweep's index and its slot under the task.
            r.GetSlice(Slice).GetElectrode().AddSweepExperiment(task, s, id);
            return s;
        }

        static CAnalyzerResults Results()
        {
            return new CAnalyzerResults(new Dictionary<ushort, ushort[]> { { Slice, new ushort[0] } });
        }

        [Fact]
        public void ResultParamValueOfPopSpikeEpspAndRatioAndItsRefusals()
        {
            CAnalyzerResults r = Results();
            double v;
            // Pop spike of 560 uV, 5 ms after the stimulus (see SweepAnalyzerNetDllTests).
            CSweepNet ps = Detect(false, Resp.Somatic, 3, 110, 1000, 120, 1300, 125, 1150, 130, 1300, 150, 700, 170, 1300, 180, 1000);
            Assert.True(r.GetResultParamValue(ps, 0, enParameter.PopSpException_p, out v));
            Assert.Equal(560, v, 6);
            Assert.True(r.GetResultParamValue(ps, 0, enParameter.PopSpLatency_p, out v));
            // The pop spike's trough is at sample 150, or 15 ms, which is 5 ms (5000 µs) after the
            // stimulus at 10 ms.
            Assert.Equal(5000, v);

            // fEPSP of 200 uV falling 50 uV/ms, pulse 2 twice as deep.
            CSweepNet f = Epsp(r, Task.BASELINE, 0, PW.Pathway1, 200, 400);
            Assert.True(r.GetResultParamValue(f, 0, enParameter.fEPSPAmplitude_p, out v));
            Assert.Equal(200, v, 6);
            Assert.True(r.GetResultParamValue(f, 1, enParameter.fEPSPSlope1090_p, out v));
            // Pulse index 1 is the second pulse: 400 µV over 4 ms is 100 µV/ms, reported as
            // negative for the falling edge.
            Assert.Equal(-100, v, 6);
            Assert.True(r.GetResultParamValue(f, 0, enParameter.PpRatiofEPSPAmplitude_p, out v));
            // The paired-pulse ratio is pulse 2 over pulse 1: 400 / 200 = 2.
            Assert.Equal(2, v, 6);
            // An 8 uV dip: its pop spike is below the 10 uV threshold, pulse 2's is not.
            CSweepNet small = Epsp(r, Task.BASELINE, 1, PW.Pathway1, 8, 400);
            Assert.False(r.GetResultParamValue(small, 0, enParameter.PopSpException_p, out v));
            Assert.True(r.GetResultParamValue(small, 1, enParameter.PopSpArea_p, out v));
            // A ratio asked for at pulse index 1 is refused, because it exists only at pulse 0.
            Assert.False(r.GetResultParamValue(f, 1, enParameter.PpRatiofEPSPAmplitude_p, out v));
            // With no relative values computed, the relative read is refused as well.
            Assert.False(r.GetResultRelParamValue(Slice, 0, Task.BASELINE, PW.Pathway1, 1, enParameter.PpRatioPopSpArea_p, new CRelativeValues(), out v));
        }

        [Fact]
        public void BaselineAverageSkipsNullSlotsAndNaNAndSeparatesPathwaysAndPulses()
        {
            CAnalyzerResults r = Results();
            Epsp(r, Task.BASELINE, 0, PW.Pathway1, 100, 200);
            Epsp(r, Task.BASELINE, 1, PW.Pathway2, 500, 500);
            Epsp(r, Task.BASELINE, 3, PW.Pathway1, 300, 600); // slot 2 stays null
            Epsp(r, Task.BASELINE, 4, PW.Pathway1, 0, 0); // flat: no pop spike, ratios 0 / 0 NaN
            // The pathway-1 slots are ids 0, 3 and 4; id 1 is pathway 2, and slot 2 is null.
            CAnalyzerResults.CBaselineAverage a0 = r.CalcBaselineAverage(Task.BASELINE, Slice, 0);
            // The flat sweep counts with amplitude 0: (100 + 300 + 0) / 3 = 400 / 3.
            Assert.Equal(400.0 / 3, a0.GetAverage(PW.Pathway1, enParameter.fEPSPAmplitude_p, 0), 6);
            Assert.Equal(500, a0.GetAverage(PW.Pathway2, enParameter.fEPSPAmplitude_p, 0), 6);
            // The flat sweep has no pop spike and is left out: (100 + 300) / 2 = 200.
            Assert.Equal(200, a0.GetAverage(PW.Pathway1, enParameter.PopSpException_p, 0), 6);
            // 200 / 100 and 600 / 300 both give 2, while the flat sweep's 0 / 0 is NaN and left
            // out.
            Assert.Equal(2, a0.GetAverage(PW.Pathway1, enParameter.PpRatiofEPSPAmplitude_p, 0), 6);
            Assert.Equal(2, a0.GetAverage(PW.Pathway1, enParameter.PpRatioPopSpAmplitude_p, 0), 6);
            CAnalyzerResults.CBaselineAverage a1 = r.CalcBaselineAverage(Task.BASELINE, Slice, 1);
            // The third argument picks the pulse, so the pulse-2 depths give (200 + 600 + 0) / 3.
            Assert.Equal(800.0 / 3, a1.GetAverage(PW.Pathway1, enParameter.fEPSPAmplitude_p, 1), 6);
            Assert.False(a1.HasAverage(PW.Pathway1, enParameter.PpRatiofEPSPAmplitude_p, 1));
            Assert.False(a1.HasAverage(PW.Pathway1, enParameter.fEPSPAmplitude_p, 0));
            // A task without sweeps gives no average.
            Assert.False(r.CalcBaselineAverage(Task.LTP1, Slice, 0).HasAverage(PW.Pathway1, enParameter.fEPSPAmplitude_p, 0));
        }

        [Fact]
        public void RelativeValuesOverTheBaselineSkipAZeroBaseline()
        {
            CAnalyzerResults r = Results();
            Epsp(r, Task.BASELINE, 0, PW.Pathway1, 200, 0); // pulse 2 flat: ratio 0
            Epsp(r, Task.LTP1, 0, PW.Pathway1, 300, 300);
            CRelativeValues rel = new CRelativeValues();
            r.CalcRelativeValues(Task.LTP1, Slice, 0, r.CalcBaselineAverage(Task.BASELINE, Slice, 0), rel);
            // LTP1's 300 against a baseline of 200 gives 1.5.
            Assert.Equal(1.5, rel.GetValue(Task.LTP1, 0, PW.Pathway1, enParameter.fEPSPAmplitude_p, 0), 6);
            // The baseline ratio is 0 / 200 = 0, so the division by it is skipped and the relative
            // ratio is NaN.
            Assert.True(double.IsNaN(rel.GetValue(Task.LTP1, 0, PW.Pathway1, enParameter.PpRatiofEPSPAmplitude_p, 0)));
            Assert.True(double.IsNaN(rel.GetValue(Task.LTP1, 0, PW.Pathway1, enParameter.PpRatioPopSpArea_p, 0)));
        }

        [Fact]
        public void ExperimentSeriesWalkPhasesInTheGivenOrderAndOnePathway()
        {
            CAnalyzerResults r = Results();
            Epsp(r, Task.BASELINE, 0, PW.Pathway1, 100, 100, 60000000);
            Epsp(r, Task.BASELINE, 1, PW.Pathway2, 500, 500, 90000000);
            Epsp(r, Task.BASELINE, 2, PW.Pathway1, 300, 300, 120000000);
            Epsp(r, Task.LTP1, 0, PW.Pathway1, 400, 400, 86400000000);
            // Phases are walked in list order, not in task order, and HFS1 has no sweeps, so it
            // adds no point.
            List<Task> phases = new List<Task> { Task.LTP1, Task.HFS1, Task.BASELINE };

            List<CDataTraceValue> abs = r.GetExperimentResultParamValues(Slice, enParameter.fEPSPAmplitude_p, PW.Pathway1, 0, phases);
            // Only pathway-1 sweeps count: LTP1 gives 400, then BASELINE gives 100 and 300, while
            // id 1 is pathway 2.
            Assert.Equal(new double[] { 400, 100, 300 }, abs.Select(d => Math.Round(d.ParamValue, 6)));
            // Time stamps are in microseconds: 60000000 µs is 60 s, and 86400000000 µs is 86400 s,
            // for which TimeValue is 1.
            Assert.Equal(new[] { 86400, 60, 120 }, abs.Select(d => d.TimeValue_sec));
            Assert.Equal(1, abs[0].TimeValue, 9);

            CAllRelativeValues all = new CAllRelativeValues();
            foreach (Task t in new[] { Task.BASELINE, Task.LTP1 })
            {
                CRelativeValues rel = new CRelativeValues();
                r.CalcRelativeValues(t, Slice, 0, r.CalcBaselineAverage(Task.BASELINE, Slice, 0), rel);
                all.AddRelValues(Slice, t, rel);
            }
            List<CDataTraceValue> relv = r.GetExperimentResultRelParamValues(Slice, enParameter.fEPSPAmplitude_p, PW.Pathway1, 0, phases, all);
            // The pathway-1 baseline average is (100 + 300) / 2 = 200, so 400, 100 and 300 become
            // 2, 0.5 and 1.5.
            Assert.Equal(new double[] { 2, 0.5, 1.5 }, relv.Select(d => Math.Round(d.ParamValue, 6)));
            // Pathway 2 has a single baseline sweep of 500, which is its own average, so its only
            // point is 1.
            Assert.Equal(new double[] { 1 }, r.GetExperimentResultRelParamValues(Slice, enParameter.fEPSPAmplitude_p, PW.Pathway2, 0, phases, all).Select(d => Math.Round(d.ParamValue, 6)));
        }

        [Fact]
        public void AllRelativeValuesKeepTheFirstSet()
        {
            CRelativeValues first = new CRelativeValues(), second = new CRelativeValues();
            CAllRelativeValues all = new CAllRelativeValues();
            all.AddRelValues(Slice, Task.LTP1, first);
            all.AddRelValues(Slice, Task.LTP1, second);
            all.AddRelValues(Slice, Task.BASELINE, second);
            // A second set for the same slice and task is ignored.
            Assert.Same(first, all.GetRelValues(Slice, Task.LTP1));
            Assert.Same(second, all.GetRelValues(Slice, Task.BASELINE));
            // An unknown slice throws rather than returning null.
            Assert.Throws<KeyNotFoundException>(() => all.GetRelValues(2, Task.LTP1));
        }

        [Fact]
        public void DataTraceTableFillsOneColumnPerPathwayAndPulse()
        {
            CDataTraceValueTable table = new CDataTraceValueTable();
            List<CDataTraceValue> trace = new List<CDataTraceValue> { new CDataTraceValue { TimeValue = 0.5, ParamValue = 7 } };
            foreach (PW pw in new[] { PW.Pathway1, PW.Pathway2, PW.PathwayBoth })
                for (int pulse = 0; pulse < 2; pulse++)
                    table.AddDataTrace(trace, pw, pulse);
            // Each call adds one row: three pathways times two pulses.
            Assert.Equal(6, table.DataTraceValueTable.Count);
            for (int row = 0; row < 6; row++)
            {
                CDataTraceValueTableEntry e = table.DataTraceValueTable[row];
                double[] t = { e.TimeValuePW1_P1, e.TimeValuePW1_P2, e.TimeValuePW2_P1, e.TimeValuePW2_P2 };
                double[] p = { e.ParamValuePW1_P1, e.ParamValuePW1_P2, e.ParamValuePW2_P1, e.ParamValuePW2_P2 };
                for (int col = 0; col < 4; col++)
                {
                    // Rows 0 to 3 fill only the column of their own pathway and pulse and mark the
                    // others with 1e301; the two PathwayBoth rows have no column and stay 0.
                    Assert.Equal(row >= 4 ? 0 : row == col ? 0.5 : 1e301, t[col]);
                    Assert.Equal(row >= 4 ? 0 : row == col ? 7 : 1e301, p[col]);
                }
            }
            Assert.Equal(new[] { "Red", "Purple", "Black", "DarkSlateGray" }, new[] {
                table.DataTraceValueTable[0].TraceColorPW1_P1.Name, table.DataTraceValueTable[1].TraceColorPW1_P2.Name,
                table.DataTraceValueTable[2].TraceColorPW2_P1.Name, table.DataTraceValueTable[3].TraceColorPW2_P2.Name });
        }

        [Fact]
        public void ParamNamesAndEnumsMapEachOtherAndPlotUnitsFollowTheParameter()
        {
            List<string> names = new List<string>();
            for (enParameter p = 0; p < enParameter.__LAST; p++)
            {
                names.Add(CLTPAnalyzerGlobal.GetParamName(p));
                // Every name maps back to its own value, so the names are unique; 16 distinct
                // names means 16 parameters.
                Assert.Equal(p, CLTPAnalyzerGlobal.GetParamEnum(names.Last()));
            }
            Assert.Equal(16, names.Distinct().Count());
            Assert.Equal("unknown", CLTPAnalyzerGlobal.GetParamName(enParameter.__LAST));
            // A second name also maps to PopSpException_p.
            Assert.Equal(enParameter.PopSpException_p, CLTPAnalyzerGlobal.GetParamEnum("ps amplitude"));

            CPropUserInterface.CPlotAxesDefs[] axes = new CPropUserInterface().m_PlotAnalyzerData.m_PlotAxesDefs;
            Assert.Equal(new[] { "µV", "ms", "µVms", "µV", "ms", "V/s", "V/s", "µVms", "" },
                axes.Take(9).Select(a => a.m_strYUnit));
        }
    }
}
