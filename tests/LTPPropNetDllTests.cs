/*
 * Tests the managed property and XML archive wrappers for an experiment file, using xUnit. The
 * nested Experiment class writes and reads every settings section through one archive, in a fixed
 * order; the tests build a file, patch it as raw XML, and check what loading gives back. Further
 * tests check double Dispose, loading older file versions, channel selection, ROI setup and the
 * task enumeration helpers. Each test gets its own temporary directory, which is made in the
 * constructor and deleted in Dispose.
 */
using System;
using System.Data;
using System.IO;
using System.Xml;
using LTPPropNetDll;
using Xunit;

namespace LTPAnalyzer.Tests
{
    /// <summary>
    /// xUnit creates a new instance for each test, so every test gets its own temporary directory
    /// and never sees another test's files.
    /// </summary>
    public class LTPPropNetDllTests : IDisposable
    {
        /// <summary>
        /// The GUID in "N" format gives a folder name made only of hex digits, so parallel runs
        /// never share a folder.
        /// </summary>
        private readonly string m_Dir = Path.Combine(Path.GetTempPath(), "LTPPropTests" + Guid.NewGuid().ToString("N"));

        public LTPPropNetDllTests()
        {
            Directory.CreateDirectory(m_Dir);
        }

        /// <summary>
        /// Deletes recursively, so every file a test wrote under m_Dir goes with it.
        /// </summary>
        public void Dispose()
        {
            Directory.Delete(m_Dir, true);
        }

        /// <summary>The recording settings of one experiment file, saved and loaded section by
        /// section in the order AnalysisSession.OpenDataFile loads them.</summary>
        private class Experiment
        {
            public CXmlFileHeaderNet Header = new CXmlFileHeaderNet();
            public CPropChannelsNet Channels = new CPropChannelsNet();
            public CPropDataAcqDriverNet DataAcq = new CPropDataAcqDriverNet();
            public CPropStimulusNet Stimulus = new CPropStimulusNet();
            public CPropFilterNet Filter = new CPropFilterNet();
            public CPropExpGeneralNet General = new CPropExpGeneralNet();
            public CPropExpAnimalNet Animal = new CPropExpAnimalNet();
            public CPropExpSliceNet Slice = new CPropExpSliceNet();
            public CPropExpMeaNet Mea = new CPropExpMeaNet();
            public CPropImageInfoNet Image = new CPropImageInfoNet();
            public CPropBaselineRecordingNet Baseline = new CPropBaselineRecordingNet();
            /// <summary>
            /// Three HFS and three LTP sections, written and read in array order, matching the
            /// HFS1..HFS3 and LTP1..LTP3 tasks checked in TaskRules.
            /// </summary>
            public CPropHFSNet[] Hfs = { new CPropHFSNet(), new CPropHFSNet(), new CPropHFSNet() };
            public CPropDrugRecordingNet Drug = new CPropDrugRecordingNet();
            public CPropLTPRecordingNet[] Ltp = { new CPropLTPRecordingNet(), new CPropLTPRecordingNet(), new CPropLTPRecordingNet() };
            public CPropWashoutRecordingNet Washout = new CPropWashoutRecordingNet();
            /// <summary>
            /// Set in the constructor rather than here, because a field initializer cannot use the
            /// instance field Channels.
            /// </summary>
            public CPropAnalyzerNet Analyzer;
            public CPropPerfusionNet Perfusion = new CPropPerfusionNet();
            public CPropIOCurveResultsNet IoCurves = new CPropIOCurveResultsNet();
            /// <summary>
            /// The return code of IoCurves.Load: the tests expect 0 when the IOCurveResults section
            /// was read and non-zero when it is absent.
            /// </summary>
            public int IoCurvesLoaded;

            public Experiment()
            {
                Analyzer = new CPropAnalyzerNet(Channels, null, true, enDetectionMethod.dmAutomatic);
            }

