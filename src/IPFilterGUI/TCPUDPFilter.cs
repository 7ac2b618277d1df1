/*
 * One dialog serves both TCP and UDP rules, chosen by the udp flag that the constructor receives
 * and keeps for BuildItem. The constructor loads the ports, their comparisons, the port mode, four
 * TCP flag choices and the speed limit. BuildItem reads the controls into a new TCPUDPFilterItem
 * of the matching FilterType.
 */
using System;
using System.Windows.Forms;

namespace IPFilterGUI
{
	/// <summary>
	/// Dialog of a TCP or UDP rule; the TCP flags and the speed limit are shown for TCP only. A
	/// null rule starts from the defaults; OK leaves the new rule in tuf.
	/// </summary>
	internal class TCPUDPFilter : FilterDialog
	{
		public TCPUDPFilterItem tuf;
		/// <summary>
		/// Set once in the constructor; it picks the FilterType of new items and whether BuildItem
		/// reads the TCP group.
		/// </summary>
		bool udp;

		private System.Windows.Forms.GroupBox PortGroup;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox SourcePort;
		private System.Windows.Forms.ComboBox SourcePortEqual;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TextBox DestinationPort;
		private System.Windows.Forms.ComboBox DestinationPortEqual;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.ComboBox PortMode;
		private System.Windows.Forms.GroupBox TCPGroup;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.ComboBox ConnectionInit;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.ComboBox FinFlag;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.ComboBox RstFlag;
		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.ComboBox PshFlag;
		private System.Windows.Forms.Label label8;
		private System.Windows.Forms.TextBox Speed;

		public TCPUDPFilter(TCPUDPFilterItem item, bool udp, MainForm mf, int row) : base(mf, row)
		{
			InitializeComponent();
			this.udp = udp;
			if (item == null)
				item = new TCPUDPFilterItem(udp ? FilterType.UDP : FilterType.TCP, 0);
			FillCommon(item.head, item.addr);
			// Port 0 is any.
			SourcePort.Text = ShowNumber(item.s_port, 0);
			// The port comparisons pass 4 FilterValue entries, where the other comparisons in
			// these dialogs pass 2.
			FillCombo(SourcePortEqual, typeof(FilterValue), 4, (int)item.sp_equal);
			DestinationPort.Text = ShowNumber(item.d_port, 0);
			FillCombo(DestinationPortEqual, typeof(FilterValue), 4, (int)item.dp_equal);
			FillCombo(PortMode, typeof(FilterMode), 2, (int)item.port_mode);
			// Each flag combo gets three FilterFlag entries, and BuildItem casts the index
			// straight back, so entry order must follow the enum.
			FillCombo(ConnectionInit, typeof(FilterFlag), 3, (int)item.tcp_con_init);
			FillCombo(FinFlag, typeof(FilterFlag), 3, (int)item.tcp_fin_flag);
			FillCombo(RstFlag, typeof(FilterFlag), 3, (int)item.tcp_rst_flag);
			FillCombo(PshFlag, typeof(FilterFlag), 3, (int)item.tcp_psh_flag);
			// Speed 0 is unlimited.
			Speed.Text = ShowNumber(item.speed, 0);
			// For UDP the client height drops from 476 to 366. The 110 removed is the TCP group's
			// 104-pixel height plus the 6-pixel gap between its top (326) and the port group's
			// bottom (244 + 76 = 320).
			if (udp)
			{
				TCPGroup.Visible = false;
				this.ClientSize = new System.Drawing.Size(470, 366);
				this.Text = "UDP filter";
			}
		}

