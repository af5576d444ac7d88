/*
 * Lets the user pick two filter parameters, Order and NumPoints, from fixed lists and keeps Order
 * no greater than NumPoints. The first combo (1, 2, 4) edits Order and the second (2 to 48) edits
 * NumPoints. A choice that would break the rule shows a message and reselects the previous value.
 * The properties change as soon as a selection is accepted, so reading them after Cancel still
 * shows the last accepted values.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace LTP_Analyzer
{
    public class DlgFilterSettings : Form
    {
        int numPoints;
        int order;

        private IContainer components;
        private Label label1;
        private GroupBox FilterSettings;
        private ComboBox m_lbxNumPoints;
        private Label label2;
        private ComboBox m_lbxOrder;
        private Button button1;
        private Button button2;

        public int NumPoints
        {
            get { return numPoints; }
            set { numPoints = value; }
        }

        public int Order
        {
            get { return order; }
            set { order = value; }
        }

        public DlgFilterSettings(int order, int numPoints)
        {
            InitializeComponent();
            Order = order;
            NumPoints = numPoints;
            m_lbxNumPoints.Items.Add(1);
            m_lbxNumPoints.Items.Add(2);
            m_lbxNumPoints.Items.Add(4);
            // Both properties are set before this line, so the handler this selection fires checks
            // the passed values against each other. A value missing from the list leaves nothing
            // selected and fires no handler.
            m_lbxNumPoints.SelectedItem = Order;
            m_lbxOrder.Items.Add(2);
            m_lbxOrder.Items.Add(4);
            m_lbxOrder.Items.Add(8);
            m_lbxOrder.Items.Add(16);
            m_lbxOrder.Items.Add(32);
            m_lbxOrder.Items.Add(48);
            m_lbxOrder.SelectedItem = NumPoints;
        }

        private void m_lbxNumPoints_SelectedIndexChanged(object sender, EventArgs e)
        {
            // For example, with NumPoints 2, picking 4 is rejected. Picking 2 sets Order to 2.
            int newOrder = (int)m_lbxNumPoints.SelectedItem;
            if (newOrder <= NumPoints)
            {
                Order = newOrder;
                return;
            }
            MessageBox.Show("Number of points to the left must be smaller or equal to number of data points");
            // Reselecting fires this handler again with the old value, which passes the check and
            // leaves Order unchanged.
            m_lbxNumPoints.SelectedItem = Order;
        }

        private void m_lbxOrder_SelectedIndexChanged(object sender, EventArgs e)
        {
            int newNumPoints = (int)m_lbxOrder.SelectedItem;
            // The same rule as above, seen from the other side: NumPoints may not drop below
            // Order; for example, Order 4 rejects NumPoints 2.
            if (Order <= newNumPoints)
            {
                NumPoints = newNumPoints;
                return;
            }
            MessageBox.Show("Number of points to the left must be smaller or equal to number of data points");
            m_lbxOrder.SelectedItem = NumPoints;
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
            this.label1 = new Label();
            this.FilterSettings = new GroupBox();
            this.m_lbxOrder = new ComboBox();
            this.label2 = new Label();
            this.m_lbxNumPoints = new ComboBox();
            this.button1 = new Button();
            this.button2 = new Button();
            this.FilterSettings.SuspendLayout();
            this.SuspendLayout();
            this.label1.AutoSize = true;
            this.label1.Location = new Point(0x11, 0x26);
            this.label1.Name = "label1";
            this.label1.Size = new Size(0x24, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Points";
            this.FilterSettings.Controls.Add(this.m_lbxOrder);
            this.FilterSettings.Controls.Add(this.label2);
            this.FilterSettings.Controls.Add(this.m_lbxNumPoints);
            this.FilterSettings.Controls.Add(this.label1);
            this.FilterSettings.Location = new Point(8, 0x11);
            this.FilterSettings.Name = "FilterSettings";
            this.FilterSettings.Size = new Size(0x102, 0x70);
            this.FilterSettings.TabIndex = 1;
            this.FilterSettings.TabStop = false;
            this.FilterSettings.Text = "Savitzky-Golay Filter Settings";
            this.m_lbxOrder.DropDownStyle = ComboBoxStyle.DropDownList;
            this.m_lbxOrder.FormattingEnabled = true;
            this.m_lbxOrder.Location = new Point(0x98, 0x3a);
            this.m_lbxOrder.Name = "m_lbxOrder";
            this.m_lbxOrder.Size = new Size(0x49, 0x15);
            this.m_lbxOrder.TabIndex = 3;
            this.m_lbxOrder.SelectedIndexChanged += new EventHandler(this.m_lbxOrder_SelectedIndexChanged);
            this.label2.AutoSize = true;
            this.label2.Location = new Point(149, 0x26);
            this.label2.Name = "label2";
            this.label2.Size = new Size(0x43, 13);
            this.label2.TabIndex = 2;
            this.label2.Text = "Polynom order";
            this.m_lbxNumPoints.DropDownStyle = ComboBoxStyle.DropDownList;
            this.m_lbxNumPoints.FormattingEnabled = true;
            this.m_lbxNumPoints.Location = new Point(0x11, 0x3a);
            this.m_lbxNumPoints.Name = "m_lbxNumPoints";
            this.m_lbxNumPoints.Size = new Size(70, 0x15);
            this.m_lbxNumPoints.TabIndex = 1;
            this.m_lbxNumPoints.SelectedIndexChanged += new EventHandler(this.m_lbxNumPoints_SelectedIndexChanged);
            this.button1.DialogResult = DialogResult.OK;
            this.button1.Location = new Point(0x30, 0x9b);
            this.button1.Name = "button1";
            this.button1.Size = new Size(0x4b, 0x17);
            this.button1.TabIndex = 2;
            this.button1.Text = "OK";
            this.button1.UseVisualStyleBackColor = true;
            this.button2.DialogResult = DialogResult.Cancel;
            this.button2.Location = new Point(0x95, 0x9b);
            this.button2.Name = "button2";
            this.button2.Size = new Size(0x4b, 0x17);
            this.button2.TabIndex = 3;
            this.button2.Text = "Cancel";
            this.button2.UseVisualStyleBackColor = true;
            base.AutoScaleDimensions = new SizeF(6f, 13f);
            base.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.button2;
            base.ClientSize = new Size(0x11c, 0xcb);
            base.Controls.Add(this.button2);
            base.Controls.Add(this.button1);
            base.Controls.Add(this.FilterSettings);
            base.FormBorderStyle = FormBorderStyle.FixedDialog;
            base.Name = "DlgFilterSettings";
            this.Text = "Filter Settings";
            this.FilterSettings.ResumeLayout(false);
            this.FilterSettings.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
