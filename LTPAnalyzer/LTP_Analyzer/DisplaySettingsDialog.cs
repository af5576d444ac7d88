/*
 * Shows an XML file as a read-only tree. On Load, DisplayXMLFile parses the file whose path was
 * given to the constructor, and AddTreeNode recursively mirrors every child node under a root
 * named after the document element. A node without children, such as text, a comment or an empty
 * element, gets its trimmed outer XML as its label, so a text node shows its content instead of
 * "#text". OK closes the dialog.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;

namespace LTP_Analyzer
{
    public class DisplaySettingsDialog : Form
    {
        private string mFilePath;
        private IContainer components;
        private Button OK;
        private TreeView treeView;


        public DisplaySettingsDialog(string FilePath)
        {
            mFilePath = FilePath;
            this.InitializeComponent();
        }

        private void DisplaySettingsDialog_Load(object sender, EventArgs e)
        {
            this.DisplayXMLFile();
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void DisplayXMLFile()
        {
            XmlDocument document = new XmlDocument();
            // A null resolver keeps the parser from fetching external DTDs or entities while
            // loading.
            document.XmlResolver = null;
            // A missing file or malformed XML throws here; nothing in the dialog catches it.
            document.Load(this.mFilePath);
            this.treeView.BeginUpdate();
            this.treeView.Nodes.Clear();
            this.treeView.Nodes.Add(new TreeNode(document.DocumentElement.Name));
            TreeNode tn = new TreeNode();
            tn = this.treeView.Nodes[0];
            this.AddTreeNode(document.DocumentElement, tn);
            this.treeView.EndUpdate();
        }

        private void AddTreeNode(XmlNode xmlNode, TreeNode treeNode)
        {
            if (xmlNode.HasChildNodes)
            {
                XmlNodeList xNodeL = xmlNode.ChildNodes;
                for (int i = 0; i < xNodeL.Count; i++)
                {
                    XmlNode childNode = xmlNode.ChildNodes[i];
                    treeNode.Nodes.Add(new TreeNode(childNode.Name));
                    // Nodes[i] is the node just added, because treeNode starts empty and each pass
                    // adds exactly one child.
                    TreeNode tn = treeNode.Nodes[i];
                    this.AddTreeNode(childNode, tn);
                }
            }
            else
            {
                // Attributes are not child nodes, so they appear only inside a leaf element's
                // outer XML.
                treeNode.Text = xmlNode.OuterXml.Trim();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.OK = new Button();
            this.treeView = new TreeView();
            this.SuspendLayout();
            this.OK.DialogResult = DialogResult.OK;
            this.OK.Location = new Point(0xc2, 0x1be);
            this.OK.Name = "button1";
            this.OK.Size = new Size(0x4b, 0x17);
            this.OK.TabIndex = 0;
            this.OK.Text = "OK";
            this.OK.UseVisualStyleBackColor = true;
            this.OK.Click += new EventHandler(this.btnOk_Click);
            this.treeView.Location = new Point(12, 0x3b);
            this.treeView.Name = "treeView";
            this.treeView.Size = new Size(0x1b7, 0x16b);
            this.treeView.TabIndex = 1;
            base.AutoScaleDimensions = new SizeF(6f, 13f);
            base.AutoScaleMode = AutoScaleMode.Font;
            base.ClientSize = new Size(0x1cf, 481);
            base.Controls.Add(this.treeView);
            base.Controls.Add(this.OK);
            base.FormBorderStyle = FormBorderStyle.FixedDialog;
            base.MaximizeBox = false;
            base.MinimizeBox = false;
            base.Name = "DisplayErrorCountSettingsDialog";
            base.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Display partial settings";
            base.Load += new EventHandler(this.DisplaySettingsDialog_Load);
            this.ResumeLayout(false);
        }
    }
}
