/*
 * Tests a reader for experiment files and the configuration and MEA layout catalogues. The reader
 * parses an XML header with ReadParameterFile and reads a binary raw data file beside it by slice,
 * task and sweep index through ReadSweep and ReadNextSweep. SetFilename, ReadParameterFile and
 * OpenRawDataFiles must come in that order before any sweep is read. Each test writes its inputs
 * into its own temporary folder, made in the constructor and deleted in Dispose, and the shipped
 * catalogues are read from CommonData next to the test binaries. The catalogue calls return 0 on
 * success and nonzero on failure.
 */
using System;
using System.IO;
using System.Linq;
using HippoDataNetDll;
using LTPPropNetDll;
using Xunit;

namespace LTPAnalyzer.Tests
{
    public class HippoDataNetDllTests : IDisposable
    {
        /// <summary>
        /// The GUID gives every test instance its own folder, since xUnit builds a new instance for
        /// each test.
        /// </summary>
        private readonly string m_Dir = Path.Combine(Path.GetTempPath(), "HippoDataTests" + Guid.NewGuid().ToString("N"));
        private static readonly string CommonData = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CommonData");

        public HippoDataNetDllTests()
        {
            Directory.CreateDirectory(m_Dir);
        }

        public void Dispose()
        {
            Directory.Delete(m_Dir, true);
        }

        /// <summary>
        /// Writes one record in the order the reader expects: ushort slice, int task, int sweep id,
        /// long time stamp, int sample count, then the samples as ints, all little-endian. The
        /// first record below takes 2 + 4 + 4 + 8 + 4 + 2 * 4 = 30 bytes.
        /// </summary>
        private static void WriteRecord(BinaryWriter w, ushort slice, CPropTaskNet.enTask task, int sweepID, long timeStamp, params int[] samples)
        {
            w.Write(slice);
            w.Write((int)task);
            w.Write(sweepID);
            w.Write(timeStamp);
            w.Write(samples.Length);
            foreach (int s in samples)
                w.Write(s);
        }

        /// <summary>An experiment file with its header and a raw data file beside it.</summary>
        private string WriteExperiment(bool withRaw)
        {
            string file = Path.Combine(m_Dir, "exp.xml");
            // The header's Guid, Configuration and Layout are what the reader reports back; "Slice
            // 4x4" and "Grid 4x4" are names that the shipped catalogues also hold.
            File.WriteAllText(file, "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<LTPExperiment>\n  <XmlFileHeader Version=\"4\" " +
                "Guid=\"6f1c2b9e-3d4a-4e5f-8a7b-9c0d1e2f3a4b\" Configuration=\"Slice 4x4\" Layout=\"Grid 4x4\" />\n  <Channels />\n</LTPExperiment>\n");
            // Without the raw file the header still reads, which the test expecting no sweeps
            // relies on.
            if (!withRaw)
                return file;
            // The raw file has the experiment file's name with the .raw extension; the Dispose
            // check in the first test reopens exactly this file.
            using (BinaryWriter w = new BinaryWriter(File.Create(Path.Combine(m_Dir, "exp.raw"))))
            {
                // Baseline with both pathways: slice 2 gets ids 0 (pw 1), 1 (pw 2), 2, 3; slice 3 lies between.
                WriteRecord(w, 2, CPropTaskNet.enTask.BASELINE, 0, 1000, 10, 11);
                WriteRecord(w, 3, CPropTaskNet.enTask.BASELINE, 0, 1000, 30);
                WriteRecord(w, 2, CPropTaskNet.enTask.BASELINE, 1, 51000, 12, 13);
                // The negative sample checks that samples come back signed.
                WriteRecord(w, 2, CPropTaskNet.enTask.BASELINE, 2, 30000000, -5, 6, 7);
                WriteRecord(w, 2, CPropTaskNet.enTask.BASELINE, 3, 30050000, 8);
                // LTP1, pathway 1 only.
                WriteRecord(w, 2, CPropTaskNet.enTask.LTP1, 0, 4000000000L, 100);
                WriteRecord(w, 2, CPropTaskNet.enTask.LTP1, 2, 4030000000L, 101, 102);
                // A record cut off at the end of the file is not read.
                w.Write((ushort)2); w.Write((int)CPropTaskNet.enTask.LTP1); w.Write(4); w.Write(0L); w.Write(5); w.Write(1);
            }
            return file;
        }

