/*
 * LTPPropNetDll example: writes the recording settings of an experiment to an XML archive, section
 * by section, and reads them back in the order the LTP Analyzer opens an experiment file.
 * Usage: mono LTPPropExample.exe [file.xml]
 */
using System;
using System.IO;
using LTPPropNetDll;

/// <summary>
/// Writes a sample set of recording settings to an XML archive and then reads the same file back,
/// printing a summary of what was loaded. Write saves a file header followed by each property
/// section in a fixed order. Read loads the sections in that same order, one Load for each Save, so
/// adding or moving a section means changing both methods the same way. The three HFS and three LTP
/// sections that Write saves are matched by three Load calls of each in Read.
/// </summary>
class Program
{
    /// <summary>
    /// Microseconds in one minute (60 s × 1,000,000). For example, 30 * Minute = 1,800,000,000 sets
    /// the baseline time, and dividing by Minute in Read gives back 30.
    /// </summary>
    const long Minute = 60000000L;

    static void Main(string[] args)
    {
        // Write and Read use the same path, so Read sees exactly what Write just saved.
        string file = args.Length > 0 ? args[0] : Path.Combine(Path.GetTempPath(), "LTPPropExample.xml");
        Write(file);
        Console.WriteLine("Written: " + file);
        Read(file);
    }

    static void Write(string file)
    {
        // The using block ends the write archive before Read opens the same file for reading.
        using (CXMLArchiveNet archive = new CXMLArchiveNet(file, enArchiveMode.enModeWrite))
        {
            new CXmlFileHeaderNet().Save(archive);

            CPropChannelsNet channels = new CPropChannelsNet();
            int[] plotIDs = new int[60];
            // Selects slices 1 to 60 and gives slice s the plot ID s - 1, so slice 1 gets plot 0
            // and slice 60 gets plot 59. plotIDs is indexed from 0, while slice numbers start at
            // 1.
            for (ushort s = 1; s <= 60; s++)
            {
                channels.SetSelect(s, true);
                plotIDs[s - 1] = s - 1;
            }
            channels.ResetPlotIDs(plotIDs);
            // Slice 23 is the measured one. The analyzer settings below and the summary printed in
            // Read use the same number.
            channels.SetSelectForMeasurement(23, true);
            channels.SetSelectForStimulation(5, CPropChannelsNet.enSelStates.SSSelectedLeft);
            channels.Save(archive);

            CPropDataAcqDriverNet dataAcq = new CPropDataAcqDriverNet();
            dataAcq.SetSamplingFrequency(20000);
            dataAcq.SetMilliSecondsPerBuffer(50);
            dataAcq.Save(archive);

            CPropStimulusNet stimulus = new CPropStimulusNet();
            stimulus.SetStimulusParadigm(CPropStimulusNet.enStimulusParadigm.spPairedPulse);
            stimulus.SetPairedPulseISI(20000);
            stimulus.SetStimPathway1Selected(true);
            stimulus.SetAmplitudeStimPathway1(1500);
            stimulus.Save(archive);

            CPropFilterNet filter = new CPropFilterNet();
            filter.SetFilterParams(5, 5, 2);
            filter.Save(archive);

            CPropExpGeneralNet general = new CPropExpGeneralNet();
            general.SetExperimentDate((ulong)DateTime.Now.ToFileTime());
            general.Save(archive);
            CPropExpAnimalNet animal = new CPropExpAnimalNet();
            animal.SetAge(21);
            animal.Save(archive);
            CPropExpSliceNet slice = new CPropExpSliceNet();
            slice.SetSliceThickness(400);
            slice.SetExperimentalTemp(32);
            slice.Save(archive);
            new CPropExpMeaNet().Save(archive);
            new CPropImageInfoNet().Save(archive);

            CPropBaselineRecordingNet baseline = new CPropBaselineRecordingNet();
            baseline.SetRecordingEnabled(true);
            baseline.SetNumberOfSweepsPathway1(60);
            baseline.SetPresetRecordingTime(30 * Minute);
            baseline.SetActualRecordingTime(30 * Minute);
            baseline.Save(archive);
            // Saves three HFS sections with only the first one enabled. Read loads exactly three
            // back.
            for (int i = 0; i < 3; i++)
            {
                CPropHFSNet hfs = new CPropHFSNet();
                hfs.SetRecordingEnabled(i == 0);
                hfs.SetHfsPulseFrequency(100);
                hfs.SetStimPathway1Selected(true);
                hfs.Save(archive);
            }
            CPropDrugRecordingNet drug = new CPropDrugRecordingNet();
            drug.SetConcentration(0, 50);
            drug.Save(archive);
            // Likewise saves three LTP sections. Only the first is enabled and given 120 sweeps;
            // the others get 0.
            for (int i = 0; i < 3; i++)
            {
                CPropLTPRecordingNet ltp = new CPropLTPRecordingNet();
                ltp.SetRecordingEnabled(i == 0);
                ltp.SetNumberOfSweepsPathway1(i == 0 ? 120 : 0);
                ltp.Save(archive);
            }
            new CPropWashoutRecordingNet().Save(archive);

            CPropAnalyzerNet analyzer = new CPropAnalyzerNet(channels, null, false, enDetectionMethod.dmAutomatic);
            // The two ROIs start at the first stimulus (the pre-stimulus duration) and at the
            // second one, which comes one paired-pulse ISI (20000) later.
            analyzer.InitRois(dataAcq.GetPreStimulusDuration(), dataAcq.GetPreStimulusDuration() + stimulus.GetPairedPulseISI(), dataAcq.GetMilliSecondsPerBuffer());
            analyzer.SetAnalysisResponseBoth(23, enResponse.Dendritic);
            analyzer.SetNoiseThresholdBoth(23, 4.5);
            analyzer.Save(archive);
            new CPropPerfusionNet().Save(archive);
            new CPropIOCurveResultsNet().Save(archive);
        }
    }

