/*
 * The other half of CPropAnalyzerNet: its constructor, the per-slice ROI and parameter transfers,
 * and the native analyzer functions. The analyzer keeps one CAnalyzerSlice per slice ID; raw data
 * has ROI 0 (single pulse) or ROIs 0 and 1 (paired pulse), result data has none. ROI times are in
 * µs from the start of the sweep.
 */
using System;
using System.Xml;

namespace LTPPropNetDll
{
    public unsafe partial class CPropAnalyzerNet
    {
        /// <summary>
        /// Besides being the starting value of every slice, this default also decides what Save
        /// leaves out: a slice whose parameters still equal it and that has no ROI is not written.
        /// </summary>
        private const double DefaultNoiseThreshold = 3;
        private const int DefaultAverageInterval = 3;

        /// <summary>A slice ID outside the table reads as a default slice and keeps nothing.</summary>
        private static readonly CAnalyzerSlice* s_NoSlice = Module1.New<CAnalyzerSlice>();

        /// <summary>
        /// An analyzer of the given channels that takes the ROIs and parameters of Source (if any),
        /// with Method as detection method and the ROIs set to single or paired pulse.
        /// </summary>
        public CPropAnalyzerNet(CPropChannelsNet PC, CPropAnalyzerNet Source, bool IsSinglePulse, enDetectionMethod Method)
        {
            // Clear runs before the copy from Source, so with a Source every slice is then
            // overwritten by Source's slice, while without one the slices stay as Clear left them.
            m_pPropAnalyzer = Module1.New<CPropAnalyzer>();
            // The table is raw memory from @new with room for exactly MAX_SLICES slices; Slice
            // maps IDs 1 to MAX_SLICES onto indices 0 to MAX_SLICES-1.
            m_pPropAnalyzer->Slices = (CAnalyzerSlice*)Module1.@new((uint)(CPropChannels.MAX_SLICES * sizeof(CAnalyzerSlice)));
            Clear();
            // Whole slices are copied by value, ROIs, parameters and pulse flag together. The
            // detection method sits on the analyzer, not in a slice, so Source's is not taken
            // over; Method sets it instead.
            if (Source != null)
                for (int i = 0; i < CPropChannels.MAX_SLICES; i++)
                    m_pPropAnalyzer->Slices[i] = Source.m_pPropAnalyzer->Slices[i];
            Init(PC);
            SetDetectionMethod(Method);
            // This runs last, after any slices were copied from Source.
            if (IsSinglePulse)
                ROIsSetSinglePulse();
            else
                ROIsSetPairedPulse();
        }

        private void DestructClrObject()
        {
            // The table pointer is read from inside the analyzer, so the table has to be deleted
            // before the analyzer itself is freed.
            if (m_pPropAnalyzer != null)
                Module1.delete(m_pPropAnalyzer->Slices);
            Module1.Free(ref m_pPropAnalyzer);
        }

        private static CTraceRoiNet FromNative(CTraceRoi* roi)
        {
            // Copies the four fields one by one; Pulse is stored natively as an int and cast to
            // enAnPulse.
            CTraceRoiNet r = new CTraceRoiNet();
            r.Pulse = (enAnPulse)roi->Pulse;
            r.TBegin = roi->TBegin;
            r.TEnd = roi->TEnd;
            r.TManualCursor = roi->TManualCursor;
            return r;
        }

        /// <summary>The slice's raw data ROIs, with the analyzer's detection method.</summary>
        public CRawDataRoiNet GetRawDataRoi(ushort wSliceID)
        {
            // For an ID outside 1 to MAX_SLICES this reads the freshly reset default slice, so the
            // result has zeroed ROIs and IsSinglePulse true.
            CRawDataRoi* roi = &Slice(m_pPropAnalyzer, wSliceID)->Roi;
            CRawDataRoiNet r = new CRawDataRoiNet();
            r.RoiSingle = FromNative(&roi->RoiSingle);
            r.RoiPaired1 = FromNative(&roi->RoiPaired1);
            r.RoiPaired2 = FromNative(&roi->RoiPaired2);
            // Only zero reads as single pulse; any other value counts as paired.
            r.IsSinglePulse = roi->PairedPulse == 0;
            // The method comes from the analyzer, so every slice reports the same one.
            r.DetectionMethod = GetDetectionMethod(enAnDataType.rawdata);
            return r;
        }