        [Fact]
        public void ReadSweep_FollowsIndexRulesForOneAndBothPathways()
        {
            CHippoDataReaderNet reader = new CHippoDataReaderNet();
            reader.SetFilename(WriteExperiment(true));
            reader.ReadParameterFile();
            Assert.Equal("6f1c2b9e-3d4a-4e5f-8a7b-9c0d1e2f3a4b", reader.GetGuidAsString());
            Assert.Equal("Slice 4x4", reader.GetNameOfSelectedConfiguration());
            Assert.Equal("Grid 4x4", reader.GetNameOfSelectedLayout());
            reader.OpenRawDataFiles();

            int[] data; long ts; int id;
            // One pathway: the index-th record of slice and task.
            Assert.Equal(2, reader.ReadSweep(2, CPropTaskNet.enTask.LTP1, 1, false, out data, out ts, out id));
            Assert.Equal(new[] { 101, 102 }, data);
            Assert.Equal(4030000000L, ts);
            Assert.Equal(2, id);
            // Both pathways: index 1 is the 2nd record pair; ReadNextSweep gives its pathway-2 sweep.
            Assert.Equal(3, reader.ReadSweep(2, CPropTaskNet.enTask.BASELINE, 1, true, out data, out ts, out id));
            Assert.Equal(new[] { -5, 6, 7 }, data);
            Assert.Equal(30000000L, ts);
            Assert.Equal(2, id);
            Assert.Equal(1, reader.ReadNextSweep(2, out data, out ts, out id));
            Assert.Equal(new[] { 8 }, data);
            Assert.Equal(30050000L, ts);
            Assert.Equal(3, id);
            // The slice's next record is the first of the next task, whatever the other slices hold.
            reader.ReadNextSweep(2, out data, out ts, out id);
            Assert.Equal(new[] { 100 }, data);
            // Reading slice 3 in between does not move slice 2's place, because the next read of
            // slice 2 below still gets LTP1 id 2.
            Assert.Equal(1, reader.ReadSweep(3, CPropTaskNet.enTask.BASELINE, 0, true, out data, out ts, out id));
            Assert.Equal(new[] { 30 }, data);
            reader.ReadNextSweep(2, out data, out ts, out id);
            Assert.Equal(2, id);
            // Past the last (and the cut-off) record, or a task without records: no samples.
            Assert.Equal(0, reader.ReadNextSweep(2, out data, out ts, out id));
            // Even with no samples the array comes back empty, not null.
            Assert.Empty(data);
            // LTP1 has two whole records, indexes 0 and 1.
            Assert.Equal(0, reader.ReadSweep(2, CPropTaskNet.enTask.LTP1, 2, false, out data, out ts, out id));
            Assert.Equal(0, reader.ReadSweep(2, CPropTaskNet.enTask.WASHOUT, 0, false, out data, out ts, out id));

            reader.CloseRawDataFiles();
            // After CloseRawDataFiles the reads return 0 instead of throwing.
            Assert.Equal(0, reader.ReadSweep(2, CPropTaskNet.enTask.LTP1, 0, false, out data, out ts, out id));

            // Dispose lets the raw data file go.
            reader.OpenRawDataFiles();
            reader.Dispose();
            // Opening with FileShare.None succeeds only if no handle to the file is still open.
            using (File.Open(Path.Combine(m_Dir, "exp.raw"), FileMode.Open, FileAccess.ReadWrite, FileShare.None)) { }
        }

