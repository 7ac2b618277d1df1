/*
 * A picker dialog that lists the rows of a DataGridView, except one, so the user can choose a
 * target rule. Each row becomes an LVItem holding its 1-based row number, the id from the Tag of
 * column 7 and the text of column 4. The row whose id equals current_id is preselected. OK, a
 * double-click or Enter stores the selected item in res and closes with DialogResult.OK.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace IPFilter
{
    public class JumpTo : Form
    {
        /// <summary>
        /// ToString gives text such as "3. name"; a null name is kept as an empty string.
        /// </summary>
        public class LVItem
        {
            public string name;
            public int num;
            public int id;
            public override string ToString()
            {
                return num.ToString() + ". " + name;
            }

            public LVItem(int num, int id, string name)
            {
                this.num = num;
                this.id = id;
                if (name != null)
                    this.name = name;
                else
                    this.name = string.Empty;
            }
        }

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.ListBox RulesList;
        private System.Windows.Forms.Button OK;

        public LVItem res;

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
            this.RulesList = new System.Windows.Forms.ListBox();
            this.OK = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // RulesList
            // 
            this.RulesList.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.RulesList.FormattingEnabled = true;
            this.RulesList.Location = new System.Drawing.Point(12, 12);
            this.RulesList.Name = "RulesList";
            this.RulesList.Size = new System.Drawing.Size(361, 160);
            this.RulesList.TabIndex = 0;
            this.RulesList.DoubleClick += new System.EventHandler(this.OK_Click);
            this.RulesList.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.RulesList_KeyPress);
            // 
            // OK
            // 
            this.OK.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.OK.Location = new System.Drawing.Point(155, 180);
            this.OK.Name = "OK";
            this.OK.Size = new System.Drawing.Size(75, 23);
            this.OK.TabIndex = 1;
            this.OK.Text = "OK";
            this.OK.UseVisualStyleBackColor = true;
            this.OK.Click += new System.EventHandler(this.OK_Click);
            // 
            // JumpTo
            // 
            this.AcceptButton = this.OK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(385, 215);
            this.Controls.Add(this.OK);
            this.Controls.Add(this.RulesList);
            this.Name = "JumpTo";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Jump to...";
            this.ResumeLayout(false);
        }

        /// <summary>
        /// cn is the row left out. num keeps the grid's numbering, so with cn = 1 the list shows
        /// the numbers 1, 3, 4 and on. The cast of the Tag throws if a Tag is not an int. If
        /// several rows carry current_id, the last of them stays selected; if none does, the first
        /// item is selected.
        /// </summary>
        public JumpTo(DataGridView dv, int cn, int current_id)
        {
            InitializeComponent();
            RulesList.BeginUpdate();
            int id;
            for (int i = 0; i < dv.Rows.Count; i++)
            {
                if (i == cn) continue;
                id = (int)dv[7, i].Tag;
                if (id == current_id)
                    RulesList.SelectedIndex = RulesList.Items.Add(new LVItem(
                        i + 1, id, dv[4, i].Value as string));
                else
                RulesList.Items.Add(new LVItem(i + 1, id, dv[4, i].Value as string));
            }
            RulesList.EndUpdate();
            if (RulesList.Items.Count > 0 && RulesList.SelectedItem == null)
                RulesList.SelectedIndex = 0;
        }

        /// <summary>
        /// With no selection the click is ignored and res stays null.
        /// </summary>
        private void OK_Click(object sender, EventArgs e)
        {
            if (RulesList.SelectedItem == null)
                return;
            res = RulesList.SelectedItem as LVItem;
            DialogResult = DialogResult.OK;
            return;
        }

        /// <summary>
        /// Enter pressed in the list is consumed and handled as OK.
        /// </summary>
        private void RulesList_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == '\r')
            {
                e.Handled = true;
                OK_Click(null, null);
            }
        }
    }
}
