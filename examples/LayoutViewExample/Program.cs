/*
 * Example of LayoutViewCtrl.LayoutView: the layout of the configuration "Slice 4x4" (read through
 * CConfigurationsNet and CMeaLayoutNet from the CommonData folder beside the program), electrode 12
 * stimulating pathway 1 and electrode 43 pathway 2, over a photo the example draws itself.
 * The button (or the key R) removes the photo.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Windows.Forms;
using HippoDataNetDll;
using LayoutViewCtrl;
using LTPPropNetDll;

static class Program {
    [STAThread]
    static void Main() {
        string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CommonData");
        CConfigurationsNet configurations = new CConfigurationsNet();
        configurations.ReadAvailableConfigurations(folder);
        configurations.SelectConfigurationFromName("Slice 4x4");
        CMeaLayoutNet meaLayout = new CMeaLayoutNet();
        meaLayout.ReadAvailableLayouts(folder);
        meaLayout.SelectMeaLayout(meaLayout.GetAvailableMeaLayouts(configurations.GetSelectedConfiguration().Amplifier)[0]);
        LayoutNet[] layout = meaLayout.GetSelectedMeaLayout();

        CPropChannelsNet.enSelStates[] states = Array.ConvertAll(layout, l => l.Stim != 0
            ? CPropChannelsNet.enSelStates.SSNormal : CPropChannelsNet.enSelStates.SSEmpty);
        states[meaLayout.GetMeaLayoutIndex(12)] = CPropChannelsNet.enSelStates.SSSelectedLeft;
        states[meaLayout.GetMeaLayoutIndex(43)] = CPropChannelsNet.enSelStates.SSSelectedRight;

        LayoutView view = new LayoutView { Location = new Point(10, 10), Size = new Size(360, 360) };
        view.SetColor(Color.LightGray, Color.Red, Color.Blue);
        view.SetLayout(layout);
        view.SetStimSelection(states);
        // Electrodes 11 and 44 (layout corners) lie at pixels (60, 60) and (340, 340) of the photo.
        view.SetImage(DrawPhoto(), meaLayout.GetMeaLayoutIndex(11), meaLayout.GetMeaLayoutIndex(44), 60, 60, 340, 340);

        Button remove = new Button { Text = "Remove image (R)", Location = new Point(10, 380), Width = 150 };
        Form form = new Form { Text = "LayoutView example: " + meaLayout.GetSelectedMeaLayoutDesc().Name,
            ClientSize = new Size(380, 415), KeyPreview = true };
        remove.Click += (s, e) => { view.RemoveImage(); view.Invalidate(); };
        form.KeyDown += (s, e) => { if (e.KeyCode == Keys.R) remove.PerformClick(); };
        form.Controls.Add(view);
        form.Controls.Add(remove);
        Application.Run(form);
    }

    /// <summary>A slice-like picture: tissue, a curved cell layer and a fibre band; saved as PNG.</summary>
    static string DrawPhoto() {
        string file = Path.Combine(Path.GetTempPath(), "LayoutViewExample.png");
        using (Bitmap bmp = new Bitmap(400, 400))
        using (Graphics g = Graphics.FromImage(bmp)) {
            g.SmoothingMode = SmoothingMode.AntiAlias;
            g.Clear(Color.FromArgb(60, 50, 45));
            using (LinearGradientBrush tissue = new LinearGradientBrush(new Rectangle(0, 0, 400, 400),
                Color.FromArgb(235, 205, 185), Color.FromArgb(190, 150, 130), 45f))
                g.FillEllipse(tissue, 10, 30, 380, 340);
            using (Pen layer = new Pen(Color.FromArgb(150, 90, 120), 22))
                g.DrawBezier(layer, 40, 300, 120, 60, 280, 60, 370, 200);
            using (Pen fibres = new Pen(Color.FromArgb(215, 225, 235), 8))
                g.DrawBezier(fibres, 30, 200, 140, 150, 260, 180, 380, 260);
            bmp.Save(file);
        }
        return file;
    }
}