            /// <summary>
            /// The archive is disposed at the end of the using block;
            /// ArchiveAndWrappersDisposedTwiceReleaseOnce shows that a file written this way can be
            /// read back afterwards.
            /// </summary>
            public void Save(string file)
            {
                using (CXMLArchiveNet a = new CXMLArchiveNet(file, enArchiveMode.enModeWrite))
                {
                    // The write order must equal the read order in Load, because a section Load
                    // only reads the element the archive currently faces.
                    Header.Save(a); Channels.Save(a); DataAcq.Save(a); Stimulus.Save(a); Filter.Save(a);
                    General.Save(a); Animal.Save(a); Slice.Save(a); Mea.Save(a); Image.Save(a); Baseline.Save(a);
                    foreach (CPropHFSNet h in Hfs) h.Save(a);
                    Drug.Save(a);
                    foreach (CPropLTPRecordingNet l in Ltp) l.Save(a);
                    Washout.Save(a); Analyzer.Save(a); Perfusion.Save(a); IoCurves.Save(a);
                }
            }

            /// <summary>
            /// Loads are called in the same order as Save. A section whose element is missing
            /// returns non-zero and leaves the archive where it is, so the next section can still
            /// read it.
            /// </summary>
            public static Experiment Load(string file)
            {
                Experiment e = new Experiment();
                using (CXMLArchiveNet a = new CXMLArchiveNet(file, enArchiveMode.enModeRead))
                {
                    // SkipHeader, Header.Load, then ReadNext is the sequence that positions the
                    // archive on the first settings section, Channels.
                    a.SkipHeader();
                    e.Header.Load(a);
                    a.ReadNext();
                    e.Channels.Load(a); e.DataAcq.Load(a); e.Stimulus.Load(a);
                    // Filter sections are only read from version 3 on; older files get the filter
                    // parameters (4, 4, 1), which read back as interval 4 and order 1.
                    if (e.Header.GetFileVersion() >= 3)
                        e.Filter.Load(a);
                    else
                        e.Filter.SetFilterParams(4, 4, 1);
                    e.General.Load(a); e.Animal.Load(a); e.Slice.Load(a);
                    // Files below version 2 carry no ExpMea section, so it is skipped rather than
                    // read.
                    if (e.Header.GetFileVersion() >= 2)
                        e.Mea.Load(a);
                    e.Image.Load(a); e.Baseline.Load(a);
                    foreach (CPropHFSNet h in e.Hfs) h.Load(a);
                    // The drug section takes the file version, because the concentration units are
                    // only read from version 4 on (see DrugUnitsExistFromFileVersion4).
                    e.Drug.Load(e.Header.GetFileVersion(), a);
                    foreach (CPropLTPRecordingNet l in e.Ltp) l.Load(a);
                    e.Washout.Load(a);
                    // Rebuilt on the loaded Channels object, and loaded with the milliseconds per
                    // buffer from DataAcq, so Channels and DataAcq must both be loaded before this
                    // line.
                    e.Analyzer = new CPropAnalyzerNet(e.Channels, null, true, enDetectionMethod.dmAutomatic);
                    e.Analyzer.Load(a, e.DataAcq.GetMilliSecondsPerBuffer());
                    e.Perfusion.Load(a);
                    e.IoCurvesLoaded = e.IoCurves.Load(a);
                }
                return e;
            }
        }

        /// <summary>Sets attributes of the first element of that name; a leading '+' adds a child element instead.</summary>
        private static void Patch(string file, string element, params string[] attributes)
        {
            // Edits the saved file as plain XML, for values the wrappers have no setter for. After
            // an optional child name, the arguments must come in name/value pairs.
            XmlDocument d = new XmlDocument();
            d.Load(file);
            // Takes the first match in document order, so with several elements of that name only
            // the first one is changed.
            XmlElement e = (XmlElement)d.GetElementsByTagName(element.TrimStart('+'))[0];
            if (element[0] == '+')
                e = (XmlElement)e.AppendChild(d.CreateElement(attributes[0]));
            // With '+', attributes[0] was used as the child name, so the pairs start at index 1.
            for (int i = element[0] == '+' ? 1 : 0; i < attributes.Length; i += 2)
                e.SetAttribute(attributes[i], attributes[i + 1]);
            d.Save(file);
        }

