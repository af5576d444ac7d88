/*
 * Holds the recorded sweeps of each slice, grouped by experiment phase and indexed by sweep ID,
 * and turns them into per-pulse measurement series. GetResultParamValue reads one parameter from
 * one pulse of a sweep, and the absolute series, the baseline average and the relative values are
 * all built on it. The relative path needs a fixed order. CalcBaselineAverage over the chosen
 * baseline phase produces a CBaselineAverage. CalcRelativeValues then divides each sweep's values
 * by those averages into a CRelativeValues, and GetExperimentResultRelParamValues later reads them
 * back through CAllRelativeValues.
 */
using System;
using LTPPropNetDll;
using System.Collections.Generic;

namespace LTPAnalyzerGlobal
{
    /// <summary>
    /// Slices is keyed by slice ID and filled only by the constructor. Every method taking a
    /// SliceID indexes it directly, so an ID not given to the constructor throws
    /// KeyNotFoundException; GetSlice is the exception and returns null instead.
    /// </summary>
    public class CAnalyzerResults
    {
        /// <summary>
        /// Three parallel arrays indexed by (int)enParameter, one slot per analyzer parameter; the
        /// casts stay in range only while every enParameter value lies in 0..15.
        /// </summary>
        private class CSweepParamTable
        {
            public static readonly uint NUMBER_OF_ANALYZER_PARAMETERS = 16;
            public static readonly uint NUM_AN_SINGLE_PARAMETERS = 8;
            public string GetName(enParameter param) { return Names[(int)param]; }
            public void SetName(enParameter param, string Name) { Names[(int)param] = Name; }

            public void SetTime(enParameter param, long t) { TimeStamps[(int)param] = t; }
            public void SetValue(enParameter param, double val) { Values[(int)param] = val; }
            private string[] Names = new string[(int)NUMBER_OF_ANALYZER_PARAMETERS];
            private long[] TimeStamps = new long[(int)NUMBER_OF_ANALYZER_PARAMETERS];
            private double[] Values = new double[(int)NUMBER_OF_ANALYZER_PARAMETERS];

        };

        /// <summary>
        /// Starts invalid with all four pair-ratio values at zero.
        /// </summary>
        private class CResultPP
        {
            public bool Valid;
            public double PPRatioAmpPS;
            public double PPRatioAreaPS;
            public double PPRatioAmpEPSP;
            public double PPRatioAreaEPSP;
            public CResultPP()
            {
                Valid = false;
                PPRatioAmpPS = 0;
                PPRatioAreaPS = 0;
                PPRatioAmpEPSP = 0;
                PPRatioAreaEPSP = 0;
            }
        };

        /// <summary>
        /// Per-parameter experiment summary. The constructor starts every field as invalid, with no
        /// effect direction, no trend correction and zero values, so readers check Valid and
        /// EffectAnalysisValid before using the numbers.
        /// </summary>
        public class CExpResult
        {
            public bool Valid;
            public enExpEffectDirection EffectDirection;
            public bool EffectReversible;
            public double ExpEffect;
            public double AveragePre;
            public double AverageCompound;
            public double AveragePost;
            public bool    LongTermTrendCorrection;
            public double  LongTermTrendSlope;
            public double  LongTermTrendY;
            public bool EffectAnalysisValid;
            public Int32 EffectOnsetTime;
            public Double EffectSlope;
            public Int32 Time50Effect;
            public Int32 Time50Decay;
            public CExpResult()
            {
                Valid = false;
                EffectDirection = enExpEffectDirection.eeNone;
                EffectReversible = false;
                ExpEffect = 0;
                AveragePre = 0;
                AverageCompound = 0;
                AveragePost = 0;
                LongTermTrendCorrection = false;
                LongTermTrendSlope = 0;
                LongTermTrendY = 0;
                EffectAnalysisValid = false;
                EffectOnsetTime = 0;
                EffectSlope = 0;
                Time50Effect = 0;
                Time50Decay = 0;
            }
        };
        /// <summary>
        /// Holds one CExpResult per analyzer parameter, indexed by (int)enParameter, in arrays of
        /// length 16.
        /// </summary>
        public class CExpResults
        {
            public bool IsLTP;
            public CExpResult[] m_ExpResult = new CExpResult[CAnalyzerResults.CSweepParamTable.NUMBER_OF_ANALYZER_PARAMETERS];
            public CExpResult[] m_ExpResultPP2 = new CExpResult[CAnalyzerResults.CSweepParamTable.NUMBER_OF_ANALYZER_PARAMETERS];

