/*
 * Adds a content group below the common rule fields of FilterDialog. The constructor fills the
 * common part through FillCommon and then its own boxes from the rule. BuildItem reads the common
 * part through GetCommon and then its own fields into a fresh item.
 */
using System;
using System.Windows.Forms;

namespace IPFilterGUI
{
	/// <summary>
	/// Dialog of a content rule: ports as in a TCP/UDP rule, the protocol and the text. A null rule
	/// starts from the defaults; OK leaves the new rule in atf.
	/// </summary>
	internal class ContentFilter : FilterDialog
	{
		/// <summary>
		/// Null until BuildItem succeeds.
		/// </summary>
		public ASCIITextFilterItem atf;

		private System.Windows.Forms.GroupBox ContentGroup;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox SourcePort;
		private System.Windows.Forms.ComboBox SourcePortEqual;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TextBox DestinationPort;
		private System.Windows.Forms.ComboBox DestinationPortEqual;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.ComboBox PortMode;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.TextBox Protocol;
		private System.Windows.Forms.ComboBox ProtocolEqual;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.TextBox ContentText;
		private System.Windows.Forms.ComboBox TextEqual;

		public ContentFilter(ASCIITextFilterItem item, MainForm mf, int row) : base(mf, row)
		{
			InitializeComponent();
			// With no rule, the defaults of a version 0 item fill the boxes.
			if (item == null)
				item = new ASCIITextFilterItem(0);
			FillCommon(item.head, item.addr);
			// Ports and protocol 0 are any.
			SourcePort.Text = ShowNumber(item.s_port, 0);
			// Ports offer the first four compares; the protocol and the text offer only the first
			// two.
			FillCombo(SourcePortEqual, typeof(FilterValue), 4, (int)item.sp_equal);
			DestinationPort.Text = ShowNumber(item.d_port, 0);
			FillCombo(DestinationPortEqual, typeof(FilterValue), 4, (int)item.dp_equal);
			FillCombo(PortMode, typeof(FilterMode), 2, (int)item.port_mode);
			Protocol.Text = ShowNumber(item.prot, 0);
			FillCombo(ProtocolEqual, typeof(FilterValue), 2, (int)item.prot_equal);
			ContentText.Text = item.ascii_string;
			FillCombo(TextEqual, typeof(FilterValue), 2, (int)item.ascii_equal);
		}