        /// <summary>Gives the slice these ROIs; their detection method becomes the analyzer's.</summary>
        public void AddRawDataROI(ushort wSliceID, CRawDataRoiNet RawDataRoi)
        {
            // All three ROIs are written whatever the pulse mode. For an out-of-range ID the
            // writes land in s_NoSlice and are lost at its next lookup.
            CRawDataRoi* roi = &Slice(m_pPropAnalyzer, wSliceID)->Roi;
            Module1.ToNativeTraceRoi(RawDataRoi.RoiSingle, &roi->RoiSingle);
            Module1.ToNativeTraceRoi(RawDataRoi.RoiPaired1, &roi->RoiPaired1);
            Module1.ToNativeTraceRoi(RawDataRoi.RoiPaired2, &roi->RoiPaired2);
            roi->PairedPulse = RawDataRoi.IsSinglePulse ? 0 : 1;
            // HasRoi is set even for empty ROIs, so afterwards GetROICount reports 1 or 2 for this
            // slice.
            roi->HasRoi = 1;
            // The analyzer has one detection method, so this changes it for every slice, not just
            // wSliceID.
            SetDetectionMethod(RawDataRoi.DetectionMethod);
        }

        public CAnalyzerParamsNet GetAnalyzerParams(ushort wSliceID)
        {
            CAnalyzerParamsNet p = new CAnalyzerParamsNet();
            // An out-of-range ID gives the default parameters of InitSlice.
            Module1.FromNativeAnalyzerParams(&Slice(m_pPropAnalyzer, wSliceID)->Params, p);
            return p;
        }

        public void AddAnalyzerParams(ushort wSliceID, CAnalyzerParamsNet AnalyzerParams)
        {
            // For an out-of-range ID the parameters go to s_NoSlice and are discarded.
            Module1.ToNativeAnalyzerParams(AnalyzerParams, &Slice(m_pPropAnalyzer, wSliceID)->Params);
        }

        /// <summary>
        /// Zeroing first means a fresh slice has no ROI, PairedPulse 0 (single pulse) and zero
        /// times; then both pathway indices, 0 and 1, get the default threshold and interval.
        /// </summary>
        private static void InitSlice(CAnalyzerSlice* s)
        {
            *s = default(CAnalyzerSlice);
            for (int pw = 0; pw < 2; pw++)
            {
                s->Params.NoiseThreshold[pw] = DefaultNoiseThreshold;
                s->Params.AverageInterval[pw] = DefaultAverageInterval;
            }
        }

        /// <summary>
        /// IDs are 1-based: ID 1 is Slices[0]. ID 0 or any ID above MAX_SLICES gets the one static
        /// s_NoSlice, shared by all analyzers and reset on every such lookup, so nothing written
        /// through it survives.
        /// </summary>
        private static CAnalyzerSlice* Slice(CPropAnalyzer* p, ushort s)
        {
            if (s >= 1 && s <= CPropChannels.MAX_SLICES)
                return &p->Slices[s - 1];
            InitSlice(s_NoSlice);
            return s_NoSlice;
        }

        private static CAnalyzerParams* Par(CPropAnalyzer* p, ushort s)
        {
            return &Slice(p, s)->Params;
        }

