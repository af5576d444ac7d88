/*
 * Stores relative parameter values in nested maps: slice ID, then task phase, then pulse index 0
 * or 1 with another task phase, then sweep and pathway, then parameter. CAllRelativeValues holds
 * one CRelativeValues per slice and phase. CRelativeValues keeps one map per pulse, keyed by
 * phase; CSweepRelParams keys CRelParams by a CSweepPW pair of sweep ID and pathway, and
 * CRelParams holds one double per parameter. At every level the first entry for a key is kept and
 * later ones are ignored. Lookups throw for missing outer keys and give NaN only for an unknown
 * pulse index or parameter.
 */
using System.Collections.Generic;
using LTPPropNetDll;
using SweepAnalyzerNetDll;

namespace LTPAnalyzerGlobal
{
    public class CAllRelativeValues
    {
        private Dictionary<ushort, Dictionary<CPropTaskNet.enTask, CRelativeValues>> AllRelValues = new Dictionary<ushort, Dictionary<CPropTaskNet.enTask, CRelativeValues>>();
        public void Clear()
        {
            AllRelValues.Clear();
        }
        public void AddRelValues(ushort SliceID, CPropTaskNet.enTask phase, CRelativeValues RelValues)
        {
            if (AllRelValues.ContainsKey(SliceID))
            {
                // A second CRelativeValues for a slice and phase already present is dropped
                // without notice, and the first one stays.
                if (!AllRelValues[SliceID].ContainsKey(phase))
                {
                    AllRelValues[SliceID].Add(phase, RelValues);
                }
            }
            else
            {
                Dictionary<CPropTaskNet.enTask, CRelativeValues> RelValuesPhases = new Dictionary<CPropTaskNet.enTask, CRelativeValues>();
                RelValuesPhases.Add(phase, RelValues);
                AllRelValues.Add(SliceID, RelValuesPhases);
            }
        }
        public CRelativeValues GetRelValues(ushort SliceID, CPropTaskNet.enTask phase)
        {
            // Throws KeyNotFoundException if the slice or the phase was never added.
            return AllRelValues[SliceID][phase];
        }
    }

    public class CRelativeValues
    {
        private Dictionary<CPropTaskNet.enTask, CSweepRelParams> SweepTaskRelParams = new Dictionary<CPropTaskNet.enTask, CSweepRelParams>();
        /// <summary>
        /// Holds the values for PulseIndex 1, while SweepTaskRelParams holds those for PulseIndex
        /// 0.
        /// </summary>
        private Dictionary<CPropTaskNet.enTask, CSweepRelParams> SweepTaskRelParams_PI2 = new Dictionary<CPropTaskNet.enTask, CSweepRelParams>();

        public void Clear()
        {
            SweepTaskRelParams.Clear();
            SweepTaskRelParams_PI2.Clear();
        }
        public void AddValue(CPropTaskNet.enTask Phase, int SweepID, CPropStimulusNet.enStimulusPathway pw, enParameter param, int PulseIndex, double value)
        {
            CSweepRelParams sweeps;

            // Any PulseIndex other than 0 or 1 is dropped without error.
            if (PulseIndex == 0)
            {
                if (SweepTaskRelParams.ContainsKey(Phase))
                {
                    sweeps = SweepTaskRelParams[Phase];
                    sweeps.AddValue(SweepID, pw, param, value);
                }
                else
                {
                    sweeps = new CSweepRelParams();
                    sweeps.AddValue(SweepID, pw, param, value);
                    SweepTaskRelParams.Add(Phase, sweeps);
                }
            }

            else if (PulseIndex == 1)
            {
                if (SweepTaskRelParams_PI2.ContainsKey(Phase))
                {
                    sweeps = SweepTaskRelParams_PI2[Phase];
                    sweeps.AddValue(SweepID, pw, param, value);
                }
                else
                {
                    sweeps = new CSweepRelParams();
                    sweeps.AddValue(SweepID, pw, param, value);
                    SweepTaskRelParams_PI2.Add(Phase, sweeps);
                }
            }
        }
        public double GetValue(CPropTaskNet.enTask Phase, int SweepID, CPropStimulusNet.enStimulusPathway pw, enParameter param, int PulseIndex)
        {
            if (PulseIndex == 0)
            {
                // Throws KeyNotFoundException when no value of this pulse was ever added for
                // Phase; only an unsupported PulseIndex yields NaN.
                return SweepTaskRelParams[Phase].GetValue(SweepID, pw, param);
            }
            else if (PulseIndex == 1)
            {
                return SweepTaskRelParams_PI2[Phase].GetValue(SweepID, pw, param);
            }
            return double.NaN;
        }
    }
    public class CSweepRelParams
    {
        private Dictionary<CSweepPW, CRelParams> SweepRelParams = new Dictionary<CSweepPW, CRelParams>();

        public CSweepRelParams ()
        {
        }

        internal void Clear()
        {
            SweepRelParams.Clear();
        }
        public void AddValue(int SweepID, CPropStimulusNet.enStimulusPathway pw, enParameter param, double value)
        {
            // CSweepPW is a struct with default field-wise equality, so a fresh key with the same
            // sweep ID and pathway finds the entry made by an earlier call.
            CSweepPW ckey = new CSweepPW(SweepID,pw);
            CRelParams rels;
            if (SweepRelParams.ContainsKey(ckey))
            {
                rels = SweepRelParams[ckey];
                // The key already fixes the pathway, so this writes the same value again.
                rels.Pathway = pw;
                rels.AddValue(param, value);
            }
            else
            {
                rels = new CRelParams();
                rels.Pathway = pw;
                rels.AddValue(param, value);
                SweepRelParams.Add(ckey, rels);
            }
        }

        public double GetValue(int SweepID, CPropStimulusNet.enStimulusPathway pw, enParameter param)
        {
            CSweepPW ckey = new CSweepPW(SweepID, pw);
            // Throws KeyNotFoundException for a sweep/pathway pair that has no values.
            CRelParams rels = SweepRelParams[ckey];
            return rels.GetValue(param);
        }
    }
    internal struct CSweepPW
    {
        public int SweepID;
        public CPropStimulusNet.enStimulusPathway Pathway;

        public CSweepPW(int sID, CPropStimulusNet.enStimulusPathway pw)
        {
            SweepID = sID;
            Pathway = pw;
        }
    }
    public class CRelParams
    {
        public CPropStimulusNet.enStimulusPathway Pathway;
        private Dictionary<enParameter, double> ValueMap = new Dictionary<enParameter, double>();

        public void AddValue(enParameter param, double value)
        {
            // Only the first value per parameter is kept and later calls for it are ignored, so
            // replacing a value takes a new CRelParams.
            if (!ValueMap.ContainsKey(param))
            {
                ValueMap.Add(param, value);
            }
        }

        public double GetValue(enParameter param)
        {
            if (ValueMap.ContainsKey(param))
            {
                return ValueMap[param];
            }
            // NaN marks a parameter that was never added, whereas the outer levels throw for a
            // missing key.
            return double.NaN;
        }
    }
}