        [Fact]
        public void ReadParameterFile_ThrowsForMissingOrUnreadableFile_AndNoRawFileGivesNoSweeps()
        {
            CHippoDataReaderNet reader = new CHippoDataReaderNet();
            reader.SetFilename(Path.Combine(m_Dir, "missing.xml"));
            Assert.Throws<ExcDataReaderNet>(() => reader.ReadParameterFile());

            string file = Path.Combine(m_Dir, "bad.xml");
            // Three texts must each fail: one that is not XML, a document without the header and a
            // header with an invalid Guid. Each message must name the file.
            foreach (string text in new[] { "not xml", "<LTPExperiment><Channels /></LTPExperiment>",
                "<LTPExperiment><XmlFileHeader Version=\"4\" Guid=\"no guid\" /></LTPExperiment>" })
            {
                File.WriteAllText(file, text);
                reader.SetFilename(file);
                ExcDataReaderNet e = Assert.Throws<ExcDataReaderNet>(() => reader.ReadParameterFile());
                Assert.Contains(file, e.Message);
            }

            reader.SetFilename(WriteExperiment(false));
            reader.ReadParameterFile();
            // Without a raw file OpenRawDataFiles does not throw, and reads then give 0 and an
            // empty array.
            reader.OpenRawDataFiles();
            int[] data; long ts; int id;
            Assert.Equal(0, reader.ReadSweep(2, CPropTaskNet.enTask.BASELINE, 0, false, out data, out ts, out id));
            Assert.Empty(data);
        }

        [Fact]
        public void Configurations_SelectByNameGivesElectrodeNumbers()
        {
            CConfigurationsNet configurations = new CConfigurationsNet();
            // The empty temporary folder holds no catalogue, so the read fails there and succeeds
            // in CommonData.
            Assert.NotEqual(0, configurations.ReadAvailableConfigurations(m_Dir));
            Assert.Equal(0, configurations.ReadAvailableConfigurations(CommonData));

            Assert.NotEqual(0, configurations.SelectConfigurationFromName("unknown"));
            // A failed selection leaves no configuration selected.
            Assert.Null(configurations.GetSelectedConfiguration());
            Assert.Equal(0, configurations.SelectConfigurationFromName("Slice 4x4"));
            CConfigurationNet c = configurations.GetSelectedConfiguration();
            Assert.Equal("Amp16", c.Amplifier);
            Assert.Equal(16, c.NumberOfHWChannelsPerMEA);
            Assert.Equal(new[] { 11, 12, 13, 14, 21 }, c.ElectrodeNumber.Take(5));
            // GetElectrodeNumber(i) is the i-th entry of ElectrodeNumber, and GetHWID works the
            // other way: electrode 44 sits at position 15, the last of the 16 hardware channels.
            Assert.Equal(12, c.GetElectrodeNumber(1));
            Assert.Equal(15, c.GetHWID(44));
            configurations.Dispose();

            // The channel search runs over the whole array, also past electrode numbers below the channel.
            CConfigurationNet low = new CConfigurationNet { ElectrodeNumber = new[] { 20, 1, 30 } };
            Assert.Equal(2, low.GetHWID(30));
        }

