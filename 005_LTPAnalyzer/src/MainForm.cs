/*
 * The main window of the LTP Analyzer, opened by Program.Main. For now it holds the menu; the
 * File entries other than Exit get their handlers as the parts they open join the build.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace LTP_Analyzer
{
    public class MainForm : Form
    {
        private MenuStrip menuStrip;
        private ToolStripMenuItem menuFile;
        private ToolStripMenuItem menuFileOpen;
        private ToolStripMenuItem menuFileSaveSettings;
        private ToolStripMenuItem menuFileSettingsTree;
        private ToolStripMenuItem menuFileFilterSettings;
        private ToolStripMenuItem menuFileExit;

        public MainForm()
        {
            menuFileOpen = new ToolStripMenuItem("&Open...");
            menuFileSaveSettings = new ToolStripMenuItem("&Save settings");
            menuFileSettingsTree = new ToolStripMenuItem("Settings &tree...");
            menuFileFilterSettings = new ToolStripMenuItem("&Filter settings...");
            menuFileExit = new ToolStripMenuItem("E&xit", null, menuFileExit_Click);
            menuFile = new ToolStripMenuItem("&File", null, menuFileOpen, menuFileSaveSettings,
                menuFileSettingsTree, menuFileFilterSettings, new ToolStripSeparator(), menuFileExit);
            menuStrip = new MenuStrip();
            menuStrip.Items.Add(menuFile);
            Controls.Add(menuStrip);
            MainMenuStrip = menuStrip;
            Text = "LTP Analyzer";
            ClientSize = new Size(1024, 700);
        }

        private void menuFileExit_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}
