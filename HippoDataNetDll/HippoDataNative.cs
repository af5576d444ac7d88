/*
 * The native side of HippoDataNetDll, written in C#: blittable structs that the wrappers allocate
 * with Marshal.AllocHGlobal and reach through raw pointers. Managed state (the parsed catalogues,
 * the experiment file's header and the open raw data file) is kept in NativeTable under an int
 * handle that the struct holds. The files and their formats are described in README, in the
 * HippoDataNetDll section.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml;

namespace HippoDataNetDll
{
    /// <summary>The managed state of the native objects, under an int handle.</summary>
    internal static class NativeTable
    {
        static readonly Dictionary<int, object> Objects = new Dictionary<int, object>();
        static int LastHandle;

        public static int Add(object o)
        {
            lock (Objects)
            {
                Objects.Add(++LastHandle, o);
                return LastHandle;
            }
        }

        public static T Get<T>(int handle)
        {
            lock (Objects)
                return (T)Objects[handle];
        }

        public static void Set(int handle, object o)
        {
            lock (Objects)
                Objects[handle] = o;
        }

        public static void Remove(int handle)
        {
            lock (Objects)
                Objects.Remove(handle);
        }
    }

    /// <summary>Reads the XML files of the common data directory.</summary>
    internal static unsafe class DataFile
    {
        /// <summary>One item per child element of the file's root; null when the file can't be read.</summary>
        public static List<T> Read<T>(string path, Func<XmlElement, T> make)
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(path);
                return doc.DocumentElement.ChildNodes.OfType<XmlElement>().Select(make).ToList();
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static int Int(XmlElement e, string name)
        {
            return int.Parse(e.GetAttribute(name), CultureInfo.InvariantCulture);
        }

        /// <summary>A space-separated list of numbers.</summary>
        public static int[] Ints(XmlElement e, string name)
        {
            return Array.ConvertAll(e.GetAttribute(name).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries),
                s => int.Parse(s, CultureInfo.InvariantCulture));
        }

        /// <summary>Copies s, cut to size - 1 characters, into a zero-ended buffer.</summary>
        public static void SetStr(char* dst, string s, int size)
        {
            int n = Math.Min(s.Length, size - 1);
            for (int i = 0; i < n; i++)
                dst[i] = s[i];
            dst[n] = '\0';
        }
    }

    /// <summary>The configurations catalogue (Configurations.xml) and the selected configuration.</summary>
    internal unsafe struct CConfigurations
    {
        internal const string FileName = "Configurations.xml";

        /// <summary>Handle of the catalogue, a List of CConfigurationNet.</summary>
        int m_hHandle;
        int m_iSelected;

        List<CConfigurationNet> Catalogue => NativeTable.Get<List<CConfigurationNet>>(m_hHandle);

        public CConfigurations* Construct()
        {
            m_hHandle = NativeTable.Add(new List<CConfigurationNet>());
            m_iSelected = -1;
            fixed (CConfigurations* p = &this)
                return p;
        }

        public void Destruct()
        {
            NativeTable.Remove(m_hHandle);
        }

        /// <summary>0 when the folder's catalogue was read, 1 when it is missing or unreadable.</summary>
        public int ReadAvailableConfigurations(string folder)
        {
            List<CConfigurationNet> list = DataFile.Read(Path.Combine(folder, FileName), e => new CConfigurationNet
            {
                Name = e.GetAttribute("Name"),
                Amplifier = e.GetAttribute("Amplifier"),
                NumberOfMeas = DataFile.Int(e, "NumberOfMeas"),
                NumberOfHWChannelsPerMEA = DataFile.Int(e, "NumberOfHWChannelsPerMEA"),
                ElectrodeNumber = DataFile.Ints(e, "ElectrodeNumber")
            });
            if (list == null)
                return 1;
            NativeTable.Set(m_hHandle, list);
            m_iSelected = -1;
            return 0;
        }

        /// <summary>0 when the catalogue holds the name; otherwise none is selected and 1 is returned.</summary>
        public int SelectConfigurationFromName(string name)
        {
            m_iSelected = Catalogue.FindIndex(c => c.Name == name);
            return m_iSelected >= 0 ? 0 : 1;
        }

        public CConfigurationNet GetSelectedConfiguration()
        {
            return m_iSelected >= 0 ? Catalogue[m_iSelected] : null;
        }
    }

    /// <summary>One electrode of an MEA layout.</summary>
    internal unsafe struct Layout_t
    {
        internal const int StrSize = 16;

        public int Number;
        public fixed char Name[StrSize];
        public int x;
        public int y;
        public int z;
        public int Diam;
        public int Rec;
        public int Stim;
        public fixed char Tag[StrSize];
    }

    /// <summary>
    /// The layouts catalogue (MeaLayouts.xml) and the electrodes of the selected layout, read from
    /// the layout's own file.
    /// </summary>
    internal unsafe struct CMeaLayout
    {
        internal const string FileName = "MeaLayouts.xml";

        /// <summary>Handle of the catalogue, a List of LayoutDescNet.</summary>
        int m_hHandle;
        int m_iSelected;
        int m_iNumElectrodes;
        Layout_t* m_pLayout;

        List<LayoutDescNet> Catalogue => NativeTable.Get<List<LayoutDescNet>>(m_hHandle);

        public CMeaLayout* Construct()
        {
            m_hHandle = NativeTable.Add(new List<LayoutDescNet>());
            m_iSelected = -1;
            m_iNumElectrodes = 0;
            m_pLayout = null;
            fixed (CMeaLayout* p = &this)
                return p;
        }

        public void Destruct()
        {
            Unselect();
            NativeTable.Remove(m_hHandle);
        }

        void Unselect()
        {
            if (m_pLayout != null)
                Marshal.FreeHGlobal((IntPtr)m_pLayout);
            m_pLayout = null;
            m_iNumElectrodes = 0;
            m_iSelected = -1;
        }

        /// <summary>0 when the folder's catalogue was read, 1 when it is missing or unreadable.</summary>
        public int ReadAvailableLayouts(string folder)
        {
            List<LayoutDescNet> list = DataFile.Read(Path.Combine(folder, FileName), e => new LayoutDescNet
            {
                Amplifier = e.GetAttribute("Amplifier"),
                FileName = Path.Combine(folder, e.GetAttribute("FileName")),
                Name = e.GetAttribute("Name"),
                DisplayRows = DataFile.Int(e, "DisplayRows"),
                DisplayCols = DataFile.Int(e, "DisplayCols"),
                PlotIDs = DataFile.Ints(e, "PlotIDs")
            });
            if (list == null)
                return 1;
            Unselect();
            NativeTable.Set(m_hHandle, list);
            return 0;
        }

        public LayoutDescNet[] GetAvailableMeaLayouts(string amplifier)
        {
            return Catalogue.FindAll(d => d.Amplifier == amplifier).ToArray();
        }

        /// <summary>
        /// 0 when the layout's file was loaded; 1 when its file is missing or unreadable or the
        /// layout is not in the catalogue, and the selection stays as it was.
        /// </summary>
        public int SelectMeaLayout(LayoutDescNet desc)
        {
            int index = Catalogue.IndexOf(desc);
            List<Layout_t> electrodes = DataFile.Read(desc.FileName, e =>
            {
                Layout_t l = new Layout_t();
                l.Number = DataFile.Int(e, "Number");
                DataFile.SetStr(l.Name, e.GetAttribute("Name"), Layout_t.StrSize);
                l.x = DataFile.Int(e, "x");
                l.y = DataFile.Int(e, "y");
                l.z = DataFile.Int(e, "z");
                l.Diam = DataFile.Int(e, "Diam");
                l.Rec = DataFile.Int(e, "Rec");
                l.Stim = DataFile.Int(e, "Stim");
                DataFile.SetStr(l.Tag, e.GetAttribute("Tag"), Layout_t.StrSize);
                return l;
            });
            if (index < 0 || electrodes == null)
                return 1;
            Unselect();
            m_pLayout = (Layout_t*)Marshal.AllocHGlobal(sizeof(Layout_t) * Math.Max(1, electrodes.Count));
            for (int i = 0; i < electrodes.Count; i++)
                m_pLayout[i] = electrodes[i];
            m_iNumElectrodes = electrodes.Count;
            m_iSelected = index;
            return 0;
        }

        public LayoutDescNet GetSelectedMeaLayoutDesc()
        {
            return m_iSelected >= 0 ? Catalogue[m_iSelected] : null;
        }

        public int GetNumberOfElectrodes()
        {
            return m_iNumElectrodes;
        }

        public Layout_t* GetLayout(int index)
        {
            return m_pLayout + index;
        }

        /// <summary>The index in the selected layout of the electrode with that number, or -1.</summary>
        public int GetMeaLayoutIndex(int electrode)
        {
            for (int i = 0; i < m_iNumElectrodes; i++)
                if (m_pLayout[i].Number == electrode)
                    return i;
            return -1;
        }

        /// <summary>The electrode's name, or "" when the selected layout lacks it.</summary>
        public string GetMeaLayoutChannelName(int electrode)
        {
            int i = GetMeaLayoutIndex(electrode);
            return i < 0 ? "" : new string(m_pLayout[i].Name);
        }

        /// <summary>Slice IDs are 1-based hardware channels.</summary>
        public int GetHWIDFromSliceID(ushort sliceID)
        {
            return sliceID - 1;
        }

        public bool IsMeaLayoutSelected()
        {
            return m_iSelected >= 0;
        }

        public bool IsRecording(int electrode)
        {
            int i = GetMeaLayoutIndex(electrode);
            return i >= 0 && m_pLayout[i].Rec != 0;
        }

        public bool IsStimulation(int electrode)
        {
            int i = GetMeaLayoutIndex(electrode);
            return i >= 0 && m_pLayout[i].Stim != 0;
        }

        public int GetDisplayRows()
        {
            return GetSelectedMeaLayoutDesc().DisplayRows;
        }

        public int GetDisplayCols()
        {
            return GetSelectedMeaLayoutDesc().DisplayCols;
        }

        public int GetIndexOfSelectedMeaLayout()
        {
            return m_iSelected;
        }

        int CountElectrodes(Func<Layout_t, bool> test)
        {
            int n = 0;
            for (int i = 0; i < m_iNumElectrodes; i++)
                if (test(m_pLayout[i]))
                    n++;
            return n;
        }

        public int GetNumberOfMeasurementElectrodes()
        {
            return CountElectrodes(l => l.Rec != 0);
        }

        public int GetNumberOfStimulationElectrodes()
        {
            return CountElectrodes(l => l.Stim != 0);
        }
    }

    /// <summary>The experiment file's header and its open raw data file.</summary>
    internal class HippoDataFile
    {
        /// <summary>UInt16 slice ID, Int32 task, Int32 sweep id, Int64 time stamp, Int32 sample count.</summary>
        internal const int RecordHeaderSize = 22;

        public string FileName;
        public int Version;
        public string Guid;
        public string Configuration;
        public string Layout;

        public BinaryReader Raw;
        /// <summary>Per slice, the file offsets of its records in file order.</summary>
        public Dictionary<ushort, List<long>> SliceRecords = new Dictionary<ushort, List<long>>();
        /// <summary>Per slice and task, the positions of its records in SliceRecords.</summary>
        public Dictionary<(ushort, int), List<int>> TaskRecords = new Dictionary<(ushort, int), List<int>>();
        /// <summary>Per slice, the position in SliceRecords of the record after the last one read.</summary>
        public Dictionary<ushort, int> Next = new Dictionary<ushort, int>();

        public static string RawFileName(string fileName)
        {
            return Path.ChangeExtension(fileName, ".raw");
        }
    }

    /// <summary>Reads the header of an experiment file and the sweeps of its raw data file.</summary>
    internal unsafe struct CHippoDataReader
    {
        /// <summary>Handle of the HippoDataFile.</summary>
        int m_hHandle;

        HippoDataFile File => NativeTable.Get<HippoDataFile>(m_hHandle);

        public CHippoDataReader* Construct()
        {
            m_hHandle = NativeTable.Add(new HippoDataFile());
            fixed (CHippoDataReader* p = &this)
                return p;
        }

        public void Destruct()
        {
            CloseRawDataFiles();
            NativeTable.Remove(m_hHandle);
        }

        public void SetFilename(string fileName)
        {
            File.FileName = fileName;
        }

        /// <summary>
        /// Reads the header (XmlFileHeader, the first element in the root); returns null, or the
        /// message why the file can't be read.
        /// </summary>
        public string ReadParameterFile()
        {
            HippoDataFile f = File;
            try
            {
                using (XmlReader r = XmlReader.Create(f.FileName))
                {
                    r.MoveToContent();
                    r.Read();
                    r.MoveToContent();
                    if (r.NodeType != XmlNodeType.Element || r.LocalName != "XmlFileHeader")
                        return string.Format("'{0}' is no experiment file: it has no file header.", f.FileName);
                    f.Version = int.Parse(r.GetAttribute("Version"), CultureInfo.InvariantCulture);
                    f.Guid = new Guid(r.GetAttribute("Guid")).ToString();
                    f.Configuration = r.GetAttribute("Configuration") ?? "";
                    f.Layout = r.GetAttribute("Layout") ?? "";
                }
                return null;
            }
            catch (Exception e)
            {
                return string.Format("Cannot read the file '{0}': {1}", f.FileName, e.Message);
            }
        }

        public string GetGuidAsString()
        {
            return File.Guid;
        }

        public string GetNameOfSelectedConfiguration()
        {
            return File.Configuration;
        }

        public string GetNameOfSelectedLayout()
        {
            return File.Layout;
        }

        /// <summary>
        /// Opens the raw data file beside the experiment file and lists its records; without that
        /// file every read returns no samples.
        /// </summary>
        public void OpenRawDataFiles()
        {
            CloseRawDataFiles();
            HippoDataFile f = File;
            string name = HippoDataFile.RawFileName(f.FileName);
            if (!System.IO.File.Exists(name))
                return;
            f.Raw = new BinaryReader(System.IO.File.OpenRead(name));
            Stream s = f.Raw.BaseStream;
            long pos = 0;
            while (pos + HippoDataFile.RecordHeaderSize <= s.Length)
            {
                s.Position = pos;
                ushort slice = f.Raw.ReadUInt16();
                int task = f.Raw.ReadInt32();
                s.Position = pos + HippoDataFile.RecordHeaderSize - 4;
                long end = pos + HippoDataFile.RecordHeaderSize + 4L * f.Raw.ReadInt32();
                if (end > s.Length)
                    break;
                if (!f.SliceRecords.ContainsKey(slice))
                    f.SliceRecords.Add(slice, new List<long>());
                if (!f.TaskRecords.ContainsKey((slice, task)))
                    f.TaskRecords.Add((slice, task), new List<int>());
                f.TaskRecords[(slice, task)].Add(f.SliceRecords[slice].Count);
                f.SliceRecords[slice].Add(pos);
                pos = end;
            }
        }

        public void CloseRawDataFiles()
        {
            HippoDataFile f = File;
            if (f.Raw != null)
                f.Raw.Close();
            f.Raw = null;
            f.SliceRecords.Clear();
            f.TaskRecords.Clear();
            f.Next.Clear();
        }

        /// <summary>
        /// The index-th record of that slice and task, or the 2·index-th when both pathways are
        /// recorded (ReadNextSweep then gives the pathway-2 sweep). Returns the sample count.
        /// </summary>
        public int ReadSweep(ushort slice, int task, int index, bool bothPathways, out int[] data, out long timeStamp, out int sweepID)
        {
            List<int> records;
            int n = bothPathways ? 2 * index : index;
            if (!File.TaskRecords.TryGetValue((slice, task), out records) || n < 0 || n >= records.Count)
                return ReadRecord(slice, -1, out data, out timeStamp, out sweepID);
            return ReadRecord(slice, records[n], out data, out timeStamp, out sweepID);
        }

        /// <summary>The slice's next record after the last one read, of any task.</summary>
        public int ReadNextSweep(ushort slice, out int[] data, out long timeStamp, out int sweepID)
        {
            int next;
            File.Next.TryGetValue(slice, out next);
            return ReadRecord(slice, next, out data, out timeStamp, out sweepID);
        }

        /// <summary>Reads the slice's record at that position; none there gives no samples and sweep id -1.</summary>
        int ReadRecord(ushort slice, int position, out int[] data, out long timeStamp, out int sweepID)
        {
            HippoDataFile f = File;
            List<long> records;
            if (f.Raw == null || !f.SliceRecords.TryGetValue(slice, out records) || position < 0 || position >= records.Count)
            {
                data = new int[0];
                timeStamp = 0;
                sweepID = -1;
                return 0;
            }
            f.Next[slice] = position + 1;
            f.Raw.BaseStream.Position = records[position] + 6;
            sweepID = f.Raw.ReadInt32();
            timeStamp = f.Raw.ReadInt64();
            data = new int[f.Raw.ReadInt32()];
            for (int i = 0; i < data.Length; i++)
                data[i] = f.Raw.ReadInt32();
            return data.Length;
        }
    }
}
