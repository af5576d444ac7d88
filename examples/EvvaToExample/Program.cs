/*
 * Example of the EvvaTo controls: an AVFader whose ValueChanged and ValueChangeFinished events are
 * printed to the console and whose major ticks CustomTickLabel labels in percent, and a
 * BRANELORFilenameEdit that shows a long path shortened with an ellipsis until it gets the focus
 * (click it, or Tab to it from the fader).
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using EvvaTo;

static class Program {
    [STAThread]
    static void Main(string[] args) {
        Application.EnableVisualStyles();
        AVFader fader = new AVFader { Location = new Point(12, 12), Size = new Size(72, 160), Value = 50 };
        fader.ValueChanged += sender => Console.WriteLine("ValueChanged: {0}", ((AVFader)sender).Value);
        fader.ValueChangeFinished += sender => Console.WriteLine("ValueChangeFinished: {0}", ((AVFader)sender).Value);
        fader.CustomTickLabel += (object sender, double value, ref bool major) => major ? value + " %" : null;
        BRANELORFilenameEdit edit = new BRANELORFilenameEdit { Location = new Point(90, 12), Width = 200 };
        Form form = new Form { Text = "EvvaTo example", ClientSize = new Size(310, 190) };
        form.Controls.Add(fader);
        form.Controls.Add(edit);
        edit.Filename = args.Length > 0 ? args[0]
            : "/home/user/experiments/2024-03-12/slice 4/hippocampus CA1 recording.xml";
        form.Shown += (s, e) => Console.WriteLine("Shown: {0}", edit.Text);
        Application.Run(form);
    }
}