            /// <summary>
            /// Fills every m_ExpResult slot with a fresh default result; the m_ExpResultPP2 slots
            /// are left null.
            /// </summary>
            public CExpResults()
            {
                for (int k = 0; k < CAnalyzerResults.CSweepParamTable.NUMBER_OF_ANALYZER_PARAMETERS; k++)
                {
                    m_ExpResult[k] = new CExpResult();
                }
                IsLTP = false;
            }
            /// <summary>
            /// Copies only the references in m_ExpResult, so the new object and rhs share the same
            /// CExpResult instances, and a change made through one shows in the other.
            /// </summary>
            public CExpResults(CExpResults rhs)
            {
                for (int k = 0; k < CAnalyzerResults.CSweepParamTable.NUMBER_OF_ANALYZER_PARAMETERS; k++)
                {
                    m_ExpResult[k] = rhs.m_ExpResult[k];
                }
                IsLTP = rhs.IsLTP;
            }
        };
        /// <summary>
        /// m_Sweeps maps each phase to a list whose position is the sweep ID. Gaps may hold null,
        /// so every reader of these lists skips null entries.
        /// </summary>
        public class CElectrode
        {
            public Dictionary<CPropTaskNet.enTask, List<SweepAnalyzerNetDll.CSweepNet> > m_Sweeps = new Dictionary<CPropTaskNet.enTask, List<SweepAnalyzerNetDll.CSweepNet>>();
            
            /// <summary>
            /// Not created by the constructor; SetTrendCorrection and ResetTrendCorrection
            /// dereference it, so it must be assigned before either is called.
            /// </summary>
            public CExpResults m_ExpResults;
            public int NumValidResults1;
            public int NumValidResults2;
            public Int64 MaxValidTimeStamp1;
            public CElectrode()
            {
                NumValidResults1 = 0;
                NumValidResults2 = 0;
                MaxValidTimeStamp1 = 0;
            }
            ~CElectrode()
            {
            }
            /// <summary>
            /// Returns the sweep at SweepID, creating the phase list and the sweep as needed, so
            /// the result is never null. Padding fills new slots with empty sweeps rather than
            /// null. Example: with 2 entries and SweepID 4, three empty sweeps are appended at 2, 3
            /// and 4, and the one at 4 is returned.
            /// </summary>
            public SweepAnalyzerNetDll.CSweepNet AddSweepExperiment(CPropTaskNet.enTask Task, int SweepID)
            {
                if (!m_Sweeps.ContainsKey(Task))
                {
                    List<SweepAnalyzerNetDll.CSweepNet> Sw = new List<SweepAnalyzerNetDll.CSweepNet>();
                    m_Sweeps.Add(Task, Sw);
                }
                while (m_Sweeps[Task].Count <= SweepID)
                {
                    SweepAnalyzerNetDll.CSweepNet EmptyS = new SweepAnalyzerNetDll.CSweepNet();
                    m_Sweeps[Task].Add(EmptyS);
                }
                SweepAnalyzerNetDll.CSweepNet S;
                // A slot can still be null here when the other overload stored null or padded with
                // nulls.
                if (m_Sweeps[Task][SweepID] == null)
                {
                    S = new SweepAnalyzerNetDll.CSweepNet();
                    m_Sweeps[Task][SweepID] = S;
                }
                else
                {
                    S = m_Sweeps[Task][SweepID];
                }
                return S;
            }
            /// <summary>
            /// Stores S at SweepID, replacing any earlier sweep there. Padding slots hold null:
            /// storing ID 3 into an empty list leaves positions 0 to 2 null.
            /// </summary>
            public void AddSweepExperiment(CPropTaskNet.enTask Task, SweepAnalyzerNetDll.CSweepNet S, int SweepID)
            {
                if (!m_Sweeps.ContainsKey(Task))
                {
                    List<SweepAnalyzerNetDll.CSweepNet> Sw = new List<SweepAnalyzerNetDll.CSweepNet>();
                    m_Sweeps.Add(Task, Sw);
                }
                while(m_Sweeps[Task].Count <= SweepID)
                {
                  m_Sweeps[Task].Add(null);
                }
                m_Sweeps[Task][SweepID] = S;
            }
            /// <summary>
            /// Returns null for an ID past the end or for a null slot. m_Sweeps[Task] throws
            /// KeyNotFoundException if the phase has no list, so callers check ContainsKey first,
            /// as every caller here does.
            /// </summary>
            public SweepAnalyzerNetDll.CSweepNet GetSweepExperiment(CPropTaskNet.enTask Task, int SweepID)
            {
                SweepAnalyzerNetDll.CSweepNet res = null;
                if (SweepID < m_Sweeps[Task].Count)
                {
                    res = m_Sweeps[Task][SweepID];
                }
                return res;
            }
            /// <summary>
            /// Drops all phases and zeroes the validity counters and maximal timestamp together, so
            /// those no longer describe the removed sweeps.
            /// </summary>
            public void DeleteSweepsExperiment()
            {
                m_Sweeps.Clear();
                NumValidResults1 = 0;
                NumValidResults2 = 0;
                MaxValidTimeStamp1 = 0;
            }
            public void SetTrendCorrection(enParameter param, bool Correct)
            {
                m_ExpResults.m_ExpResult[(int)param].LongTermTrendCorrection = Correct;
            }
            /// <summary>
            /// Indexes m_ExpResult with every enParameter value, which stays in range only while
            /// the enum has no value above 15.
            /// </summary>
            public void ResetTrendCorrection()
            {
                foreach (enParameter ParamIndex in Enum.GetValues(typeof(enParameter)))
                {
                    m_ExpResults.m_ExpResult[(int)ParamIndex].LongTermTrendCorrection = false;
                }
            }
        };