        /// <summary>The raw data ROI of that ID in the slice's pulse mode; null when there is none.</summary>
        private static CTraceRoi* Roi(CPropAnalyzer* p, CPropAnalyzer.EnAnDataType dt, ushort s, int id)
        {
            // Only raw data has ROIs. In single pulse mode ID 0 is RoiSingle; in paired mode ID 0
            // is RoiPaired1 and ID 1 RoiPaired2; e.g. ID 1 in single mode gives null.
            CRawDataRoi* r = &Slice(p, s)->Roi;
            if (dt != CPropAnalyzer.EnAnDataType.rawdata)
                return null;
            if (r->PairedPulse == 0)
                return id == 0 ? &r->RoiSingle : null;
            return id == 0 ? &r->RoiPaired1 : id == 1 ? &r->RoiPaired2 : null;
        }

        /// <summary>
        /// Visits all MAX_SLICES slices, selected by the channels or not, passing each address as
        /// an IntPtr that the actions cast back.
        /// </summary>
        private static void ForEachSlice(CPropAnalyzer* p, Action<IntPtr> action)
        {
            for (int i = 0; i < CPropChannels.MAX_SLICES; i++)
                action((IntPtr)(&p->Slices[i]));
        }

        /// <summary>
        /// Only stores the pointer; RoisInit later asks it which slices are accepted.
        /// </summary>
        private static void CLR_PropAnalyzer_Init(CPropAnalyzer* p, CPropChannels* channels) => p->Channels = channels;

        /// <summary>
        /// Resets every slice to InitSlice's defaults, dropping ROIs, pulse mode and parameters
        /// alike.
        /// </summary>
        private static void CLR_PropAnalyzer_Clear(CPropAnalyzer* p) => ForEachSlice(p, s => InitSlice((CAnalyzerSlice*)s));

        /// <summary>The analyzer settings, then one AnalyzerSlice element per slice with ROIs or other than default parameters.</summary>
        private static void CLR_PropAnalyzer_Save(CPropAnalyzer* p, CXMLArchive* a)
        {
            // The analyzer's own settings go into this element; the slices become its children.
            XmlElement e = Module1.SaveElement(p, a->m_hHandle);
            // d is a default slice, built once and used as the reference for every comparison.
            CAnalyzerSlice d;
            InitSlice(&d);
            for (int i = 0; i < CPropChannels.MAX_SLICES; i++)
            {
                byte* s = (byte*)&p->Slices[i];
                // n counts how many leading bytes of the slice match d.Params; it reaches
                // sizeof(CAnalyzerParams) only when all of them match.
                int n = 0;
                while (n < sizeof(CAnalyzerParams) && s[n] == ((byte*)&d.Params)[n])
                    n++;
                // A slice is skipped only when both hold: parameters at default and no ROI. A
                // slice with default parameters but HasRoi set is still written.
                if (n == sizeof(CAnalyzerParams) && p->Slices[i].Roi.HasRoi == 0)
                    continue;
                XmlElement c = Module1.AddElement(e, "AnalyzerSlice");
                // The ID is written 1-based, which is what Slice expects when Load reads it back.
                c.SetAttribute("ID", (i + 1).ToString());
                Module1.Put(c, typeof(CAnalyzerSlice), s);
            }
        }

