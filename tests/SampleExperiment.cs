/*
 * Writes the sample experiment that ships with the program (LTPAnalyzer/Sample, see README):
 * the experiment file through the LTPPropNetDll wrappers in AnalysisSession.OpenDataFile's order,
 * and its raw sweeps beside it.
 * Configuration "Slice 4x4", layout "Grid 4x4"; 10 kHz, 50 ms sweeps, stimulus at 10 ms; paired
 * pulse (ISI 20 ms) on pathway 1 (electrode 12) and pathway 2 (electrode 43), alternating every
 * 30 s; BASELINE and LTP1 (potentiated), 5 minutes and 5 sweeps per pathway each.
 */
using System;
using System.IO;
using System.Xml;
using LTPPropNetDll;

namespace LTPAnalyzer.Tests
{
    public static class SampleExperiment
    {
        public const string Name = "LTPSample";
        public const string ShippedGuid = "5a3e7c21-8f4b-4d6a-9e02-1b7c3f5d8a60";
        /// <summary>Slices recording fEPSPs (electrodes 22, 32), population spikes (23, 33), noise (24, 34);
        /// stimulating pathway 1 and 2 (electrodes 12, 43).</summary>
        public static readonly ushort[] Dendritic = { 6, 10 }, Somatic = { 7, 11 }, Flat = { 8, 12 }, Recorded = { 6, 7, 8, 10, 11, 12 }, Stim = { 2, 15 };
        public const int Sweeps = 5, Samples = 500, PreStimulus = 10000, Isi = 20000;
        const long Interval = 60000000, PhaseTime = Sweeps * Interval;

        /// <summary>Writes folder/LTPSample.xml and .raw, returns the experiment file; another GUID keeps
        /// the per-file analyzer settings apart from those of the shipped sample.</summary>
        public static string Write(string folder, string guid = ShippedGuid)
        {
            Directory.CreateDirectory(folder);
            string file = Path.Combine(folder, Name + ".xml");
            using (CXMLArchiveNet archive = new CXMLArchiveNet(file, enArchiveMode.enModeWrite))
            {
                new CXmlFileHeaderNet().Save(archive);
                CPropChannelsNet channels = new CPropChannelsNet();
                foreach (ushort s in Recorded)
                    channels.SetSelect(s, true);
                channels.SetSelectForStimulation(Stim[0], CPropChannelsNet.enSelStates.SSSelectedLeft);
                channels.SetSelectForStimulation(Stim[1], CPropChannelsNet.enSelStates.SSSelectedRight);
                channels.ResetPlotIDs(new[] { 0, 4, 8, 12, 1, 5, 9, 13, 2, 6, 10, 14, 3, 7, 11, 15 });
                channels.Save(archive);
                CPropDataAcqDriverNet dataAcq = new CPropDataAcqDriverNet();
                dataAcq.SetMilliSecondsPerBuffer(Samples / 10);
                dataAcq.Save(archive);
                CPropStimulusNet stimulus = new CPropStimulusNet();
                stimulus.SetStimulusParadigm(CPropStimulusNet.enStimulusParadigm.spPairedPulse);
                stimulus.SetPairedPulseISI(Isi);
                stimulus.SetTestPulseIPI((int)(Interval / 2000000));
                stimulus.SetStimPathway1Selected(true);
                stimulus.SetStimPathway2Selected(true);
                stimulus.SetAmplitudeStimPathway1(1500);
                stimulus.SetAmplitudeStimPathway2(1500);
                stimulus.Save(archive);
                CPropFilterNet filter = new CPropFilterNet();
                filter.SetFilterParams(4, 4, 2);
                filter.Save(archive);
                CPropExpGeneralNet general = new CPropExpGeneralNet();
                general.SetExperimentDate((ulong)new DateTime(2024, 3, 12, 9, 30, 0).ToFileTimeUtc());
                general.Save(archive);
                new CPropExpAnimalNet().Save(archive);
                new CPropExpSliceNet().Save(archive);
                new CPropExpMeaNet().Save(archive);
                new CPropImageInfoNet().Save(archive);
                CPropBaselineRecordingNet baseline = new CPropBaselineRecordingNet();
                Recording(baseline);
                baseline.Save(archive);
                for (int i = 0; i < 3; i++)
                    new CPropHFSNet().Save(archive);
                new CPropDrugRecordingNet().Save(archive);
                for (int i = 0; i < 3; i++)
                {
                    CPropLTPRecordingNet ltp = new CPropLTPRecordingNet();
                    if (i == 0)
                        Recording(ltp);
                    ltp.Save(archive);
                }
                new CPropWashoutRecordingNet().Save(archive);
                new CPropAnalyzerNet(channels, null, false, enDetectionMethod.dmAutomatic).Save(archive);
                new CPropPerfusionNet().Save(archive);
                new CPropIOCurveResultsNet().Save(archive);
            }

            // The header's GUID, configuration and layout have no setters.
            XmlDocument doc = new XmlDocument();
            doc.Load(file);
            XmlElement header = (XmlElement)doc.DocumentElement.FirstChild;
            header.SetAttribute("Guid", guid);
            header.SetAttribute("Configuration", "Slice 4x4");
            header.SetAttribute("Layout", "Grid 4x4");
            // The tables the report copies (ReportBuilder.CopyTable), after the sections, one row each.
            foreach (int id in new[] { 27948, 27965, 27919, 27906 })
            {
                XmlElement table = doc.CreateElement(XmlConvert.EncodeName(id.ToString()));
                table.SetAttribute("Value", "");
                doc.DocumentElement.AppendChild(table);
            }
            doc.Save(file);

            WriteRaw(Path.ChangeExtension(file, ".raw"));
            return file;
        }