        /// <summary>
        /// Owns exactly one electrode, created with the slice and never replaced.
        /// </summary>
        public class CSlice
        {
            CElectrode Electrode = new CElectrode();
            public CSlice()
            {
            }
            ~CSlice()
            {
            }
            public CElectrode GetElectrode()
            {
                return Electrode;
            }
            public void DeleteSweepsExperiment()
            {
                Electrode.DeleteSweepsExperiment();
            }

        };

        private Dictionary<UInt16, CSlice> Slices = new Dictionary<UInt16, CSlice>();

        /// <summary>
        /// Only the keys of SEMap are used: one slice is created per key, and the value arrays are
        /// ignored. No slice can be added afterwards, so every slice ID used later must be a key
        /// here.
        /// </summary>
        public CAnalyzerResults(Dictionary<UInt16, UInt16[]> SEMap)
        {
            foreach (KeyValuePair<UInt16, UInt16[]> E in SEMap)
            {
                Slices[E.Key] = new CSlice();
            }
        }

        ~CAnalyzerResults()
        {

        }
        /// <summary>
        /// Returns null for an unknown slice ID instead of throwing.
        /// </summary>
        public CSlice GetSlice(UInt16 SliceID)
        {
            CSlice CS = null;
            if (Slices.TryGetValue(SliceID, out CS))
            {
                return CS;
            }
            return null;

        }

        

        /// <summary>
        /// Empties every slice's phase lists. Unlike CSlice.DeleteSweepsExperiment, it leaves
        /// NumValidResults1, NumValidResults2 and MaxValidTimeStamp1 unchanged.
        /// </summary>
        public void ClearSweepsExperiment()
        {
            foreach (KeyValuePair<UInt16,CSlice> entry in Slices)
            {
                entry.Value.GetElectrode().m_Sweeps.Clear();
            }
        }

