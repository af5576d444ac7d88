/*
 * Shows a file path shortened with an ellipsis to fit the box while it lacks focus, and the full
 * path while it has focus. The full path lives in filename, while Text holds either that path or
 * its shortened form. Every focus change or size change switches Text between the two.
 * GetElipseFilename does the shortening with the Windows shell path function, measured in the
 * control's own font.
 */
using System;
using System.Text;
using System.Windows.Forms;

namespace EvvaTo {
    public class BRANELORFilenameEdit : TextBox {
        #region Construction and Destruction

        public BRANELORFilenameEdit()
            : base() {
            InitializeComponent();
        }

        /// <summary>
        /// Adds the control to the given container, so the container disposes it.
        /// </summary>
        public BRANELORFilenameEdit(System.ComponentModel.IContainer container) {
            //
            // Required for Windows.Forms Class Composition Designer support
            //
            container.Add(this);
            InitializeComponent();
        }

        #endregion

        /// <summary>
        /// Holds the full path. While the box has focus, edits live in Text and reach this field
        /// only when focus is lost.
        /// </summary>
        protected string filename = "";

        public string Filename {
            get { return filename; }
            set {
                filename = value;
                if(this.Focused)
                    this.Text = filename;
                else {
                    this.Text = GetElipseFilename();
                }
            }
        }

        /// <summary>
        /// Restores the full path for editing.
        /// </summary>
        protected override void OnGotFocus(EventArgs e) {
            this.Text = filename;
            base.OnGotFocus(e);
        }

        /// <summary>
        /// Text is read before it is replaced, so the user's edit becomes the new full path.
        /// </summary>
        protected override void OnLostFocus(EventArgs e) {
            filename = this.Text;
            this.Text = GetElipseFilename();
            base.OnLostFocus(e);
        }
        /// <summary>
        /// A new width needs a new shortening; while focused, the full text stays.
        /// </summary>
        protected override void OnSizeChanged(EventArgs e) {
            if(!this.Focused) {
                this.Text = GetElipseFilename();
            }
            base.OnSizeChanged(e);
        }
        /// <summary>
        /// Selects the control's font into a device context so the path is measured as it will be
        /// drawn, then shortens a copy of filename in place to the client width minus 2 px. The old
        /// font is selected back before the font handle from ToHfont is deleted, and the DC is
        /// released before the Graphics is disposed.
        /// </summary>
        protected string GetElipseFilename() {
            System.Drawing.Graphics g = this.CreateGraphics();
            IntPtr hDC = g.GetHdc();
            IntPtr hFont = this.Font.ToHfont();
            IntPtr hOldFont = SelectObject(hDC, hFont);
            System.Text.StringBuilder sb = new System.Text.StringBuilder(filename);
            int nWidth = this.ClientSize.Width - 2;
            PathCompactPath(hDC, sb, nWidth);
            SelectObject(hDC, hOldFont);
            DeleteObject(hFont);
            g.ReleaseHdc(hDC);
            g.Dispose();
            return sb.ToString();
        }

        #region Designer Code

        [System.Runtime.InteropServices.DllImport("shlwapi.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        private extern static bool PathCompactPath(
            IntPtr hDC,
            System.Text.StringBuilder pszPath,
            int dx);
        [System.Runtime.InteropServices.DllImport("shlwapi.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        private extern static bool PathCompactPathEx(
            System.Text.StringBuilder pszOut,
            String szPath,
            int cchMax,
            int dwFlags);
        [System.Runtime.InteropServices.DllImport("gdi32.dll")]
        private static extern IntPtr SelectObject(
            IntPtr hdc,
            IntPtr hgdiobj);
        [System.Runtime.InteropServices.DllImport("gdi32.dll")]
        private static extern bool DeleteObject(
            IntPtr hObject);

        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if(disposing) {
                if(components != null) {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            components = new System.ComponentModel.Container();
        }
        #endregion
    }
}
