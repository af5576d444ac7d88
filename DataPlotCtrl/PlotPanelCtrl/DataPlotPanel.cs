/*
 * One plot of the DataPlot controls: a toolstrip (export, show trace) above a plot that holds the
 * channel name (text annotation "AnnotationChannelName", right-aligned at its X) and the selection
 * mark (rectangle annotation "AnnotationSelect", a 10 pixel square, hidden at first). A click or
 * double-click on the plot is passed on with the panel's plot ID and index. The export writes the
 * description lines, then one row per point index with the time and value of each given channel,
 * tab-separated.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Windows.Forms;

using Iocomp.Classes;

namespace PlotPanelCtrl
{
    public class DataPlotPanel : UserControl
    {
        public class ClickEventArgs : EventArgs
        {
            public int PlotID;
            public int PlotIndex;
            public ClickEventArgs(int ID, int index)
            {
                PlotID = ID;
                PlotIndex = index;
            }
        }
        public delegate void ClickEventHandler(object sender, ClickEventArgs e);

        public event ClickEventHandler EvtPlotClicked;
        public event ClickEventHandler EvtPlotDoubleClicked;

        /// <summary>Grid position of the plot.</summary>
        public int ID { get; set; }
        /// <summary>Index in the owner's list of plots.</summary>
        public int Index { get; set; }
        public ushort SliceID { get; set; }
        public string ChannelName { get; set; }

        public Iocomp.Instrumentation.Plot.Plot plot1;
        public ToolStrip toolStrip1;
        public ToolStripButton tsbExportAscii;
        public ToolStripButton tsbShowTrace;

        public DataPlotPanel()
        {
            plot1 = new Iocomp.Instrumentation.Plot.Plot();
            plot1.Dock = DockStyle.Fill;

            PlotAnnotationText channelName = new PlotAnnotationText();
            channelName.Name = "AnnotationChannelName";
            channelName.Alignment = StringAlignment.Far;
            plot1.Annotations.Add(channelName);

            PlotAnnotationRectangle select = new PlotAnnotationRectangle();
            select.Name = "AnnotationSelect";
            select.Width = 10;
            select.Height = 10;
            select.Visible = false;
            plot1.Annotations.Add(select);

            plot1.Click += delegate { OnPlotClicked(EvtPlotClicked); };
            plot1.DoubleClick += delegate { OnPlotClicked(EvtPlotDoubleClicked); };

            tsbExportAscii = new ToolStripButton("Export ASCII");
            tsbShowTrace = new ToolStripButton("Show Trace");
            toolStrip1 = new ToolStrip();
            toolStrip1.Items.AddRange(new ToolStripItem[] { tsbExportAscii, tsbShowTrace });

            Controls.Add(plot1);
            Controls.Add(toolStrip1);
        }

        private void OnPlotClicked(ClickEventHandler handler)
        {
            if (handler != null)
                handler(this, new ClickEventArgs(ID, Index));
        }

        public void SetToolstripVisible(bool visible)
        {
            toolStrip1.Visible = visible;
        }

        /// <summary>Puts the selection mark 3 pixels inside the top left corner of the data view.</summary>
        public void RepositionAnnotationSelect()
        {
            plot1.ReCalcLayout();
            PlotAnnotationRectangle select = plot1.Annotations.Rectangle["AnnotationSelect"];
            select.X = select.GetDataViewXPixelsMin() + 3;
            select.Y = select.GetDataViewYPixelsMin() + 3;
        }

        public void ExportChannelData(string FileName, List<int> Channels, List<string> Descriptions)
        {
            using (StreamWriter writer = new StreamWriter(FileName))
            {
                foreach (string line in Descriptions)
                    writer.WriteLine(line);

                int rows = 0;
                foreach (int ch in Channels)
                    rows = Math.Max(rows, plot1.Channels[ch].Count);

                // A channel with fewer points leaves its two columns empty in the later rows.
                for (int r = 0; r < rows; r++)
                {
                    List<string> columns = new List<string>();
                    foreach (int ch in Channels)
                    {
                        PlotChannelBase channel = plot1.Channels[ch];
                        columns.Add(r < channel.Count
                            ? string.Format(CultureInfo.InvariantCulture, "{0}\t{1}", channel.GetX(r), channel.GetY(r))
                            : "\t");
                    }
                    writer.WriteLine(string.Join("\t", columns));
                }
            }
        }

        /// <summary>Exports the channels under a header naming the plot's channel and the columns.</summary>
        public void SaveRawDataChannels(string FileName, List<int> Channels)
        {
            string columns = "# ";
            foreach (int ch in Channels)
                columns += "Time\t" + plot1.Channels[ch].Name + "\t";
            List<string> descriptions = new List<string>();
            descriptions.Add("# " + ChannelName);
            descriptions.Add(columns.TrimEnd('\t'));
            ExportChannelData(FileName, Channels, descriptions);
        }
    }
}
