using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using PlotPanelCtrl;
using LTPAnalyzerGlobal;
using LTP_Analyzer;
using LTPPropNetDll;
using Xunit;
using Pathway = LTPPropNetDll.CPropStimulusNet.enStimulusPathway;

namespace LTPAnalyzer.Tests
{
    /// <summary>
    /// Report → Preview of the sample experiment, read from the window of the FastReport
    /// stand-in (parameters "name = value", each registered data source with its rows, visible objects).
    /// </summary>
    public class ReportBuilderTests : IDisposable
    {
        readonly string m_Dir = Path.Combine(Path.GetTempPath(), "ReportBuilderTests" + Guid.NewGuid().ToString("N"));
        readonly MainForm m_Form = new MainForm();

        public ReportBuilderTests()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", m_Dir);
            m_Form.Show();
        }

        public void Dispose()
        {
            foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.Text.StartsWith("Report")).ToList())
                form.Dispose();
            m_Form.Dispose();
            Directory.Delete(m_Dir, true);
        }

        /// <summary>The sections of the report window: per section its entries, per entry its rows.</summary>
        static Dictionary<string, List<KeyValuePair<string, List<string>>>> Window(string title)
        {
            Form window = Application.OpenForms.Cast<Form>().Single(f => f.Text.StartsWith(title));
            var sections = new Dictionary<string, List<KeyValuePair<string, List<string>>>>();
            List<KeyValuePair<string, List<string>>> section = null;
            foreach (string line in ((TextBox)window.Controls[0]).Text.Split('\n').Select(l => l.TrimEnd('\r')))
                if (!line.StartsWith(" "))
                    sections[line] = section = new List<KeyValuePair<string, List<string>>>();
                else if (!line.StartsWith("    "))
                    section.Add(new KeyValuePair<string, List<string>>(line.Substring(2), new List<string>()));
                else
                    section.Last().Value.Add(line.Trim() + ",");
            return sections;
        }

        [Fact]
        public void Preview_FillsTheReportFromTheOpenedExperiment()
        {
            Assert.False(m_Form.menuReport.Enabled);
            Assert.True(m_Form.OpenFile(SampleExperiment.Write(m_Dir, Guid.NewGuid().ToString())));
            Assert.True(m_Form.menuReport.Enabled);
            // Electrode 22 measured dendritic, 23 somatic; the analysis run over every sweep.
            ushort[] slices = { SampleExperiment.Dendritic[0], SampleExperiment.Somatic[0] };
            m_Form.buttonSelectElectrodes.PerformClick();
            foreach (ushort slice in slices)
            {
                Control plot = m_Form.RawDataPlotSelect.Controls.OfType<DataPlotPanel>().Single(p => p.SliceID == slice).plot1;
                typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(plot, new object[] { EventArgs.Empty });
            }
            m_Form.Session.Analyzer.SetAnalysisResponseBoth(slices[0], enResponse.Dendritic);
            m_Form.tabControl.SelectedTab = m_Form.tabAnalyzer;
            m_Form.buttonRun.PerformClick();

            m_Form.menuReport.DropDownItems[0].PerformClick();
            var report = Window("Report preview");
            Dictionary<string, string> parameters = report["Parameters"].ToDictionary(p => p.Key.Split(new[] { " = " }, 2, StringSplitOptions.None)[0],
                p => p.Key.Split(new[] { " = " }, 2, StringSplitOptions.None)[1]);
            // BASELINE and LTP1 recorded for 5 minutes, the drug phase not; "Slice 4x4" at 10 kHz.
            Assert.Equal(new[] { "True", "5", "5", "True", "5", "5", "False", "Slice 4x4", "10000" },
                new[] { "27850", "27866", "27838", "27650", "27670", "27646", "27590", "28949", "26586" }.Select(id => parameters[id]));

            // A manual perfusion: the pump fields hidden; no I/O curve: its table empty and its note shown.
            List<string> objects = report["Objects"].Select(o => o.Key.Split(' ')[1]).ToList();
            Assert.Empty(objects.Intersect(new[] { "27349", "27169", "27401", "27368", "27389", "27166" }));
            Assert.Contains("26607", objects);
            Assert.Equal("False", parameters["26663"]);

            // The copied tables, the I/O table, and one series per measured electrode (its parameter of
            // both pathways and pulses, in the order of the analysis results).
            Assert.Equal(new[] { "27925.27948", "27925.27965", "27925.27919", "27925.27906", "26617.28003", "26575", "26575" }, report["Data"].Select(d => d.Key));
            Assert.Empty(report["Data"][4].Value);
            enParameter[] param = { enParameter.fEPSPSlope1090_p, enParameter.PopSpException_p };
            for (int e = 0; e < 2; e++)
            {
                List<string> expected = new List<string>();
                foreach (Pathway pw in new[] { Pathway.Pathway1, Pathway.Pathway2 })
                    for (int pulse = 0; pulse < 2; pulse++)
                        foreach (CDataTraceValue v in m_Form.Session.AnalyzerResults.GetExperimentResultParamValues(slices[e], param[e], pw, pulse, m_Form.Session.GetEnabledTasks()))
                            expected.Add("ParamValuePW" + ((int)pw + 1) + "_P" + (pulse + 1) + " = " + v.ParamValue + ",");
                List<string> rows = report["Data"][5 + e].Value;
                Assert.Equal(4 * 2 * SampleExperiment.Sweeps, rows.Count);
                Assert.All(expected.Zip(rows, (x, row) => row.Contains(x)), Assert.True);
            }

            // Design fills a new report of its own.
            m_Form.menuReport.DropDownItems[1].PerformClick();
            Assert.Equal(report["Data"].Select(d => d.Key), Window("Report design")["Data"].Select(d => d.Key));

            // One builder fills its report again.
            foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.Text.StartsWith("Report")).ToList())
                form.Dispose();
            ReportBuilder builder = new ReportBuilder(m_Form.Session);
            builder.PreviewReport();
            builder.DesignReport();
            Assert.Equal(report["Data"].Select(d => d.Key), Window("Report design")["Data"].Select(d => d.Key));
        }
    }
}
