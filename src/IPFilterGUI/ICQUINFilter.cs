/*
 * Edits one ICQ UIN rule. The constructor loads the shared fields, the UIN text and its comparison
 * choice, and BuildItem writes them into a fresh ICQUINFilterItem.
 */
using System;
using System.Windows.Forms;

namespace IPFilterGUI
{
	/// <summary>
	/// Dialog of an ICQ UIN rule. A null rule starts from the defaults; OK leaves the new rule in
	/// iuf.
	/// </summary>
	internal class ICQUINFilter : FilterDialog
	{
		public ICQUINFilterItem iuf;

		private System.Windows.Forms.GroupBox ICQGroup;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox UIN;
		private System.Windows.Forms.ComboBox UINEqual;

		public ICQUINFilter(ICQUINFilterItem item, MainForm mf, int row) : base(mf, row)
		{
			InitializeComponent();
			if (item == null)
				item = new ICQUINFilterItem(0);
			FillCommon(item.head, item.addr);
			// A null uin leaves the box empty, which is the same state BuildItem turns back into
			// null.
			UIN.Text = item.uin;
			FillCombo(UINEqual, typeof(FilterValue), 2, (int)item.uin_equal);
		}

		protected override void BuildItem()
		{
			ICQUINFilterItem res = new ICQUINFilterItem(0);
			GetCommon(ref res.head, ref res.addr);
			// An empty box matches any UIN.
			res.uin = UIN.Text.Length > 0 ? UIN.Text : null;
			res.uin_equal = (FilterValue)UINEqual.SelectedIndex;
			iuf = res;
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// The UIN box is capped at 15 characters, the most that ICQUINFilterItem.ToByteArray
		/// stores before its ending zero.
		/// </summary>
		private void InitializeComponent()
		{
			this.ICQGroup = new System.Windows.Forms.GroupBox();
			this.label1 = new System.Windows.Forms.Label();
			this.UIN = new System.Windows.Forms.TextBox();
			this.UINEqual = new System.Windows.Forms.ComboBox();
			this.ICQGroup.SuspendLayout();
			this.SuspendLayout();
			// 
			// ICQGroup
			// 
			this.ICQGroup.Controls.Add(this.label1);
			this.ICQGroup.Controls.Add(this.UIN);
			this.ICQGroup.Controls.Add(this.UINEqual);
			this.ICQGroup.Location = new System.Drawing.Point(12, 244);
			this.ICQGroup.Name = "ICQGroup";
			this.ICQGroup.Size = new System.Drawing.Size(446, 50);
			this.ICQGroup.TabIndex = 8;
			this.ICQGroup.TabStop = false;
			this.ICQGroup.Text = "ICQ";
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 22);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(85, 16);
			this.label1.Text = "UIN";
			// 
			// UIN
			// 
			this.UIN.Location = new System.Drawing.Point(98, 19);
			this.UIN.MaxLength = 15;
			this.UIN.Name = "UIN";
			this.UIN.Size = new System.Drawing.Size(110, 20);
			this.UIN.TabIndex = 0;
			// 
			// UINEqual
			// 
			this.UINEqual.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.UINEqual.Location = new System.Drawing.Point(218, 18);
			this.UINEqual.Name = "UINEqual";
			this.UINEqual.Size = new System.Drawing.Size(50, 21);
			this.UINEqual.TabIndex = 1;
			// 
			// ICQUINFilter
			// 
			this.ClientSize = new System.Drawing.Size(470, 340);
			this.Controls.Add(this.ICQGroup);
			this.Name = "ICQUINFilter";
			this.Text = "ICQ UIN filter";
			this.ICQGroup.ResumeLayout(false);
			this.ICQGroup.PerformLayout();
			this.ResumeLayout(false);
		}
		#endregion
	}
}
