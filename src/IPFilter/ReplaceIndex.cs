/*
 * A small dialog that asks for a new index and exposes it in new_index after OK. The number can be
 * typed or filled in from the AdapterInfo dialog's sel_index. OK parses the text and, on bad
 * input, shows the error and keeps the dialog open.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using IPFilterGUI;

namespace IPFilter
{
    public class ReplaceIndex : Form
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Button OK;
        private System.Windows.Forms.Button Cancel;
        private System.Windows.Forms.TextBox NewIndex;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Button get_index;

        /// <summary>
        /// Stays uint.MaxValue on Cancel and when OK is pressed with an empty box; this is the same
        /// value FirewallConfig writes into head.index.
        /// </summary>
        public uint new_index = uint.MaxValue;

        public ReplaceIndex()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Fills the text box only when AdapterInfo closes with OK. Any exception is shown in a
        /// message box.
        /// </summary>
        private void get_index_Click(object sender, EventArgs e)
        {
            try
            {
                using (AdapterInfo frm = new AdapterInfo())
                {
                    if (frm.ShowDialog() == DialogResult.OK)
                    {
                        uint u = frm.sel_index;
                        NewIndex.Text = u.ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// uint.Parse rejects anything outside 0 to 4294967295: "abc" throws FormatException, and
        /// "-1" or "5000000000" throws OverflowException. The inner catch moves focus back to the
        /// box and rethrows to the outer catch, which shows the message. DialogResult is not set in
        /// that case, so the dialog stays open and new_index keeps its previous value.
        /// </summary>
        private void OK_Click(object sender, EventArgs e)
        {
            try
            {
                if (NewIndex.Text.Length > 0)
                {
                    try
                    {
                        new_index = uint.Parse(NewIndex.Text);
                    }
                    catch
                    {
                        NewIndex.Focus();
                        throw;
                    }
                }
                else
                    new_index = uint.MaxValue;

                this.DialogResult = DialogResult.OK;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.OK = new System.Windows.Forms.Button();
            this.Cancel = new System.Windows.Forms.Button();
            this.NewIndex = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.get_index = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // OK
            // 
            this.OK.Location = new System.Drawing.Point(168, 55);
            this.OK.Name = "OK";
            this.OK.Size = new System.Drawing.Size(75, 23);
            this.OK.TabIndex = 4;
            this.OK.Text = "OK";
            this.OK.UseVisualStyleBackColor = true;
            this.OK.Click += new System.EventHandler(this.OK_Click);
            // 
            // Cancel
            // 
            this.Cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.Cancel.Location = new System.Drawing.Point(87, 55);
            this.Cancel.Name = "Cancel";
            this.Cancel.Size = new System.Drawing.Size(75, 23);
            this.Cancel.TabIndex = 5;
            this.Cancel.Text = "Cancel";
            this.Cancel.UseVisualStyleBackColor = true;
            // 
            // NewIndex
            // 
            this.NewIndex.Location = new System.Drawing.Point(12, 25);
            this.NewIndex.Name = "NewIndex";
            this.NewIndex.Size = new System.Drawing.Size(150, 20);
            this.NewIndex.TabIndex = 2;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(12, 9);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(57, 13);
            this.label2.TabIndex = 4;
            this.label2.Text = "New index";
            // 
            // get_index
            // 
            this.get_index.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.get_index.Location = new System.Drawing.Point(168, 25);
            this.get_index.Name = "get_index";
            this.get_index.Size = new System.Drawing.Size(75, 20);
            this.get_index.TabIndex = 3;
            this.get_index.Text = "Get index";
            this.get_index.Click += new System.EventHandler(this.get_index_Click);
            // 
            // ReplaceIndex
            // 
            this.AcceptButton = this.OK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.Cancel;
            this.ClientSize = new System.Drawing.Size(257, 90);
            this.Controls.Add(this.get_index);
            this.Controls.Add(this.NewIndex);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.Cancel);
            this.Controls.Add(this.OK);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "ReplaceIndex";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Replace index";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