        /// <summary>Replaces all slices by those of the section; ROI times beyond the trace are clipped to its end.</summary>
        private static int CLR_PropAnalyzer_Load(CPropAnalyzer* p, CXMLArchive* a, int millisecPerTrace)
        {
            // A missing section returns 1 and leaves every slice as it was.
            XmlElement e = Module1.LoadElement(p, a->m_hHandle);
            if (e == null)
                return 1;
            // Clearing first means slices the section does not list end at their defaults.
            CLR_PropAnalyzer_Clear(p);
            foreach (XmlElement c in e.GetElementsByTagName("AnalyzerSlice"))
            {
                // ushort.Parse throws on a missing or non-numeric ID. An ID outside 1 to
                // MAX_SLICES reads into s_NoSlice and is discarded.
                CAnalyzerSlice* s = Slice(p, ushort.Parse(c.GetAttribute("ID")));
                Module1.Get(c, typeof(CAnalyzerSlice), (byte*)s);
                // Converts the trace length from ms to µs: 200 ms gives 200000, so a stored TEnd
                // of 250000 becomes 200000.
                int end = millisecPerTrace * 1000;
                // All three ROIs are clipped whatever the pulse mode; only the upper bound is
                // enforced.
                foreach (CTraceRoi* r in new[] { &s->Roi.RoiSingle, &s->Roi.RoiPaired1, &s->Roi.RoiPaired2 })
                {
                    r->TBegin = Math.Min(r->TBegin, end);
                    r->TEnd = Math.Min(r->TEnd, end);
                }
            }
            // 0 means the section was read.
            return 0;
        }

        /// <summary>
        /// ROIs for every selected slice: single pulse from the stimulus T1 to the end of the
        /// trace; paired pulse from T1 to the second stimulus D2T1 and from there to the end.
        /// </summary>
        private static void CLR_PropAnalyzer_RoisInit(CPropAnalyzer* p, int T1, int D2T1, int millisecPerTrace)
        {
            // Trace length in µs, e.g. 200 ms gives 200000.
            int end = millisecPerTrace * 1000;
            for (ushort s = 1; s <= CPropChannels.MAX_SLICES; s++)
            {
                // Slices the channels do not accept keep the ROIs they had.
                if (!Module1.IsSliceAccepted(p->Channels, s))
                    continue;
                CRawDataRoi* r = &Slice(p, s)->Roi;
                // With T1 5000, D2T1 55000 and 200 ms: single 5000–200000, paired1 5000–55000,
                // paired2 55000–200000. TManualCursor is reset to 0, and PairedPulse is left as it
                // was.
                r->RoiSingle = new CTraceRoi { Pulse = (int)enAnPulse.single, TBegin = T1, TEnd = end };
                r->RoiPaired1 = new CTraceRoi { Pulse = (int)enAnPulse.paired1, TBegin = T1, TEnd = D2T1 };
                r->RoiPaired2 = new CTraceRoi { Pulse = (int)enAnPulse.paired2, TBegin = D2T1, TEnd = end };
                r->HasRoi = 1;
            }
        }

        /// <summary>
        /// Zeroes the ROIs and HasRoi but keeps the pulse mode; parameters are untouched.
        /// </summary>
        private static void CLR_PropAnalyzer_ClearROIRawData(CPropAnalyzer* p) => ForEachSlice(p, s =>
        {
            CRawDataRoi* r = &((CAnalyzerSlice*)s)->Roi;
            // The pulse mode is saved here because the next line zeroes it along with the ROIs.
            int paired = r->PairedPulse;
            *r = default(CRawDataRoi);
            r->PairedPulse = paired;
        });

        /// <summary>
        /// Only the mode changes; all three stored ROIs stay, so switching back restores the old
        /// ones.
        /// </summary>
        private static void CLR_PropAnalyzer_ROIsSetSinglePulse(CPropAnalyzer* p) => ForEachSlice(p, s => ((CAnalyzerSlice*)s)->Roi.PairedPulse = 0);
        private static void CLR_PropAnalyzer_ROIsSetPairedPulse(CPropAnalyzer* p) => ForEachSlice(p, s => ((CAnalyzerSlice*)s)->Roi.PairedPulse = 1);

        /// <summary>
        /// Resets parameters to InitSlice's defaults while keeping each slice's ROIs and mode.
        /// </summary>
        private static void CLR_PropAnalyzer_ClearAnalyzerParams(CPropAnalyzer* p) => ForEachSlice(p, s =>
        {
            CAnalyzerSlice d;
            InitSlice(&d);
            ((CAnalyzerSlice*)s)->Params = d.Params;
        });

