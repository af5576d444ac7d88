/*
 * Drives the whole program through its main window much as a user would, then checks both the
 * plots and the session's analyzer state. The user steps include opening the sample experiment,
 * clicking electrode plots, switching tabs and pressing buttons. Each test instance gets a fresh
 * folder that holds the sample and, through XDG_DATA_HOME, the settings the program saves. Dispose
 * closes the window and removes the folder. Private fields and protected handlers are reached by
 * reflection, including Mono's X11 keyboard state for Shift-clicks. Modal dialogs would block the
 * test thread, so Modal handles them from a timer that ticks inside the dialog's own message loop.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using DataPlotCtrl;
using HippoDataNetDll;
using Iocomp.Classes;
using LayoutViewCtrl;
using LTPAnalyzerGlobal;
using LTP_Analyzer;
using LTPPropNetDll;
using PlotPanelCtrl;
using SweepAnalyzerNetDll;
using Xunit;
using Plot = Iocomp.Instrumentation.Plot.Plot;
using Task = LTPPropNetDll.CPropTaskNet.enTask;

namespace LTPAnalyzer.Tests
{
    /// <summary>
    /// The program on its main window, used as a user does, with the sample experiment
    /// (SampleExperiment) written to a fresh folder; the per-file settings go to that folder too.
    /// </summary>
    public class LTPAnalyzerTests : IDisposable
    {
        /// <summary>
        /// Finds members of any visibility, instance or static, for the reflection helpers.
        /// </summary>
        const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
        /// <summary>
        /// Slice ids in the sample; slices 6 and 7 appear as electrodes 22 and 23.
        /// </summary>
        const ushort Dendritic = 6, Somatic = 7, Flat = 8;
        readonly string m_Dir = Path.Combine(Path.GetTempPath(), "LTPAnalyzerTests" + Guid.NewGuid().ToString("N"));
        readonly string m_File;
        /// <summary>
        /// Field initializers run before the constructor body, so the window exists before
        /// XDG_DATA_HOME is set; the save test still finds its settings file under m_Dir.
        /// </summary>
        readonly MainForm m_Form = new MainForm();

        public LTPAnalyzerTests()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", m_Dir);
            m_File = SampleExperiment.Write(m_Dir, Guid.NewGuid().ToString());
            m_Form.Show();
        }

        public void Dispose()
        {
            m_Form.Dispose();
            Directory.Delete(m_Dir, true);
        }

        /// <summary>
        /// Reads a field of the object's runtime type by name, whatever its visibility; with an
        /// unknown name GetField returns null and the call throws.
        /// </summary>
        static object Field(object o, string name)
        {
            return o.GetType().GetField(name, Any).GetValue(o);
        }

        /// <summary>Runs action while a timer handles the modal dialog it opens (closes it by default); returns the dialog's message or title.</summary>
        static string Modal(Action action, Action<Form> handle = null)
        {
            string text = null;
            // A Windows Forms timer ticks on the UI thread, and a modal dialog runs its own
            // message loop there, so the ticks keep coming while action waits for the dialog.
            using (Timer timer = new Timer { Interval = 200 })
            {
                timer.Tick += delegate
                {
                    // The last open modal form is the newest dialog; until one appears, a tick
                    // does nothing.
                    Form dialog = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal);
                    if (dialog == null)
                        return;
                    // Stopping at once means only the first dialog is handled; if action opens
                    // none, the timer ticks until it is disposed and the result is null.
                    timer.Stop();
                    // Mono's message box keeps its message in the private field msgbox_text; other
                    // dialogs give their title instead.
                    FieldInfo message = dialog.GetType().GetField("msgbox_text", Any);
                    text = message != null ? (string)message.GetValue(dialog) : dialog.Text;
                    (handle ?? (d => d.Close()))(dialog);
                };
                timer.Start();
                action();
            }
            return text;
        }

        static DataPlotPanel Panel(DataPlot plot, ushort slice)
        {
            // Single throws if a slice has no panel or more than one.
            return plot.Controls.OfType<DataPlotPanel>().Single(p => p.SliceID == slice);
        }

        static void Raise(Control c, string handler, int x = 0, int y = 0)
        {
            // The handler is looked up on Control but invoked virtually, so the control's own
            // override runs, with a left single click at (x, y).
            typeof(Control).GetMethod(handler, Any).Invoke(c, new object[] { new MouseEventArgs(MouseButtons.Left, 1, x, y, 0) });
        }

        /// <summary>Clicks the electrode's raw plot, with Shift held down (in Mono's X11 keyboard state) or not.</summary>
        void Click(ushort slice, bool shift = false)
        {
            // 0x80 is the pressed bit in the X11 key state table, so modifier checks during the
            // click see Shift; it is cleared right after, so later clicks are plain.
            object keyboard = typeof(Control).Assembly.GetType("System.Windows.Forms.XplatUIX11").GetField("Keyboard", Any).GetValue(null);
            ((byte[])Field(keyboard, "key_state_table"))[(int)Keys.ShiftKey] = (byte)(shift ? 0x80 : 0);
            Raise(Panel(m_Form.RawDataPlotSelect, slice).plot1, "OnClick");
            ((byte[])Field(keyboard, "key_state_table"))[(int)Keys.ShiftKey] = 0;
        }

        /// <summary>Opens the sample, selects the electrodes (dendritic with Shift) and goes to the analyzer tab.</summary>
        void Analyze(params ushort[] slices)
        {
            Assert.True(m_Form.OpenFile(m_File));
            m_Form.buttonSelectElectrodes.PerformClick();
            // Shift picks dendritic analysis: the selection test finds shift-clicked electrode 10
            // Dendritic and plainly clicked 7 Somatic.
            foreach (ushort slice in slices)
                Click(slice, slice == Dendritic || slice == Flat);
            m_Form.tabControl.SelectedTab = m_Form.tabAnalyzer;
        }

        CPulseNet Pulse(ushort slice, Task task, int sweepId, int pulse = 0)
        {
            return m_Form.Session.AnalyzerResults.GetSlice(slice).GetElectrode().GetSweepExperiment(task, sweepId).GetPulse(pulse);
        }

        /// <summary>The points of the parameter's channel of pathway 1, pulse 0, in the slice's parameter plot.</summary>
        double[] Points(ushort slice, enParameter param)
        {
            // The channel's name is the parameter name plus " (0)", and First throws if that
            // parameter is not plotted.
            PlotChannelBase channel = Panel(m_Form.ParamPlot, slice).plot1.Channels.First(c => c.Name == CLTPAnalyzerGlobal.GetParamName(param) + " (0)");
            return Enumerable.Range(0, channel.Count).Select(i => channel.GetY(i)).ToArray();
        }

        /// <summary>Sum of the absolute second differences: how rough the slice's pathway-1 trace is.</summary>
        double Roughness(ushort slice)
        {
            PlotChannelBase trace = Panel(m_Form.RawDataPlotSelect, slice).plot1.Channels[0];
            double sum = 0;
            // Ten samples are skipped at each end. Samples alternating between +100 and -100, for
            // example, add 400 per point.
            for (int i = 10; i < trace.Count - 10; i++)
                sum += Math.Abs(trace.GetY(i + 1) - 2 * trace.GetY(i) + trace.GetY(i - 1));
            return sum;
        }

        [Fact]
        public void Start_OpensTheWindow_MissingAssemblyIsReportedByFileName()
        {
            Assert.True(m_Form.Visible);
            Assert.Equal(new[] { "Raw data", "Analyzer" }, m_Form.tabControl.TabPages.Cast<TabPage>().Select(t => t.Text));

            string copy = Path.Combine(m_Dir, "bin");
            Directory.CreateDirectory(copy);
            // Copies every dll and exe of the test binaries, so the program runs from a folder
            // that lacks only HippoDataNetDll.dll.
            foreach (string file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory).Where(f => f.EndsWith(".dll") || f.EndsWith(".exe")))
                File.Copy(file, Path.Combine(copy, Path.GetFileName(file)));
            File.Delete(Path.Combine(copy, "HippoDataNetDll.dll"));
            ProcessStartInfo start = new ProcessStartInfo("mono", Path.Combine(copy, "LTPAnalyzer.exe")) { UseShellExecute = false, RedirectStandardOutput = true };
            // Routes Trace output to standard output, where the test reads the first line.
            start.EnvironmentVariables["MONO_TRACE_LISTENER"] = "Console.Out";
            using (Process program = Process.Start(start))
            {
                // Program.Main writes the file name, then shows it in a message box that waits for OK.
                System.Threading.Tasks.Task<string> line = program.StandardOutput.ReadLineAsync();
                // The wait for the first line lasts at most 60 s, and the program is killed either
                // way.
                line.Wait(60000);
                program.Kill();
                // The line begins with the missing assembly's full name.
                Assert.StartsWith("HippoDataNetDll, Version=", line.Result);
            }
        }

        [Fact]
        public void Open_LaysOutTheGridAndThePhases()
        {
            Assert.True(m_Form.OpenFile(m_File));
            DataPlotRawSelect raw = m_Form.RawDataPlotSelect;
            // The grid is 4 by 4, but only slices 6, 7, 8, 10, 11 and 12 get a panel.
            Assert.Equal(new[] { 4, 4 }, new[] { raw.Rows, raw.Cols });
            Assert.Equal(new ushort[] { 6, 7, 8, 10, 11, 12 }, raw.Controls.OfType<DataPlotPanel>().Select(p => p.SliceID).OrderBy(s => s));
            Assert.Equal("22", Panel(raw, Dendritic).ChannelName);
            Assert.Equal(new object[] { Task.BASELINE, Task.LTP1 }, m_Form.comboPhase.Items.Cast<object>());
            // One entry per sweep pair: each phase holds 2 * Sweeps records, one per pathway, as
            // the ids in the run test show.
            Assert.Equal(SampleExperiment.Sweeps, m_Form.comboSweep.Items.Count);
            Assert.True(m_Form.menuFileSaveSettings.Enabled);
        }

        [Fact]
        public void Open_EachErrorIsReportedAndNothingOpens()
        {
            string garbage = Path.Combine(m_Dir, "garbage.xml");
            File.WriteAllText(garbage, "not an experiment");
            // Each failure is reported in a modal dialog, and Modal must get text from it.
            Assert.NotNull(Modal(() => Assert.False(m_Form.OpenFile(garbage))));

            XmlDocument doc = new XmlDocument();
            // The header is the root's first element; a layout the catalogue lacks must make the
            // open fail, with the message naming it.
            doc.Load(m_File);
            ((XmlElement)doc.DocumentElement.FirstChild).SetAttribute("Layout", "Grid 9x9");
            string unknownLayout = Path.Combine(m_Dir, "layout.xml");
            doc.Save(unknownLayout);
            Assert.Contains("Grid 9x9", Modal(() => Assert.False(m_Form.OpenFile(unknownLayout))));

            string catalogue = Path.Combine(AppPaths.CommonDataDirectory(), "Configurations.xml");
            // Moving the shipped configuration catalogue away makes even the valid sample fail;
            // finally puts it back, since every test reads the same CommonData.
            File.Move(catalogue, catalogue + ".away");
            try
            {
                Assert.NotNull(Modal(() => Assert.False(m_Form.OpenFile(m_File))));
            }
            finally
            {
                File.Move(catalogue + ".away", catalogue);
            }
            // None of the three attempts leaves anything open: the title, the phases and the save
            // menu are as they were.
            Assert.Equal("LTP Analyzer", m_Form.Text);
            Assert.Empty(m_Form.comboPhase.Items);
            Assert.False(m_Form.menuFileSaveSettings.Enabled);
        }

        [Fact]
        public void Browse_ASweepShowsItsSmoothedTraces_AxisPresetsApply()
        {
            Assert.True(m_Form.OpenFile(m_File));
            m_Form.comboPhase.SelectedItem = Task.LTP1;
            // Sweep index 2 of LTP1 is the same sweep that ReadSweep reads below with index 2 and
            // both pathways.
            m_Form.comboSweep.SelectedIndex = 2;
            Plot plot = Panel(m_Form.RawDataPlotSelect, Dendritic).plot1;
            CHippoDataReaderNet reader = new CHippoDataReaderNet();
            reader.SetFilename(m_File);
            reader.ReadParameterFile();
            reader.OpenRawDataFiles();
            int[] samples;
            long time;
            int id;
            reader.ReadSweep(Dendritic, Task.LTP1, 2, true, out samples, out time, out id);
            reader.CloseRawDataFiles();
            // Both channels of the panel hold one point per sample.
            Assert.Equal(new[] { SampleExperiment.Samples, SampleExperiment.Samples }, new[] { plot.Channels[0].Count, plot.Channels[1].Count });
            // Smoothed: close to the samples, yet much less rough.
            double[] trace = Enumerable.Range(0, samples.Length).Select(i => plot.Channels[0].GetY(i)).ToArray();
            // Between samples 10 and 489 the mean distance to the raw samples is 1 to 10 µV:
            // smoothed, but not far off.
            Assert.InRange(Enumerable.Range(10, 480).Average(i => Math.Abs(trace[i] - samples[i])), 1, 10);
            // The trace's roughness is at most half that of the raw samples.
            Assert.InRange(Roughness(Dendritic), 0, 0.5 * Enumerable.Range(10, 480).Sum(i => Math.Abs(samples[i + 1] - 2 * samples[i] + samples[i - 1])));

            m_Form.comboXAxisRaw.SelectedIndex = 0;
            m_Form.comboYAxisRaw.SelectedIndex = 4;
            // X preset 0 shows 0 to 10, and Y preset 4 shows -5000 to 5000.
            Assert.Equal(new[] { 0.0, 10, -5000, 10000 }, new[] { plot.XAxes[0].Min, plot.XAxes[0].Span, plot.YAxes[0].Min, plot.YAxes[0].Span });
        }

        [Fact]
        public void LayoutView_MarksTheStimulationElectrodesOfBothPathways()
        {
            Assert.True(m_Form.OpenFile(m_File));
            LayoutView view = (LayoutView)m_Form.layoutView;
            // The view's private state: the layout entries, plus one selection state per entry,
            // indexed like the layout.
            LayoutNet[] layout = (LayoutNet[])Field(view, "CurrentLayout");
            CPropChannelsNet.enSelStates[] states = (CPropChannelsNet.enSelStates[])Field(view, "SelStates");
            Assert.Equal(16, layout.Length);
            Func<int, CPropChannelsNet.enSelStates> state = electrode => states[m_Form.Session.MeaLayout.GetMeaLayoutIndex(electrode)];
            // Electrodes 12 and 43 are marked left and right, 13 is a plain electrode and 22 shows
            // as empty.
            Assert.Equal(CPropChannelsNet.enSelStates.SSSelectedLeft, state(12));
            Assert.Equal(CPropChannelsNet.enSelStates.SSSelectedRight, state(43));
            Assert.Equal(new[] { CPropChannelsNet.enSelStates.SSNormal, CPropChannelsNet.enSelStates.SSEmpty }, new[] { state(13), state(22) });
            // The left marks use the colour scheme's StimSelectionLeft.
            Assert.Equal(m_Form.Session.UserInterface.ViewColorScheme.StimSelectionLeft, Field(view, "SelColor1"));
        }

        [Fact]
        public void Select_UpToFourElectrodes_AFifthDropsTheOldest()
        {
            Assert.True(m_Form.OpenFile(m_File));
            Click(Dendritic);
            // Before the select button is pressed, a click selects nothing.
            Assert.Empty(m_Form.Session.Channels.GetSelectedForMeasurement());
            m_Form.buttonSelectElectrodes.PerformClick();
            Click(Dendritic, true);
            Click(Somatic);
            Click(10, true);
            Click(11);
            Click(Flat);
            // Five electrodes are clicked and four kept, so 6, the first one, is dropped.
            Assert.Equal(new ushort[] { 7, 8, 10, 11 }, m_Form.Session.Channels.GetSelectedForMeasurement().OrderBy(s => s));
            CPropAnalyzerNet analyzer = m_Form.Session.Analyzer;
            // Dropping 6 also resets its response to Undefined; 7, clicked plainly, is Somatic,
            // and 10, shift-clicked, is Dendritic.
            Assert.Equal(new[] { enResponse.Undefined, enResponse.Somatic, enResponse.Dendritic },
                new ushort[] { Dendritic, Somatic, 10 }.Select(s => analyzer.GetAnalysisResponseBoth(s)).ToArray());
        }

        [Fact]
        public void AnalyzerTab_PlotsTheSelectedElectrodes_DraggedRoiRedetectsTheSweep()
        {
            Analyze(Dendritic, Somatic);
            // There is one ROI panel per selected electrode, in selection order, and one
            // parameter-plot row for each.
            Assert.Equal(new ushort[] { 6, 7 }, m_Form.RoiPlot.Controls.OfType<DataPlotPanel>().Select(p => p.SliceID));
            Assert.Equal(2, m_Form.ParamPlot.Rows);
            Plot plot = Panel(m_Form.RoiPlot, Dendritic).plot1;
            // Entering the tab already detects the shown sweep, so peak markers are plotted.
            Assert.True(plot.Channels["PeakMarkerChannel1"].Count > 0);
            Assert.Equal(new object[] { "22", "23" }, m_Form.comboElectrode.Items.Cast<object>());

            // The first ROI begins at the stimulus (10 ms); dragged past the trough (~14 ms) the trough moves.
            int before = Pulse(Dendritic, Task.BASELINE, 0).GetfEPSP().Latency;
            List<RoiAnnotation> lines = plot.Annotations.OfType<RoiAnnotation>().ToList();
            // Maps milliseconds to pixels on the assumption that the data view spans 0 to 50 ms
            // across its width; 10 ms, for example, lies a fifth of the way in.
            Func<double, int> pixel = ms => (int)(lines[0].GetDataViewXPixelsMin() + (lines[0].GetDataViewXPixelsMax() - lines[0].GetDataViewXPixelsMin()) * ms / 50);
            int y = lines[0].GetDataViewYPixelsMin() + 10;
            // Pressing at 10 ms grabs the first ROI line at the stimulus, and moving to 20 ms
            // drags it there.
            Raise(plot, "OnMouseDown", pixel(10), y);
            Raise(plot, "OnMouseMove", pixel(20), y);
            Raise(plot, "OnMouseUp", pixel(20), y);
            // ROI times are in µs, so 20 ms comes out near 20000.
            Assert.InRange(m_Form.Session.Analyzer.GetROIBegin(CPropAnalyzerNet.enAnDataType.rawdata, Dendritic, 0), 19000, 21000);
            Assert.InRange(before, 3000, 5000);
            // With the ROI now starting 10 ms after the stimulus, the latency is above 9000 µs,
            // where it was 3000 to 5000 before.
            Assert.True(Pulse(Dendritic, Task.BASELINE, 0).GetfEPSP().Latency > 9000);
        }

        [Fact]
        public void Run_DetectsEverySweep_PlotsAPointPerSweep_StopEndsIt()
        {
            Analyze(Dendritic, Somatic);
            m_Form.buttonRun.PerformClick();
            // A finished run leaves the progress bar full.
            Assert.Equal(m_Form.progressBar.Maximum, m_Form.progressBar.Value);
            // fEPSPs of electrode 22 (0.77 of 600 µV to pathway 1, 0.6 to pathway 2), 1.4 times larger
            // to the second pulse, 1.6 times larger (pathway 1) in LTP1.
            Func<Task, int, int, double> amplitude = (task, id, pulse) => Pulse(Dendritic, task, id, pulse).GetfEPSP().Amplitude;
            for (int n = 0; n < SampleExperiment.Sweeps; n++)
            {
                // Even ids are pathway 1 and odd ids pathway 2: 0.77 * 600 = 462 lies in 400-500,
                // and 0.6 * 600 = 360 lies in 320-400.
                Assert.InRange(amplitude(Task.BASELINE, 2 * n, 0), 400, 500);
                Assert.InRange(amplitude(Task.BASELINE, 2 * n + 1, 0), 320, 400);
                Assert.InRange(amplitude(Task.BASELINE, 2 * n, 1) / amplitude(Task.BASELINE, 2 * n, 0), 1.3, 1.5);
                // 1.6 * 462 ≈ 739, which lies in 650-800.
                Assert.InRange(amplitude(Task.LTP1, 2 * n, 0), 650, 800);
                Assert.True(Pulse(Somatic, Task.LTP1, 2 * n).GetMaxPopSpike().Amplitude > 500);
            }
            // Pathway-1 points of both phases: Sweeps from BASELINE plus Sweeps from LTP1.
            Assert.Equal(2 * SampleExperiment.Sweeps, Points(Dendritic, enParameter.fEPSPSlope1090_p).Length);
            Assert.Equal(2 * SampleExperiment.Sweeps, Points(Somatic, enParameter.PopSpException_p).Length);
            // The run ends on the last phase and its last sweep.
            Assert.Equal(new object[] { Task.LTP1, SampleExperiment.Sweeps }, new[] { m_Form.comboPhase.SelectedItem, m_Form.comboSweep.SelectedItem });

            // A second run, and a stopped one, leave the ROI plot on the named sweep, detected, with its markers.
            int last = 2 * SampleExperiment.Sweeps - 2;
            Action namedSweepShown = () => Assert.Equal((double)Pulse(Dendritic, Task.LTP1, last).GetResponses()[0].FirstPeak.Amp,
                Panel(m_Form.RoiPlot, Dendritic).plot1.Channels["PeakMarkerChannel1"].GetY(0));
            m_Form.buttonRun.PerformClick();
            namedSweepShown();

            // Clicking Stop from the first SweepCompleted stops the run after one sweep.
            m_Form.Session.SweepCompleted += delegate { m_Form.buttonStop.PerformClick(); };
            m_Form.buttonRun.PerformClick();
            Assert.Equal(1, m_Form.progressBar.Value);
            // The stopped run detected no LTP1 sweep; only the named one (both pathways) is detected after it.
            List<CSweepNet> ltp1 = m_Form.Session.AnalyzerResults.GetSlice(Dendritic).GetElectrode().m_Sweeps[Task.LTP1];
            // The LTP1 results of the two earlier full runs are gone as well.
            Assert.Equal(new[] { last, last + 1 }, Enumerable.Range(0, ltp1.Count).Where(i => ltp1[i] != null));
            namedSweepShown();
        }

        [Fact]
        public void RelativeValues_AgainstTheBaselinePhase_AndBackToAbsolute()
        {
            Analyze(Dendritic, Somatic);
            m_Form.buttonRun.PerformClick();
            double[] absolute = Points(Somatic, enParameter.PopSpException_p);
            m_Form.buttonRelative.PerformClick();
            double[] relative = Points(Somatic, enParameter.PopSpException_p);
            // The first five points are the baseline phase's; each is divided by their mean, so
            // they average exactly 1.
            Assert.Equal(1, relative.Take(5).Average(), 6);
            // LTP1 pop spikes come out at about 1.45 to 1.75 times the baseline.
            Assert.InRange(relative.Skip(5).Average(), 1.45, 1.75);
            // Point 3, for example, is its absolute value over the mean of the first five.
            Assert.Equal(absolute[3] / absolute.Take(5).Average(), relative[3], 6);
            Plot plot = Panel(m_Form.ParamPlot, Somatic).plot1;
            PlotAnnotationText name = plot.Annotations.OfType<RelValueAnnotation>().Single();
            Assert.True(name.Visible);
            Assert.Equal("Baseline Phase: BASELINE", name.Text);

            m_Form.buttonRelative.PerformClick();
            // Switching back restores the absolute values exactly.
            Assert.Equal(absolute, Points(Somatic, enParameter.PopSpException_p));
            Assert.False(name.Visible);
        }

        [Fact]
        public void Parameters_SwitchWithTheirYPreset_APointShowsItsSweep()
        {
            Analyze(Dendritic, Somatic);
            m_Form.buttonRun.PerformClick();
            // The combo's index is the enParameter value.
            m_Form.comboParamSomatic.SelectedIndex = (int)enParameter.PopSpLatency_p;
            Plot somatic = Panel(m_Form.ParamPlot, Somatic).plot1, dendritic = Panel(m_Form.ParamPlot, Dendritic).plot1;
            // Only the somatic plot switches; the dendritic one keeps EPSP Slope 10/90.
            Assert.Equal(new[] { "PS Latency (0)", "PS Latency (1)" }, somatic.Channels.Where(c => c.Visible).Select(c => c.Name).Distinct());
            Assert.Equal("EPSP Slope 10/90 (0)", dendritic.Channels.First(c => c.Visible).Name);
            // Choosing the parameter also selects its Y preset, 0 - 10 ms.
            Assert.Equal("0 - 10 ms", m_Form.comboYAxisSomatic.Text);
            Assert.Equal(new[] { 0.0, 10 }, new[] { somatic.YAxes[0].Min, somatic.YAxes[0].Span });
            // Every latency point (ms) lies inside its preset's range.
            Action<Plot> insidePreset = plot => Assert.All(plot.Channels.Where(c => c.Visible).SelectMany(c => Enumerable.Range(0, c.Count).Select(c.GetY)),
                y => Assert.InRange(y, plot.YAxes[0].Min, plot.YAxes[0].Min + plot.YAxes[0].Span));
            insidePreset(somatic);
            m_Form.comboYAxisDendritic.SelectedIndex = 8;
            // Y preset 8 of the dendritic plot shows -2 to 2.
            Assert.Equal(new[] { -2.0, 4 }, new[] { dendritic.YAxes[0].Min, dendritic.YAxes[0].Span });
            int index = 0;
            Assert.Equal(enParameter.PopSpLatency_p, m_Form.GetSelectedParamSomatic(ref index));

            // The third point of pathway 1: BASELINE, sweep 3.
            PlotChannelTrace channel = (PlotChannelTrace)somatic.Channels.First(c => c.Visible && c.Count > 0);
            // Plot's private XPixel and YPixel turn data values into pixels; they return a boxed
            // float, which must be unboxed as float before the cast to int.
            Func<string, double, int> pixel = (axis, v) => (int)(float)typeof(Plot).GetMethod(axis, Any).Invoke(somatic, new object[] { v });
            Raise(somatic, "OnMouseClick", pixel("XPixel", channel.GetX(2)), pixel("YPixel", channel.GetY(2)));
            // Clicking the point selects its phase and sweep in the browsing combos.
            Assert.Equal(new object[] { Task.BASELINE, 3 }, new[] { m_Form.comboPhase.SelectedItem, m_Form.comboSweep.SelectedItem });
            m_Form.comboParamDendritic.SelectedIndex = (int)enParameter.fEPSPLatency_p;
            // The dendritic latency gets the same 0 - 10 ms preset, and all of its points fit in
            // it.
            Assert.Equal("0 - 10 ms", m_Form.comboYAxisDendritic.Text);
            insidePreset(dendritic);
        }

        [Fact]
        public void FilterSettings_ChangeTheSmoothing()
        {
            Assert.True(m_Form.OpenFile(m_File));
            double before = Roughness(Dendritic);
            // Picking 16 in the dialog's m_lbxOrder and pressing button1 sets the interval to 16,
            // while the order stays 2.
            Modal(() => m_Form.menuFileFilterSettings.PerformClick(), dialog =>
            {
                ((ComboBox)Field(dialog, "m_lbxOrder")).SelectedItem = 16;
                ((Button)Field(dialog, "button1")).PerformClick();
            });
            Assert.Equal(new[] { 16, 2 }, new[] { m_Form.Session.Filter.GetInterval(), m_Form.Session.Filter.GetOrder() });
            // An interval of 16 at least halves the trace's roughness.
            Assert.InRange(Roughness(Dendritic), 0, before / 2);

            // With ClipAtEdge the samples without a full window keep their raw values; the rest are smoothed.
            string ini = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CommonData", "Results.ini");
            string text = File.ReadAllText(ini);
            // Results.ini is read when SmoothingFilter is constructed; it is restored in finally
            // right after, so only this instance sees ClipAtEdge.
            File.WriteAllText(ini, text.Replace("ClipAtEdge = false", "ClipAtEdge = true"));
            SmoothingFilter filter;
            try { filter = new SmoothingFilter(); }
            finally { File.WriteAllText(ini, text); }
            filter.Configure(4, 2);
            CPropChannelsNet channels = new CPropChannelsNet();
            channels.SetSelect(Dendritic, true);
            ChannelAcquisition frame = new ChannelAcquisition();
            // A bare acquisition frame with only slice 6 selected, since the filter smooths one
            // stored slice.
            frame.ConfigureAcquisition(channels, new CPropDataAcqDriverNet());
            int[] raw = Enumerable.Range(0, 1000).Select(i => i % 2 == 0 ? 100 : -100).ToArray();
            frame.StoreSweepData(Dendritic, raw, raw.Length, 0, 0, false);
            filter.SmoothSlice(Dendritic, frame);
            int[] smoothed = frame.GetSliceSmoothed(Dendritic);
            // With interval 4, the samples at indexes 0-3 and 996-999 lack a full window.
            Assert.Equal(raw.Take(4).Concat(raw.Skip(996)), smoothed.Take(4).Concat(smoothed.Skip(996)));
            Assert.All(smoothed.Skip(4).Take(992), v => Assert.InRange(v, -50, 50));
        }

        [Fact]
        public void NoiseThreshold_OfAnElectrodeDecidesValidity()
        {
            Analyze(Flat);
            Func<bool> valid = () => Pulse(Flat, Task.BASELINE, 0).GetfEPSP().Valid;
            m_Form.comboThreshold.SelectedIndex = 0;
            // Combo index n sets threshold n + 1: index 0 gives 1, and index 19 gives 20.
            Assert.Equal(1, m_Form.Session.Analyzer.GetNoiseThreshold(Flat, 1));
            Assert.True(valid());
            m_Form.comboThreshold.SelectedIndex = 19;
            Assert.Equal(20, m_Form.Session.Analyzer.GetNoiseThreshold(Flat, 0));
            // The flat sweep's fEPSP passes a threshold of 1 but not one of 20.
            Assert.False(valid());
        }

        [Fact]
        public void SavedSettings_ComeBackWhenTheFileIsOpenedAgain()
        {
            Analyze(Dendritic, Somatic);
            // Electrode index 1 is 23, slice 7, so the threshold set below applies to the somatic
            // electrode.
            m_Form.comboElectrode.SelectedIndex = 1;
            m_Form.comboThreshold.Text = "7";
            m_Form.comboThreshold.SelectedIndex = 6;
            m_Form.comboParamSomatic.SelectedIndex = 2;
            // The ROI is set on the session directly, in µs: 12 to 28 ms.
            m_Form.Session.Analyzer.SetROI(CPropAnalyzerNet.enAnDataType.rawdata, Dendritic, 0, 12000, 28000);
            m_Form.menuFileSaveSettings.PerformClick();
            // Settings are saved under LTPAnalyzer in the XDG_DATA_HOME folder, as one file named
            // after the sample.
            Assert.Single(Directory.GetFiles(Path.Combine(m_Dir, "LTPAnalyzer"), SampleExperiment.Name + "_*.xml"));

            // The program started again.
            using (MainForm form = new MainForm())
            {
                form.Show();
                Assert.True(form.OpenFile(m_File));
                CPropAnalyzerNet analyzer = form.Session.Analyzer;
                // A new window reads back the threshold, the ROI and the parameter when it opens
                // the same file.
                Assert.Equal(7, analyzer.GetNoiseThresholdBoth(Somatic));
                Assert.Equal(new[] { 12000, 28000 }, new[] { analyzer.GetROIBegin(CPropAnalyzerNet.enAnDataType.rawdata, Dendritic, 0), analyzer.GetROIEnd(CPropAnalyzerNet.enAnDataType.rawdata, Dendritic, 0) });
                Assert.Equal(2, form.comboParamSomatic.SelectedIndex);
            }

            // A threshold saved under a comma decimal separator reads back under a point.
            m_Form.Session.Analyzer.SetNoiseThresholdBoth(Dendritic, 2.5);
            CultureInfo culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            System.Threading.Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            // The culture is switched only around the save; finally restores it, so the reading
            // window runs under the original one.
            try { m_Form.menuFileSaveSettings.PerformClick(); }
            finally { System.Threading.Thread.CurrentThread.CurrentCulture = culture; }
            using (MainForm form = new MainForm())
            {
                form.Show();
                Assert.True(form.OpenFile(m_File));
                Assert.Equal(2.5, form.Session.Analyzer.GetNoiseThresholdBoth(Dendritic));
            }

            // Electrodes measured without an ROI: each entry holds only its id, and the file still reads back.
            string file = Path.Combine(m_Dir, "noRois.xml");
            CPropChannelsNet channels = new CPropChannelsNet();
            channels.SetSelectForMeasurement(Dendritic, true);
            AnalyzerConfigFile config = new AnalyzerConfigFile { PropChannels = channels, PropAnalyzer = new CPropAnalyzerNet(channels, null, true, enDetectionMethod.dmAutomatic) };
            CPropUIConfigOffline ui = new CPropUIConfigOffline();
            ui.ParamSelectSomatic.ParamSelectIndex = 2;
            config.ChannelSettings.SetUiConfig(ui);
            // Saved and read back through AnalyzerConfigFile alone, without the window.
            config.SaveConfig(file);
            AnalyzerConfigFile loaded = new AnalyzerConfigFile();
            Assert.True(loaded.LoadConfig(file));
            Assert.Equal(2, loaded.ChannelSettings.UiConfig.ParamSelectSomatic.ParamSelectIndex);
            Assert.Empty(loaded.ChannelSettings.ParamSets);
        }

        [Fact]
        public void SettingsTree_ShowsTheExperimentFile()
        {
            Assert.True(m_Form.OpenFile(m_File));
            TreeNode root = null;
            Modal(() => m_Form.menuFileSettingsTree.PerformClick(), dialog =>
            {
                // The dialog's private treeView, whose root node is the document element.
                root = ((TreeView)Field(dialog, "treeView")).Nodes[0];
                dialog.Close();
            });
            Assert.Equal("LTPExperiment", root.Text);
            // A section without child elements shows its XML.
            Assert.StartsWith("<XmlFileHeader Version=\"4\"", root.Nodes[0].Text);
            // Exactly one section starting with "Drug" has child nodes, and it shows its element
            // name.
            Assert.Equal("DrugRecording", root.Nodes.Cast<TreeNode>().Single(n => n.Nodes.Count > 0 && n.Text.StartsWith("Drug")).Text);
        }

        [Fact]
        public void Export_TheZoomedRoiPlotWritesItsTraces()
        {
            Analyze(Dendritic);
            DataPlotPanel panel = Panel(m_Form.RoiPlot, Dendritic);
            // Double-clicking zooms the plot panel, which then shows the tool strip with the
            // export button.
            Raise(panel.plot1, "OnDoubleClick");
            Assert.True(panel.toolStrip1.Visible);
            // Presetting the private save dialog's FileName makes accepting it write into the test
            // folder.
            string export = Path.Combine(m_Dir, "export.txt");
            ((SaveFileDialog)typeof(DataPlot).GetField("saveFileDialog1", Any).GetValue(m_Form.RoiPlot)).FileName = export;
            // The save dialog is modal, so Modal accepts it through its AcceptButton.
            Modal(() => panel.tsbExportAscii.PerformClick(), dialog => dialog.AcceptButton.PerformClick());
            string[] lines = File.ReadAllLines(export);
            Assert.Equal(new[] { "# 22", "# Time\tPathway1\tTime\tPathway2" }, lines.Take(2));
            // Two header lines, the channel name and the column titles, then one line per sample.
            Assert.Equal(2 + SampleExperiment.Samples, lines.Length);
        }
    }
}