        /// <summary>
        /// Builds the absolute series of one parameter for one pulse and pathway. Phases are walked
        /// in SelPhases order and each phase's sweeps in ID order, skipping null slots, other
        /// pathways, refused reads and NaN values. Phases missing from the slice are skipped, while
        /// an unknown SliceID throws.
        /// </summary>
        public List<CDataTraceValue> GetExperimentResultParamValues(UInt16 SliceID, enParameter Param, CPropStimulusNet.enStimulusPathway pw, int PulseIndex, List<CPropTaskNet.enTask> SelPhases)
        {
            List<CDataTraceValue> ResVal = new List<CDataTraceValue>();
            CSlice slice = Slices[SliceID];

            foreach (CPropTaskNet.enTask task in SelPhases)
            {
                if (slice.GetElectrode().m_Sweeps.ContainsKey(task))
                {
                    foreach (SweepAnalyzerNetDll.CSweepNet S in slice.GetElectrode().m_Sweeps[task])
                    {
                        Double val;
                        if (S != null)
                        {
                            if (S.GetPathway() == (Int32)pw)
                            {
                                if (GetResultParamValue(S, PulseIndex, Param, out val))
                                {
                                    if (!double.IsNaN(val))
                                    {
                                        CDataTraceValue DataVal = new CDataTraceValue();
                                        // Timestamps are in microseconds. For 90,000,000,
                                        // TimeValue_sec is 90 (integer division) and TimeValue is
                                        // about 0.00104, the time in days, because the divisor
                                        // 86,400,000,000 is one day in microseconds.
                                        DataVal.TimeValue_sec = (int)(S.GetTimeStamp() / CLTPAnalyzerGlobal.MUSEC_TO_SEC);
                                        DataVal.TimeValue = S.GetTimeStamp() / CLTPAnalyzerGlobal.PARAM_TIME_AXIS_RESOLUTION;
                                        DataVal.ParamValue = val;
                                        ResVal.Add(DataVal);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return ResVal;
        }

        /// <summary>
        /// Same walk as GetExperimentResultParamValues, but each value is the baseline-relative
        /// ratio looked up in the CRelativeValues that AllRelValues holds for this slice and phase.
        /// CalcRelativeValues must therefore have filled it first. Points whose lookup is refused
        /// or yields NaN are dropped.
        /// </summary>
        public List<CDataTraceValue> GetExperimentResultRelParamValues(UInt16 SliceID, enParameter Param, CPropStimulusNet.enStimulusPathway pw, int PulseIndex, List<CPropTaskNet.enTask> SelPhases, CAllRelativeValues AllRelValues)
        {
            List<CDataTraceValue> ResVal = new List<CDataTraceValue>();

            CSlice slice = Slices[SliceID];

            foreach (CPropTaskNet.enTask task in SelPhases)
            {
                if (slice.GetElectrode().m_Sweeps.ContainsKey(task))
                {
                    foreach (SweepAnalyzerNetDll.CSweepNet S in slice.GetElectrode().m_Sweeps[task])
                    {
                        Double val;
                        if (S != null)
                        {
                            if (S.GetPathway() == (Int32)pw)
                            {
                                // S.GetIndex() serves both as the key into RelValues and as a list
                                // position inside GetResultRelParamValue, so a sweep's index must
                                // equal its position in the phase list.
                                if (GetResultRelParamValue(SliceID, S.GetIndex(), task, pw, PulseIndex, Param, AllRelValues.GetRelValues(SliceID, task), out val))
                                {
                                    if (!double.IsNaN(val))
                                    {
                                        CDataTraceValue DataVal = new CDataTraceValue();
                                        DataVal.TimeValue_sec = (int)(S.GetTimeStamp() / CLTPAnalyzerGlobal.MUSEC_TO_SEC);
                                        DataVal.TimeValue = S.GetTimeStamp() / CLTPAnalyzerGlobal.PARAM_TIME_AXIS_RESOLUTION;
                                        DataVal.ParamValue = val;
                                        ResVal.Add(DataVal);
                                    }
                                }
                            }

                        }
                    }
                }
            }
            return ResVal;
        }


        /// <summary>
        /// Reads one parameter of pulse PulseIndex. Pop-spike values come from the pulse's maximal
        /// pop spike and are refused when it is not Valid; fEPSP values are always accepted.
        /// Pair-ratio values are read from the sweep rather than the pulse and are refused for
        /// pulse index 1. A parameter the switch does not handle leaves Val NaN yet returns true,
        /// which is why callers also test for NaN.
        /// </summary>
        public bool GetResultParamValue(SweepAnalyzerNetDll.CSweepNet S, int PulseIndex, enParameter ParamIndex, out Double Val)
        {
            SweepAnalyzerNetDll.CfEPSPNet fEPSP = S.GetPulse(PulseIndex).GetfEPSP();
            SweepAnalyzerNetDll.CPopSpikeNet PopSpike;
            SweepAnalyzerNetDll.CPopSpikeNet[] Spikes = S.GetPulse(PulseIndex).GetPopSpikes();
            if (Spikes.Length > 0)
            {
                PopSpike = Spikes[0];
            }
            PopSpike = S.GetPulse(PulseIndex).GetMaxPopSpike();
            SweepAnalyzerNetDll.CppRatioEPSPNet ppRatioEPSP = S.GetPpRatioEPSP();
            SweepAnalyzerNetDll.CppRatioPSNet ppRatioPS = S.GetPpRatioPS();
            

            // The NaN default makes an unhandled parameter read as no value.
            Val = Double.NaN;
            switch (ParamIndex)
            {
                case enParameter.PopSpException_p: 
                    if (!PopSpike.Valid)
                        return false;
                    Val = PopSpike.Amplitude;
                    break;
                case enParameter.PopSpLatency_p: 
                    if (!PopSpike.Valid)
                        return false;
                    Val = PopSpike.Latency;
                    break;
                case enParameter.PopSpArea_p: 
                    if (!PopSpike.Valid)
                        return false;
                    Val = PopSpike.Area;
                    break;
                case enParameter.fEPSPAmplitude_p: 
                    Val = fEPSP.Amplitude;
                    break;
                case enParameter.fEPSPLatency_p: 
                    Val = fEPSP.Latency;
                    break;
                case enParameter.fEPSPSlope1090_p: 
                    Val = fEPSP.RegLine1090.Slope;
                    break;
                case enParameter.fEPSPSlope3070_p: 
                    Val = fEPSP.RegLine3070.Slope;
                    break;
                case enParameter.fEPSPArea_p: 
                    Val = fEPSP.Area;
                    break;
                case enParameter.PpRatioPopSpAmplitude_p: 
                    if (PulseIndex == 1)
                        return false;
                    Val = ppRatioPS.Amplitude;
                    break;
                case enParameter.PpRatioPopSpLatency_p:
                    if (PulseIndex == 1)
                         return false;
                    Val = ppRatioPS.Latency;
                    break;                    
                case enParameter.PpRatioPopSpArea_p: 
                    if (PulseIndex == 1)
                        return false;
                    Val = ppRatioPS.Area;
                    break;                    
                case enParameter.PpRatiofEPSPAmplitude_p: 
                    if (PulseIndex == 1)
                        return false;
                    Val = ppRatioEPSP.Amplitude;
                    break;                    
                case enParameter.PpRatiofEPSPLatency_p: 
                    if (PulseIndex == 1)
                        return false;
                    Val = ppRatioEPSP.Latency;
                    break;                    
                case enParameter.PpRatiofEPSPArea_p: 
                    if (PulseIndex == 1)
                        return false;
                    Val = ppRatioEPSP.Area;
                    break;                    
                case enParameter.PpRatiofEPSPSlope1090_p: 
                    if (PulseIndex == 1)
                        return false;
                    Val = ppRatioEPSP.Slope1090;
                    break;                 
                case enParameter.PpRatiofEPSPSlope3070_p: 
                    if (PulseIndex == 1)
                        return false;
                    Val = ppRatioEPSP.Slope3070;
                    break;                            
            }
            return true;
        }

        /// <summary>
        /// Returns false when pulse index 1 is asked for a pair-ratio parameter, that is any member
        /// ordered at or after PpRatioPopSpAmplitude_p, or when the sweep slot is null. If the
        /// phase has no sweeps, it returns true with Val still NaN, so callers must check for NaN
        /// as well as the result.
        /// </summary>
        public bool GetResultRelParamValue(UInt16 SliceID, int SweepID, CPropTaskNet.enTask Phase, CPropStimulusNet.enStimulusPathway pw, int PulseIndex, enParameter ParamIndex, CRelativeValues RelValues, out Double Val)
        {
            Val = Double.NaN;
            if (PulseIndex == 1 && ParamIndex >= enParameter.PpRatioPopSpAmplitude_p)
            {
                return false;
            }
            CSlice slice = Slices[SliceID];
            if (slice.GetElectrode().m_Sweeps.ContainsKey(Phase))
            {
                if (slice.GetElectrode().GetSweepExperiment(Phase, SweepID) == null)
                {
                    return false;
                }
                Val = RelValues.GetValue(Phase, SweepID, pw, ParamIndex, PulseIndex);
                
            }
            return true;
        }
        /// <summary>
        /// Fills RelValues with each value divided by its baseline average, for every non-null
        /// sweep of Phase and every parameter. Averages must come from CalcBaselineAverage with the
        /// same PulseIndex, since averages are kept separately per pulse index.
        /// </summary>
        public void CalcRelativeValues(CPropTaskNet.enTask Phase, UInt16 SliceID, int PulseIndex, CBaselineAverage Averages, CRelativeValues RelValues)
        {
            CSlice slice = Slices[SliceID];
            if (slice.GetElectrode().m_Sweeps.ContainsKey(Phase))
            {
                int size = slice.GetElectrode().m_Sweeps[Phase].Count;

                for (int i = 0; i < size; ++i)
                {
                    SweepAnalyzerNetDll.CSweepNet sweep = slice.GetElectrode().GetSweepExperiment(Phase, i);
                    if (sweep != null)
                    {
                        foreach (enParameter ParamIndex in Enum.GetValues(typeof(enParameter)))
                        {
                            AddRelValue(Phase, Averages, RelValues, sweep, PulseIndex, ParamIndex);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Stores nothing when the read is refused or NaN, when no baseline exists for the sweep's
        /// pathway, parameter and pulse, or when the baseline is zero, which would give an infinite
        /// or NaN ratio. Example: value 3.0 over a baseline average of 2.0 stores 1.5, a ratio
        /// rather than a percentage.
        /// </summary>
        void AddRelValue(CPropTaskNet.enTask Phase, CBaselineAverage Averages, CRelativeValues RelValues, SweepAnalyzerNetDll.CSweepNet sweep, int PulseIndex, enParameter par)
        {
            double val = 0;
            if (GetResultParamValue(sweep, PulseIndex, par, out val) && !double.IsNaN(val) && Averages.HasAverage(CPropStimulusNet.IntToPathway(sweep.GetPathway()), par, PulseIndex))
            {
                double baseline = Averages.GetAverage(CPropStimulusNet.IntToPathway(sweep.GetPathway()), par, PulseIndex);
                if (baseline != 0)
                {
                    val = (val / baseline);
                    RelValues.AddValue(Phase, sweep.GetIndex(), CPropStimulusNet.IntToPathway(sweep.GetPathway()), par, PulseIndex, val);
                }
            }
        }

        /// <summary>
        /// Sums every accepted, non-NaN value of every parameter over the non-null sweeps of Phase,
        /// separated by pathway, for one pulse index. A phase without sweeps returns an empty
        /// average, so HasAverage is false everywhere and CalcRelativeValues then stores nothing.
        /// </summary>
        public CBaselineAverage CalcBaselineAverage(CPropTaskNet.enTask Phase, UInt16 SliceID, int PulseIndex)
        {
            CBaselineAverage Averages = new CBaselineAverage();
            enParameter[] ParamValuesArray = (enParameter[])Enum.GetValues(typeof(enParameter));
            CSlice slice = Slices[SliceID];
            if (slice.GetElectrode().m_Sweeps.ContainsKey(Phase))
            {
                int size = slice.GetElectrode().m_Sweeps[Phase].Count;

                for (int i = 0; i < size; ++i)
                {
                    SweepAnalyzerNetDll.CSweepNet sweep = slice.GetElectrode().GetSweepExperiment(Phase, i);
                    if (sweep != null)
                    {
                        double val = 0;
                        foreach (enParameter par in ParamValuesArray)
                        {
                            if (GetResultParamValue(sweep, PulseIndex, par, out val) && !double.IsNaN(val))
                            {
                                Averages.AddValue(CPropStimulusNet.IntToPathway(sweep.GetPathway()), par, PulseIndex, val);
                            }
                        }
                    }
                }
            }
            return Averages;
        }

        /// <summary>
        /// Keeps running sums and counts per pathway and parameter, in one pair of dictionaries for
        /// pulse index 0 and another pair for index 1, and computes the mean on demand. AddValue
        /// ignores any other pulse index, and GetAverage returns NaN for it.
        /// </summary>
        public class CBaselineAverage
        {
            public void AddValue(CPropStimulusNet.enStimulusPathway pw, enParameter par, int PulseIndex, double val)
            {
                if (PulseIndex == 0)
                {
                    if (Averages.ContainsKey(pw))
                        AddParValue(pw, par, PulseIndex, val);
                    else
                    {
                        // The first value for a pathway creates its sum map and count map
                        // together, so the count dictionaries always hold the same pathway keys as
                        // the sum dictionaries.
                        Dictionary<enParameter, double> pwAv = new Dictionary<enParameter, double>();
                        Averages.Add(pw, pwAv);
                        Dictionary<enParameter, int> pwAvC = new Dictionary<enParameter, int>();
                        AverageCounts.Add(pw, pwAvC);
                        AddParValue(pw, par, PulseIndex, val);
                    }
                }
                else if (PulseIndex == 1)
                {
                    if (Averages_PI2.ContainsKey(pw))
                        AddParValue(pw, par, PulseIndex, val);
                    else
                    {
                        Dictionary<enParameter, double> pwAv = new Dictionary<enParameter, double>();
                        Averages_PI2.Add(pw, pwAv);
                        Dictionary<enParameter, int> pwAvC = new Dictionary<enParameter, int>();
                        AverageCounts_PI2.Add(pw, pwAvC);
                        AddParValue(pw, par, PulseIndex, val);
                    }
                }
            }

            /// <summary>
            /// The first value of a parameter starts its count at 1, so a count is never zero and
            /// GetAverage does not divide by zero. The else branch serves pulse index 1, the only
            /// other value AddValue passes in.
            /// </summary>
            void AddParValue(CPropStimulusNet.enStimulusPathway pw, enParameter par, int PulseIndex, double val)
            {
                if (PulseIndex == 0)
                {
                    if (Averages[pw].ContainsKey(par))
                    {
                        Averages[pw][par] += val;
                        AverageCounts[pw][par]++;
                    }
                    else
                    {
                        Averages[pw].Add(par, val);
                        AverageCounts[pw].Add(par, 1);
                    }
                }
                else
                {
                    if (Averages_PI2[pw].ContainsKey(par))
                    {
                        Averages_PI2[pw][par] += val;
                        AverageCounts_PI2[pw][par]++;
                    }
                    else
                    {
                        Averages_PI2[pw].Add(par, val);
                        AverageCounts_PI2[pw].Add(par, 1);
                    }
                }
            }
            /// <summary>
            /// Returns sum divided by count: values 2.0 and 4.0 give 6.0 / 2 = 3.0. Throws
            /// KeyNotFoundException when nothing was added for that pathway and parameter, so call
            /// HasAverage first, as AddRelValue does.
            /// </summary>
            public double GetAverage(CPropStimulusNet.enStimulusPathway pw, enParameter par, int PulseIndex)
            {
                if (PulseIndex == 0)
                    return Averages[pw][par] / AverageCounts[pw][par];
                else if (PulseIndex == 1)
                    return Averages_PI2[pw][par] / AverageCounts_PI2[pw][par];
                else
                    return double.NaN;
            }
            /// <summary>
            /// Checks both levels because a pathway can be present without every parameter, for
            /// example when pair-ratio reads were refused.
            /// </summary>
            public bool HasAverage(CPropStimulusNet.enStimulusPathway pw, enParameter par, int PulseIndex)
            {
                if (PulseIndex == 0)
                {
                    if (Averages.ContainsKey(pw) &&(Averages[pw].ContainsKey(par)))
                        return true;
                    else
                        return false;
                }
                else if (PulseIndex == 1)
                {
                    if (Averages_PI2.ContainsKey(pw) && (Averages_PI2[pw].ContainsKey(par)))
                        return true;
                    else
                        return false;
                }
                else
                    return false;
            }

            /// <summary>
            /// Sums for pulse index 0; AverageCounts holds the matching counts under the same keys.
            /// </summary>
            Dictionary<CPropStimulusNet.enStimulusPathway, Dictionary<enParameter, double>> Averages = new Dictionary<CPropStimulusNet.enStimulusPathway, Dictionary<enParameter, double>>();
            Dictionary<CPropStimulusNet.enStimulusPathway, Dictionary<enParameter, int>> AverageCounts = new Dictionary<CPropStimulusNet.enStimulusPathway, Dictionary<enParameter, int>>();
            /// <summary>
            /// Same layout as the two above, for pulse index 1.
            /// </summary>
            Dictionary<CPropStimulusNet.enStimulusPathway, Dictionary<enParameter, double>> Averages_PI2 = new Dictionary<CPropStimulusNet.enStimulusPathway, Dictionary<enParameter, double>>();
            Dictionary<CPropStimulusNet.enStimulusPathway, Dictionary<enParameter, int>> AverageCounts_PI2 = new Dictionary<CPropStimulusNet.enStimulusPathway, Dictionary<enParameter, int>>();

        };

    }
}
