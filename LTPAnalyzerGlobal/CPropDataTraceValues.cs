/*
 * Collects trace points per electrode into table rows for plotting. AddDataTrace turns each
 * CDataTraceValue of one pathway and pulse into a CDataTraceValueTableEntry. An entry has separate
 * colour, time and value columns for the four pathway/pulse combinations; a row fills its own
 * columns and marks the other three pairs with a sentinel. CDataTraceValueMap holds one such table
 * per electrode index. Next to the tables it keeps a parameter per electrode and parallel lists of
 * slice IDs and names, looked up by the same index.
 */
using System.Collections.Generic;

using System.Drawing;
using LTPPropNetDll;

namespace LTPAnalyzerGlobal {
    public class CDataTraceValueTable {
        public List<CDataTraceValueTableEntry> DataTraceValueTable;
        /// <summary>
        /// Sentinel written into the time and value columns a row does not own; comparing a cell
        /// against it tells filled cells from unused ones.
        /// </summary>
        private const double INVALID_PARAM_VALUE = 1e301;
        public ushort SliceID;
        public enParameter Param;
        public CDataTraceValueTable() {
            DataTraceValueTable = new List<CDataTraceValueTableEntry>();
        }
        /// <summary>
        /// Adds one row per trace point; only Pathway1 and Pathway2 with PulseIndex 0 or 1 are
        /// filled, and other combinations still add a row with every value 0 and no colour.
        /// </summary>
        public void AddDataTrace(List<CDataTraceValue> trace, CPropStimulusNet.enStimulusPathway pw, int PulseIndex) {
            // Rows go after any rows from earlier calls, because the list is not cleared here.
            // Calling twice with the same pathway and pulse therefore lists those points twice.
            foreach (CDataTraceValue v in trace) {
                CDataTraceValueTableEntry e = new CDataTraceValueTableEntry();
                e.PW = pw;
                e.PulseIndex = PulseIndex;
                // Each branch copies only TimeValue and ParamValue into the row; TimeValue_sec of
                // the input is not read.
                if (pw == CPropStimulusNet.enStimulusPathway.Pathway1) {
                    if (PulseIndex == 0) {
                        e.TraceColorPW1_P1 = Color.FromName("Red");
                        e.TimeValuePW1_P1 = v.TimeValue;
                        e.ParamValuePW1_P1 = v.ParamValue;
                        e.TimeValuePW1_P2 = INVALID_PARAM_VALUE;
                        e.ParamValuePW1_P2 = INVALID_PARAM_VALUE;
                        e.TimeValuePW2_P1 = INVALID_PARAM_VALUE;
                        e.ParamValuePW2_P1 = INVALID_PARAM_VALUE;
                        e.TimeValuePW2_P2 = INVALID_PARAM_VALUE;
                        e.ParamValuePW2_P2 = INVALID_PARAM_VALUE;
                    } else if (PulseIndex == 1) {
                        e.TraceColorPW1_P2 = Color.FromName("Purple");
                        e.TimeValuePW1_P1 = INVALID_PARAM_VALUE;
                        e.ParamValuePW1_P1 = INVALID_PARAM_VALUE;
                        e.TimeValuePW1_P2 = v.TimeValue;
                        e.ParamValuePW1_P2 = v.ParamValue;
                        e.TimeValuePW2_P1 = INVALID_PARAM_VALUE;
                        e.ParamValuePW2_P1 = INVALID_PARAM_VALUE;
                        e.TimeValuePW2_P2 = INVALID_PARAM_VALUE;
                        e.ParamValuePW2_P2 = INVALID_PARAM_VALUE;
                    }
                } else if (pw == CPropStimulusNet.enStimulusPathway.Pathway2) {
                    if (PulseIndex == 0) {
                        e.TraceColorPW2_P1 = Color.FromName("Black");
                        e.TimeValuePW1_P1 = INVALID_PARAM_VALUE;
                        e.ParamValuePW1_P1 = INVALID_PARAM_VALUE;
                        e.TimeValuePW1_P2 = INVALID_PARAM_VALUE;
                        e.ParamValuePW1_P2 = INVALID_PARAM_VALUE;
                        e.TimeValuePW2_P1 = v.TimeValue;
                        e.ParamValuePW2_P1 = v.ParamValue;
                        e.TimeValuePW2_P2 = INVALID_PARAM_VALUE;
                        e.ParamValuePW2_P2 = INVALID_PARAM_VALUE;
                    } else if (PulseIndex == 1) {
                        // Example: Pathway2 with PulseIndex 1 fills TimeValuePW2_P2,
                        // ParamValuePW2_P2 and TraceColorPW2_P2. The other six time/value cells
                        // get the sentinel and the other three colours stay default(Color).
                        e.TraceColorPW2_P2 = Color.FromName("DarkSlateGray");
                        e.TimeValuePW1_P1 = INVALID_PARAM_VALUE;
                        e.ParamValuePW1_P1 = INVALID_PARAM_VALUE;
                        e.TimeValuePW1_P2 = INVALID_PARAM_VALUE;
                        e.ParamValuePW1_P2 = INVALID_PARAM_VALUE;
                        e.TimeValuePW2_P1 = INVALID_PARAM_VALUE;
                        e.ParamValuePW2_P1 = INVALID_PARAM_VALUE;
                        e.TimeValuePW2_P2 = v.TimeValue;
                        e.ParamValuePW2_P2 = v.ParamValue;
                    }
                }
                DataTraceValueTable.Add(e);
            }
        }
    }

