/*
 * The main window of the LTP Analyzer, opened by Program.Main. AnalysisSession does the work and
 * calls back RoiPlot, RawDataPlotSelect, ParamPlot and the selection members below. Above both tabs:
 * the phase and sweep shown, the raw X / Y axis presets and the electrode selection switch (while it
 * is on, a click selects an electrode somatic, Shift-click dendritic; while it is off, a double-click
 * zooms a plot, whose Export ASCII button then writes its data). The raw-data tab holds the raw grid
 * and the MEA layout; the analyzer tab the ROI and parameter plots, run / stop with progress,
 * absolute or relative values, the parameter shown for somatic and dendritic electrodes with its Y
 * preset, and the noise threshold of a measured electrode.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

using DataPlotCtrl;
using HippoDataNetDll;
using LayoutViewCtrl;
using LTPAnalyzerGlobal;
using LTPPropNetDll;

[assembly: InternalsVisibleTo("LTPAnalyzer.Tests")]

namespace LTP_Analyzer
{
    public class MainForm : Form
    {
        internal MenuStrip menuStrip;
        internal ToolStripMenuItem menuFile;
        internal ToolStripMenuItem menuFileOpen;
        internal ToolStripMenuItem menuFileSaveSettings;
        internal ToolStripMenuItem menuFileSettingsTree;
        internal ToolStripMenuItem menuFileFilterSettings;
        internal ToolStripMenuItem menuFileExit;
        internal ToolStripMenuItem menuReport;

        internal ToolStrip toolStripNavigation;
        internal ToolStripComboBox comboPhase;
        internal ToolStripComboBox comboSweep;
        internal TSComboBoxXAxisRaw comboXAxisRaw;
        internal TSComboBoxYAxisRaw comboYAxisRaw;
        internal ToolStripButton buttonSelectElectrodes;

        internal TabControl tabControl;
        internal TabPage tabRawData;
        internal TabPage tabAnalyzer;
        internal Control layoutView;

        internal ToolStrip toolStripRun;
        internal ToolStripButton buttonRun;
        internal ToolStripButton buttonStop;
        internal ToolStripProgressBar progressBar;
        internal ToolStripButton buttonRelative;
        internal ToolStripComboBox comboElectrode;
        internal ToolStripComboBox comboThreshold;
        internal ToolStrip toolStripParams;
        internal ToolStripComboBox comboParamSomatic;
        internal TSComboBoxYAxisParam comboYAxisSomatic;
        internal ToolStripComboBox comboParamDendritic;
        internal TSComboBoxYAxisParam comboYAxisDendritic;

        // The plots and the layout view are held as Control and the parameters by number: on Mono a field
        // of a type from a missing assembly fails the start before Program.Main can report the file.
        private Control m_RawDataPlotSelect;
        private Control m_RoiPlot;
        private Control m_ParamPlot;
        public DataPlotRawSelect RawDataPlotSelect { get { return (DataPlotRawSelect)m_RawDataPlotSelect; } }
        public DataPlotRawRoi RoiPlot { get { return (DataPlotRawRoi)m_RoiPlot; } }
        public DataPlotParam ParamPlot { get { return (DataPlotParam)m_ParamPlot; } }

        internal AnalysisSession Session;
        /// <summary>The default parameter Y preset of each enParameter (the parameter combos list them in enum order).</summary>
        private int[] m_DefaultYAxisIndex;
        /// <summary>The measured slices, in the order of the electrode combo.</summary>
        private List<ushort> m_ThresholdSlices = new List<ushort>();
        private int m_Progress;

        public MainForm()
        {
            // A type of each assembly the window works with, so that a missing one fails here, as the
            // missing file that Program.Main reports.
            Type[] parts = { typeof(CPropPlotUINet), typeof(SweepAnalyzerNetDll.CSweepNet), typeof(CConfigurationsNet), typeof(CAnalyzerResults),
                typeof(DataPlot), typeof(LayoutView), typeof(Iocomp.Instrumentation.Plot.Plot), typeof(Nini.Config.IniConfigSource) };
            Session = new AnalysisSession(this);
            Session.SweepCompleted += Session_SweepCompleted;
            CPropPlotUINet plotUI = new CPropPlotUINet();
            m_DefaultYAxisIndex = new int[(int)enParameter.__LAST];
            for (enParameter p = 0; p < enParameter.__LAST; p++)
                m_DefaultYAxisIndex[(int)p] = plotUI.GetDefaultYAxisIndex(p);

            menuFileOpen = new ToolStripMenuItem("&Open...", null, menuFileOpen_Click);
            menuFileSaveSettings = new ToolStripMenuItem("&Save settings", null, menuFileSaveSettings_Click);
            menuFileSettingsTree = new ToolStripMenuItem("Settings &tree...", null, menuFileSettingsTree_Click);
            menuFileFilterSettings = new ToolStripMenuItem("&Filter settings...", null, menuFileFilterSettings_Click);
            menuFileExit = new ToolStripMenuItem("E&xit", null, menuFileExit_Click);
            menuFile = new ToolStripMenuItem("&File", null, menuFileOpen, menuFileSaveSettings,
                menuFileSettingsTree, menuFileFilterSettings, new ToolStripSeparator(), menuFileExit);
            menuStrip = new MenuStrip();
            menuStrip.Items.Add(menuFile);
            // A new builder each time: one builder fills its report once.
            menuReport = new ToolStripMenuItem("&Report", null, new ToolStripMenuItem("&Preview", null, delegate { new ReportBuilder(Session).PreviewReport(); }),
                new ToolStripMenuItem("&Design", null, delegate { new ReportBuilder(Session).DesignReport(); }));
            menuStrip.Items.Add(menuReport);

            comboPhase = NewCombo(110);
            comboPhase.SelectedIndexChanged += comboPhase_SelectedIndexChanged;
            comboSweep = NewCombo(60);
            comboSweep.SelectedIndexChanged += delegate { ShowSweep(); };
            comboXAxisRaw = new TSComboBoxXAxisRaw();
            comboYAxisRaw = new TSComboBoxYAxisRaw();
            foreach (TSComboBoxAxisSettings combo in new TSComboBoxAxisSettings[] { comboXAxisRaw, comboYAxisRaw })
            {
                combo.DropDownStyle = ComboBoxStyle.DropDownList;
                combo.InitValues(plotUI);
                combo.SelectedIndexChanged += delegate { ApplyRawAxes(); };
            }
            buttonSelectElectrodes = new ToolStripButton("Select electrodes");
            buttonSelectElectrodes.CheckOnClick = true;
            buttonSelectElectrodes.CheckedChanged += delegate { RawDataPlotSelect.EnableSelection(buttonSelectElectrodes.Checked); };
            toolStripNavigation = NewToolStrip(new ToolStripLabel("Phase"), comboPhase, new ToolStripLabel("Sweep"), comboSweep,
                new ToolStripSeparator(), new ToolStripLabel("X"), comboXAxisRaw, new ToolStripLabel("Y"), comboYAxisRaw,
                new ToolStripSeparator(), buttonSelectElectrodes);

            m_RawDataPlotSelect = new DataPlotRawSelect();
            m_RawDataPlotSelect.Dock = DockStyle.Fill;
            layoutView = new LayoutView();
            layoutView.Dock = DockStyle.Right;
            layoutView.Width = 260;
            tabRawData = new TabPage("Raw data");
            tabRawData.Controls.Add(m_RawDataPlotSelect);
            tabRawData.Controls.Add(layoutView);

            buttonRun = new ToolStripButton("Run", null, buttonRun_Click);
            buttonStop = new ToolStripButton("Stop", null, delegate { Session.StopRequested = true; });
            buttonStop.Enabled = false;
            progressBar = new ToolStripProgressBar();
            buttonRelative = new ToolStripButton("Relative values");
            buttonRelative.CheckOnClick = true;
            buttonRelative.CheckedChanged += buttonRelative_CheckedChanged;
            comboElectrode = NewCombo(60);
            comboElectrode.SelectedIndexChanged += comboElectrode_SelectedIndexChanged;
            // The thresholds the analyzer takes, or any typed one (Enter); Mono sizes a ToolStripTextBox to its text.
            comboThreshold = NewCombo(50);
            comboThreshold.DropDownStyle = ComboBoxStyle.DropDown;
            for (double t = CPropAnalyzerNet.MinParamsNoiseThreshold; t <= CPropAnalyzerNet.MaxParamsNoiseThreshold; t++)
                comboThreshold.Items.Add(t);
            comboThreshold.SelectedIndexChanged += delegate { ApplyThreshold(Convert.ToString(comboThreshold.SelectedItem)); };
            comboThreshold.KeyDown += delegate(object sender, KeyEventArgs e) { if (e.KeyCode == Keys.Enter) ApplyThreshold(comboThreshold.Text); };
            toolStripRun = NewToolStrip(buttonRun, buttonStop, progressBar, new ToolStripSeparator(), buttonRelative,
                new ToolStripSeparator(), new ToolStripLabel("Electrode"), comboElectrode,
                new ToolStripLabel("Noise threshold"), comboThreshold);

            comboParamSomatic = NewParamCombo(enParameter.PopSpException_p);
            comboYAxisSomatic = NewYAxisParamCombo(plotUI, enParameter.PopSpException_p);
            comboParamDendritic = NewParamCombo(enParameter.fEPSPSlope1090_p);
            comboYAxisDendritic = NewYAxisParamCombo(plotUI, enParameter.fEPSPSlope1090_p);
            comboParamSomatic.SelectedIndexChanged += delegate { SwitchParameter(comboParamSomatic, comboYAxisSomatic, enResponse.Somatic); };
            comboYAxisSomatic.SelectedIndexChanged += delegate { SetParamYAxis(comboYAxisSomatic, enResponse.Somatic); };
            comboParamDendritic.SelectedIndexChanged += delegate { SwitchParameter(comboParamDendritic, comboYAxisDendritic, enResponse.Dendritic); };
            comboYAxisDendritic.SelectedIndexChanged += delegate { SetParamYAxis(comboYAxisDendritic, enResponse.Dendritic); };
            toolStripParams = NewToolStrip(new ToolStripLabel("Somatic"), comboParamSomatic, comboYAxisSomatic,
                new ToolStripSeparator(), new ToolStripLabel("Dendritic"), comboParamDendritic, comboYAxisDendritic);
            toolStripRun.Enabled = toolStripParams.Enabled = false;

            m_RoiPlot = new DataPlotRawRoi();
            m_RoiPlot.Dock = DockStyle.Left;
            m_RoiPlot.Width = 420;
            RoiPlot.MouseUpROI += delegate { ShowSweep(); };
            m_ParamPlot = new DataPlotParam();
            m_ParamPlot.Dock = DockStyle.Fill;
            ParamPlot.EvtDataPointClicked += ParamPlot_EvtDataPointClicked;
            tabAnalyzer = new TabPage("Analyzer");
            tabAnalyzer.Controls.Add(m_ParamPlot);
            tabAnalyzer.Controls.Add(m_RoiPlot);
            tabAnalyzer.Controls.Add(toolStripParams);
            tabAnalyzer.Controls.Add(toolStripRun);

            tabControl = new TabControl();
            tabControl.Dock = DockStyle.Fill;
            tabControl.TabPages.Add(tabRawData);
            tabControl.TabPages.Add(tabAnalyzer);
            tabControl.Selecting += delegate(object sender, TabControlCancelEventArgs e) { e.Cancel = Session.IsBusy(); };
            tabControl.SelectedIndexChanged += tabControl_SelectedIndexChanged;

            menuFileSaveSettings.Enabled = menuFileSettingsTree.Enabled = menuFileFilterSettings.Enabled = menuReport.Enabled = false;
            Controls.Add(tabControl);
            Controls.Add(toolStripNavigation);
            Controls.Add(menuStrip);
            MainMenuStrip = menuStrip;
            plotUI.Dispose();
            Text = "LTP Analyzer";
            ClientSize = new Size(1024, 700);
        }

        /// <summary>Items are added after construction: Mono leaves those given to the constructor undrawn.</summary>
        private static ToolStrip NewToolStrip(params ToolStripItem[] items)
        {
            ToolStrip toolStrip = new ToolStrip();
            toolStrip.Items.AddRange(items);
            return toolStrip;
        }

        private static ToolStripComboBox NewCombo(int width)
        {
            ToolStripComboBox combo = new ToolStripComboBox();
            combo.DropDownStyle = ComboBoxStyle.DropDownList;
            combo.Size = new Size(width, combo.Height);
            return combo;
        }

        private ToolStripComboBox NewParamCombo(enParameter selected)
        {
            ToolStripComboBox combo = NewCombo(170);
            for (enParameter p = 0; p < enParameter.__LAST; p++)
                combo.Items.Add(CLTPAnalyzerGlobal.GetParamName(p));
            combo.SelectedIndex = (int)selected;
            return combo;
        }

        private TSComboBoxYAxisParam NewYAxisParamCombo(CPropPlotUINet plotUI, enParameter selected)
        {
            TSComboBoxYAxisParam combo = new TSComboBoxYAxisParam();
            combo.DropDownStyle = ComboBoxStyle.DropDownList;
            combo.InitValues(plotUI);
            combo.SelectedIndex = m_DefaultYAxisIndex[(int)selected];
            return combo;
        }

        public bool AnalyzerTabIsSelected()
        {
            return tabControl.SelectedTab == tabAnalyzer;
        }

        public enParameter GetSelectedParamSomatic(ref int index)
        {
            index = comboParamSomatic.SelectedIndex;
            return (enParameter)index;
        }

        public enParameter GetSelectedParamDendritic(ref int index)
        {
            index = comboParamDendritic.SelectedIndex;
            return (enParameter)index;
        }

        public void SetSelectedParamSomatic(int index)
        {
            comboParamSomatic.SelectedIndex = index;
        }

        public void SetSelectedParamDendritic(int index)
        {
            comboParamDendritic.SelectedIndex = index;
        }

        /// <summary>Names the very last sweep in Phase / Sweep and shows it (once, also when they named it already).</summary>
        public void SetNavigationToVeryLastSweep()
        {
            int phase = comboPhase.SelectedIndex, sweep = comboSweep.SelectedIndex;
            comboPhase.SelectedIndex = comboPhase.Items.Count - 1;
            comboSweep.SelectedIndex = comboSweep.Items.Count - 1;
            if (phase == comboPhase.SelectedIndex && sweep == comboSweep.SelectedIndex)
                ShowSweep();
        }

        /// <summary>
        /// Opens an experiment on the raw-data tab: the raw grid (laid out by the session), the MEA
        /// layout with its stimulation electrodes, and the first sweep of the first recorded phase.
        /// An error is reported by the session and leaves the window as it was.
        /// </summary>
        internal bool OpenFile(string fileName)
        {
            tabControl.SelectedTab = tabRawData;
            if (!Session.OpenDataFile(fileName))
                return false;

            Text = "LTP Analyzer - " + fileName;
            LayoutView view = (LayoutView)layoutView;
            LayoutNet[] layout = Session.MeaLayout.GetSelectedMeaLayout();
            CPropUserInterface.CViewColorScheme colors = Session.UserInterface.ViewColorScheme;
            view.SetColor(colors.StimSelBackground, colors.StimSelectionLeft, colors.StimSelectionRight);
            view.SetLayout(layout);
            view.SetStimSelection(Session.BuildSelectionStates(layout));
            view.Invalidate();

            buttonSelectElectrodes.Checked = false;
            menuFileSaveSettings.Enabled = menuFileSettingsTree.Enabled = menuFileFilterSettings.Enabled = menuReport.Enabled = true;
            toolStripRun.Enabled = toolStripParams.Enabled = true;
            ApplyRawAxes();
            comboPhase.Items.Clear();
            foreach (CPropTaskNet.enTask task in Session.GetEnabledTasks())
                comboPhase.Items.Add(task);
            if (comboPhase.Items.Count > 0)
                comboPhase.SelectedIndex = 0;
            return true;
        }

        /// <summary>Reads, smooths and plots the chosen sweep (and detects it on the analyzer tab).</summary>
        private void ShowSweep()
        {
            if (comboPhase.SelectedIndex < 0 || comboSweep.SelectedIndex < 0)
                return;
            Session.ProcessSweep((CPropTaskNet.enTask)comboPhase.SelectedItem, comboSweep.SelectedIndex);
        }

        private void comboPhase_SelectedIndexChanged(object sender, EventArgs e)
        {
            comboSweep.Items.Clear();
            if (comboPhase.SelectedIndex < 0)
                return;
            int count = Session.GetSweepCountForTask((CPropTaskNet.enTask)comboPhase.SelectedItem);
            for (int i = 1; i <= count; i++)
                comboSweep.Items.Add(i);
            if (count > 0)
                comboSweep.SelectedIndex = 0;
        }

        private void ApplyRawAxes()
        {
            double min, max;
            comboXAxisRaw.GetCurrentAxisValues(out min, out max);
            RawDataPlotSelect.SetXAxisScale(min, max);
            RoiPlot.SetXAxisScale(min, max);
            comboYAxisRaw.GetCurrentAxisValues(out min, out max);
            RawDataPlotSelect.SetYAxisScale(min, max);
            RoiPlot.SetYAxisScale(min, max);
        }

        /// <summary>
        /// Entering the analyzer tab builds its ROI and parameter plots for the electrodes selected
        /// for measurement; either tab then shows the chosen sweep.
        /// </summary>
        private void tabControl_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (Session.Channels == null)
                return;
            if (AnalyzerTabIsSelected())
            {
                Session.ConfigureRoiAndParamPlots();
                ParamPlot.SetRelValueCursorsVisible(buttonRelative.Checked);
                SwitchParameter(comboParamSomatic, comboYAxisSomatic, enResponse.Somatic);
                SwitchParameter(comboParamDendritic, comboYAxisDendritic, enResponse.Dendritic);

                m_ThresholdSlices = new List<ushort>(Session.Channels.GetSelectedForMeasurement());
                comboElectrode.Items.Clear();
                foreach (ushort slice in m_ThresholdSlices)
                    comboElectrode.Items.Add(Session.MeaLayout.GetMeaLayoutChannelName(Session.Configuration.ElectrodeNumber[slice - 1]));
                if (m_ThresholdSlices.Count > 0)
                    comboElectrode.SelectedIndex = 0;
            }
            ApplyRawAxes();
            ShowSweep();
        }

        /// <summary>Shows the chosen parameter on the plots of the electrodes of that response, with its default Y preset.</summary>
        private void SwitchParameter(ToolStripComboBox comboParam, TSComboBoxYAxisParam comboYAxis, enResponse response)
        {
            if (!AnalyzerTabIsSelected())
                return;
            enParameter param = (enParameter)comboParam.SelectedIndex;
            Session.SwitchParameter(param, response);
            comboYAxis.SelectedIndex = m_DefaultYAxisIndex[(int)param];
            SetParamYAxis(comboYAxis, response);
        }

        private void SetParamYAxis(TSComboBoxYAxisParam comboYAxis, enResponse response)
        {
            if (!AnalyzerTabIsSelected())
                return;
            double min, max;
            comboYAxis.GetCurrentAxisValues(out min, out max);
            Session.SetParamYAxisScale(min, max, response);
        }

        private void comboElectrode_SelectedIndexChanged(object sender, EventArgs e)
        {
            comboThreshold.Text = Session.Analyzer.GetNoiseThresholdBoth(m_ThresholdSlices[comboElectrode.SelectedIndex]).ToString();
        }

        /// <summary>A new noise threshold of the chosen electrode re-detects the shown sweep.</summary>
        private void ApplyThreshold(string text)
        {
            double threshold;
            if (comboElectrode.SelectedIndex < 0 || !double.TryParse(text, out threshold))
                return;
            ushort slice = m_ThresholdSlices[comboElectrode.SelectedIndex];
            if (threshold == Session.Analyzer.GetNoiseThresholdBoth(slice))
                return;
            Session.SetNoiseThreshold(slice, threshold);
            ShowSweep();
        }

        /// <summary>
        /// Analyses every sweep of every recorded phase; the progress handler keeps the window
        /// responsive, so Stop can end the run.
        /// </summary>
        private void buttonRun_Click(object sender, EventArgs e)
        {
            m_Progress = 0;
            progressBar.Value = 0;
            progressBar.Maximum = Math.Max(1, Session.GetTotalSweepCount());
            SetBusy(true);
            // The click on a parameter point finds its sweep through these lists, kept in step with the points.
            ParamPlot.ResetPlotChannelInfoMap();
            Session.RunAnalysis();
            SetBusy(false);
            if (buttonRelative.Checked)
                Session.UpdateParamPlots();
        }

        private void SetBusy(bool busy)
        {
            Session.SetBusy(busy);
            buttonRun.Enabled = !busy;
            buttonStop.Enabled = busy;
            buttonRelative.Enabled = comboElectrode.Enabled = comboThreshold.Enabled = !busy;
            menuStrip.Enabled = toolStripNavigation.Enabled = toolStripParams.Enabled = !busy;
        }

        private void Session_SweepCompleted(object sender, int sweepIndex)
        {
            progressBar.Value = Math.Min(++m_Progress, progressBar.Maximum);
            Application.DoEvents();
        }

        /// <summary>Relative values are plotted against the baseline phase, named on each plot.</summary>
        private void buttonRelative_CheckedChanged(object sender, EventArgs e)
        {
            ParamPlot.SetRelValueCursorsVisible(buttonRelative.Checked);
            if (buttonRelative.Checked)
            {
                Session.UpdateParamPlots();
            }
            else
            {
                ParamPlot.ResetPlotChannelInfoMap();
                Session.PlotAllPeaks();
            }
        }

        private void ParamPlot_EvtDataPointClicked(object sender, DataPlotParam.DataPointClickEventArgs args)
        {
            comboPhase.SelectedItem = args.Phase;
            comboSweep.SelectedIndex = args.DoubleSweepID;
        }

        private void menuFileOpen_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                dialog.Filter = "Experiment files (*.xml)|*.xml|All files (*.*)|*.*";
                if (dialog.ShowDialog(this) == DialogResult.OK)
                    OpenFile(dialog.FileName);
            }
        }

        private void menuFileSaveSettings_Click(object sender, EventArgs e)
        {
            Session.SaveResults();
        }

        private void menuFileSettingsTree_Click(object sender, EventArgs e)
        {
            using (DisplaySettingsDialog dialog = new DisplaySettingsDialog(Session.FilePath))
                dialog.ShowDialog(this);
        }

        /// <summary>New smoothing settings apply to the shown sweep at once.</summary>
        private void menuFileFilterSettings_Click(object sender, EventArgs e)
        {
            using (DlgFilterSettings dialog = new DlgFilterSettings(Session.Filter.GetOrder(), Session.Filter.GetInterval()))
            {
                if (dialog.ShowDialog(this) != DialogResult.OK)
                    return;
                Session.SetFilterParams(dialog.Order, dialog.NumPoints);
                ShowSweep();
            }
        }

        private void menuFileExit_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}