		protected override void BuildItem()
		{
			TCPUDPFilterItem res = new TCPUDPFilterItem(udp ? FilterType.UDP : FilterType.TCP, 0);
			GetCommon(ref res.head, ref res.addr);
			res.s_port = ParseNumber(SourcePort, 0, 65535, 0);
			res.sp_equal = (FilterValue)SourcePortEqual.SelectedIndex;
			res.d_port = ParseNumber(DestinationPort, 0, 65535, 0);
			res.dp_equal = (FilterValue)DestinationPortEqual.SelectedIndex;
			res.port_mode = (FilterMode)PortMode.SelectedIndex;
			// UDP items keep the constructor's defaults for the TCP flags and speed, whatever the
			// hidden controls hold.
			if (!udp)
			{
				res.tcp_con_init = (FilterFlag)ConnectionInit.SelectedIndex;
				res.tcp_fin_flag = (FilterFlag)FinFlag.SelectedIndex;
				res.tcp_rst_flag = (FilterFlag)RstFlag.SelectedIndex;
				res.tcp_psh_flag = (FilterFlag)PshFlag.SelectedIndex;
				// Speed has no upper bound other than int.MaxValue.
				res.speed = ParseNumber(Speed, 0, int.MaxValue, 0);
			}
			tuf = res;
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.PortGroup = new System.Windows.Forms.GroupBox();
			this.label1 = new System.Windows.Forms.Label();
			this.SourcePort = new System.Windows.Forms.TextBox();
			this.SourcePortEqual = new System.Windows.Forms.ComboBox();
			this.label2 = new System.Windows.Forms.Label();
			this.DestinationPort = new System.Windows.Forms.TextBox();
			this.DestinationPortEqual = new System.Windows.Forms.ComboBox();
			this.label3 = new System.Windows.Forms.Label();
			this.PortMode = new System.Windows.Forms.ComboBox();
			this.TCPGroup = new System.Windows.Forms.GroupBox();
			this.label4 = new System.Windows.Forms.Label();
			this.ConnectionInit = new System.Windows.Forms.ComboBox();
			this.label5 = new System.Windows.Forms.Label();
			this.FinFlag = new System.Windows.Forms.ComboBox();
			this.label6 = new System.Windows.Forms.Label();
			this.RstFlag = new System.Windows.Forms.ComboBox();
			this.label7 = new System.Windows.Forms.Label();
			this.PshFlag = new System.Windows.Forms.ComboBox();
			this.label8 = new System.Windows.Forms.Label();
			this.Speed = new System.Windows.Forms.TextBox();
			this.PortGroup.SuspendLayout();
			this.TCPGroup.SuspendLayout();
			this.SuspendLayout();
			// 
			// PortGroup
			// 
			this.PortGroup.Controls.Add(this.label1);
			this.PortGroup.Controls.Add(this.SourcePort);
			this.PortGroup.Controls.Add(this.SourcePortEqual);
			this.PortGroup.Controls.Add(this.label3);
			this.PortGroup.Controls.Add(this.PortMode);
			this.PortGroup.Controls.Add(this.label2);
			this.PortGroup.Controls.Add(this.DestinationPort);
			this.PortGroup.Controls.Add(this.DestinationPortEqual);
			this.PortGroup.Location = new System.Drawing.Point(12, 244);
			this.PortGroup.Name = "PortGroup";
			this.PortGroup.Size = new System.Drawing.Size(446, 76);
			this.PortGroup.TabIndex = 8;
			this.PortGroup.TabStop = false;
			this.PortGroup.Text = "Ports";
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
			// TCPGroup
			// 
			this.TCPGroup.Controls.Add(this.label4);
			this.TCPGroup.Controls.Add(this.ConnectionInit);
			this.TCPGroup.Controls.Add(this.label5);
			this.TCPGroup.Controls.Add(this.FinFlag);
			this.TCPGroup.Controls.Add(this.label6);
			this.TCPGroup.Controls.Add(this.RstFlag);
			this.TCPGroup.Controls.Add(this.label7);
			this.TCPGroup.Controls.Add(this.PshFlag);
			this.TCPGroup.Controls.Add(this.label8);
			this.TCPGroup.Controls.Add(this.Speed);
			this.TCPGroup.Location = new System.Drawing.Point(12, 326);
			this.TCPGroup.Name = "TCPGroup";
			this.TCPGroup.Size = new System.Drawing.Size(446, 104);
			this.TCPGroup.TabIndex = 9;
			this.TCPGroup.TabStop = false;
			this.TCPGroup.Text = "TCP";
			// 
			// label4
			// 
			this.label4.Location = new System.Drawing.Point(8, 22);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(120, 16);
			this.label4.Text = "Connection initiation";
			// 
			// ConnectionInit
			// 
			this.ConnectionInit.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.ConnectionInit.Location = new System.Drawing.Point(130, 18);
			this.ConnectionInit.Name = "ConnectionInit";
			this.ConnectionInit.Size = new System.Drawing.Size(80, 21);
			this.ConnectionInit.TabIndex = 0;
			// 
			// label5
			// 
			this.label5.Location = new System.Drawing.Point(240, 22);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(75, 16);
			this.label5.Text = "FIN";
			// 
			// FinFlag
			// 
			this.FinFlag.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.FinFlag.Location = new System.Drawing.Point(320, 18);
			this.FinFlag.Name = "FinFlag";
			this.FinFlag.Size = new System.Drawing.Size(80, 21);
			this.FinFlag.TabIndex = 1;
			// 
			// label6
			// 
			this.label6.Location = new System.Drawing.Point(8, 49);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(120, 16);
			this.label6.Text = "RST";
			// 
			// RstFlag
			// 
			this.RstFlag.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.RstFlag.Location = new System.Drawing.Point(130, 45);
			this.RstFlag.Name = "RstFlag";
			this.RstFlag.Size = new System.Drawing.Size(80, 21);
			this.RstFlag.TabIndex = 2;
			// 
			// label7
			// 
			this.label7.Location = new System.Drawing.Point(240, 49);
			this.label7.Name = "label7";
			this.label7.Size = new System.Drawing.Size(75, 16);
			this.label7.Text = "PSH";
			// 
			// PshFlag
			// 
			this.PshFlag.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.PshFlag.Location = new System.Drawing.Point(320, 45);
			this.PshFlag.Name = "PshFlag";
			this.PshFlag.Size = new System.Drawing.Size(80, 21);
			this.PshFlag.TabIndex = 3;
			// 
			// label8
			// 
			this.label8.Location = new System.Drawing.Point(8, 76);
			this.label8.Name = "label8";
			this.label8.Size = new System.Drawing.Size(120, 16);
			this.label8.Text = "Speed limit, Kb/s";
			// 
			// Speed
			// 
			this.Speed.Location = new System.Drawing.Point(130, 73);
			this.Speed.Name = "Speed";
			this.Speed.Size = new System.Drawing.Size(80, 20);
			this.Speed.TabIndex = 4;
			// 
			// TCPUDPFilter
			// 
			this.ClientSize = new System.Drawing.Size(470, 476);
			this.Controls.Add(this.PortGroup);
			this.Controls.Add(this.TCPGroup);
			this.Name = "TCPUDPFilter";
			this.Text = "TCP filter";
			this.PortGroup.ResumeLayout(false);
			this.PortGroup.PerformLayout();
			this.TCPGroup.ResumeLayout(false);
			this.TCPGroup.PerformLayout();
			this.ResumeLayout(false);
		}
		#endregion
	}
}