		protected override void BuildItem()
		{
			// Always a new version 0 item, so the rule passed to the constructor is never changed.
			ASCIITextFilterItem res = new ASCIITextFilterItem(0);
			GetCommon(ref res.head, ref res.addr);
			// An empty box gives 0, the value for any; a number outside 0 to 65535 focuses the box
			// and throws.
			res.s_port = ParseNumber(SourcePort, 0, 65535, 0);
			res.sp_equal = (FilterValue)SourcePortEqual.SelectedIndex;
			res.d_port = ParseNumber(DestinationPort, 0, 65535, 0);
			res.dp_equal = (FilterValue)DestinationPortEqual.SelectedIndex;
			res.port_mode = (FilterMode)PortMode.SelectedIndex;
			res.prot = ParseNumber(Protocol, 0, 255, 0);
			res.prot_equal = (FilterValue)ProtocolEqual.SelectedIndex;
			// An empty box matches any content.
			res.ascii_string = ContentText.Text.Length > 0 ? ContentText.Text : null;
			res.ascii_equal = (FilterValue)TextEqual.SelectedIndex;
			// Set only after every field has parsed, so a failed build leaves atf as it was.
			atf = res;
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// The group sits below the address group, and the taller client area moves the docked
		/// button panel down with it.
		/// </summary>
		private void InitializeComponent()
		{
			this.ContentGroup = new System.Windows.Forms.GroupBox();
			this.label1 = new System.Windows.Forms.Label();
			this.SourcePort = new System.Windows.Forms.TextBox();
			this.SourcePortEqual = new System.Windows.Forms.ComboBox();
			this.label2 = new System.Windows.Forms.Label();
			this.DestinationPort = new System.Windows.Forms.TextBox();
			this.DestinationPortEqual = new System.Windows.Forms.ComboBox();
			this.label3 = new System.Windows.Forms.Label();
			this.PortMode = new System.Windows.Forms.ComboBox();
			this.label4 = new System.Windows.Forms.Label();
			this.Protocol = new System.Windows.Forms.TextBox();
			this.ProtocolEqual = new System.Windows.Forms.ComboBox();
			this.label5 = new System.Windows.Forms.Label();
			this.ContentText = new System.Windows.Forms.TextBox();
			this.TextEqual = new System.Windows.Forms.ComboBox();
			this.ContentGroup.SuspendLayout();
			this.SuspendLayout();
			// 
			// ContentGroup
			// 
			this.ContentGroup.Controls.Add(this.label1);
			this.ContentGroup.Controls.Add(this.SourcePort);
			this.ContentGroup.Controls.Add(this.SourcePortEqual);
			this.ContentGroup.Controls.Add(this.label3);
			this.ContentGroup.Controls.Add(this.PortMode);
			this.ContentGroup.Controls.Add(this.label2);
			this.ContentGroup.Controls.Add(this.DestinationPort);
			this.ContentGroup.Controls.Add(this.DestinationPortEqual);
			this.ContentGroup.Controls.Add(this.label4);
			this.ContentGroup.Controls.Add(this.Protocol);
			this.ContentGroup.Controls.Add(this.ProtocolEqual);
			this.ContentGroup.Controls.Add(this.label5);
			this.ContentGroup.Controls.Add(this.ContentText);
			this.ContentGroup.Controls.Add(this.TextEqual);
			this.ContentGroup.Location = new System.Drawing.Point(12, 244);
			this.ContentGroup.Name = "ContentGroup";
			this.ContentGroup.Size = new System.Drawing.Size(446, 130);
			this.ContentGroup.TabIndex = 8;
			this.ContentGroup.TabStop = false;
			this.ContentGroup.Text = "Content";
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 22);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(85, 16);
			this.label1.Text = "Source port";
			// 
			// SourcePort
			// 
			this.SourcePort.Location = new System.Drawing.Point(98, 19);
			this.SourcePort.Name = "SourcePort";
			this.SourcePort.Size = new System.Drawing.Size(60, 20);
			this.SourcePort.TabIndex = 0;
			// 
			// SourcePortEqual
			// 
			this.SourcePortEqual.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.SourcePortEqual.Location = new System.Drawing.Point(166, 18);
			this.SourcePortEqual.Name = "SourcePortEqual";
			this.SourcePortEqual.Size = new System.Drawing.Size(50, 21);
			this.SourcePortEqual.TabIndex = 1;
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(240, 22);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(75, 16);
			this.label3.Text = "Port mode";
			// 
			// PortMode
			// 
			this.PortMode.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.PortMode.Location = new System.Drawing.Point(320, 18);
			this.PortMode.Name = "PortMode";
			this.PortMode.Size = new System.Drawing.Size(60, 21);
			this.PortMode.TabIndex = 2;
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(8, 49);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(85, 16);
			this.label2.Text = "Destination port";
			// 
			// DestinationPort
			// 
			this.DestinationPort.Location = new System.Drawing.Point(98, 46);
			this.DestinationPort.Name = "DestinationPort";
			this.DestinationPort.Size = new System.Drawing.Size(60, 20);
			this.DestinationPort.TabIndex = 3;
			// 
			// DestinationPortEqual
			// 
			this.DestinationPortEqual.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.DestinationPortEqual.Location = new System.Drawing.Point(166, 45);
			this.DestinationPortEqual.Name = "DestinationPortEqual";
			this.DestinationPortEqual.Size = new System.Drawing.Size(50, 21);
			this.DestinationPortEqual.TabIndex = 4;
			// 
			// label4
			// 
			this.label4.Location = new System.Drawing.Point(8, 76);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(85, 16);
			this.label4.Text = "Protocol";
			// 
			// Protocol
			// 
			this.Protocol.Location = new System.Drawing.Point(98, 73);
			this.Protocol.Name = "Protocol";
			this.Protocol.Size = new System.Drawing.Size(60, 20);
			this.Protocol.TabIndex = 5;
			// 
			// ProtocolEqual
			// 
			this.ProtocolEqual.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.ProtocolEqual.Location = new System.Drawing.Point(166, 72);
			this.ProtocolEqual.Name = "ProtocolEqual";
			this.ProtocolEqual.Size = new System.Drawing.Size(50, 21);
			this.ProtocolEqual.TabIndex = 6;
			// 
			// label5
			// 
			this.label5.Location = new System.Drawing.Point(8, 103);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(85, 16);
			this.label5.Text = "Text";
			// 
			// ContentText
			// 
			this.ContentText.Location = new System.Drawing.Point(98, 100);
			this.ContentText.MaxLength = 255;
			this.ContentText.Name = "ContentText";
			this.ContentText.Size = new System.Drawing.Size(282, 20);
			this.ContentText.TabIndex = 7;
			// 
			// TextEqual
			// 
			this.TextEqual.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.TextEqual.Location = new System.Drawing.Point(388, 99);
			this.TextEqual.Name = "TextEqual";
			this.TextEqual.Size = new System.Drawing.Size(50, 21);
			this.TextEqual.TabIndex = 8;
			// 
			// ContentFilter
			// 
			this.ClientSize = new System.Drawing.Size(470, 420);
			this.Controls.Add(this.ContentGroup);
			this.Name = "ContentFilter";
			this.Text = "Content filter";
			this.ContentGroup.ResumeLayout(false);
			this.ContentGroup.PerformLayout();
			this.ResumeLayout(false);
		}
		#endregion
	}
}
