/*
 * Starts the Windows Forms application with MainForm on an STA thread. A file or assembly that
 * fails to load while it runs is traced and reported in an error box naming that file, after which
 * Main returns and the program ends.
 */
using System;
using System.Windows.Forms;

using System.IO;
using System.Runtime;

using System.Diagnostics;		// Trace.Write literal debug messages

using LTP_Analyzer;

static class Program
{
  /// <summary>
  /// The main entry point for the application.
  /// </summary>
  [STAThread]
  static void Main()
  {
    Application.EnableVisualStyles();
    Application.SetCompatibleTextRenderingDefault(false);
    try
    {
      Application.Run(new MainForm());
    }
    catch (FileLoadException ex)
    {
      Trace.WriteLine(ex.FileName);
      MessageBox.Show(string.Format(LTP_Analyzer.Properties.Resources.messageApplicationFailureSSE, ex.FileName), Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
    }
    catch (FileNotFoundException ex)
    {
      Trace.WriteLine(ex.FileName);
      MessageBox.Show(string.Format(LTP_Analyzer.Properties.Resources.messageApplicationFailureSSE, ex.FileName), Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
    }

  }
}
