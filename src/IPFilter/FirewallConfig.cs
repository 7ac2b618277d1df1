/*
 * A wizard dialog that replaces the main form's filter rules with a generated rule set. The
 * constructor fills three checked lists with fixed service ports. The three Block check boxes
 * decide which lists are used, and OK stays disabled until one of them is checked. On OK the main
 * list is cleared and rules are appended through mf.AddNewItem in a fixed order: per-port pass
 * rules and a block rule for each chosen TCP direction, then UDP pass rules, a pass rule for other
 * TCP, and a final rule for all UDP. Every generated rule has notequal_action Next, so a packet
 * that does not match one falls through to the next in that order.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Security.Cryptography;
using System.Net.NetworkInformation;
using Microsoft.Win32;
using System.Runtime.InteropServices;
using System.ServiceProcess;

using IPFilterGUI;

namespace IPFilter
{
    public class FirewallConfig : Form
    {
        /// <summary>
        /// Main form whose rule list OK_Click clears and refills; it is set at the end of the
        /// constructor.
        /// </summary>
        MainForm mf;

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.CheckBox BlockIncoming;
        private System.Windows.Forms.CheckedListBox IncomingList;
        private System.Windows.Forms.CheckedListBox OutgoingList;
        private System.Windows.Forms.CheckBox BlockOutgoing;
        private System.Windows.Forms.Button OK;
        private System.Windows.Forms.Button Cancel;
        private System.Windows.Forms.CheckBox BlockUDP;
        private System.Windows.Forms.CheckedListBox UDPList;

        /// <summary>
        /// One selectable service: a port and a label, shown as "SMTP (25)" both in the lists and
        /// in the names of generated rules.
        /// </summary>
        class ExceptItem
        {
            public int port;
            public string name;
            public override string ToString()
            {
                return string.Format("{0} ({1})", name, port);
            }

            /// <summary>
            /// Equality and hashing use the port only, so two items with the same port and
            /// different names compare equal.
            /// </summary>
            public override bool Equals(object obj)
            {
                ExceptItem ei = obj as ExceptItem;
                if (ei == null)
                    return false;
                return (ei.port == port);
            }

            public override int GetHashCode()
            {
                return port.GetHashCode();
            }

            public ExceptItem(int port, string name)
            {
                this.port = port;
                this.name = name;
            }
        }

        /// <summary>
        /// Both TCP lists get the same ExceptItem instances, but each CheckedListBox keeps its own
        /// check state, so incoming and outgoing exceptions are chosen separately. The lists are
        /// Sorted, so items show in text order rather than array order.
        /// </summary>
        public FirewallConfig(MainForm mf)
        {
            InitializeComponent();
            ExceptItem[] tcp_services = new ExceptItem[] {
                new ExceptItem(25, "SMTP"),
                new ExceptItem(110, "POP3"),
                new ExceptItem(995, "POP3 SSL"),
                new ExceptItem(143, "IMAP"),
                new ExceptItem(993, "IMAP SSL"),
                new ExceptItem(80, "HTTP"),
                new ExceptItem(443, "HTTPS"),
                new ExceptItem(21, "FTP control"),
                new ExceptItem(20, "FTP data"),
                new ExceptItem(23, "Telnet"),
                new ExceptItem(5190, "ICQ"),
                new ExceptItem(135, "RPC"),
                new ExceptItem(593, "RPC HTTPS"),
                new ExceptItem(139, "NetBIOS SS"),
                new ExceptItem(445, "Microsoft-DS/SMB"),
                new ExceptItem(389, "LDAP"),
                new ExceptItem(636, "LDAP SSL"),
                new ExceptItem(88, "Kerberos"),
                new ExceptItem(1433, "MS SQL"),
                new ExceptItem(3389, "Terminal Services"),
                new ExceptItem(119, "NNTP"),
                new ExceptItem(563, "NNTP SSL"),
                new ExceptItem(1723, "PPTP"),
                new ExceptItem(2869, "UPNP"),
                new ExceptItem(42, "WINS Replication"),
                new ExceptItem(13, "Daytime"),
                new ExceptItem(7, "Echo"),
            };
            ExceptItem[] udp_services = new ExceptItem[] {
                new ExceptItem(53, "DNS"),
                new ExceptItem(25, "SMTP"),
                new ExceptItem(67, "DHCP"),
                new ExceptItem(137, "NetBIOS NS"),
                new ExceptItem(138, "NetBIOS DS"),
                new ExceptItem(389, "LDAP"),
                new ExceptItem(636, "LDAP SSL"),
                new ExceptItem(2535, "MADCAP"),
                new ExceptItem(1645, "RADIUS Legacy"),
                new ExceptItem(1646, "RADIUS Legacy"),
                new ExceptItem(1812, "RADIUS Authentication"),
                new ExceptItem(1813, "RADIUS Accounting"),
                new ExceptItem(88, "Kerberos"),
                new ExceptItem(1434, "MS SQL Probe"),
                new ExceptItem(1701, "L2TP"),
                new ExceptItem(161, "SNMP"),
                new ExceptItem(69, "TFTP"),
                new ExceptItem(123, "NTP/SNTP"),
                new ExceptItem(42, "WINS Replication"),
                new ExceptItem(13, "Daytime"),
                new ExceptItem(7, "Echo"),
            };
            IncomingList.Items.AddRange(tcp_services);
            OutgoingList.Items.AddRange(tcp_services);
            UDPList.Items.AddRange(udp_services);
            this.mf = mf;
        }

        /// <summary>
        /// Appends one Pass rule per checked item in lb, each matching destination port ei.port in
        /// direction dir, and then one Drop rule for the same direction with d_port 0. The pass
        /// rules are added first because, with notequal_action Next, a packet reaches the Drop rule
        /// only after it has failed every pass rule before it. Every rule added here sets
        /// tcp_con_init to True, while the closing "Pass other TCP" rule in OK_Click uses Any. With
        /// nothing checked, only the Drop rule is added.
        /// </summary>
        void FillDirectionTCP(FilterDirection dir, CheckedListBox lb)
        {
            TCPUDPFilterItem tf;
            foreach (ExceptItem ei in lb.CheckedItems)
            {
                tf = new TCPUDPFilterItem(FilterType.TCP, 0);
                tf.addr.SetDefVal();
                tf.addr.addr_mode = FilterMode.And;
                tf.addr.s_equal = FilterValue.Equal;
                tf.addr.d_equal = FilterValue.Equal;
                tf.sp_equal = FilterValue.Equal;
                tf.dp_equal = FilterValue.Equal;
                tf.port_mode = FilterMode.And;
                tf.s_port = 0;
                tf.d_port = ei.port;
                tf.tcp_con_init = FilterFlag.True;
                tf.head.index = uint.MaxValue;
                tf.head.equal_action = FilterAction.Pass;
                tf.head.notequal_action = FilterAction.Next;
                tf.head.direction = dir;
                if (dir == FilterDirection.In)
                    tf.head.name = "Pass in " + ei.ToString();
                else
                    tf.head.name = "Pass out " + ei.ToString();
                mf.AddNewItem(FilterType.TCP, tf);
            }

            tf = new TCPUDPFilterItem(FilterType.TCP, 0);
            tf.addr.SetDefVal();
            tf.addr.addr_mode = FilterMode.And;
            tf.addr.s_equal = FilterValue.Equal;
            tf.addr.d_equal = FilterValue.Equal;
            tf.sp_equal = FilterValue.Equal;
            tf.dp_equal = FilterValue.Equal;
            tf.port_mode = FilterMode.And;
            tf.s_port = 0;
            tf.d_port = 0;
            tf.tcp_con_init = FilterFlag.True;
            tf.head.index = uint.MaxValue;
            tf.head.equal_action = FilterAction.Drop;
            tf.head.notequal_action = FilterAction.Next;
            tf.head.direction = dir;
            if (dir == FilterDirection.In)
                tf.head.name = "Block all incoming";
            else
                tf.head.name = "Block all outgoing";
            mf.AddNewItem(FilterType.TCP, tf);
        }

        /// <summary>
        /// Adds one Pass rule per checked UDP item, with direction InAndOut. Its port_mode is Or
        /// and both source and destination port are set to the service port, so a single rule
        /// covers a datagram with that port on either side. No Drop rule is added here; blocking
        /// the rest of UDP is left to the final "All UDP" rule in OK_Click.
        /// </summary>
        void FillUDP(CheckedListBox lb)
        {
            TCPUDPFilterItem tf;
            foreach (ExceptItem ei in lb.CheckedItems)
            {
                tf = new TCPUDPFilterItem(FilterType.UDP, 0);
                tf.addr.SetDefVal();
                tf.addr.addr_mode = FilterMode.And;
                tf.addr.s_equal = FilterValue.Equal;
                tf.addr.d_equal = FilterValue.Equal;
                tf.sp_equal = FilterValue.Equal;
                tf.dp_equal = FilterValue.Equal;
                tf.port_mode = FilterMode.Or;
                tf.s_port = ei.port;
                tf.d_port = ei.port;
                tf.head.index = uint.MaxValue;
                tf.head.equal_action = FilterAction.Pass;
                tf.head.notequal_action = FilterAction.Next;
                tf.head.direction = FilterDirection.InAndOut;
                tf.head.name = "Pass " + ei.ToString();
                mf.AddNewItem(FilterType.UDP, tf);
            }
        }

        /// <summary>
        /// Rebuilds the whole rule list. ClearList runs first, so the earlier rules are replaced
        /// rather than added to.
        /// </summary>
        private void OK_Click(object sender, EventArgs e)
        {
            try
            {
                mf.ClearList(null, null);
                if (BlockIncoming.Checked)
                    FillDirectionTCP(FilterDirection.In, IncomingList);
                if (BlockOutgoing.Checked)
                    FillDirectionTCP(FilterDirection.Out, OutgoingList);
                if (BlockUDP.Checked)
                    FillUDP(UDPList);

                // These two rules close the list whatever boxes are checked: TCP with tcp_con_init
                // Any passes, and UDP passes or drops depending on BlockUDP. Example: with only
                // BlockUDP checked and DNS (53) ticked, the list is "Pass DNS (53)", "Pass other
                // TCP", then "All UDP" with Drop.
                TCPUDPFilterItem tf;
                tf = new TCPUDPFilterItem(FilterType.TCP, 0);
                tf.addr.SetDefVal();
                tf.addr.addr_mode = FilterMode.And;
                tf.addr.s_equal = FilterValue.Equal;
                tf.addr.d_equal = FilterValue.Equal;
                tf.sp_equal = FilterValue.Equal;
                tf.dp_equal = FilterValue.Equal;
                tf.port_mode = FilterMode.And;
                tf.s_port = 0;
                tf.d_port = 0;
                tf.tcp_con_init = FilterFlag.Any;
                tf.head.index = uint.MaxValue;
                tf.head.equal_action = FilterAction.Pass;
                tf.head.notequal_action = FilterAction.Next;
                tf.head.direction = FilterDirection.InAndOut;
                tf.head.name = "Pass other TCP";
                mf.AddNewItem(FilterType.TCP, tf);

                tf = new TCPUDPFilterItem(FilterType.UDP, 0);
                tf.addr.SetDefVal();
                tf.addr.addr_mode = FilterMode.And;
                tf.addr.s_equal = FilterValue.Equal;
                tf.addr.d_equal = FilterValue.Equal;
                tf.sp_equal = FilterValue.Equal;
                tf.dp_equal = FilterValue.Equal;
                tf.port_mode = FilterMode.And;
                tf.s_port = 0;
                tf.d_port = 0;
                tf.head.index = uint.MaxValue;
                tf.head.equal_action = BlockUDP.Checked ? FilterAction.Drop : FilterAction.Pass;
                tf.head.notequal_action = FilterAction.Next;
                tf.head.direction = FilterDirection.InAndOut;
                tf.head.name = "All UDP";
                mf.AddNewItem(FilterType.UDP, tf);
                // Sets the main form's Action selector to its first entry once the list is
                // rebuilt.
                mf.Action.SelectedIndex = 0;

                // Setting DialogResult closes the modal dialog with OK. After an exception it is
                // not set, so the dialog stays open behind the error message.
                this.DialogResult = DialogResult.OK;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Shared CheckedChanged handler for all three Block check boxes. OK is enabled only while
        /// at least one of them is checked, which matches its initial Enabled = false.
        /// </summary>
        private void BlockIncoming_CheckedChanged(object sender, EventArgs e)
        {
            OK.Enabled = BlockIncoming.Checked || BlockOutgoing.Checked || BlockUDP.Checked;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the controls. Cancel is the CancelButton and closes with DialogResult.Cancel; OK
        /// is the AcceptButton.
        /// </summary>
        private void InitializeComponent()
        {
            this.BlockIncoming = new System.Windows.Forms.CheckBox();
            this.IncomingList = new System.Windows.Forms.CheckedListBox();
            this.OutgoingList = new System.Windows.Forms.CheckedListBox();
            this.BlockOutgoing = new System.Windows.Forms.CheckBox();
            this.OK = new System.Windows.Forms.Button();
            this.Cancel = new System.Windows.Forms.Button();
            this.BlockUDP = new System.Windows.Forms.CheckBox();
            this.UDPList = new System.Windows.Forms.CheckedListBox();
            this.SuspendLayout();
            // 
            // BlockIncoming
            // 
            this.BlockIncoming.AutoSize = true;
            this.BlockIncoming.Location = new System.Drawing.Point(12, 12);
            this.BlockIncoming.Name = "BlockIncoming";
            this.BlockIncoming.Size = new System.Drawing.Size(191, 17);
            this.BlockIncoming.TabIndex = 0;
            this.BlockIncoming.Text = "Block all incoming TCP, except for:";
            this.BlockIncoming.UseVisualStyleBackColor = true;
            this.BlockIncoming.CheckedChanged += new System.EventHandler(this.BlockIncoming_CheckedChanged);
            // 
            // IncomingList
            // 
            this.IncomingList.FormattingEnabled = true;
            this.IncomingList.Location = new System.Drawing.Point(12, 35);
            this.IncomingList.Name = "IncomingList";
            this.IncomingList.Size = new System.Drawing.Size(189, 199);
            this.IncomingList.Sorted = true;
            this.IncomingList.TabIndex = 9;
            // 
            // OutgoingList
            // 
            this.OutgoingList.FormattingEnabled = true;
            this.OutgoingList.Location = new System.Drawing.Point(217, 35);
            this.OutgoingList.Name = "OutgoingList";
            this.OutgoingList.Size = new System.Drawing.Size(189, 199);
            this.OutgoingList.Sorted = true;
            this.OutgoingList.TabIndex = 10;
            // 
            // BlockOutgoing
            // 
            this.BlockOutgoing.AutoSize = true;
            this.BlockOutgoing.Location = new System.Drawing.Point(217, 12);
            this.BlockOutgoing.Name = "BlockOutgoing";
            this.BlockOutgoing.Size = new System.Drawing.Size(190, 17);
            this.BlockOutgoing.TabIndex = 11;
            this.BlockOutgoing.Text = "Block all outgoing TCP, except for:";
            this.BlockOutgoing.UseVisualStyleBackColor = true;
            this.BlockOutgoing.CheckedChanged += new System.EventHandler(this.BlockIncoming_CheckedChanged);
            // 
            // OK
            // 
            this.OK.Enabled = false;
            this.OK.Location = new System.Drawing.Point(537, 254);
            this.OK.Name = "OK";
            this.OK.Size = new System.Drawing.Size(75, 23);
            this.OK.TabIndex = 12;
            this.OK.Text = "OK";
            this.OK.UseVisualStyleBackColor = true;
            this.OK.Click += new System.EventHandler(this.OK_Click);
            // 
            // Cancel
            // 
            this.Cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.Cancel.Location = new System.Drawing.Point(456, 254);
            this.Cancel.Name = "Cancel";
            this.Cancel.Size = new System.Drawing.Size(75, 23);
            this.Cancel.TabIndex = 13;
            this.Cancel.Text = "Cancel";
            this.Cancel.UseVisualStyleBackColor = true;
            // 
            // BlockUDP
            // 
            this.BlockUDP.AutoSize = true;
            this.BlockUDP.Location = new System.Drawing.Point(422, 12);
            this.BlockUDP.Name = "BlockUDP";
            this.BlockUDP.Size = new System.Drawing.Size(148, 17);
            this.BlockUDP.TabIndex = 15;
            this.BlockUDP.Text = "Block all UDP, except for:";
            this.BlockUDP.UseVisualStyleBackColor = true;
            this.BlockUDP.CheckedChanged += new System.EventHandler(this.BlockIncoming_CheckedChanged);
            // 
            // UDPList
            // 
            this.UDPList.FormattingEnabled = true;
            this.UDPList.Location = new System.Drawing.Point(422, 35);
            this.UDPList.Name = "UDPList";
            this.UDPList.Size = new System.Drawing.Size(189, 199);
            this.UDPList.Sorted = true;
            this.UDPList.TabIndex = 14;
            // 
            // FirewallConfig
            // 
            this.AcceptButton = this.OK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.Cancel;
            this.ClientSize = new System.Drawing.Size(624, 289);
            this.Controls.Add(this.BlockUDP);
            this.Controls.Add(this.UDPList);
            this.Controls.Add(this.Cancel);
            this.Controls.Add(this.OK);
            this.Controls.Add(this.BlockOutgoing);
            this.Controls.Add(this.OutgoingList);
            this.Controls.Add(this.IncomingList);
            this.Controls.Add(this.BlockIncoming);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "FirewallConfig";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Firewall configuration wizard";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