        /// <summary>
        /// Builds an experiment with known, distinct values in every section and saves it to a.xml.
        /// It returns that path, which the round-trip and old-version tests start from.
        /// </summary>
        private string WriteExperiment()
        {
            Experiment e = new Experiment();
            // Selects slices 1 to 8; measurement and stimulation are then set on a subset of them.
            for (ushort s = 1; s <= 8; s++)
                e.Channels.SetSelect(s, true);
            e.Channels.SetSelectForMeasurement(3, true);
            e.Channels.SetSelectForMeasurement(7, true);
            // Left stimulation shows up in GetSelectedForStimPathway1 and right in
            // GetSelectedForStimPathway2, as ChannelSelectionRules checks.
            e.Channels.SetSelectForStimulation(2, CPropChannelsNet.enSelStates.SSSelectedLeft);
            e.Channels.SetSelectForStimulation(8, CPropChannelsNet.enSelStates.SSSelectedRight);
            // Indexed by slice ID minus one: slice 6 reads index 5, giving plot ID 2, which the
            // round-trip test asserts.
            e.Channels.ResetPlotIDs(new[] { 7, 6, 5, 4, 3, 2, 1, 0 });
            // 25000 samples per second and 80 ms per buffer give 25000 × 0.08 = 2000 samples per
            // trace and a time step of 1,000,000 / 25000 = 40 µs.
            e.DataAcq.SetSamplingFrequency(25000);
            e.DataAcq.SetMilliSecondsPerBuffer(80);
            e.DataAcq.SetGainFactor(1000);
            e.DataAcq.SetInvertedSignal(true);
            e.Stimulus.SetStimulusParadigm(CPropStimulusNet.enStimulusParadigm.spPairedPulse);
            e.Stimulus.SetPhase(CPropStimulusNet.enPhase.Negative);
            // The test pulse IPI of 20 comes back as 20,000,000 from GetTestPulseIPImusec, a
            // factor of one million.
            e.Stimulus.SetPairedPulseISI(25000);
            e.Stimulus.SetTestPulseIPI(20);
            e.Stimulus.SetStimPathway2Selected(true);
            e.Stimulus.SetAmplitudeStimPathway2(800);
            e.Filter.SetFilterParams(7, 7, 3);
            e.General.SetExperimentDate(123456789);
            e.Animal.SetAge(15);
            e.Slice.SetCoordX(1);
            e.Slice.SetCoordY(2);
            e.Slice.SetCoordZ(3);
            e.Slice.SetPrepStartTime(1000);
            e.Slice.SetAnaesthesia(true);
            e.Baseline.SetRecordingEnabled(true);
            e.Baseline.SetNumberOfSweepsPathway1(40);
            e.Baseline.SetNumberOfSweepsPathway2(39);
            e.Baseline.SetActualRecordingTime(1800000000);
            e.Hfs[1].SetLTP_Pattern(CPropHFSNet.enLTP.Theta1);
            e.Hfs[1].SetNumThetaTrains(5);
            e.Hfs[2].SetAmplitudeStimPathway2(900);
            e.Drug.SetConcentration(1, 10);
            e.Ltp[2].SetNumberOfSweepsPathway2(120);
            // Paired pulse is chosen before InitRois, and the reloaded file still has two ROIs on
            // slice 3, so InitRois keeps the paired layout.
            e.Analyzer.ROIsSetPairedPulse();
            // The third argument times 1000 becomes the ROI end (80 → 80000); the paired split at
            // 35000 gives the second ROI 35000..80000.
            e.Analyzer.InitRois(10000, 35000, 80);
            // The cursor at 36000 lies inside the second ROI (index 1) of slice 3.
            e.Analyzer.SetManualCursor(CPropAnalyzerNet.enAnDataType.rawdata, 3, 1, 36000);
            // Only pathway 1 of slice 7 gets 6.5, which GetNoiseThreshold(7, 1) reads back.
            e.Analyzer.SetNoiseThreshold(7, 1, 6.5);
            e.Analyzer.SetAnalysisResponseBoth(7, enResponse.Dendritic);
            e.Analyzer.SetDetectionMethod(enDetectionMethod.dmIndividual);
            string file = Path.Combine(m_Dir, "a.xml");
            e.Save(file);
            // Sections without setters get their values in the file.
            Patch(file, "ExpMea", "Number", "M-17", "Comment", "ä MEA");
            Patch(file, "ImageInfo", "IDEl1", "12", "IDEl2", "47", "XPosEl1", "10", "YPosEl1", "20", "XPosEl2", "300", "YPosEl2", "240");
            Patch(file, "Compounds", "Compound1", "AP5");
            Patch(file, "CompoundsConcentrations", "Unit", "0 2 0");
            Patch(file, "WashoutRecording", "Ringer", "ACSF");
            // Space-separated lists are read by zero-based index: PumpOn "0 1 0" makes pump 1 on,
            // and PumpVelocity "0 25" gives pump 1 a velocity of 25.
            Patch(file, "Perfusion", "PumpOn", "0 1 0", "PumpVelocity", "0 25", "Pump", "P1", "Velocity", "2 ml/min");
            Patch(file, "Device", "System", "enPPS5", "Name", "PPS5");
            // '+' appends an IOCurve child to IOCurveResults, with a valid fit only for slice 3,
            // Pathway2, index 0.
            Patch(file, "+IOCurveResults", "IOCurve", "Slice", "3", "Pathway", "Pathway2", "Index", "0", "CurveValid", "1", "FitValid", "1",
                "FitAmplitude", "900", "FitResponse", "0.5", "FitResponseFraction", "50");
            return file;
        }

