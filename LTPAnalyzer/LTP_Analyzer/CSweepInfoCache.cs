/*
 * Records metadata per sweep (ID, phase, pathway, timestamp) and groups it by slice ID.
 * CAllSweepInfoCache.Add appends to the slice's list, creating the list on first use, so each list
 * keeps insertion order. Lookups scan that list linearly and match timestamps exactly. Every
 * lookup indexes the dictionary directly, so querying a slice that was never added throws
 * KeyNotFoundException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LTPPropNetDll;

namespace LTP_Analyzer
{
    public class CSweepInfoCache
    {
        public int SweepID;
        int mSweepIndex;
        public CPropTaskNet.enTask Phase;
        public CPropStimulusNet.enStimulusPathway Pathway;
        public Int64 TimeStamp;

        public CSweepInfoCache(int ID, int sweepIndex, CPropTaskNet.enTask t, CPropStimulusNet.enStimulusPathway pw, Int64 ts)
        {
            SweepID = ID;
            mSweepIndex = sweepIndex;
            Phase = t;
            Pathway = pw;
            TimeStamp = ts;
        }
    }

    public class CAllSweepInfoCache
    {
        Dictionary<UInt16, List<CSweepInfoCache>> sweepInfo;

        public CAllSweepInfoCache() 
        {
            sweepInfo = new Dictionary<ushort, List<CSweepInfoCache>>();
        }


        public void Clear() 
        {
            sweepInfo.Clear();
        }

        public void Add(UInt16 SliceID, CSweepInfoCache sic)
        {
            // Insertion order is kept; GetMiddleOfPhase relies on it to choose the middle sweep.
            bool containsKey = sweepInfo.ContainsKey(SliceID);
            if (containsKey)
            {
                sweepInfo[SliceID].Add(sic);
                return;
            }

            List<CSweepInfoCache> l = new List<CSweepInfoCache>();
            l.Add(sic);
            sweepInfo.Add(SliceID, l);
        }

        public CPropTaskNet.enTask GetPhaseFromTimeStamp(UInt16 SliceID, Int64 ts)
        {
            // The first record whose timestamp equals ts exactly wins; NIL means no record
            // matched.
            foreach (CSweepInfoCache sic in sweepInfo[SliceID])
            {
                if (sic.TimeStamp == ts)
                {
                    return sic.Phase;
                }
            }
            return CPropTaskNet.enTask.NIL;
        }

        public int GetSweepIDFromTimeStamp(UInt16 SliceID, Int64 ts)
        {
            foreach (CSweepInfoCache sic in sweepInfo[SliceID])
            {
                if (sic.TimeStamp == ts)
                {
                    return sic.SweepID;
                }
            }
            // 0 is also returned when nothing matches, so it cannot be told apart from a real
            // sweep ID of 0.
            return 0;
        }

        /// <summary>
        /// Collects, in insertion order, the timestamps of all sweeps in phase t and writes the
        /// middle one to ts. If none match, ts is left unchanged and false is returned. For
        /// example, 4 matches give index 4/2 = 2, the upper of the two middle sweeps, and 5 matches
        /// give index 2, the true middle.
        /// </summary>
        public Boolean GetMiddleOfPhase(UInt16 SliceID, CPropTaskNet.enTask t, ref Int64 ts)
        {
            List<Int64> passedTimes = new List<long>();
            foreach (CSweepInfoCache sic in sweepInfo[SliceID])
            {
                if (sic.Phase != t)
                    continue;
                passedTimes.Add(sic.TimeStamp);
            }
            if (passedTimes.Count <= 0)
            {
                return false;
            }
            // This branch gives the same result as Count/2, which is 0 for one element.
            if (passedTimes.Count == 1)
            {
                ts = passedTimes[ 0 ];
            }
            else
            {
                ts = passedTimes[passedTimes.Count / 2];
            }
            return true;
        }
    }


}