        static void Recording(CPropTimingNet phase)
        {
            phase.SetRecordingEnabled(true);
            phase.SetNumberOfSweepsPathway1(Sweeps);
            phase.SetNumberOfSweepsPathway2(Sweeps);
            phase.SetPresetRecordingTime(PhaseTime);
            phase.SetActualRecordingTime(PhaseTime);
        }

        /// <summary>Per stimulus (pathway 1 each minute, pathway 2 half a minute later) a record per slice:
        /// noise (8 µV) and responses, smaller far from the stimulation electrode, 1.4 times larger to
        /// pulse 2, in LTP1 1.6 (pathway 1) or 1.3 (pathway 2) times larger.</summary>
        static void WriteRaw(string file)
        {
            Random random = new Random(8);
            using (BinaryWriter w = new BinaryWriter(File.Create(file)))
                for (int phase = 0; phase < 2; phase++)
                    for (int n = 0; n < Sweeps; n++)
                        for (int pw = 0; pw < 2; pw++)
                            foreach (ushort slice in Recorded)
                            {
                                w.Write(slice);
                                w.Write((int)(phase == 0 ? CPropTaskNet.enTask.BASELINE : CPropTaskNet.enTask.LTP1));
                                w.Write(2 * n + pw);
                                w.Write(phase * PhaseTime + n * Interval + pw * Interval / 2);
                                w.Write(Samples);
                                int dc = (slice - 1) / 4 - (Stim[pw] - 1) / 4, dr = (slice - 1) % 4 - (Stim[pw] - 1) % 4;
                                double gain = (phase == 0 ? 1 : pw == 0 ? 1.6 : 1.3) * (0.95 + 0.1 * random.NextDouble())
                                    / (1 + 0.3 * Math.Sqrt(dc * dc + dr * dr));
                                for (int i = 0; i < Samples; i++)
                                {
                                    double noise = 8 * Math.Sqrt(-2 * Math.Log(1 - random.NextDouble())) * Math.Cos(2 * Math.PI * random.NextDouble());
                                    w.Write((int)Math.Round(Response(slice, gain, i * 100) + noise));
                                }
                            }
        }

        /// <summary>µV at time t (µs from the sweep start): an fEPSP falls to its trough about 4 ms
        /// after each stimulus; at the soma a positive field carries a population spike.</summary>
        static double Response(ushort slice, double gain, int t)
        {
            double v = 0;
            for (int p = 0; p < 2; p++)
            {
                double ms = (t - PreStimulus - p * Isi) / 1000.0 - 1.5;
                if (ms <= 0)
                    continue;
                double a = gain * (p == 0 ? 1 : 1.4), field = (Math.Exp(-ms / 5) - Math.Exp(-ms / 1.5)) / 0.418;
                if (Array.IndexOf(Dendritic, slice) >= 0)
                    v -= 600 * a * field;
                else if (Array.IndexOf(Somatic, slice) >= 0)
                    v += a * (300 * field - 1500 * Math.Exp(-(ms - 3) * (ms - 3) / 0.5));
            }
            return v;
        }
    }
}