        [Fact]
        public void EverySectionRoundTripsInOpenDataFileOrder()
        {
            // Loads the patched a.xml and saves it again as b.xml, so every asserted value must
            // survive both a read and a write by the wrappers, not just the raw XML patch.
            string file = Path.Combine(m_Dir, "b.xml");
            Experiment.Load(WriteExperiment()).Save(file);
            Experiment e = Experiment.Load(file);

            // A freshly constructed header saves version 4, so every section, drug units included,
            // is read from here on.
            Assert.Equal(4, e.Header.GetFileVersion());
            Assert.Equal(new ushort[] { 1, 2, 3, 4, 5, 6, 7, 8 }, e.Channels.GetSelectedSliceIDs());
            Assert.Equal(new ushort[] { 3, 7 }, e.Channels.GetSelectedForMeasurement());
            Assert.Equal(new ushort[] { 8 }, e.Channels.GetSelectedForStimPathway2());
            Assert.Equal(2, e.Channels.GetPlotID(6));
            Assert.Equal(2000, e.DataAcq.GetSamplesPerTrace());
            Assert.Equal(40, e.DataAcq.GetTimeStepInMuSec());
            Assert.Equal(8.192 / 65536 / 1000, e.DataAcq.GetConversionFactor(), 12);
            Assert.True(e.DataAcq.GetInvertedSignal());
            Assert.Equal(CPropStimulusNet.enStimulusParadigm.spPairedPulse, e.Stimulus.GetStimulusParadigm());
            Assert.Equal(CPropStimulusNet.enPhase.Negative, e.Stimulus.GetPhase());
            Assert.Equal(20000000, e.Stimulus.GetTestPulseIPImusec());
            Assert.Equal(800u, e.Stimulus.GetAmplitudeStimPathway2());
            Assert.Equal(new[] { 7, 3 }, new[] { e.Filter.GetInterval(), e.Filter.GetOrder() });
            Assert.Equal(123456789ul, e.General.GetExperimentDate());
            Assert.Equal(15u, e.Animal.GetAge());
            Assert.Equal(new uint[] { 1, 2, 3 }, new[] { e.Slice.GetCoordX(), e.Slice.GetCoordY(), e.Slice.GetCoordZ() });
            Assert.Equal(1000, e.Slice.GetPrepStartTime());
            Assert.True(e.Slice.GetAnaesthesia());
            Assert.Equal("M-17", e.Mea.GetNumber());
            Assert.Equal("ä MEA", e.Mea.GetComment());
            Assert.Equal(new[] { 12, 47, 10, 20, 300, 240 }, new[] { e.Image.IDEl1, e.Image.IDEl2, e.Image.XPosEl1, e.Image.YPosEl1, e.Image.XPosEl2, e.Image.YPosEl2 });
            Assert.True(e.Baseline.IsRecordingEnabled());
            // PathwayBoth adds both pathways: 40 + 39 = 79 sweeps.
            Assert.Equal(79, e.Baseline.GetNumberOfSweeps(CPropStimulusNet.enStimulusPathway.PathwayBoth));
            Assert.Equal(1800000000, e.Baseline.GetActualRecordingTime());
            Assert.Equal(CPropHFSNet.enLTP.Theta1, e.Hfs[1].GetLTP_Pattern());
            // The pattern string is only checked at its start, so text after "5 trains" may change
            // without breaking the test.
            Assert.StartsWith("Theta1: 5 trains", e.Hfs[1].GetCompleteHFSPatternString());
            Assert.Equal(900u, e.Hfs[2].GetAmplitudeStimPathway2());
            Assert.Equal("AP5", e.Drug.GetCompound(1));
            Assert.Equal(10, e.Drug.GetConcentration(1));
            // In a version-4 file the Unit list "0 2 0" is read, and index 1 comes back as nMol;
            // DrugUnitsExistFromFileVersion4 shows the result for older versions.
            Assert.Equal(CPropDrugRecordingNet.enConcentrationUnit.nMol, e.Drug.GetUnit(1));
            Assert.Equal(120, e.Ltp[2].GetNumberOfSweeps(CPropStimulusNet.enStimulusPathway.Pathway2));
            Assert.Equal("ACSF", e.Washout.GetRinger());

            CPropAnalyzerNet.enAnDataType raw = CPropAnalyzerNet.enAnDataType.rawdata;
            Assert.Equal(2, e.Analyzer.GetROICount(raw, 3));
            // The second ROI spans 35000..80000, and the manual cursor set at 36000 is kept.
            Assert.Equal(new[] { 35000, 80000, 36000 }, new[] { e.Analyzer.GetROIBegin(raw, 3, 1), e.Analyzer.GetROIEnd(raw, 3, 1), e.Analyzer.GetManualCursor(raw, 3, 1) });
            Assert.Equal(6.5, e.Analyzer.GetNoiseThreshold(7, 1));
            Assert.Equal(enResponse.Dendritic, e.Analyzer.GetAnalyzerParams(7).Response_PW2);
            Assert.Equal(enDetectionMethod.dmIndividual, e.Analyzer.GetDetectionMethod(raw));

            Assert.Equal(enKnownPerfusionSystemsNet.enPPS5, e.Perfusion.GetPerfusionSystem());
            Assert.Equal("PPS5", e.Perfusion.GetPerfusionDeviceName());
            // PumpOn(3) lies past the three listed entries and reads as off.
            Assert.True(e.Perfusion.GetPumpOn(1) && !e.Perfusion.GetPumpOn(3));
            Assert.Equal(25, e.Perfusion.GetPumpVelocity(1));
            Assert.Equal("2 ml/min", e.Perfusion.GetVelocity());

            // Zero means the section set up by the '+IOCurve' patch was found and loaded.
            Assert.Equal(0, e.IoCurvesLoaded);
            Assert.True(e.IoCurves.WasIOCurveStarted());
            Assert.True(e.IoCurves.HasValidIOCurveFit(3, CPropStimulusNet.enStimulusPathway.Pathway2));
            // Pathway1 of slice 3 was never given a curve, so it reports no valid fit.
            Assert.False(e.IoCurves.HasValidIOCurveFit(3, CPropStimulusNet.enStimulusPathway.Pathway1));
            Assert.Equal(900, e.IoCurves.GetFitAmplitude(3, CPropStimulusNet.enStimulusPathway.Pathway2, 0));
            Assert.Equal(0.5, e.IoCurves.GetFitResponse(3, CPropStimulusNet.enStimulusPathway.Pathway2, 0));

            // The report reads the same file as a DataSet.
            DataSet data = new DataSet();
            data.ReadXml(file);
            // DataSet turns the Compounds element into a table whose attributes become columns, so
            // Compound1 is found in its first row.
            Assert.Equal("AP5", data.Tables["Compounds"].Rows[0]["Compound1"]);
        }