    /// <summary>
    /// One sample of a trace. TimeValue_sec is a separate whole-number time that AddDataTrace does
    /// not use.
    /// </summary>
    public class CDataTraceValue {
        public int TimeValue_sec { get; set; }
        public double TimeValue { get; set; }
        public double ParamValue { get; set; }
    }

    /// <summary>
    /// One plotting row; PW and PulseIndex record which of the four column groups PW1_P1, PW1_P2,
    /// PW2_P1 or PW2_P2 holds real data.
    /// </summary>
    public class CDataTraceValueTableEntry {
        public CPropStimulusNet.enStimulusPathway PW { get; set; }
        public int PulseIndex { get; set; }
        public Color TraceColorPW1_P1 { get; set; }
        public Color TraceColorPW1_P2 { get; set; }
        public Color TraceColorPW2_P1 { get; set; }
        public Color TraceColorPW2_P2 { get; set; }
        public double TimeValuePW1_P1 { get; set; }
        public double ParamValuePW1_P1 { get; set; }
        public double TimeValuePW1_P2 { get; set; }
        public double ParamValuePW1_P2 { get; set; }
        public double TimeValuePW2_P1 { get; set; }
        public double ParamValuePW2_P1 { get; set; }
        public double TimeValuePW2_P2 { get; set; }
        public double ParamValuePW2_P2 { get; set; }
    }

    public class CDataTraceValueMap {
        public Dictionary<int, CDataTraceValueTable> TraceValueMap;
        Dictionary<int, enParameter> ParamsMap;
        /// <summary>
        /// SliceIDs and SliceNames are parallel lists read by position. The n-th AddSlice call
        /// therefore defines the slice for electrode index n, so slices must be added in electrode
        /// order without gaps.
        /// </summary>
        List<ushort> SliceIDs;
        List<string> SliceNames;
        public CDataTraceValueMap() {
            this.TraceValueMap = new Dictionary<int, CDataTraceValueTable>();
            this.ParamsMap = new Dictionary<int, enParameter>();
            this.SliceIDs = new List<ushort>();
            this.SliceNames = new List<string>();
        }
        public void Add(int ElectrodeIndex, CDataTraceValueTable ValueTable) {
            // Dictionary.Add throws ArgumentException if the electrode index already has a table;
            // ContainsElectrodeIndex lets a caller check first.
            TraceValueMap.Add(ElectrodeIndex, ValueTable);
        }
        public List<CDataTraceValueTableEntry> GetDataTraceValueTable(int ElectrodeIndex) {
            // Throws KeyNotFoundException for an electrode with no table. It returns the stored
            // list itself, so changes made by the caller show in the map.
            return TraceValueMap[ElectrodeIndex].DataTraceValueTable;
        }
        public bool ContainsElectrodeIndex(int index) {
            return TraceValueMap.ContainsKey(index);
        }
        public void AddParam(int ElectrodeIndex, enParameter Param) {
            // Like Add, this throws ArgumentException when the electrode index already has a
            // parameter.
            ParamsMap.Add(ElectrodeIndex, Param);
        }
        public void AddSlice(ushort SliceID, string SliceName) {
            SliceIDs.Add(SliceID);
            SliceNames.Add(SliceName);
        }
        public ushort GetSliceID(int ElectrodeIndex) {
            // Positional lookup that throws ArgumentOutOfRangeException when ElectrodeIndex is
            // negative or not below the number of AddSlice calls.
            return SliceIDs[ElectrodeIndex];
        }
        public string GetSliceName(int ElectrodeIndex) {
            return SliceNames[ElectrodeIndex];
        }
        public enParameter GetParam(int ElectrodeIndex) {
            return ParamsMap[ElectrodeIndex];
        }
    }
}
