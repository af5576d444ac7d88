/*
 * The native functions the wrappers call, written in C#: memory (@new, delete), the XML archive
 * (open documents are kept in a table under the int handle that CXMLArchiveDll holds), the section
 * reader and writer shared by every Save and Load, and the accessors of the native structs. The
 * archive is read strictly in sequence: a Load reads the section at the cursor when it carries its
 * name and moves on (returning 0), and otherwise leaves the cursor where it is (returning 1).
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml;
using LTPPropNetDll;

internal unsafe partial class Module1
{
    /// <summary>
    /// The name of the root element. InitXML creates it for new files, and every section is
    /// appended beneath it.
    /// </summary>
    internal const string ArchiveRoot = "LTPExperiment";
    /// <summary>
    /// InitFileHeader stamps this number into each new header; GetFileVersion reads back whatever a
    /// loaded header holds.
    /// </summary>
    internal const int CurrentFileVersion = 4;

    private sealed class XmlArchive
    {
        /// <summary>
        /// Set only in write mode, so DisposeXML writes a file only for archives opened for
        /// writing.
        /// </summary>
        internal string File;
        internal XmlDocument Doc = new XmlDocument();
        /// <summary>
        /// The read cursor: the section the next Load examines. It becomes null once the last
        /// section has been passed.
        /// </summary>
        internal XmlElement Cur;
    }

    /// <summary>
    /// Open archives keyed by the handle stored in CXMLArchiveDll. Handles come from incrementing
    /// s_LastArchive, so the first archive gets 1 and a handle is not reused while the process
    /// runs.
    /// </summary>
    private static readonly Dictionary<int, XmlArchive> s_Archives = new Dictionary<int, XmlArchive>();
    private static int s_LastArchive;

    // Memory

    /// <summary>Zeroed native memory of the given size.</summary>
    internal static void* @new(uint size)
    {
        // AllocHGlobal leaves the block uninitialised, so the loop zeroes every byte. Callers rely
        // on a new struct reading as all zero fields.
        byte* p = (byte*)Marshal.AllocHGlobal((int)size);
        for (uint i = 0; i < size; i++)
            p[i] = 0;
        return p;
    }

    internal static void delete(void* p)
    {
        Marshal.FreeHGlobal((IntPtr)p);
    }

    internal static T* New<T>() where T : unmanaged
    {
        return (T*)@new((uint)sizeof(T));
    }

    /// <summary>Frees the object, if any, and clears the pointer.</summary>
    internal static void Free<T>(ref T* p) where T : unmanaged
    {
        // A null pointer is skipped, and the pointer is cleared either way, so calling Free twice
        // is harmless.
        if (p != null)
            delete(p);
        p = null;
    }

    internal static string Str(sbyte* p, int length)
    {
        // Stops at the first zero byte or after length bytes, whichever comes first, so an
        // unterminated buffer still yields at most length bytes.
        int n = 0;
        while (n < length && p[n] != 0)
            n++;
        return Encoding.UTF8.GetString((byte*)p, n);
    }

    internal static void SetStr(sbyte* p, int length, string s)
    {
        byte[] bytes = Encoding.UTF8.GetBytes(s ?? "");
        // Keeps one byte free for the terminator and truncates by bytes: a 50-byte text into a
        // 40-byte buffer keeps 39 bytes plus the zero. A null string is written as an empty one.
        int n = Math.Min(bytes.Length, length - 1);
        Marshal.Copy(bytes, 0, (IntPtr)p, n);
        p[n] = 0;
    }

    internal static byte ToFlag(bool b)
    {
        return b ? (byte)1 : (byte)0;
    }

    // The archive

    internal static CXMLArchiveDll* InitXML(string file, enArchiveMode mode)
    {
        XmlArchive a = new XmlArchive();
        // Write mode builds an empty document with a declaration and the root. Read mode loads the
        // whole file at once, and an error in XmlDocument.Load occurs before anything is
        // registered in the table.
        if (mode == enArchiveMode.enModeWrite)
        {
            a.File = file;
            a.Doc.AppendChild(a.Doc.CreateXmlDeclaration("1.0", "utf-8", null));
            a.Doc.AppendChild(a.Doc.CreateElement(ArchiveRoot));
        }
        else
            a.Doc.Load(file);
        // In both modes the cursor starts on the root. SkipInnerHeader moves it to the first
        // section.
        a.Cur = a.Doc.DocumentElement;

        CXMLArchiveDll* p = New<CXMLArchiveDll>();
        p->m_iMode = (int)mode;
        // The same handle is copied into the inner CXMLArchive. Both lead to the same table entry.
        p->m_hHandle = ++s_LastArchive;
        p->pXMLArchive = New<CXMLArchive>();
        p->pXMLArchive->m_hHandle = p->m_hHandle;
        s_Archives.Add(p->m_hHandle, a);
        return p;
    }

    /// <summary>Writes the file of an archive opened for writing and drops the document.</summary>
    internal static void DisposeXML(CXMLArchiveDll* p)
    {
        // The handle is removed first, so any later use of it throws from the dictionary lookup.
        XmlArchive a = s_Archives[p->m_hHandle];
        s_Archives.Remove(p->m_hHandle);
        if (a.File != null)
            a.Doc.Save(a.File);
        delete(p->pXMLArchive);
    }

    private static XmlElement NextElement(XmlNode n)
    {
        // Skips text, whitespace and comment nodes between sections and returns null at the end of
        // the siblings.
        while (n != null && !(n is XmlElement))
            n = n.NextSibling;
        return (XmlElement)n;
    }

    /// <summary>Moves from the root element to its first section, the file header.</summary>
    internal static void SkipInnerHeader(CXMLArchiveDll* p)
    {
        XmlArchive a = s_Archives[p->m_hHandle];
        a.Cur = NextElement(a.Doc.DocumentElement.FirstChild);
    }

    internal static void ReadNextNode(CXMLArchiveDll* p)
    {
        XmlArchive a = s_Archives[p->m_hHandle];
        // With the cursor already null it stays null, so reading past the end is harmless.
        a.Cur = NextElement(a.Cur?.NextSibling);
    }

    private static string SectionName(Type t)
    {
        // Drops "CProp", or else just the first letter, of the struct's name. For example,
        // CPropStimulus becomes "Stimulus" and CXmlFileHeader becomes "XmlFileHeader". Saving and
        // loading both use this, so a renamed struct no longer finds its old sections.
        return t.Name.Substring(t.Name.StartsWith("CProp") ? 5 : 1);
    }

    internal static XmlElement AddElement(XmlNode parent, string name)
    {
        // A document has no OwnerDocument, so when the parent is the document itself it creates
        // the element.
        return (XmlElement)parent.AppendChild((parent.OwnerDocument ?? (XmlDocument)parent).CreateElement(name));
    }

    /// <summary>Appends the object as the next section of the archive.</summary>
    internal static XmlElement SaveElement<T>(T* p, int h) where T : unmanaged
    {
        // Sections are appended under the root in the order of the Save calls. Loading walks them
        // in that same order, so every Load sequence must mirror its Save sequence.
        XmlElement e = AddElement(s_Archives[h].Doc.DocumentElement, SectionName(typeof(T)));
        Put(e, typeof(T), (byte*)p);
        return e;
    }

    internal static void Save<T>(T* p, int h) where T : unmanaged
    {
        SaveElement(p, h);
    }

    /// <summary>
    /// Reads the section at the cursor into the object when it is this object's section, and then
    /// (with move) moves the cursor to the next one; returns null when the section is another one.
    /// </summary>
    internal static XmlElement LoadElement<T>(T* p, int h, bool move = true) where T : unmanaged
    {
        XmlArchive a = s_Archives[h];
        XmlElement e = a.Cur;
        // The name check is the only test. On a mismatch the cursor stays put, so the caller can
        // try another section type there.
        if (e == null || e.Name != SectionName(typeof(T)))
            return null;
        // The cursor moves before the fields are read. If Get throws, the cursor has already moved
        // past this section.
        if (move)
            a.Cur = NextElement(e.NextSibling);
        Get(e, typeof(T), (byte*)p);
        return e;
    }

    internal static int Load<T>(T* p, int h) where T : unmanaged
    {
        // Returns 0 when the section was found and read, and 1 when the cursor held another
        // section or none.
        return LoadElement(p, h) != null ? 0 : 1;
    }

    // Struct fields to and from attributes

    private static IEnumerable<FieldInfo> Fields(Type t)
    {
        return t.GetFields(BindingFlags.Public | BindingFlags.Instance);
    }

    private static FixedBufferAttribute Fixed(FieldInfo f)
    {
        // C# fixed buffers carry this attribute, which gives their element type and length. A
        // plain field returns null.
        return (FixedBufferAttribute)Attribute.GetCustomAttribute(f, typeof(FixedBufferAttribute));
    }

    internal static void Put(XmlElement e, Type t, byte* p)
    {
        foreach (FieldInfo f in Fields(t))
        {
            // The struct is addressed through its layout offsets, not through a boxed copy, so the
            // native memory is read in place.
            byte* q = p + Marshal.OffsetOf(t, f.Name).ToInt32();
            FixedBufferAttribute fb = Fixed(f);
            // A fixed sbyte buffer is treated as zero-terminated text. Other fixed buffers become
            // a space-separated list, and a scalar becomes one attribute.
            if (fb != null && fb.ElementType == typeof(sbyte))
                e.SetAttribute(f.Name, Str((sbyte*)q, fb.Length));
            else if (fb != null)
                e.SetAttribute(f.Name, ListText(q, fb.ElementType, fb.Length));
            else if (f.FieldType.IsPrimitive || f.FieldType.IsEnum)
                e.SetAttribute(f.Name, Text(f.FieldType.IsEnum ? Enum.ToObject(f.FieldType, Read(q, f.FieldType)) : Read(q, f.FieldType)));
            else
                Put(f.Name == "Base" ? e : AddElement(e, f.Name), f.FieldType, q);
        }
    }

    internal static void Get(XmlElement e, Type t, byte* p)
    {
        foreach (FieldInfo f in Fields(t))
        {
            byte* q = p + Marshal.OffsetOf(t, f.Name).ToInt32();
            FixedBufferAttribute fb = Fixed(f);
            // Nested structs are looked up by field name, so the order of the child elements does
            // not matter. A missing child or attribute leaves the field as it was, so older files
            // load with the current values as defaults.
            if (fb == null && !f.FieldType.IsPrimitive && !f.FieldType.IsEnum)
            {
                XmlElement c = f.Name == "Base" ? e : e[f.Name];
                if (c != null)
                    Get(c, f.FieldType, q);
            }
            else if (e.HasAttribute(f.Name))
            {
                string s = e.GetAttribute(f.Name);
                if (fb != null && fb.ElementType == typeof(sbyte))
                    SetStr((sbyte*)q, fb.Length, s);
                else if (fb != null)
                    ListRead(q, fb.ElementType, fb.Length, s);
                else
                    Write(q, f.FieldType, f.FieldType.IsEnum ? Enum.Parse(f.FieldType, s) : s);
            }
        }
    }

    private static string Text(object v)
    {
        // Doubles go through XmlConvert and the rest through the invariant culture, so the file
        // does not depend on the machine's locale.
        return v is double d ? XmlConvert.ToString(d) : Convert.ToString(v, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// The values of a fixed buffer, space-separated; a list shorter than the buffer stands for
    /// its last value repeated, so the trailing run is written once.
    /// </summary>
    private static string ListText(byte* q, Type t, int length)
    {
        int size = Marshal.SizeOf(t);
        // Trims the trailing run of equal values down to one. For {3,5,7,7,7} with length 5, the
        // loop stops at 5 and writes "3 5 7". An all-equal buffer writes a single value.
        object last = Read(q + (length - 1) * size, t);
        int n = length;
        while (n > 1 && Read(q + (n - 2) * size, t).Equals(last))
            n--;
        string[] values = new string[n];
        for (int i = 0; i < n; i++)
            values[i] = Text(Read(q + i * size, t));
        return string.Join(" ", values);
    }

    private static void ListRead(byte* q, Type t, int length, string s)
    {
        // ListRead reverses ListText: the last value fills the rest of the buffer. "3 5 7" into
        // length 5 writes 3,5,7,7,7. Surplus values are ignored, and an empty attribute writes
        // nothing.
        string[] values = s.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        int size = Marshal.SizeOf(t);
        for (int i = 0; i < length && values.Length > 0; i++)
            Write(q + i * size, t, values[Math.Min(i, values.Length - 1)]);
    }

    private static object Read(byte* q, Type t)
    {
        // GetTypeCode of an enum gives its underlying type, so int-based enums take the Int32
        // branch. Only the listed widths are handled; every other type code goes to the double
        // branch.
        switch (Type.GetTypeCode(t))
        {
            case TypeCode.Byte: return *q;
            case TypeCode.UInt16: return *(ushort*)q;
            case TypeCode.Int32: return *(int*)q;
            case TypeCode.UInt32: return *(uint*)q;
            case TypeCode.Int64: return *(long*)q;
            case TypeCode.UInt64: return *(ulong*)q;
            default: return *(double*)q;
        }
    }

    private static void Write(byte* q, Type t, object v)
    {
        // The invariant culture matches the way Text writes numbers.
        IFormatProvider c = CultureInfo.InvariantCulture;
        switch (Type.GetTypeCode(t))
        {
            case TypeCode.Byte: *q = Convert.ToByte(v, c); break;
            case TypeCode.UInt16: *(ushort*)q = Convert.ToUInt16(v, c); break;
            case TypeCode.Int32: *(int*)q = Convert.ToInt32(v, c); break;
            case TypeCode.UInt32: *(uint*)q = Convert.ToUInt32(v, c); break;
            case TypeCode.Int64: *(long*)q = Convert.ToInt64(v, c); break;
            case TypeCode.UInt64: *(ulong*)q = Convert.ToUInt64(v, c); break;
            default: *(double*)q = Convert.ToDouble(v, c); break;
        }
    }

    // CPropChannels: slice IDs are 1-based; IDs outside the table read as unset and are not stored.

    private static bool IsSlice(int s)
    {
        // Slice IDs run from 1 to MAX_SLICES; slice s lives at index s - 1 of every table.
        return s >= 1 && s <= CPropChannels.MAX_SLICES;
    }

    internal static void ClearSlices(CPropChannels* p)
    {
        // Clears selection, measurement and stimulation state, but leaves PlotID untouched.
        for (int i = 0; i < CPropChannels.MAX_SLICES; i++)
        {
            p->Selected[i] = 0;
            p->Measurement[i] = 0;
            p->StimState[i] = (int)EnSelStates.SSNormal;
        }
    }

    internal static void SetSelect(CPropChannels* p, ushort s, bool b) { if (IsSlice(s)) p->Selected[s - 1] = ToFlag(b); }
    internal static void SetSelectForMeasurement(CPropChannels* p, ushort s, bool b) { if (IsSlice(s)) p->Measurement[s - 1] = ToFlag(b); }
    internal static void SetSelectForStimulation(CPropChannels* p, ushort s, EnSelStates st) { if (IsSlice(s)) p->StimState[s - 1] = (int)st; }
    internal static void SetPlotID(CPropChannels* p, ushort s, ushort plot) { if (IsSlice(s)) p->PlotID[s - 1] = plot; }
    /// <summary>
    /// For an ID outside the table, ushort.MaxValue is returned as "no plot".
    /// </summary>
    internal static int GetPlotID(CPropChannels* p, ushort s) => IsSlice(s) ? p->PlotID[s - 1] : ushort.MaxValue;
    internal static bool IsSliceAccepted(CPropChannels* p, ushort s) => IsSlice(s) && p->Selected[s - 1] != 0;
    internal static bool IsSliceSelectedForMeasurement(CPropChannels* p, ushort s) => IsSlice(s) && p->Measurement[s - 1] != 0;
    internal static int GetMaxSliceNumber(CPropChannels* p) => CPropChannels.MAX_SLICES;
    internal static int GetMaxExpOnlineElectrodes(CPropChannels* p) => p->MaxExpOnlineElectrodes;

    internal static int GetNumberOfSelectedSlices(CPropChannels* p)
    {
        int n = 0;
        for (ushort s = 1; s <= CPropChannels.MAX_SLICES; s++)
            if (IsSliceAccepted(p, s))
                n++;
        return n;
    }

    /// <summary>The slice shown in the given plot; 0 when none is.</summary>
    internal static ushort GetSliceID(CPropChannels* p, int plot)
    {
        // Scans in ascending ID order, so when two slices share a plot the lower ID wins.
        for (ushort s = 1; s <= CPropChannels.MAX_SLICES; s++)
            if (p->PlotID[s - 1] == plot)
                return s;
        return 0;
    }

    // CPropDataAcqDriver: times in µs; samples from a 16-bit converter over ±4.096 V, divided by
    // the gain factor.

    internal static void SetFileHeaderVersion(CPropDataAcqDriver* p, int v) => p->FileHeaderVersion = v;
    internal static int GetSamplingFrequency(CPropDataAcqDriver* p) => p->SamplingFrequency;
    internal static void SetSamplingFrequency(CPropDataAcqDriver* p, int v) => p->SamplingFrequency = v;
    internal static int GetUsbTransferSize(CPropDataAcqDriver* p) => p->UsbTransferSize;
    internal static void SetUsbTransferSize(CPropDataAcqDriver* p, int v) => p->UsbTransferSize = v;
    internal static int GetMilliSecondsPerBuffer(CPropDataAcqDriver* p) => p->MilliSecondsPerBuffer;
    internal static void SetMilliSecondsPerBuffer(CPropDataAcqDriver* p, int v) => p->MilliSecondsPerBuffer = v;
    internal static int GetPreStimulusDuration(CPropDataAcqDriver* p) => p->PreStimulusDuration;
    internal static int GetGain(CPropDataAcqDriver* p) => p->Gain;
    internal static void SetGain(CPropDataAcqDriver* p, int v) => p->Gain = v;
    internal static void SetGainFactor(CPropDataAcqDriver* p, double v) => p->GainFactor = v;
    internal static bool GetInvertedSignal(CPropDataAcqDriver* p) => p->InvertedSignal != 0;
    internal static void SetInvertedSignal(CPropDataAcqDriver* p, bool v) => p->InvertedSignal = ToFlag(v);
    internal static int GetHWChannelNumber(CPropDataAcqDriver* p) => p->HWChannelNumber;
    internal static void SetHWChannelNumber(CPropDataAcqDriver* p, ushort v) => p->HWChannelNumber = v;
    /// <summary>
    /// Integer division: at 10000 Hz the step is 100 µs. SamplingFrequency must not be zero for
    /// this and the other divisions below.
    /// </summary>
    internal static int GetTimeStepInMuSec(CPropDataAcqDriver* p) => 1000000 / p->SamplingFrequency;
    internal static int GetNumberOfPreStimulusSamples(CPropDataAcqDriver* p) => GetNumSamplesFromMuSec(p, p->PreStimulusDuration);
    internal static int GetSamplesPerTrace(CPropDataAcqDriver* p) => GetNumSamplesFromMuSec(p, p->MilliSecondsPerBuffer * 1000L);
    /// <summary>
    /// The product is computed in long so it cannot overflow before the division, then truncated.
    /// For example, 10000 µs at 10000 Hz gives 100 samples.
    /// </summary>
    internal static int GetNumSamplesFromMuSec(CPropDataAcqDriver* p, long muSec) => (int)(muSec * p->SamplingFrequency / 1000000);
    /// <summary>
    /// The inverse of the sample count, also truncated: sample 25 at 10000 Hz gives 2500 µs.
    /// </summary>
    internal static long GetMuSecLatency(CPropDataAcqDriver* p, int sample) => sample * 1000000L / p->SamplingFrequency;
    /// <summary>
    /// An 8.192 V span split into 65536 steps is 125 µV per step at gain factor 1, and 0.125 µV at
    /// gain factor 1000.
    /// </summary>
    internal static double GetConversionFactor(CPropDataAcqDriver* p) => 8.192 / 65536 / p->GainFactor;
    internal static double GetConversionFactorMuVolt(CPropDataAcqDriver* p) => GetConversionFactor(p) * 1e6;
    /// <summary>
    /// The bottom of the ±4.096 V range in µV, for example -4096 µV at gain factor 1000.
    /// </summary>
    internal static double GetVoltageRangeMinMuVolt(CPropDataAcqDriver* p) => -4.096e6 / p->GainFactor;

    // CPropStimulus: durations and intervals in µs, the test pulse interval in s.

    internal static int GetMaxChannelNumber(CPropStimulus* p) => p->MaxChannelNumber;
    internal static int GetMaxSyncNumber(CPropStimulus* p) => p->MaxSyncNumber;
    internal static int GetMaxTriggerNumber(CPropStimulus* p) => p->MaxTriggerNumber;
    internal static int GetMaxLeftSelectNumber(CPropStimulus* p) => p->MaxLeftSelectNumber;
    internal static int GetMaxRightSelectNumber(CPropStimulus* p) => p->MaxRightSelectNumber;
    internal static CPropStimulus.EnPhase GetPhase(CPropStimulus* p) => p->Phase;
    internal static void SetPhase(CPropStimulus* p, CPropStimulus.EnPhase v) => p->Phase = v;
    internal static long GetPhaseDuration(CPropStimulus* p) => p->PhaseDuration;
    internal static void SetPhaseDuration(CPropStimulus* p, long v) => p->PhaseDuration = v;
    internal static int GetPairedPulseISI(CPropStimulus* p) => p->PairedPulseISI;
    internal static void SetPairedPulseISI(CPropStimulus* p, int v) => p->PairedPulseISI = v;
    internal static int GetTestPulseIPI(CPropStimulus* p) => p->TestPulseIPI;
    /// <summary>
    /// Seconds are turned into µs in int arithmetic, for example 30 s gives 30000000. This stays
    /// within range only up to 2147 s.
    /// </summary>
    internal static int GetTestPulseIPImusec(CPropStimulus* p) => p->TestPulseIPI * 1000000;
    internal static void SetTestPulseIPI(CPropStimulus* p, int v) => p->TestPulseIPI = v;
    internal static EnStimulusParadigm GetStimulusParadigm(CPropStimulus* p) => p->StimulusParadigm;
    internal static void SetStimulusParadigm(CPropStimulus* p, EnStimulusParadigm v) => p->StimulusParadigm = v;
    internal static uint GetAmplitudeStimPathway1(CPropStimulus* p) => p->AmplitudeStimPathway1;
    internal static uint GetAmplitudeStimPathway2(CPropStimulus* p) => p->AmplitudeStimPathway2;
    internal static void SetAmplitudeStimPathway1(CPropStimulus* p, uint v) => p->AmplitudeStimPathway1 = v;
    internal static void SetAmplitudeStimPathway2(CPropStimulus* p, uint v) => p->AmplitudeStimPathway2 = v;
    internal static bool GetStimPathway1Selected(CPropStimulus* p) => p->StimPathway1Selected != 0;
    internal static bool GetStimPathway2Selected(CPropStimulus* p) => p->StimPathway2Selected != 0;
    internal static void SetStimPathway1Selected(CPropStimulus* p, bool v) => p->StimPathway1Selected = ToFlag(v);
    internal static void SetStimPathway2Selected(CPropStimulus* p, bool v) => p->StimPathway2Selected = ToFlag(v);
    /// <summary>
    /// IDs outside the table are ignored, as in the CPropChannels setters.
    /// </summary>
    internal static void SetSliceAmplitude(CPropStimulus* p, ushort s, uint v) { if (IsSlice(s)) p->SliceAmplitude[s - 1] = v; }
    internal static int GetStimulationMode(CPropStimulus* p) => p->StimulationMode;

    // CPropFilter: Savitzky-Golay with Left and Right points around each sample.

    internal static void SetFilterParams(CPropFilter* p, int left, int right, int order)
    {
        // The filter type is always set to SovitzkyGolay, whatever it held before.
        p->Type = CPropFilter.EnFilterType.SovitzkyGolay;
        p->Left = left;
        p->Right = right;
        p->Order = order;
    }

    internal static CPropFilter.EnFilterType GetType(CPropFilter* p) => p->Type;
    /// <summary>
    /// Only Left is returned as the interval; Right is not consulted.
    /// </summary>
    internal static int GetInterval(CPropFilter* p) => p->Left;
    internal static int GetOrder(CPropFilter* p) => p->Order;

    // CPropExpGeneral, CPropExpAnimal, CPropExpSlice

    internal static ulong GetExperimentDate(CPropExpGeneral* p) => p->ExperimentDate;
    internal static void SetExperimentDate(CPropExpGeneral* p, ulong v) => p->ExperimentDate = v;
    internal static uint GetAge(CPropExpAnimal* p) => p->Age;
    internal static uint GetAgeUnit(CPropExpAnimal* p) => p->AgeUnit;
    internal static void SetAge(CPropExpAnimal* p, uint v) => p->Age = v;
    internal static void SetAgeUnit(CPropExpAnimal* p, uint v) => p->AgeUnit = v;
    internal static uint GetCoordX(CPropExpSlice* p) => p->CoordX;
    internal static uint GetCoordY(CPropExpSlice* p) => p->CoordY;
    internal static uint GetCoordZ(CPropExpSlice* p) => p->CoordZ;
    internal static void SetCoordX(CPropExpSlice* p, uint v) => p->CoordX = v;
    internal static void SetCoordY(CPropExpSlice* p, uint v) => p->CoordY = v;
    internal static void SetCoordZ(CPropExpSlice* p, uint v) => p->CoordZ = v;
    internal static int GetOrientation(CPropExpSlice* p) => p->Orientation;
    internal static void SetOrientation(CPropExpSlice* p, int v) => p->Orientation = v;
    internal static int GetNumberOfSlices(CPropExpSlice* p) => p->NumberOfSlices;
    internal static void SetNumberOfSlices(CPropExpSlice* p, int v) => p->NumberOfSlices = v;
    internal static ulong GetPrepStartTime(CPropExpSlice* p) => p->PrepStartTime;
    internal static ulong GetPrepEndTime(CPropExpSlice* p) => p->PrepEndTime;
    internal static void SetPrepStartTime(CPropExpSlice* p, ulong v) => p->PrepStartTime = v;
    internal static void SetPrepEndTime(CPropExpSlice* p, ulong v) => p->PrepEndTime = v;
    internal static bool GetAnaesthesia(CPropExpSlice* p) => p->Anaesthesia != 0;
    internal static void SetAnaesthesia(CPropExpSlice* p, bool v) => p->Anaesthesia = ToFlag(v);
    internal static int GetSliceThickness(CPropExpSlice* p) => p->SliceThickness;
    internal static void SetSliceThickness(CPropExpSlice* p, int v) => p->SliceThickness = v;
    internal static int GetCoolingTemp(CPropExpSlice* p) => p->CoolingTemp;
    internal static void SetCoolingTemp(CPropExpSlice* p, int v) => p->CoolingTemp = v;
    internal static int GetRoomTemp(CPropExpSlice* p) => p->RoomTemp;
    internal static void SetRoomTemp(CPropExpSlice* p, int v) => p->RoomTemp = v;
    internal static int GetExperimentalTemp(CPropExpSlice* p) => p->ExperimentalTemp;
    internal static void SetExperimentalTemp(CPropExpSlice* p, int v) => p->ExperimentalTemp = v;

    // CPropTask: the phase rules

    private static readonly CPropTask.Task[] s_HfsTasks = { CPropTask.Task.HFS1, CPropTask.Task.HFS2, CPropTask.Task.HFS3 };
    private static readonly CPropTask.Task[] s_LtpTasks = { CPropTask.Task.LTP1, CPropTask.Task.LTP2, CPropTask.Task.LTP3 };

    internal static void SetCurrentTask(CPropTask* p, CPropTask.Task v) => p->CurrentTask = v;
    internal static CPropTask.Task GetCurrentTask(CPropTask* p) => p->CurrentTask;
    internal static void SetCurrentTaskState(CPropTask* p, CPropTask.EnTaskState v) => p->CurrentTaskState = v;
    internal static CPropTask.EnTaskState GetCurrentTaskState(CPropTask* p) => p->CurrentTaskState;
    internal static bool IsHFSTask(CPropTask.Task t) => GetHFSTaskIndex(t) >= 0;
    /// <summary>0 to 2 for HFS1 to HFS3, -1 for any other phase; GetHFSTask maps back (NIL outside).</summary>
    internal static int GetHFSTaskIndex(CPropTask.Task t) => Array.IndexOf(s_HfsTasks, t);
    /// <summary>
    /// The uint cast also rejects negatives: -1 becomes 4294967295 and maps to NIL.
    /// </summary>
    internal static CPropTask.Task GetHFSTask(int i) => (uint)i < 3 ? s_HfsTasks[i] : CPropTask.Task.NIL;
    internal static int GetLTPTaskIndex(CPropTask.Task t) => Array.IndexOf(s_LtpTasks, t);
    internal static CPropTask.Task GetLTPTask(int i) => (uint)i < 3 ? s_LtpTasks[i] : CPropTask.Task.NIL;

    /// <summary>The phases whose test pulses are recorded: baseline, drug, washout and the LTPs.</summary>
    internal static bool IsExperimentRecordingTask(CPropTask.Task t)
    {
        // HFS phases are not recording phases, and neither are the other phases not listed.
        return t == CPropTask.Task.BASELINE || t == CPropTask.Task.DRUGPHASE || t == CPropTask.Task.WASHOUT || GetLTPTaskIndex(t) >= 0;
    }

    // CAnalyzerParams: index 0 pathway 1, index 1 pathway 2

    internal static void SetNoiseThreshold(CAnalyzerParams* p, int pw, double v) => p->NoiseThreshold[pw] = v;
    /// <summary>
    /// pw must be 0 or 1, because fixed buffers are not bounds-checked.
    /// </summary>
    internal static void SetAverageInterval(CAnalyzerParams* p, int pw, int v) => p->AverageInterval[pw] = v;
    internal static void SetResponse(CAnalyzerParams* p, int pw, EnResponse v) => p->Response[pw] = (int)v;
    internal static double GetNoiseThreshold(CAnalyzerParams* p, int pw) => p->NoiseThreshold[pw];
    internal static int GetAverageInterval(CAnalyzerParams* p, int pw) => p->AverageInterval[pw];
    internal static EnResponse GetResponse(CAnalyzerParams* p, int pw) => (EnResponse)p->Response[pw];

    // CPropExpMea, CPropImageInfo, CPropUIConfig, CXmlFileHeader

    internal static void SaveExpMea(CPropExpMea* p, int h) => Save(p, h);
    internal static int LoadExpMea(CPropExpMea* p, int h) => Load(p, h);
    internal static void SaveImageInfo(CPropImageInfo* p, int h) => Save(p, h);
    internal static int LoadImageInfo(CPropImageInfo* p, int h) => Load(p, h);
    internal static void SaveUIConfig(CPropUIConfig* p, int h) => Save(p, h);
    internal static int LoadUIConfig(CPropUIConfig* p, int h) => Load(p, h);

    /// <summary>A new header: the current file version and a new GUID.</summary>
    internal static CXmlFileHeader* InitFileHeader(CXmlFileHeader* p)
    {
        p->Version = CurrentFileVersion;
        // A GUID's 36-character text fits in the 40-byte buffer along with its terminator.
        SetStr(p->Guid, 40, System.Guid.NewGuid().ToString());
        return p;
    }

    internal static void SaveFileHeader(CXmlFileHeader* p, int h) => Save(p, h);

    /// <summary>
    /// Reads the header at the cursor without moving past it (ReadNext does that); true when the
    /// section there is not the header.
    /// </summary>
    internal static bool LoadFileHeader(CXmlFileHeader* p, int h) => LoadElement(p, h, false) == null;

    internal static int GetFileVersion(CXmlFileHeader* p) => p->Version;

    // CPropIOCurveResults: the curves of the IO curve measurement, each fitted at one or more
    // response fractions (Index).

    internal static CPropIOCurveResults* InitIOCurveResults(CPropIOCurveResults* p) => p;

    internal static void ClearIOCurves(CPropIOCurveResults* p)
    {
        // Frees the curve array and sets Count to 0, so the struct reads as holding no curves.
        if (p->Curves != null)
            delete(p->Curves);
        p->Curves = null;
        p->Count = 0;
    }

    internal static void SaveIOCurveResults(CPropIOCurveResults* p, int h)
    {
        // The struct is written as its own section first, and then one IOCurve child is added for
        // each of the Count curves.
        XmlElement e = SaveElement(p, h);
        for (int i = 0; i < p->Count; i++)
            Put(AddElement(e, "IOCurve"), typeof(IOCurve), (byte*)&p->Curves[i]);
    }

    internal static int LoadIOCurveResults(CPropIOCurveResults* p, int h)
    {
        XmlElement e = LoadElement(p, h);
        if (e == null)
            return 1;
        // Old curves are released before the array is sized from the file's IOCurve elements.
        // GetElementsByTagName searches all descendants of the section.
        ClearIOCurves(p);
        XmlNodeList curves = e.GetElementsByTagName("IOCurve");
        p->Curves = (IOCurve*)@new((uint)(curves.Count * sizeof(IOCurve)));
        foreach (XmlElement c in curves)
            Get(c, typeof(IOCurve), (byte*)&p->Curves[p->Count++]);
        return 0;
    }

    /// <summary>The fit of the slice's curve of that pathway at that index; all zero when there is none.</summary>
    private static IOCurve Curve(CPropIOCurveResults* p, ushort s, EnStimulusPathway pw, int index)
    {
        for (int i = 0; i < p->Count; i++)
        {
            IOCurve c = p->Curves[i];
            // The first entry matching slice, pathway and index wins. The struct is returned as a
            // copy.
            if (c.Slice == s && c.Pathway == pw && c.Index == index)
                return c;
        }
        // All zero: FitValid reads 0, so IsIOCurveFitValid is false for a curve that does not
        // exist.
        return default(IOCurve);
    }

    /// <summary>Whether a curve of the slice (of the pathway, when given) is valid, or has a valid fit.</summary>
    private static bool AnyCurve(CPropIOCurveResults* p, ushort s, EnStimulusPathway? pw, bool fit)
    {
        for (int i = 0; i < p->Count; i++)
        {
            IOCurve* c = &p->Curves[i];
            // A null pathway matches every pathway, which gives the slice-only overloads below.
            if (c->Slice == s && (pw == null || c->Pathway == pw) && (fit ? c->FitValid : c->CurveValid) != 0)
                return true;
        }
        return false;
    }

    internal static int GetNumIOCurves(CPropIOCurveResults* p, ushort s)
    {
        int n = 0;
        // Counts every entry of the slice across all pathways and indexes.
        for (int i = 0; i < p->Count; i++)
            if (p->Curves[i].Slice == s)
                n++;
        return n;
    }

    internal static bool IsIOCurveFitValid(CPropIOCurveResults* p, ushort s, EnStimulusPathway pw, int i) => Curve(p, s, pw, i).FitValid != 0;
    internal static int GetFitAmplitude(CPropIOCurveResults* p, ushort s, EnStimulusPathway pw, int i) => Curve(p, s, pw, i).FitAmplitude;
    internal static double GetFitResponse(CPropIOCurveResults* p, ushort s, EnStimulusPathway pw, int i) => Curve(p, s, pw, i).FitResponse;
    internal static int GetFitResponseFraction(CPropIOCurveResults* p, ushort s, EnStimulusPathway pw, int i) => Curve(p, s, pw, i).FitResponseFraction;
    internal static bool HasValidIOCurve(CPropIOCurveResults* p, ushort s, EnStimulusPathway pw) => AnyCurve(p, s, pw, false);
    internal static bool HasValidIOCurve(CPropIOCurveResults* p, ushort s) => AnyCurve(p, s, null, false);
    internal static bool HasValidIOCurveFit(CPropIOCurveResults* p, ushort s, EnStimulusPathway pw) => AnyCurve(p, s, pw, true);
    internal static bool HasValidIOCurveFit(CPropIOCurveResults* p, ushort s) => AnyCurve(p, s, null, true);
    internal static bool WasIOCurveStarted(CPropIOCurveResults* p) => p->Count > 0;

    // PerfusionDeviceInfo, CPropPerfusion

    internal static PerfusionDeviceInfo* InitPerfusionDeviceInfo(PerfusionDeviceInfo* p) => p;
    internal static void DestroyPerfusionDeviceInfo(PerfusionDeviceInfo* p) { }
    internal static bool IsManualPerfusion(PerfusionDeviceInfo* p) => p->System == enKnownPerfusionSystemsNet.enManual;
    internal static bool IsAlaVc3(PerfusionDeviceInfo* p) => p->System == enKnownPerfusionSystemsNet.enAlaVc3;
    internal static bool IsPPS5(PerfusionDeviceInfo* p) => p->System == enKnownPerfusionSystemsNet.enPPS5;
    internal static void SavePerfusion(CPropPerfusion* p, int h) => Save(p, h);
    internal static int LoadPerfusion(CPropPerfusion* p, int h) => Load(p, h);
    internal static enKnownPerfusionSystemsNet GetPerfusionSystem(CPropPerfusion* p) => p->Device.System;
    /// <summary>Pumps 0 to 3 of the PPS5 system.</summary>
    internal static bool GetPumpOn(CPropPerfusion* p, int i) => p->PumpOn[i] != 0;
    internal static int GetPumpVelocity(CPropPerfusion* p, int i) => p->PumpVelocity[i];
    internal static int GetPPS5NonDrugPhaseRingerVelocity(CPropPerfusion* p) => p->PPS5NonDrugPhaseRingerVelocity;
}