        [Fact]
        public void ArchiveAndWrappersDisposedTwiceReleaseOnce()
        {
            string file = Path.Combine(m_Dir, "twice.xml");
            // The archive stays open while the header is saved into it; it is disposed last in the
            // array below, after the header wrapper.
            CXMLArchiveNet archive = new CXMLArchiveNet(file, enArchiveMode.enModeWrite);
            IDisposable[] wrappers = { new CXmlFileHeaderNet(), new CPropIOCurveResultsNet(), new PerfusionDeviceInfoNet(), archive };
            ((CXmlFileHeaderNet)wrappers[0]).Save(archive);
            // Each wrapper is disposed twice in a row; the test passes as long as the second call
            // does not throw and the file can still be read.
            foreach (IDisposable wrapper in wrappers)
            {
                wrapper.Dispose();
                wrapper.Dispose();
            }
            using (CXMLArchiveNet read = new CXMLArchiveNet(file, enArchiveMode.enModeRead))
            using (CXmlFileHeaderNet header = new CXmlFileHeaderNet())
            {
                read.SkipHeader();
                // Load returns 0 for a header it could read, and the version matches what a fresh
                // header wrote.
                Assert.Equal(0, header.Load(read));
                Assert.Equal(4, header.GetFileVersion());
            }
        }