    /// <summary>
    /// Loads the sections in the order Write saved them. The filter section is read only for file
    /// version 3 or later, and the MEA section only for version 2 or later. The drug section is
    /// given the file version along with the archive.
    /// </summary>
    static void Read(string file)
    {
        CXMLArchiveNet archive = new CXMLArchiveNet(file, enArchiveMode.enModeRead);
        archive.SkipHeader();
        CXmlFileHeaderNet header = new CXmlFileHeaderNet();
        header.Load(archive);
        archive.ReadNext();
        CPropChannelsNet channels = new CPropChannelsNet();
        channels.Load(archive);
        CPropDataAcqDriverNet dataAcq = new CPropDataAcqDriverNet();
        dataAcq.Load(archive);
        CPropStimulusNet stimulus = new CPropStimulusNet();
        stimulus.Load(archive);
        CPropFilterNet filter = new CPropFilterNet();
        if (header.GetFileVersion() >= 3)
            filter.Load(archive);
        new CPropExpGeneralNet().Load(archive);
        new CPropExpAnimalNet().Load(archive);
        CPropExpSliceNet slice = new CPropExpSliceNet();
        slice.Load(archive);
        if (header.GetFileVersion() >= 2)
            new CPropExpMeaNet().Load(archive);
        new CPropImageInfoNet().Load(archive);
        CPropBaselineRecordingNet baseline = new CPropBaselineRecordingNet();
        baseline.Load(archive);
        for (int i = 0; i < 3; i++)
            new CPropHFSNet().Load(archive);
        CPropDrugRecordingNet drug = new CPropDrugRecordingNet();
        drug.Load(header.GetFileVersion(), archive);
        for (int i = 0; i < 3; i++)
            new CPropLTPRecordingNet().Load(archive);
        new CPropWashoutRecordingNet().Load(archive);
        // The analyzer's Load is passed the buffer length from the data acquisition section loaded
        // above.
        CPropAnalyzerNet analyzer = new CPropAnalyzerNet(channels, null, true, enDetectionMethod.dmAutomatic);
        analyzer.Load(archive, dataAcq.GetMilliSecondsPerBuffer());
        new CPropPerfusionNet().Load(archive);
        // ioCurves is true when Load of the IO curve section returned 0.
        bool ioCurves = new CPropIOCurveResultsNet().Load(archive) == 0;

        Console.WriteLine("File version {0}, {1} slices selected, measured: {2}",
            header.GetFileVersion(), channels.GetSelectedSliceIDs().Length, string.Join(" ", channels.GetSelectedForMeasurement()));
        Console.WriteLine("Sampling {0} Hz, {1} samples per sweep, stimulus at {2} µs, paradigm {3}, ISI {4} µs",
            dataAcq.GetSamplingFrequency(), dataAcq.GetSamplesPerTrace(), dataAcq.GetPreStimulusDuration(), stimulus.GetStimulusParadigm(), stimulus.GetPairedPulseISI());
        Console.WriteLine("Filter {0}: {1} points, order {2}; slice {3} µm at {4} °C",
            filter.GetType(), filter.GetInterval(), filter.GetOrder(), slice.GetSliceThickness(), slice.GetExperimentalTemp());
        // Integer division by Minute turns the recording time back into whole minutes, which gives
        // 30 for the value Write saved.
        Console.WriteLine("Baseline: {0} sweeps in {1} min; drug concentration {2} {3}",
            baseline.GetNumberOfSweeps(CPropStimulusNet.enStimulusPathway.Pathway1), baseline.GetActualRecordingTime() / Minute,
            drug.GetConcentration(0), CPropDrugRecordingNet.ConcUnitToString(drug.GetUnit(0)));
        Console.WriteLine("Electrode 23: {0}, noise threshold {1}, ROIs {2}-{3} and {4}-{5} µs; IO curve section: {6}",
            analyzer.GetAnalysisResponseBoth(23), analyzer.GetNoiseThresholdBoth(23),
            analyzer.GetROIBegin(CPropAnalyzerNet.enAnDataType.rawdata, 23, 0), analyzer.GetROIEnd(CPropAnalyzerNet.enAnDataType.rawdata, 23, 0),
            analyzer.GetROIBegin(CPropAnalyzerNet.enAnDataType.rawdata, 23, 1), analyzer.GetROIEnd(CPropAnalyzerNet.enAnDataType.rawdata, 23, 1), ioCurves);
    }
}