        private static int CLR_PropAnalyzer_GetROICount(CPropAnalyzer* p, CPropAnalyzer.EnAnDataType dt, ushort s)
        {
            CRawDataRoi* r = &Slice(p, s)->Roi;
            // 0 for result data or a slice without ROI; otherwise 1 in single mode and 2 in paired
            // mode, from PairedPulse 0 or 1.
            return dt == CPropAnalyzer.EnAnDataType.rawdata && r->HasRoi != 0 ? 1 + r->PairedPulse : 0;
        }

        /// <summary>
        /// The maximum depends only on the data type, never on a slice's mode.
        /// </summary>
        private static int CLR_PropAnalyzer_GetROIMaxCount(CPropAnalyzer* p, CPropAnalyzer.EnAnDataType dt) => dt == CPropAnalyzer.EnAnDataType.rawdata ? 2 : 0;

        private static void CLR_PropAnalyzer_SetROI(CPropAnalyzer* p, CPropAnalyzer.EnAnDataType dt, ushort s, int id, int t1, int t2)
        {
            // A wrong data type or ID makes this a no-op; t1 and t2 are stored without checking
            // their order.
            CTraceRoi* r = Roi(p, dt, s, id);
            if (r == null)
                return;
            r->TBegin = t1;
            r->TEnd = t2;
            // For an out-of-range ID both lookups go to s_NoSlice, and this second lookup resets
            // it, so nothing is kept.
            Slice(p, s)->Roi.HasRoi = 1;
        }

        private static void CLR_PropAnalyzer_SetManualCursor(CPropAnalyzer* p, CPropAnalyzer.EnAnDataType dt, ushort s, int id, int t)
        {
            // Unlike SetROI this does not set HasRoi.
            CTraceRoi* r = Roi(p, dt, s, id);
            if (r != null)
                r->TManualCursor = t;
        }

        private static CTraceRoi RoiValue(CPropAnalyzer* p, CPropAnalyzer.EnAnDataType dt, ushort s, int id)
        {
            CTraceRoi* r = Roi(p, dt, s, id);
            // A missing ROI reads as all zeros, so each getter below then returns 0.
            return r != null ? *r : default(CTraceRoi);
        }