        [Fact]
        public void DrugUnitsExistFromFileVersion4()
        {
            string file = WriteExperiment();
            // Lowering the version to 3 makes Drug.Load ignore the Unit list, so GetUnit(1) falls
            // back to muMol while the concentration of 10 is still read.
            Patch(file, "XmlFileHeader", "Version", "3");
            Experiment e = Experiment.Load(file);
            Assert.Equal(CPropDrugRecordingNet.enConcentrationUnit.muMol, e.Drug.GetUnit(1));
            // ConcUnitToString gives "µM" for muMol.
            Assert.Equal("µM", CPropDrugRecordingNet.ConcUnitToString(e.Drug.GetUnit(1)));
            Assert.Equal(10, e.Drug.GetConcentration(1));
        }

        [Fact]
        public void OldFileWithoutFilterAndIOCurveSectionsLoads()
        {
            string file = WriteExperiment();
            XmlDocument d = new XmlDocument();
            d.Load(file);
            // Removes both sections from the root and sets version 2, so Load takes the default
            // filter path and finds no IOCurveResults at the end of the file.
            foreach (string section in new[] { "Filter", "IOCurveResults" })
                d.DocumentElement.RemoveChild(d.DocumentElement[section]);
            d.DocumentElement["XmlFileHeader"].SetAttribute("Version", "2");
            d.Save(file);

            Experiment e = Experiment.Load(file);
            // With no Filter section, the defaults set in Load apply: interval 4, order 1.
            Assert.Equal(new[] { 4, 1 }, new[] { e.Filter.GetInterval(), e.Filter.GetOrder() });
            // The sections after the missing Filter still load with their values, so skipping one
            // section does not shift the archive position.
            Assert.Equal(123456789ul, e.General.GetExperimentDate());
            Assert.Equal(CPropDrugRecordingNet.enConcentrationUnit.muMol, e.Drug.GetUnit(1));
            Assert.Equal(enResponse.Dendritic, e.Analyzer.GetAnalysisResponseBoth(7));
            Assert.Equal("PPS5", e.Perfusion.GetPerfusionDeviceName());
            // Non-zero shows that a missing final section is reported through the return value
            // rather than an exception.
            Assert.NotEqual(0, e.IoCurvesLoaded);

            // A Load facing another section reads nothing and leaves it to the next Load.
            using (CXMLArchiveNet a = new CXMLArchiveNet(file, enArchiveMode.enModeRead))
            {
                a.SkipHeader();
                a.ReadNext();
                // After ReadNext the archive faces Channels, so a DataAcq Load returns non-zero
                // and consumes nothing.
                Assert.NotEqual(0, new CPropDataAcqDriverNet().Load(a));
                // The Channels Load that follows still finds its element, which proves the failed
                // Load left the position unchanged.
                Assert.Equal(0, new CPropChannelsNet().Load(a));
            }
        }

