/*
 * Drives the DataPlot controls (raw grid, ROI plot, parameter plot) on a shown 400×400 form, with
 * data and input made up by the tests themselves. The constructor loads the shipped configuration
 * and layout from CommonData, selects slices 1 to 15 and builds a shared analyzer; Add then docks
 * each control and wires its property objects before the test creates its plots. Mouse input goes
 * straight to the protected Control handlers by reflection, Shift is set in the X11 keyboard
 * table, and Export answers the save dialog from a timer. Store runs the sweep analyzer over a
 * synthetic paired-pulse trace and files the result for one slice, task and sweep id.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DataPlotCtrl;
using HippoDataNetDll;
using Iocomp.Classes;
using LTPAnalyzerGlobal;
using LTPPropNetDll;
using PlotPanelCtrl;
using SweepAnalyzerNetDll;
using Xunit;
using Plot = Iocomp.Instrumentation.Plot.Plot;
using PW = LTPPropNetDll.CPropStimulusNet.enStimulusPathway;
using Task = LTPPropNetDll.CPropTaskNet.enTask;

namespace LTPAnalyzer.Tests
{
    /// <summary>
    /// The DataPlot controls on a shown form, set up as AnalysisSession sets them up, with the shipped
    /// configuration "Slice 4x4" and layout "Grid 4x4" (electrode 11, slice 1, is the reference).
    /// </summary>
    public class DataPlotCtrlTests : IDisposable
    {
        /// <summary>
        /// Public and non-public, instance and static together, so one set of flags finds the
        /// protected mouse handlers, the private saveFileDialog1 field and the static Keyboard
        /// field.
        /// </summary>
        const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
        static readonly string CommonData = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CommonData");
        /// <summary>
        /// With the 4×4 grid this gives each panel 100×100 pixels, which the bounds checks in
        /// RawGrid depend on.
        /// </summary>
        readonly Form m_Form = new Form { ClientSize = new Size(400, 400) };
        readonly CConfigurationsNet m_Configs = new CConfigurationsNet();
        readonly CMeaLayoutNet m_Layout = new CMeaLayoutNet();
        readonly CPropChannelsNet m_Channels = new CPropChannelsNet();
        readonly CPropUserInterface m_UI = new CPropUserInterface();
        readonly CPropDataAcqDriverNet m_Acq = new CPropDataAcqDriverNet();
        readonly CPropStimulusNet m_Stimulus = new CPropStimulusNet();
        /// <summary>
        /// Assigned in the constructor because it is built over m_Channels.
        /// </summary>
        readonly CPropAnalyzerNet m_Analyzer;
        /// <summary>
        /// A file name unique to each test instance, so tests never share an export file; Dispose
        /// deletes it.
        /// </summary>
        readonly string m_File = Path.Combine(Path.GetTempPath(), "DataPlotCtrlTests" + Guid.NewGuid().ToString("N") + ".dat");

        public DataPlotCtrlTests()
        {
            m_Configs.ReadAvailableConfigurations(CommonData);
            m_Configs.SelectConfigurationFromName("Slice 4x4");
            m_Layout.ReadAvailableLayouts(CommonData);
            // Takes the first layout offered for "Amp16".
            m_Layout.SelectMeaLayout(m_Layout.GetAvailableMeaLayouts("Amp16")[0]);
            // Slices 1 to 15 recorded; slice 16 not.
            for (ushort s = 1; s < 16; s++)
                m_Channels.SetSelect(s, true);
            // Plot IDs come from the layout; with it slice 2 sits at plot ID 4, the second row's
            // first cell.
            m_Channels.ResetPlotIDs(m_Layout.GetSelectedMeaLayoutDesc().PlotIDs);
            m_Stimulus.SetStimulusParadigm(CPropStimulusNet.enStimulusParadigm.spSinglePulse);
            // The timing values here and in Store are in microseconds: 25000 is 25 ms, which is
            // 250 samples at 10 kHz and puts the second stimulus at sample 100 + 250 = 350.
            m_Stimulus.SetPairedPulseISI(25000);
            m_Analyzer = new CPropAnalyzerNet(m_Channels, null, true, enDetectionMethod.dmAutomatic);
            // The RoiPlot test later expects an ROI begin of 10000 on a slice it leaves alone.
            m_Analyzer.InitRois(10000, 35000, 100);
            // The form is shown so that docking and layout take effect before any Bounds or
            // Visible check.
            m_Form.Show();
        }

        public void Dispose()
        {
            m_Form.Dispose();
            File.Delete(m_File);
        }

        /// <summary>
        /// Returns the control it was given, so callers keep its concrete type.
        /// </summary>
        T Add<T>(T plot, CPropChannelsNet channels, int rows, int cols) where T : DataPlot
        {
            plot.Dock = DockStyle.Fill;
            m_Form.Controls.Add(plot);
            plot.PropUserInterface = m_UI;
            plot.PropChannels = channels;
            plot.Configuration = m_Configs.GetSelectedConfiguration();
            plot.MeaLayout = m_Layout;
            plot.Rows = rows;
            plot.Cols = cols;
            return plot;
        }

        DataPlotRawSelect RawSelect()
        {
            // The grid takes its row and column counts from the selected layout.
            DataPlotRawSelect raw = Add(new DataPlotRawSelect(), m_Channels, m_Layout.GetDisplayRows(), m_Layout.GetDisplayCols());
            raw.PropDataAcqDriver = m_Acq;
            raw.PropAnalyzer = m_Analyzer;
            raw.CreatePlots();
            // Four electrodes at most; the selection test relies on a fifth pushing out the
            // oldest.
            raw.MaxNumberOfSelElectrodes = 4;
            return raw;
        }

        /// <summary>The channels of the analyzer tab: the measured slices are the plots 0, 1, ...</summary>
        CPropChannelsNet Measured(params ushort[] slices)
        {
            // A copy of m_Channels: the loop unselects every slice and sets its plot ID to
            // ushort.MaxValue, then the given slices get plot IDs 0, 1, … in argument order.
            // Measured(2, 6) puts slice 6 on plot 1, the second panel.
            CPropChannelsNet c = new CPropChannelsNet(m_Channels);
            for (ushort s = 1; s <= c.GetMaxSliceNumber(); s++)
            {
                c.SetSelect(s, false);
                c.SetPlotID(s, ushort.MaxValue);
            }
            for (ushort i = 0; i < slices.Length; i++)
            {
                c.SetPlotID(slices[i], i);
                c.SetSelect(slices[i], true);
            }
            return c;
        }

        static List<DataPlotPanel> Panels(DataPlot plot)
        {
            return plot.Controls.OfType<DataPlotPanel>().ToList();
        }

        static DataPlotPanel Panel(DataPlot plot, int slice)
        {
            // Single throws unless exactly one panel shows the slice.
            return Panels(plot).Single(p => p.SliceID == slice);
        }

        static void Raise(Control c, string handler, int x = 0, int y = 0)
        {
            // A left single click at (x, y) with no wheel delta, passed to the named protected
            // handler on Control.
            typeof(Control).GetMethod(handler, Any).Invoke(c, new object[] { new MouseEventArgs(MouseButtons.Left, 1, x, y, 0) });
        }

        static void Click(Plot plot, int x = 20, int y = 20)
        {
            // Raises the handlers in the order a real click produces them.
            foreach (string handler in new[] { "OnMouseDown", "OnMouseUp", "OnClick", "OnMouseClick" })
                Raise(plot, handler, x, y);
        }

        static void DoubleClick(Plot plot)
        {
            // A full click, then the double-click handler.
            Click(plot);
            Raise(plot, "OnDoubleClick");
        }

        /// <summary>Holds Shift down or lets it go, in the keyboard state of Mono's X11 driver.</summary>
        static void Shift(bool down)
        {
            // Only works on Mono's X11 backend; the high bit (0x80) in a key's entry of the state
            // table marks the key as held.
            object keyboard = typeof(Control).Assembly.GetType("System.Windows.Forms.XplatUIX11").GetField("Keyboard", Any).GetValue(null);
            ((byte[])keyboard.GetType().GetField("key_state_table", Any).GetValue(keyboard))[(int)Keys.ShiftKey] = (byte)(down ? 0x80 : 0);
        }

        /// <summary>Clicks the panel's export button, saves as m_File in the dialog, returns the lines.</summary>
        string[] Export(DataPlot plot, DataPlotPanel panel)
        {
            ((SaveFileDialog)typeof(DataPlot).GetField("saveFileDialog1", Any).GetValue(plot)).FileName = m_File;
            // The export button opens a modal save dialog, so PerformClick does not return until
            // it closes; the timer ticks inside the dialog's message loop and presses the accept
            // button of the topmost modal form.
            using (Timer timer = new Timer { Interval = 200 })
            {
                timer.Tick += delegate
                {
                    Form dialog = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal);
                    if (dialog != null)
                        dialog.AcceptButton.PerformClick();
                };
                timer.Start();
                panel.tsbExportAscii.PerformClick();
            }
            // The file is read after the dialog has closed and the export has been written.
            return File.ReadAllLines(m_File);
        }

        static int Dip(int i, int a, int b, int c, int depth)
        {
            // A triangle of integer height: 0 outside a..c, rising to depth at b and falling back
            // to 0 at c. Dip(140, 120, 160, 260, 200) = 200 × 20 / 40 = 100.
            return i < a || i > c ? 0 : i <= b ? depth * (i - a) / (b - a) : depth * (c - i) / (c - b);
        }

        /// <summary>A paired-pulse fEPSP sweep (10 kHz, stimuli at samples 100 and 350) detected by SweepAnalyzerNetDll.</summary>
        static void Store(CAnalyzerResults r, ushort slice, Task task, int id, PW pw, int depth, long time)
        {
            // 600 samples at 10 kHz, 60 ms.
            int[] s = new int[600];
            // Baseline 1000 with ±2 alternating noise before the first stimulus, then a dip of
            // depth after stimulus 1 and half that after stimulus 2; depth 200 gives troughs of
            // 200 and 100, a paired-pulse ratio of 0.5.
            for (int i = 0; i < s.Length; i++)
                s[i] = 1000 + (i < 100 ? (i % 2 == 0 ? 2 : -2) : 0) - Dip(i, 120, 160, 260, depth) - Dip(i, 370, 410, 510, depth / 2);
            CExperimentParameterNet ep = new CExperimentParameterNet { PreStimulusTime = 10000, InterStimulusTime = 25000, SampleRate = 10000,
                Response = CExperimentParameterNet.enResponse.Dendritic, StimulusType = CExperimentParameterNet.enStimulusParadigm.spPairedPulse };
            CUserParameterNet up = new CUserParameterNet { thresholdFactor = 5, AvgInterval = 1 };
            // One ROI per pulse: 10000–34900 µs and 35000–59900 µs.
            for (int p = 0; p < 2; p++)
                up.Rois[p] = new CRoiNet { roiStart = 10000 + p * 25000, roiEnd = 34900 + p * 25000, valid = true };
            CSweepNet sweep = new CSweepNet();
            using (CHippoSweepAnalyzerNet a = new CHippoSweepAnalyzerNet())
            {
                a.SetExperimentParameter(ep);
                a.SetUserParameter(up);
                a.Analyze(s, sweep);
            }
            sweep.SetIndex(id);
            sweep.SetPathway((int)pw);
            sweep.SetTimeStamp(time);
            // The sweep is filed under the slice's electrode by task and id.
            r.GetSlice(slice).GetElectrode().AddSweepExperiment(task, sweep, id);
        }

        [Fact]
        public void RawGrid_PlacesPlotsByPlotIdAndDoubleClickTogglesZoom()
        {
            DataPlotRawSelect raw = RawSelect();
            List<DataPlotPanel> panels = Panels(raw);
            // 15 panels: slice 16 is not selected.
            Assert.Equal(15, panels.Count);
            Assert.Equal(4, Panel(raw, 2).ID);
            // Each panel's cell comes from its plot ID, so ID 4 sits at (0, 100).
            foreach (DataPlotPanel p in panels)
                Assert.Equal(new Rectangle(p.ID % 4 * 100, p.ID / 4 * 100, 100, 100), p.Bounds);
            // Slice 1, the reference, is shown but disabled.
            Assert.False(Panel(raw, 1).Enabled);
            Assert.Equal("12", Panel(raw, 2).ChannelName);

            List<DataPlot.ZoomEventArgs> zooms = new List<DataPlot.ZoomEventArgs>();
            raw.EvtZoom += (s, e) => zooms.Add(e);
            DataPlotPanel zoomed = Panel(raw, 2);
            // The first double click enlarges the panel to the whole form, shows its toolbar and
            // hides the others; the second brings the grid back.
            DoubleClick(zoomed.plot1);
            Assert.Equal(new Rectangle(0, 0, 400, 400), zoomed.Bounds);
            Assert.True(zoomed.toolStrip1.Visible);
            Assert.Equal(new[] { zoomed }, panels.Where(p => p.Visible));
            DoubleClick(zoomed.plot1);
            Assert.Equal(new Rectangle(0, 100, 100, 100), zoomed.Bounds);
            Assert.All(panels, p => Assert.True(p.Visible));
            // One event per double click, each naming plot ID 4 at index 1.
            Assert.Equal(new[] { "True 4 1", "False 4 1" }, zooms.Select(z => z.Zoomed + " " + z.ZoomedPlotID + " " + z.ZoomedPlotIndex));

            // One slice's Y range goes to its own plot (plot ID 4, the second panel) alone.
            raw.SetYAxisScale(2, -100, 300);
            // Only slice 2's Y axis gets Min −100 and Span 400.
            Assert.Equal(new[] { 2 }, panels.Where(p => p.plot1.YAxes[0].Min == -100 && p.plot1.YAxes[0].Span == 400).Select(p => (int)p.SliceID));
            // A grid resized before its plots exist lays out nothing.
            new DataPlotRawSelect { MeaLayout = m_Layout, Rows = 4, Cols = 4 }.Size = new Size(50, 50);
        }

        [Fact]
        public void RawData_GoesToItsPathwaysChannelOfRecordedSlices_ExportOfZoomedPlot()
        {
            DataPlotRawSelect raw = RawSelect();
            // Slice 2 pathway 1 feeds channel 0 and pathway 2 channel 1; slice 3's PathwayBoth
            // data goes to channel 2; slices 1 and 16 add nothing, so the total is 3 + 1 + 2 = 6
            // points.
            raw.OnNewRawData(2, 0, PW.Pathway1, new[] { 5, -7, 9 }, 0, 0);
            raw.OnNewRawData(2, 0, PW.Pathway2, new[] { 1 }, 0, 1);
            raw.OnNewRawData(3, 0, PW.PathwayBoth, new[] { 1, 2 }, 0, 0);
            raw.OnNewRawData(1, 0, PW.Pathway1, new[] { 1 }, 0, 0);
            raw.OnNewRawData(16, 0, PW.Pathway1, new[] { 1 }, 0, 0);
            Assert.Equal(new[] { 3, 1, 0 }, Panel(raw, 2).plot1.Channels.Select(c => c.Count));
            Assert.Equal(new[] { 0, 0, 2 }, Panel(raw, 3).plot1.Channels.Select(c => c.Count));
            // Samples are spaced 0.1 apart: the third lands at x = 0.2.
            Assert.Equal(0.2, Panel(raw, 2).plot1.Channels[0].GetX(2), 9);
            Assert.Equal(6, Panels(raw).Sum(p => p.plot1.Channels.Sum(c => c.Count)));

            DoubleClick(Panel(raw, 2).plot1);
            // The export starts with the channel name, then a time and value column per channel;
            // the one-sample pathway-2 column is padded with empty cells.
            Assert.Equal(new[] { "# 12", "# Time\tPathway1\tTime\tPathway2", "0\t5\t0\t1", "0.1\t-7\t\t", "0.2\t9\t\t" },
                Export(raw, Panel(raw, 2)));
        }

        [Fact]
        public void RawSelect_ClickSomaticShiftDendriticAgainDropsFifthDropsOldest()
        {
            DataPlotRawSelect raw = RawSelect();
            int events = 0;
            // Counts the clicks on 2, 3, 2, 4, 5, 6 and 7: seven in all; the click on 8 while
            // selection is off adds none.
            raw.EvtElectrodeSelected += s => events++;
            Func<int, PlotAnnotationRectangle> mark = s => Panel(raw, s).plot1.Annotations.Rectangle["AnnotationSelect"];
            raw.EnableSelection(true);
            Click(Panel(raw, 2).plot1);
            Shift(true);
            // A click with Shift selects for the dendritic response, one without it for the
            // somatic.
            Click(Panel(raw, 3).plot1);
            Shift(false);
            Assert.Equal(new ushort[] { 2, 3 }, m_Channels.GetSelectedForMeasurement());
            Assert.Equal(new[] { enResponse.Somatic, enResponse.Dendritic }, new ushort[] { 2, 3 }.Select(s => m_Analyzer.GetAnalysisResponseBoth(s)).ToArray());
            Assert.Equal(m_UI.PlotColorScheme.SelAnnotationBrushSomatic, mark(2).Fill.Brush.SolidColor);
            Assert.Equal(m_UI.PlotColorScheme.SelAnnotationBrushDendritic, mark(3).Fill.Brush.SolidColor);
            Assert.True(mark(3).Visible);

            // Clicking a selected electrode again unselects it and hides its mark.
            Click(Panel(raw, 2).plot1);
            Assert.Equal(new ushort[] { 3 }, m_Channels.GetSelectedForMeasurement());
            Assert.False(mark(2).Visible);

            foreach (ushort s in new ushort[] { 4, 5, 6, 7 })
                Click(Panel(raw, s).plot1);
            // The fifth selection drops slice 3, the oldest, whose response goes back to
            // Undefined.
            Assert.Equal(new ushort[] { 4, 5, 6, 7 }, m_Channels.GetSelectedForMeasurement());
            Assert.Equal(enResponse.Undefined, m_Analyzer.GetAnalysisResponseBoth(3));
            Assert.False(mark(3).Visible);

            raw.EnableSelection(false);
            Click(Panel(raw, 8).plot1);
            Assert.Equal(new ushort[] { 4, 5, 6, 7 }, m_Channels.GetSelectedForMeasurement());
            Assert.Equal(7, events);
        }

        [Fact]
        public void RoiPlot_DraggingAnRoiLineSetsThatRoi_PeaksOfRecordedPhases()
        {
            CPropChannelsNet channels = Measured(2, 6);
            DataPlotRawRoi roi = Add(new DataPlotRawRoi(), channels, 2, 1);
            roi.PropDataAcqDriver = m_Acq;
            roi.PropStimulus = m_Stimulus;
            CPropAnalyzerNet analyzer = new CPropAnalyzerNet(channels, m_Analyzer, true, enDetectionMethod.dmAutomatic);
            roi.PropAnalyzer = analyzer;
            roi.CreatePlots(new[] { Color.Red, Color.Lime });
            // X runs 0..100 ms, so the ROI lines at 10 and 100 sit at a tenth of the width and at
            // the right edge.
            roi.SetXAxisScale(0, 100);
            List<DataPlotRawRoi.MouseUpROIEventArgs> ups = new List<DataPlotRawRoi.MouseUpROIEventArgs>();
            roi.MouseUpROI += (s, e) => ups.Add(e);

            Plot plot = Panels(roi)[1].plot1;
            List<RoiAnnotation> lines = plot.Annotations.OfType<RoiAnnotation>().ToList();
            Assert.Equal(new[] { 10.0, 100.0 }, lines.Take(2).Select(a => a.X));
            Assert.False(lines[2].Visible);
            int left = lines[0].GetDataViewXPixelsMin(), width = lines[0].GetDataViewXPixelsMax() - left, y = lines[0].GetDataViewYPixelsMin() + 10;
            // Drags the first line from 10 ms to 20 ms; pixel rounding puts the begin between
            // 19500 and 20000 µs.
            Raise(plot, "OnMouseDown", left + width / 10, y);
            Raise(plot, "OnMouseMove", left + width / 5, y);
            Raise(plot, "OnMouseUp", left + width / 5, y);
            int begin = analyzer.GetROIBegin(CPropAnalyzerNet.enAnDataType.rawdata, 6, 0);
            Assert.InRange(begin, 19500, 20000);
            Assert.Equal(100000, analyzer.GetROIEnd(CPropAnalyzerNet.enAnDataType.rawdata, 6, 0));
            Assert.Equal(10000, analyzer.GetROIBegin(CPropAnalyzerNet.enAnDataType.rawdata, 2, 0));
            Assert.Equal(CPropAnalyzerNet.enPropAnalyzerTask.patRawDataCursor, analyzer.GetTask());
            // One MouseUpROI for plot 1, ROI 0, with the new begin and the unchanged end.
            Assert.Equal(new[] { 1L, 0, begin, 100000 }, ups.Select(e => new long[] { e.PlotID, e.RoiID, e.T1, e.T2 }).Single());
            // Dragging the ROI's second line moves its end; its begin stays.
            Raise(plot, "OnMouseDown", left + width - 2, y);
            // Drags the second line to 80 ms.
            Raise(plot, "OnMouseMove", left + width * 4 / 5, y);
            Raise(plot, "OnMouseUp", left + width * 4 / 5, y);
            Assert.Equal(begin, analyzer.GetROIBegin(CPropAnalyzerNet.enAnDataType.rawdata, 6, 0));
            Assert.InRange(analyzer.GetROIEnd(CPropAnalyzerNet.enAnDataType.rawdata, 6, 0), 79500, 80000);

            CAnalyzerResults results = new CAnalyzerResults(channels.CreateSliceElectrodesMap());
            PlotChannelBase peaks = plot.Channels["PeakMarkerChannel1"];
            foreach (Task task in new[] { Task.HFS1, Task.TESTMODE, Task.BASELINE, Task.LTP1, Task.DRUGPHASE, Task.LTP2, Task.WASHOUT, Task.LTP3 })
            {
                // For each phase the peak channel is cleared and refilled; HFS1 is the one phase
                // that draws no peaks.
                Store(results, 6, task, 0, PW.Pathway1, 200, 0);
                peaks.Clear();
                roi.PlotDetectedPeaks(task, PW.Pathway1, 6, results, 0);
                Assert.Equal(task != Task.HFS1, peaks.Count > 0);
            }
            // The first trough, at sample 160: 10 ms pre-stimulus plus 6 ms latency.
            Assert.Equal(16, peaks.GetX(0), 6);
        }

        [Fact]
        public void ParamPlot_PointPerParameterAndPulseInPhaseColour_ClickGivesSweep_Export()
        {
            // Slice 6 again lands on the second panel.
            CPropChannelsNet channels = Measured(2, 6);
            DataPlotParam param = Add(new DataPlotParam(), channels, 2, 1);
            param.MarkerSize = 2;
            param.CreatePlots();
            CAnalyzerResults results = new CAnalyzerResults(channels.CreateSliceElectrodesMap());
            Store(results, 6, Task.BASELINE, 0, PW.Pathway1, 200, 60000000);
            Store(results, 6, Task.LTP1, 1, PW.Pathway2, 300, 120000000);
            param.PlotCompoundData(Task.BASELINE, 6, 0, 0, PW.Pathway1, CPropStimulusNet.enStimulusParadigm.spPairedPulse, results);
            param.PlotCompoundData(Task.LTP1, 6, 0, 1, PW.Pathway2, CPropStimulusNet.enStimulusParadigm.spPairedPulse, results);
            param.SwitchToSelectedParameter(6, enParameter.fEPSPAmplitude_p);
            param.ZoomToFitY();

            Plot plot = Panels(param)[1].plot1;
            Func<string, PlotChannelTrace[]> named = n => plot.Channels.Where(c => c.Name == n).Cast<PlotChannelTrace>().ToArray();
            PlotChannelTrace[] amp0 = named("EPSP Amplitude (0)"), amp1 = named("EPSP Amplitude (1)"), ratio = named("PP Ratio EPSP Amp. (0)");
            // Timestamps are in microseconds and x is in days: 60e6 µs / 8.64e10 µs per day.
            Assert.Equal(60e6 / 8.64e10, amp0[0].GetX(0), 12);
            // First-pulse amplitude 200, second-pulse 100, ratio 0.5, from the depth-200 baseline
            // sweep.
            Assert.Equal(new[] { 200, 100, 0.5 }, new[] { amp0[0].GetY(0), amp1[0].GetY(0), ratio[0].GetY(0) }.Select(v => Math.Round(v, 6)));
            Assert.Equal(new[] { 1, 1, 1, 1, 1, 1 }, amp0.Concat(amp1).Concat(ratio).Select(c => c.Count));
            Assert.Empty(named("PP Ratio EPSP Amp. (1)"));
            // The pathway-2 LTP1 sweep at 120 s goes to the second channel of each name.
            Assert.Equal(120e6 / 8.64e10, amp1[1].GetX(0), 9);
            Assert.Equal(m_UI.PlotColorScheme.ElectrodeMarkerBaseline, amp1[0][0].Marker.Fill.Brush.SolidColor);
            // The LTP1 pathway-2 ratio marker is the LTP phase colour darkened by 50.
            Assert.Equal(HSBColor.ShiftBrighness(m_UI.PlotColorScheme.ElectrodeMarkerLTPPhase, -50), ratio[1][0].Marker.Fill.Brush.SolidColor);
            // After switching to the amplitude parameter, the ratio channels are hidden and the
            // amplitude channels stay shown.
            Assert.True(amp0[1].Visible && !ratio[1].Visible);

            // The pathway-2 point of the first pulse is the latest and highest: the top right corner.
            List<DataPlotParam.DataPointClickEventArgs> clicks = new List<DataPlotParam.DataPointClickEventArgs>();
            param.EvtDataPointClicked += (s, e) => clicks.Add(e);
            PlotAnnotationBase view = plot.Annotations[0];
            // The corner of the data view nearest the 300-deep LTP1 point at 120 s.
            Raise(plot, "OnMouseClick", view.GetDataViewXPixelsMax(), view.GetDataViewYPixelsMin());
            // The click names plot 1, sweep 1 and phase LTP1.
            Assert.Equal("1 1 1 0 LTP1", clicks.Select(e => e.PlotID + " " + e.Pathway + " " + e.SweepID + " " + e.DoubleSweepID + " " + e.Phase).Single());

            DoubleClick(plot);
            string[] lines = Export(param, Panels(param)[1]);
            Assert.StartsWith("# Time\tpw1_1\tTime\tpw1_2\t", lines[1]);
            Assert.Contains("EPSP Amplitude\t\tEPSP Amplitude\t\t", lines[0]);
            // A name row, a column row and one data row, the data row as wide as the column row.
            Assert.Equal(3, lines.Length);
            Assert.Equal(lines[1].Split('\t').Length, lines[2].Split('\t').Length);
            Assert.StartsWith(60e6 / 8.64e10 + "\t", lines[2]);
        }
    }
}