        private static int CLR_PropAnalyzer_GetManualCursor(CPropAnalyzer* p, CPropAnalyzer.EnAnDataType dt, ushort s, int id) => RoiValue(p, dt, s, id).TManualCursor;
        private static int CLR_PropAnalyzer_GetROIPulse(CPropAnalyzer* p, CPropAnalyzer.EnAnDataType dt, ushort s, int id) => RoiValue(p, dt, s, id).Pulse;
        private static int CLR_PropAnalyzer_GetROIBegin(CPropAnalyzer* p, CPropAnalyzer.EnAnDataType dt, ushort s, int id) => RoiValue(p, dt, s, id).TBegin;
        private static int CLR_PropAnalyzer_GetROIEnd(CPropAnalyzer* p, CPropAnalyzer.EnAnDataType dt, ushort s, int id) => RoiValue(p, dt, s, id).TEnd;
        private static void CLR_PropAnalyzer_SetDetectionMethod(CPropAnalyzer* p, CPropAnalyzer.EnDetectionMethod m) => p->DetectionMethod = m;
        /// <summary>
        /// dt is ignored; one method serves both data types.
        /// </summary>
        private static CPropAnalyzer.EnDetectionMethod CLR_PropAnalyzer_GetDetectionMethod(CPropAnalyzer* p, CPropAnalyzer.EnAnDataType dt) => p->DetectionMethod;
        private static EnFitFunction CLR_PropAnalyzer_GetIOFitFunction(CPropAnalyzer* p) => p->IOFitFunction;
        private static void CLR_PropAnalyzer_SetIOFitFunction(CPropAnalyzer* p, EnFitFunction f) => p->IOFitFunction = f;
        private static int CLR_PropAnalyzer_GetIOMinSamples(CPropAnalyzer* p) => p->IOMinSamples;
        private static void CLR_PropAnalyzer_SetIOMinSamples(CPropAnalyzer* p, int n) => p->IOMinSamples = n;
        /// <summary>
        /// The Both getters read pathway index 0 only, while the Both setters write indices 0 and
        /// 1.
        /// </summary>
        private static double CLR_PropAnalyzer_GetNoiseThresholdBoth(CPropAnalyzer* p, ushort s) => Module1.GetNoiseThreshold(Par(p, s), 0);
        private static double CLR_PropAnalyzer_GetNoiseThreshold(CPropAnalyzer* p, ushort s, int pw) => Module1.GetNoiseThreshold(Par(p, s), pw);
        private static void CLR_PropAnalyzer_SetNoiseThresholdBoth(CPropAnalyzer* p, ushort s, double v) { Module1.SetNoiseThreshold(Par(p, s), 0, v); Module1.SetNoiseThreshold(Par(p, s), 1, v); }
        private static void CLR_PropAnalyzer_SetNoiseThreshold(CPropAnalyzer* p, ushort s, int pw, double v) => Module1.SetNoiseThreshold(Par(p, s), pw, v);
        private static int CLR_PropAnalyzer_GetAverageIntervalBoth(CPropAnalyzer* p, ushort s) => Module1.GetAverageInterval(Par(p, s), 0);
        private static int CLR_PropAnalyzer_GetAverageInterval(CPropAnalyzer* p, ushort s, int pw) => Module1.GetAverageInterval(Par(p, s), pw);
        private static void CLR_PropAnalyzer_SetAverageIntervalBoth(CPropAnalyzer* p, ushort s, int v) { Module1.SetAverageInterval(Par(p, s), 0, v); Module1.SetAverageInterval(Par(p, s), 1, v); }
        private static void CLR_PropAnalyzer_SetAverageInterval(CPropAnalyzer* p, ushort s, int pw, int v) => Module1.SetAverageInterval(Par(p, s), pw, v);
        private static EnResponse CLR_PropAnalyzer_GetAnalysisResponseBoth(CPropAnalyzer* p, ushort s) => Module1.GetResponse(Par(p, s), 0);
        private static EnResponse CLR_PropAnalyzer_GetAnalysisResponse2(CPropAnalyzer* p, ushort s, int pw) => Module1.GetResponse(Par(p, s), pw);
        /// <summary>
        /// The response is cast between the two enums, which relies on their numeric values
        /// matching.
        /// </summary>
        private static void CLR_PropAnalyzer_SetAnalysisResponseBoth(CPropAnalyzer* p, ushort s, CPropAnalyzer.EnResponse r) { Module1.SetResponse(Par(p, s), 0, (EnResponse)r); Module1.SetResponse(Par(p, s), 1, (EnResponse)r); }
        private static void CLR_PropAnalyzer_SetAnalysisResponse2(CPropAnalyzer* p, ushort s, int pw, CPropAnalyzer.EnResponse r) => Module1.SetResponse(Par(p, s), pw, (EnResponse)r);
        /// <summary>
        /// Filter option and task belong to the analyzer, not to a slice.
        /// </summary>
        private static void CLR_PropAnalyzer_SetFilterOption(CPropAnalyzer* p, CPropAnalyzer.EnFilterOption f) => p->FilterOption = f;
        private static CPropAnalyzer.EnFilterOption CLR_PropAnalyzer_GetFilterOption(CPropAnalyzer* p) => p->FilterOption;
        private static void CLR_PropAnalyzer_SetTask(CPropAnalyzer* p, CPropAnalyzer.EnPropAnalyzerTask t) => p->Task = t;
        private static CPropAnalyzer.EnPropAnalyzerTask CLR_PropAnalyzer_GetTask(CPropAnalyzer* p) => p->Task;
    }
}