        [Fact]
        public void ChannelSelectionRules()
        {
            CPropChannelsNet c = new CPropChannelsNet();
            // Slices are selected out of order (4, 2, 9); the getters return them sorted.
            foreach (ushort s in new ushort[] { 4, 2, 9 })
                c.SetSelect(s, true);
            c.SetSelectForMeasurement(9, true);
            c.SetSelectForMeasurement(2, true);
            c.SetSelectForStimulation(4, CPropChannelsNet.enSelStates.SSSelectedLeft);
            // Slice 5 was never selected with SetSelect, yet it still appears in the pathway 2
            // list.
            c.SetSelectForStimulation(5, CPropChannelsNet.enSelStates.SSSelectedRight);
            // Indexed by slice ID minus one: slice 2 → 11 and slice 4 → 13, while slice 9 would
            // need index 8, past the four entries, so it gets ushort.MaxValue.
            c.ResetPlotIDs(new[] { 10, 11, 12, 13 });

            Assert.Equal(new ushort[] { 2, 4, 9 }, c.GetSelectedSliceIDs());
            Assert.Equal(3u, c.GetNumberOfSelectedSlices());
            Assert.Equal(new ushort[] { 2, 9 }, c.GetSelectedForMeasurement());
            Assert.Equal(new ushort[] { 4 }, c.GetSelectedForStimPathway1());
            Assert.Equal(new ushort[] { 5 }, c.GetSelectedForStimPathway2());
            Assert.Equal(new[] { 11, 13, ushort.MaxValue }, c.GetPlotIDs(new ushort[] { 2, 4, 9 }));
            Assert.Equal(4, c.GetSliceID(13));
            // A plot ID that no slice holds maps to slice 0.
            Assert.Equal(0, c.GetSliceID(99));
            // The electrode map holds one key for each selected slice, in ascending order.
            Assert.Equal(new ushort[] { 2, 4, 9 }, c.CreateSliceElectrodesMap().Keys);

            // The copy constructor gives an independent object: changing the copy's selection and
            // plot ID leaves the original at {2, 4, 9} with plot ID 13.
            CPropChannelsNet copy = new CPropChannelsNet(c);
            copy.SetSelect(2, false);
            copy.SetPlotID(4, 0);
            Assert.Equal(new ushort[] { 4, 9 }, copy.GetSelectedSliceIDs());
            Assert.Equal(new ushort[] { 2, 4, 9 }, c.GetSelectedSliceIDs());
            Assert.Equal(13, c.GetPlotID(4));

            // ClearSlices also empties the measurement and stimulation lists, not just the
            // selection.
            c.ClearSlices();
            Assert.Empty(c.GetSelectedSliceIDs());
            Assert.Empty(c.GetSelectedForMeasurement());
            Assert.Empty(c.GetSelectedForStimPathway1());
        }

