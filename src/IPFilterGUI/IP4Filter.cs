/*
 * Edits one IP4 rule. The constructor loads the shared fields, the protocol number and its
 * comparison, and BuildItem reads them back into a fresh IP4FilterItem.
 */
using System;
using System.Windows.Forms;

namespace IPFilterGUI
{
	/// <summary>
	/// Dialog of an IP4 rule. A null rule starts from the defaults; OK leaves the new rule in ip4f.
	/// </summary>
	internal class IP4Filter : FilterDialog
	{
		public IP4FilterItem ip4f;

		private System.Windows.Forms.GroupBox IP4Group;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox Protocol;
		private System.Windows.Forms.ComboBox ProtocolEqual;

		public IP4Filter(IP4FilterItem item, MainForm mf, int row) : base(mf, row)
		{
			InitializeComponent();
			if (item == null)
				item = new IP4FilterItem(0);
			FillCommon(item.head, item.addr);
			// Protocol 0 is any.
			Protocol.Text = ShowNumber(item.prot, 0);
			FillCombo(ProtocolEqual, typeof(FilterValue), 2, (int)item.prot_equal);
		}

		protected override void BuildItem()
		{
			IP4FilterItem res = new IP4FilterItem(0);
			GetCommon(ref res.head, ref res.addr);
			// Protocol numbers range over 0..255, with 0 as the fallback, which the constructor
			// shows as any.
			res.prot = ParseNumber(Protocol, 0, 255, 0);
			// The index is cast straight to FilterValue, so combo order must follow the enum.
			res.prot_equal = (FilterValue)ProtocolEqual.SelectedIndex;
			ip4f = res;
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.IP4Group = new System.Windows.Forms.GroupBox();
			this.label1 = new System.Windows.Forms.Label();
			this.Protocol = new System.Windows.Forms.TextBox();
			this.ProtocolEqual = new System.Windows.Forms.ComboBox();
			this.IP4Group.SuspendLayout();
			this.SuspendLayout();
			// 
			// IP4Group
			// 
			this.IP4Group.Controls.Add(this.label1);
			this.IP4Group.Controls.Add(this.Protocol);
			this.IP4Group.Controls.Add(this.ProtocolEqual);
			this.IP4Group.Location = new System.Drawing.Point(12, 244);
			this.IP4Group.Name = "IP4Group";
			this.IP4Group.Size = new System.Drawing.Size(446, 50);
			this.IP4Group.TabIndex = 8;
			this.IP4Group.TabStop = false;
			this.IP4Group.Text = "IP4";
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 22);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(85, 16);
			this.label1.Text = "Protocol";
			// 
			// Protocol
			// 
			this.Protocol.Location = new System.Drawing.Point(98, 19);
			this.Protocol.Name = "Protocol";
			this.Protocol.Size = new System.Drawing.Size(50, 20);
			this.Protocol.TabIndex = 0;
			// 
			// ProtocolEqual
			// 
			this.ProtocolEqual.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.ProtocolEqual.Location = new System.Drawing.Point(156, 18);
			this.ProtocolEqual.Name = "ProtocolEqual";
			this.ProtocolEqual.Size = new System.Drawing.Size(50, 21);
			this.ProtocolEqual.TabIndex = 1;
			// 
			// IP4Filter
			// 
			this.ClientSize = new System.Drawing.Size(470, 340);
			this.Controls.Add(this.IP4Group);
			this.Name = "IP4Filter";
			this.Text = "IP4 filter";
			this.IP4Group.ResumeLayout(false);
			this.IP4Group.PerformLayout();
			this.ResumeLayout(false);
		}
		#endregion
	}
}
