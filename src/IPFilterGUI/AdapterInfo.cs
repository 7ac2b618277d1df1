/*
 * Builds one list row per entry of MainForm.adapter_info, with the key in the first column, the
 * name in the second, and the key again in the row's Tag. OK or a double-click copies the selected
 * row's key into sel_index and closes with OK, while Cancel closes without touching it.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace IPFilterGUI
{
	/// <summary>
	/// Lists the adapters of MainForm.adapter_info. OK or a double-click on a row returns its
	/// index in sel_index.
	/// </summary>
	public class AdapterInfo : System.Windows.Forms.Form
	{
		private System.ComponentModel.Container components = null;
		private System.Windows.Forms.ListView AdapterList;
		private System.Windows.Forms.ColumnHeader IndexColumn;
		private System.Windows.Forms.ColumnHeader NameColumn;
		private System.Windows.Forms.Button OK;
		private System.Windows.Forms.Button Cancel;

		/// <summary>
		/// Meaningful only after the dialog closed with OK.
		/// </summary>
		public uint sel_index;

		public AdapterInfo()
		{
			InitializeComponent();
			// The boxed uint key in Tag is what OK_Click unboxes, so the Tag must stay a uint.
			foreach (KeyValuePair<uint, string> k in MainForm.adapter_info)
			{
				ListViewItem item = new ListViewItem(k.Key.ToString());
				item.SubItems.Add(k.Value);
				item.Tag = k.Key;
				AdapterList.Items.Add(item);
			}
			// The first row is preselected so OK works at once; with no adapters nothing is
			// selected and OK does nothing.
			if (AdapterList.Items.Count > 0)
				AdapterList.Items[0].Selected = true;
		}

		/// <summary>
		/// Shared by the button and by a double-click; with nothing selected the dialog stays open.
		/// </summary>
		private void OK_Click(object sender, System.EventArgs e)
		{
			if (AdapterList.SelectedItems.Count == 0)
				return;
			sel_index = (uint)AdapterList.SelectedItems[0].Tag;
			this.DialogResult = DialogResult.OK;
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.AdapterList = new System.Windows.Forms.ListView();
			this.IndexColumn = new System.Windows.Forms.ColumnHeader();
			this.NameColumn = new System.Windows.Forms.ColumnHeader();
			this.OK = new System.Windows.Forms.Button();
			this.Cancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// AdapterList
			// 
			this.AdapterList.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.AdapterList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.IndexColumn,
            this.NameColumn});
			this.AdapterList.FullRowSelect = true;
			this.AdapterList.HideSelection = false;
			this.AdapterList.Location = new System.Drawing.Point(12, 12);
			this.AdapterList.MultiSelect = false;
			this.AdapterList.Name = "AdapterList";
			this.AdapterList.Size = new System.Drawing.Size(361, 160);
			this.AdapterList.TabIndex = 0;
			this.AdapterList.UseCompatibleStateImageBehavior = false;
			this.AdapterList.View = System.Windows.Forms.View.Details;
			this.AdapterList.DoubleClick += new System.EventHandler(this.OK_Click);
			// 
			// IndexColumn
			// 
			this.IndexColumn.Text = "Index";
			this.IndexColumn.Width = 60;
			// 
			// NameColumn
			// 
			this.NameColumn.Text = "Name";
			this.NameColumn.Width = 280;
			// 
			// OK
			// 
			this.OK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.OK.Location = new System.Drawing.Point(217, 180);
			this.OK.Name = "OK";
			this.OK.Size = new System.Drawing.Size(75, 23);
			this.OK.TabIndex = 1;
			this.OK.Text = "OK";
			this.OK.UseVisualStyleBackColor = true;
			this.OK.Click += new System.EventHandler(this.OK_Click);
			// 
			// Cancel
			// 
			this.Cancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.Cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.Cancel.Location = new System.Drawing.Point(298, 180);
			this.Cancel.Name = "Cancel";
			this.Cancel.Size = new System.Drawing.Size(75, 23);
			this.Cancel.TabIndex = 2;
			this.Cancel.Text = "Cancel";
			this.Cancel.UseVisualStyleBackColor = true;
			// 
			// AdapterInfo
			// 
			this.AcceptButton = this.OK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.Cancel;
			this.ClientSize = new System.Drawing.Size(385, 215);
			this.Controls.Add(this.Cancel);
			this.Controls.Add(this.OK);
			this.Controls.Add(this.AdapterList);
			this.MinimizeBox = false;
			this.Name = "AdapterInfo";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Adapters";
			this.ResumeLayout(false);
		}
		#endregion
	}
}