        [Fact]
        public void InitRoisSetsUpSingleAndPairedPulse()
        {
            CPropChannelsNet c = new CPropChannelsNet();
            c.SetSelect(3, true);
            CPropAnalyzerNet a = new CPropAnalyzerNet(c, null, true, enDetectionMethod.dmAutomatic);
            CPropAnalyzerNet.enAnDataType raw = CPropAnalyzerNet.enAnDataType.rawdata;
            // With paired pulse not chosen, the one selected slice gets a single ROI from 10000 to
            // 100 × 1000 = 100000; unselected slice 4 gets none.
            a.InitRois(10000, 30000, 100);

            Assert.Equal(1, a.GetROICount(raw, 3));
            Assert.Equal(0, a.GetROICount(raw, 4));
            Assert.Equal(new[] { 10000, 100000 }, new[] { a.GetROIBegin(raw, 3, 0), a.GetROIEnd(raw, 3, 0) });
            Assert.Equal(enAnPulse.single, a.GetROIPulse(raw, 3, 0));
            // Asking for an ROI index that does not exist gives an end of 0 rather than an error.
            Assert.Equal(0, a.GetROIEnd(raw, 3, 1));

            // Paired pulse splits the existing ROI at the second argument given to InitRois
            // (30000), giving 10000..30000 and 30000..100000.
            a.ROIsSetPairedPulse();
            Assert.Equal(2, a.GetROICount(raw, 3));
            Assert.Equal(new[] { 10000, 30000, 30000, 100000 },
                new[] { a.GetROIBegin(raw, 3, 0), a.GetROIEnd(raw, 3, 0), a.GetROIBegin(raw, 3, 1), a.GetROIEnd(raw, 3, 1) });
            Assert.Equal(enAnPulse.paired2, a.GetROIPulse(raw, 3, 1));
            Assert.False(a.GetRawDataRoi(3).IsSinglePulse);

            // The ROI plot's analyzer takes ROIs and parameters from the raw plot's analyzer.
            a.SetNoiseThresholdBoth(3, 8);
            // Built with a as the second argument, b gets one ROI covering 10000..100000 and the
            // noise threshold of 8 from a.
            CPropAnalyzerNet b = new CPropAnalyzerNet(c, a, true, enDetectionMethod.dmAutomatic);
            Assert.Equal(1, b.GetROICount(raw, 3));
            Assert.Equal(100000, b.GetROIEnd(raw, 3, 0));
            Assert.Equal(8, b.GetNoiseThreshold(3, 1));
            // Clearing b's raw-data ROIs leaves a's two ROIs in place, so b holds its own ROI
            // lists.
            b.ClearROIRawData();
            Assert.Equal(0, b.GetROICount(raw, 3));
            Assert.Equal(2, a.GetROICount(raw, 3));
        }

        [Fact]
        public void TaskRules()
        {
            CPropTaskNet.enTask[] hfs = { CPropTaskNet.enTask.HFS1, CPropTaskNet.enTask.HFS2, CPropTaskNet.enTask.HFS3 };
            CPropTaskNet.enTask[] ltp = { CPropTaskNet.enTask.LTP1, CPropTaskNet.enTask.LTP2, CPropTaskNet.enTask.LTP3 };
            // Index and task convert both ways for indices 0 to 2.
            for (int i = 0; i < 3; i++)
            {
                Assert.Equal(hfs[i], CPropTaskNet.GetHFSTask(i));
                Assert.Equal(i, CPropTaskNet.GetHFSTaskIndex(hfs[i]));
                Assert.Equal(ltp[i], CPropTaskNet.GetLTPTask(i));
                Assert.Equal(i, CPropTaskNet.GetLTPTaskIndex(ltp[i]));
            }
            // A task from the other group maps to index -1, and an index past 2 maps to NIL.
            Assert.Equal(-1, CPropTaskNet.GetHFSTaskIndex(CPropTaskNet.enTask.LTP1));
            Assert.Equal(CPropTaskNet.enTask.NIL, CPropTaskNet.GetLTPTask(3));

            CPropTaskNet.enTask[] phases = CPropTaskNet.GetExperimentPhases();
            Assert.Equal(new[] { CPropTaskNet.enTask.BASELINE, CPropTaskNet.enTask.HFS1, CPropTaskNet.enTask.HFS2, CPropTaskNet.enTask.HFS3,
                CPropTaskNet.enTask.DRUGPHASE, CPropTaskNet.enTask.LTP1, CPropTaskNet.enTask.LTP2, CPropTaskNet.enTask.LTP3, CPropTaskNet.enTask.WASHOUT }, phases);
            // Checked for every enum value: IsHFSTask holds only for HFS1..HFS3, and
            // IsExperimentRecordingTask holds only for the phases that are not HFS tasks.
            foreach (CPropTaskNet.enTask t in Enum.GetValues(typeof(CPropTaskNet.enTask)))
            {
                Assert.Equal(Array.IndexOf(hfs, t) >= 0, CPropTaskNet.IsHFSTask(t));
                Assert.Equal(Array.IndexOf(phases, t) >= 0 && !CPropTaskNet.IsHFSTask(t), CPropTaskNet.IsExperimentRecordingTask(t));
            }
        }
    }
}