        [Fact]
        public void MeaLayouts_OfferedPerAmplifier_SelectedFromTheirFiles()
        {
            // The catalogue offers three layouts: Grid points to the shipped Grid4x4.xml by full
            // path, Lost names a file that does not exist, and Other belongs to another amplifier.
            File.WriteAllText(Path.Combine(m_Dir, "MeaLayouts.xml"), "<MeaLayouts>" +
                "<Layout Name=\"Grid\" Amplifier=\"Amp16\" FileName=\"" + Path.Combine(CommonData, "Grid4x4.xml") + "\" DisplayRows=\"4\" DisplayCols=\"5\" PlotIDs=\"3 2\" />" +
                "<Layout Name=\"Lost\" Amplifier=\"Amp16\" FileName=\"lost.xml\" DisplayRows=\"1\" DisplayCols=\"1\" PlotIDs=\"\" />" +
                "<Layout Name=\"Other\" Amplifier=\"Amp64\" FileName=\"other.xml\" DisplayRows=\"8\" DisplayCols=\"8\" PlotIDs=\"\" /></MeaLayouts>");
            CMeaLayoutNet layout = new CMeaLayoutNet();
            Assert.Equal(0, layout.ReadAvailableLayouts(m_Dir));
            LayoutDescNet[] offered = layout.GetAvailableMeaLayouts("Amp16");
            // Layouts are filtered by amplifier and kept in catalogue order.
            Assert.Equal(new[] { "Grid", "Lost" }, offered.Select(d => d.Name));
            Assert.Equal(new[] { "Other" }, layout.GetAvailableMeaLayouts("Amp64").Select(d => d.Name));

            // Lost is offered but cannot be selected because its layout file is missing, and
            // nothing is selected afterwards.
            Assert.NotEqual(0, layout.SelectMeaLayout(offered[1]));
            Assert.False(layout.IsMeaLayoutSelected());
            Assert.Equal(0, layout.SelectMeaLayout(offered[0]));
            Assert.Equal(0, layout.GetIndexOfSelectedMeaLayout());
            // PlotIDs comes from the space-separated attribute "3 2", and the display columns come
            // from the catalogue entry.
            Assert.Equal(new[] { 3, 2 }, layout.GetSelectedMeaLayoutDesc().PlotIDs);
            Assert.Equal(5, layout.GetDisplayCols());
            Assert.NotEqual(0, layout.SelectMeaLayout(offered[1]));
            // A failed selection keeps the earlier one, down to the same descriptor object.
            Assert.Same(offered[0], layout.GetSelectedMeaLayoutDesc());

            // GetMeaLayoutIndex gives the electrode's position in the selected layout, or -1 if it
            // is absent; the channel name is the number as text, or "" if absent.
            Assert.Equal(4, layout.GetMeaLayoutIndex(12));
            Assert.Equal(-1, layout.GetMeaLayoutIndex(99));
            Assert.Equal("43", layout.GetMeaLayoutChannelName(43));
            Assert.Equal("", layout.GetMeaLayoutChannelName(99));
            Assert.False(layout.IsRecording(11));
            Assert.True(layout.IsRecording(12));
            Assert.True(layout.IsStimulation(42) && !layout.IsStimulation(22));
            Assert.Equal(15, layout.GetNumberOfMeasurementElectrodes());
            Assert.Equal(4, layout.GetNumberOfStimulationElectrodes());
            LayoutNet e = layout.GetSelectedMeaLayout()[0];
            // The first entry, electrode 11, is the reference with recording flag 0 and tag "Ref",
            // which is why IsRecording(11) is false above.
            Assert.Equal(new object[] { 11, "11", 0, 0, 30, 0, "Ref" }, new object[] { e.Number, e.Name, e.x, e.y, e.Diam, e.Rec, e.Tag });
            Assert.Equal(16, layout.GetSelectedMeaLayout().Length);
            layout.Dispose();

            // The shipped catalogue offers the layout of the shipped configuration.
            CMeaLayoutNet shipped = new CMeaLayoutNet();
            Assert.Equal(0, shipped.ReadAvailableLayouts(CommonData));
            Assert.Equal(0, shipped.SelectMeaLayout(shipped.GetAvailableMeaLayouts("Amp16").Single(d => d.Name == "Grid 4x4")));
            Assert.Equal(new[] { 4, 4 }, new[] { shipped.GetDisplayRows(), shipped.GetDisplayCols() });
            Assert.Equal(4, shipped.GetSelectedMeaLayoutDesc().PlotIDs[1]);
        }
    }
}
