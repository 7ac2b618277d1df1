/*
 * Shows a live list of IP flows that MainForm.GetPacket reports and lets the user filter, sort,
 * log and turn them into rules. A one-second WinForms timer drains GetPacket into IPMonitorPacket
 * keys, and the listtbl dictionary folds repeated packets of the same flow into one IPListItem
 * row. Every fifth tick, or after a filter change, each row's speeds are refreshed and rows idle
 * for over ten seconds are dropped. IPFilterItem rows in SavedFilters become active when selected,
 * in the order kept by apply_order, and the Show/Do not show radio buttons decide whether matching
 * flows are kept or hidden. Selecting a row can open a rule dialog through MainForm.AddNewItem or
 * copy it into the filter editor.
 */
using System;
using System.Windows.Forms;
using System.Collections;
using System.Net;
using System.Drawing;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.IO;
using System.Diagnostics;
using System.Text;

namespace IPFilterGUI
{
	/// <summary>
	/// Summary description for IPMonitor.
	/// </summary>
	public class IPMonitor : System.Windows.Forms.Form
	{
		private System.Windows.Forms.ListView IPMonitorList;
		private MainForm mf;
		private ColumnHeader ListAddr;
		private ColumnHeader ListProtocol;
		private ColumnHeader ListSpeed;
		private ColumnHeader ListIndex;
		private ColumnHeader ListSize;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// Built in the constructor around the two list views with the column index sets shown
		/// there.
		/// </summary>
		private ListViewSaver lvs1,lvs2;
		/// <summary>
		/// Holds the IPFilterItem rows currently selected in SavedFilters, in the order they were
		/// selected. Both the tick loop and the selection handlers lock it while reading or
		/// changing it.
		/// </summary>
		private ArrayList apply_order = new ArrayList();
		/// <summary>
		/// Static, so every IPMonitor window shares one lookup object for mapping a TCP or UDP
		/// endpoint pair to a process id.
		/// </summary>
		private static ApplicationInfoByAddress ai = new ApplicationInfoByAddress();
		private System.Windows.Forms.Timer tmr = new System.Windows.Forms.Timer();
		/// <summary>
		/// Maps a flow key to its row, so a repeated packet finds its existing row instead of
		/// adding a new one. Any code that removes a row from IPMonitorList also removes its key
		/// here, so the two stay in step.
		/// </summary>
		private Dictionary<IPMonitorPacket,IPListItem> listtbl = new Dictionary<IPMonitorPacket,IPListItem>();
		ToolTip tt;

		/// <summary>
		/// Sort comparer for IPMonitorList. Columns 1, 3, 4 and 5 compare the stored numbers
		/// (index, speed, average speed, size), so "900" sorts below "1000". Every other column
		/// compares sub-item text. A coef of -1 reverses the order for descending sorts.
		/// </summary>
		class ListViewItemComparer: IComparer
		{
			private int col, coef;
			public ListViewItemComparer()
			{
				col = 0;
				coef = 1;
			}
			public ListViewItemComparer(int column, int coef)
			{
				col = column;
				this.coef = coef;
			}
			public int Compare(object x, object y)
			{
				IPListItem a,b;
				a = x as IPListItem;
				b = y as IPListItem;
				switch (col)
				{
					case 1:
						return coef*a.packet.index.CompareTo(b.packet.index);
					case 3:
						return coef*a.last_speed_val.CompareTo(b.last_speed_val);
					case 4:
						return coef*a.last_av_speed_val.CompareTo(b.last_av_speed_val);
					case 5:
						return coef*a.size.CompareTo(b.size);
					default:
						return coef*string.Compare(a.SubItems[col].Text, b.SubItems[col].Text);
				}
			}
		}

		/// <summary>
		/// Flow key for one monitored packet. Equals and the hash use only addresses, ports,
		/// adapter index and protocol, so packets that share these but differ in size, action or
		/// rule number land in the same row.
		/// </summary>
		class IPMonitorPacket
		{
			public uint source,dest,index,sp,dp;
			public int prot;
			public ulong size;
			public uint rulenumber;
			public byte action;
			private int hashcode;
			public override bool Equals(object obj)
			{
				IPMonitorPacket p = obj as IPMonitorPacket;
				if (p == null)
					return false;
				return p.source == this.source &&
				       p.dest == this.dest &&
					   p.sp == this.sp &&
					   p.dp == this.dp &&
					   p.index == this.index &&
					   p.prot == this.prot;
			}
			/// <summary>
			/// The hash is computed once in the constructor, so fields that feed it must not change
			/// after the key is stored in listtbl.
			/// </summary>
			public override int GetHashCode()
			{
				return hashcode;
			}
			public IPMonitorPacket(uint source, uint dest, uint index,
				uint sp, uint dp, int prot, ulong size, byte action, uint rulenumber)
			{
				this.source = source;
				this.dest = dest;
				this.index = index;
				this.sp = sp;
				this.dp = dp;
				this.prot = prot;
				this.size = size;
				this.action = action;
				this.rulenumber = rulenumber;
				// Ports count only for TCP and UDP. For any other protocol they are zeroed, so
				// Equals ignores whatever port values came in. For example, two ICMP packets with
				// different sp values become the same key.
				switch (prot)
				{
					case MainForm.IPPROTO_TCP:
					case MainForm.IPPROTO_UDP:
						hashcode = (int)(unchecked(source^dest^index^sp^dp)^prot);
						break;
					default:
						this.sp = this.dp = 0;
						hashcode = (int)(unchecked(source^dest^index)^prot);
						break;
				}
			}
		}

		/// <summary>
		/// One row in IPMonitorList, keyed by its IPMonitorPacket. Sub-items after the address text
		/// are: index, protocol, speed, average speed, size, process. ShowSpeed writes positions 3
		/// to 5 of that layout.
		/// </summary>
		class IPListItem: ListViewItem
		{
			public IPMonitorPacket packet;
			public string source,dest;
			public string address;
			public DateTime starttime,lastaccess;
			DateTime last_speed = DateTime.Now;
			public ulong size;
			public string adapter;
			public string process;
			ulong last_size;
			public double last_speed_val;
			public double last_av_speed_val;
			public override int GetHashCode()
			{
				return packet.GetHashCode();
			}
			public override bool Equals(object obj)
			{
				IPListItem p = obj as IPListItem;
				if (p == null)
					return false;
				return this.packet.Equals(p.packet);
			}
			/// <summary>
			/// Recomputes the current and average speed in KB/s and the size text. The tick handler
			/// calls it about every five seconds. The speed columns read "0" with no unit when the
			/// value is exactly zero.
			/// </summary>
			public void ShowSpeed()
			{
				DateTime now = DateTime.Now;
				double dt, speed;
				string str;
				dt = (now - last_speed).TotalSeconds;
				if (dt == 0)
					return;
				// Bytes added since the last baseline, divided by seconds. For example, size
				// 20480, last_size 10240 and dt 2 give 5, shown as "5.00 Kb/s". At 10 or more the
				// value is shown with no decimals.
				speed = (size - last_size)/dt/1024.0;
				last_speed_val = speed;
				str = speed == 0 ? "0" : (speed >= 10 ? speed.ToString("F0") : speed.ToString("F2")) + " Kb/s";
				SubItems[3].Text = str;
				dt = (now - this.starttime).TotalSeconds;
				speed = size/dt/1024;
				this.last_av_speed_val = speed;
				str = (speed == 0 ? "0" : (speed >= 10 ? speed.ToString("F0") : speed.ToString("F2")) + " Kb/s");
				SubItems[4].Text = str;
				// Example: 5000000 bytes is at least 102400 and below 100 MiB, so it shows as 4882
				// KB. Below 102400 the raw byte count is shown with no unit.
				if (size < 102400)
					SubItems[5].Text = size.ToString();
				else
				if (size < 1024UL*1024UL*100)
					SubItems[5].Text = (size/1024).ToString() + " KB";
				else
				if (size < 1024UL*1024UL*1024UL*100)
					SubItems[5].Text = (size/1024/1024).ToString() + " MB";
				else
					SubItems[5].Text = (size/1024/1024/1024).ToString() + " GB";
				// By this point dt holds the seconds since starttime, not since last_speed. Once a
				// row is more than a second old, the baseline therefore moves forward on every
				// call.
				if (dt > 1)
				{
					last_speed = now;
					last_size = size;
				}
			}
			/// <summary>
			/// Looks up the owning process for TCP and UDP flows. The result looks like "1234 name
			/// (path, title)", and the parentheses are left out when the module path is
			/// unavailable. Every other protocol, a negative pid or a process that can no longer be
			/// opened gives an empty string.
			/// </summary>
			public string GetAppInfo()
			{
				long pid;
				if (packet.prot == MainForm.IPPROTO_TCP)
					pid = ai.GetApplicationInfoTCP(IPAddress.Parse(source),packet.sp,
					                        	IPAddress.Parse(dest),packet.dp);
				else
				if (packet.prot == MainForm.IPPROTO_UDP)
					pid = ai.GetApplicationInfoUDP(IPAddress.Parse(source),packet.sp,
					                        	IPAddress.Parse(dest),packet.dp);
				else
					return string.Empty;
				
				if (pid < 0)
					return string.Empty;
				
				Process p = null;
				
				try
				{
					p = Process.GetProcessById((int)pid);
				}
				catch
				{
					return string.Empty;
				}
				
				// Reading the main module or window title can throw for some processes. Each read
				// is attempted on its own, so a failure only drops that part of the text.
				string mdl = null, title = null;
				
				try {
					mdl = p.MainModule.FileName;
				} catch {}
				try {
					title = p.MainWindowTitle;
				} catch {}
				
				// The finally block releases the Process only after the string has been built from
				// it.
				try {
					return pid + " " + p.ProcessName +
						(string.IsNullOrEmpty(mdl)?"":" ("+mdl+
						 (string.IsNullOrEmpty(title)?"":", "+title)+")");
				} finally {
					p.Dispose();
				}
			}
			public override string ToString()
			{
				return this.address;
			}
			/// <summary>
			/// Builds the display text from the key and reads the adapter name. It also calls
			/// GetAppInfo, so every new row costs one process lookup.
			/// </summary>
			public IPListItem(IPMonitorPacket pack)
			{
				this.packet = pack;
				// The low byte is printed first. For example, 0x0100A8C0 becomes 192.168.0.1.
				this.source = string.Format("{0}.{1}.{2}.{3}", packet.source&0xFF, (packet.source>>8)&0xFF, (packet.source>>16)&0xFF, (packet.source>>24)&0xFF);
				this.dest = string.Format("{0}.{1}.{2}.{3}", packet.dest&0xFF, (packet.dest>>8)&0xFF, (packet.dest>>16)&0xFF, (packet.dest>>24)&0xFF);
				// Only TCP and UDP show ports. The leading D or P comes from action 0 or not,
				// followed by the rule number.
				switch (packet.prot)
				{
					case MainForm.IPPROTO_TCP:
					case MainForm.IPPROTO_UDP:
						this.address = string.Format("{0}{1} {2}:{3} -> {4}:{5}", packet.action == 0?'D':'P',packet.rulenumber,this.source,packet.sp,this.dest,packet.dp);
						break;
					default:
						this.address = string.Format("{0}{1} {2} -> {3}", packet.action == 0?'D':'P',packet.rulenumber,this.source,this.dest);
						break;
				}
				this.size = packet.size;
				this.Text = this.address;
				// An adapter index missing from MainForm.adapter_info is shown as "Unknown
				// adapter".
				if (!MainForm.adapter_info.TryGetValue(packet.index, out adapter))
					adapter = "Unknown adapter";
				
				// SubItems[0] is the Text set above, so these six additions give the column
				// positions that ShowSpeed and the comparer rely on.
				SubItems.Add(packet.index.ToString());
				switch (packet.prot)
				{
					case MainForm.IPPROTO_ICMP:
						SubItems.Add("ICMP");
						break;
					case MainForm.IPPROTO_TCP:
						SubItems.Add("TCP");
						break;
					case MainForm.IPPROTO_UDP:
						SubItems.Add("UDP");
						break;
					case MainForm.IPPROTO_GRE:
						SubItems.Add("GRE");
						break;
					default:
						SubItems.Add(packet.prot.ToString());
						break;
				}
				SubItems.Add("0");
				SubItems.Add("0");
				SubItems.Add(packet.size.ToString());
				process = this.GetAppInfo();
				SubItems.Add(process);
				starttime = lastaccess = DateTime.Now;
			}
		}
		/// <summary>
		/// One user-defined match condition in SavedFilters. Update must run after the public
		/// fields are set and before Check, because Check compares against the pre-masked sa, da,
		/// sm and dm that Update computes.
		/// </summary>
		class IPFilterItem: ListViewItem
		{
			public IPAddress source;
			public IPAddress s_mask;
			public IPAddress destination;
			public IPAddress d_mask;
			public Mode AddressMode;
			uint sa,sm,da,dm;
			public int sp,dp;
			public Mode PortMode;
			public int protocol;
			public uint int_index;
			/// <summary>
			/// Returns true when the packet matches every condition that is set. A protocol below
			/// 0, an int_index of uint.MaxValue, a port of 0 and a null address each mean "any".
			/// When both ports or both addresses are set, the mode decides whether both sides (And)
			/// or either side (Or) must match.
			/// </summary>
			public bool Check(uint csa, uint cda, int csp, int cdp, int prot, uint intrf)
			{
				if (this.protocol >= 0 && this.protocol != prot)
					return false;
				if (this.int_index != uint.MaxValue && this.int_index != intrf)
					return false;
				// Example with PortMode Or, sp 80 and dp 0: only the source port branch runs, so
				// the mode has no effect and csp must equal 80.
				if (sp > 0 && dp > 0)
				{
					if (PortMode == Mode.And)
					{
						if (sp != csp || dp != cdp)
							return false;
					}
					else
					{
						if (sp != csp && dp != cdp)
							return false;
					}
				}
				else
				if (sp > 0)
				{
					if (sp != csp)
						return false;
				}
				else
				if (dp > 0)
				{
					if (dp != cdp)
						return false;
				}
				if (this.source != null && this.destination != null)
				{
					if (AddressMode == Mode.And)
					{
						if (sa != (csa & sm) ||	da != (cda & dm))
							return false;
					}
					else
					{
						if (sa != (csa & sm) &&	da != (cda & dm))
							return false;
					}
				}
				else
				if (this.source != null)
				{
					if (sa != (csa & sm))
						return false;
				}
				else
				if (this.destination != null)
				{
					if (da != (cda & dm))
						return false;
				}
				return true;
			}
			/// <summary>
			/// Converts the addresses and masks to uint in the same byte layout as the monitored
			/// packets, then refreshes the filter's four display columns. Callers set both masks
			/// first, because the address text prints them.
			/// </summary>
			public void Update()
			{
				string str;
				if (this.source != null)
					sa = BitConverter.ToUInt32(this.source.GetAddressBytes(),0);
				if (this.destination != null)
					da = BitConverter.ToUInt32(this.destination.GetAddressBytes(),0);
				if (this.s_mask != null)
					sm = BitConverter.ToUInt32(this.s_mask.GetAddressBytes(),0);
				if (this.d_mask != null)
					dm = BitConverter.ToUInt32(this.d_mask.GetAddressBytes(),0);
				// Masking the stored address here lets Check compare directly against csa & sm. A
				// host bit set in the typed address therefore cannot block a match.
				sa &= sm;
				da &= dm;
				str = (this.source == null ? "Any" : this.source.ToString()) + " (" + this.s_mask.ToString() + ") " + 
					((AddressMode == Mode.And)?"& ":"Or ");
				str += (this.destination == null ? "Any" : this.destination.ToString()) + " (" + this.d_mask.ToString() + ")";
				SubItems[1].Text = str;
				str = (this.sp > 0?this.sp.ToString():"Any")+((PortMode == Mode.And)?" & ":" Or ");
				str += (this.dp > 0?this.dp.ToString():"Any");
				SubItems[2].Text = str;
				if (protocol >= 0)
					switch (protocol)
				{
					case MainForm.IPPROTO_ICMP:
						SubItems[3].Text = "ICMP";
						break;
					case MainForm.IPPROTO_TCP:
						SubItems[3].Text = "TCP";
						break;
					case MainForm.IPPROTO_UDP:
						SubItems[3].Text = "UDP";
						break;
					default:
						SubItems[3].Text = this.protocol.ToString();
						break;
				}
				else
					SubItems[3].Text = "Any";
				// An index missing from adapter_info leaves str null and shows "Unknown".
				if (this.int_index != uint.MaxValue)
				{
					MainForm.adapter_info.TryGetValue(int_index, out str);
					if (str != null)
						SubItems[4].Text = str;
					else
						SubItems[4].Text = "Unknown";
				}
				else
					SubItems[4].Text = "Any";
			}
			/// <summary>
			/// Starts as a match-everything filter: no addresses, ports 0, protocol -1, any
			/// interface, And modes. The four empty sub-items are the columns that Update fills.
			/// </summary>
			public IPFilterItem()
			{
				source = null;
				s_mask = null;
				destination = null;
				d_mask = null;
				sp = dp = 0;
				AddressMode = PortMode = Mode.And;
				protocol = -1;
				int_index = uint.MaxValue;
				SubItems.Add("");
				SubItems.Add("");
				SubItems.Add("");
				SubItems.Add("");
			}
		}

		private System.Windows.Forms.ColumnHeader AvListSpeed;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.ListView SavedFilters;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ComboBox AddressMode;
		private System.Windows.Forms.TextBox SourceMask;
		private System.Windows.Forms.TextBox SourceAddress;
		private System.Windows.Forms.TextBox DestinationMask;
		private System.Windows.Forms.TextBox DestinationAddress;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.ComboBox PortMode;
		private System.Windows.Forms.TextBox SourcePort;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.TextBox DestinationPort;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.ComboBox ProtocolList;
		private System.Windows.Forms.TextBox Protocol;
		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.Button GetInterface;
		private System.Windows.Forms.TextBox Interface;
		private System.Windows.Forms.Label label8;
		private System.Windows.Forms.Button Add;
		private System.Windows.Forms.ColumnHeader AddressesColumn;
		private System.Windows.Forms.ColumnHeader ProtocolColumn;
		private System.Windows.Forms.ColumnHeader InterfaceColumn;
		private System.Windows.Forms.ColumnHeader PortsColumn;
		private TextBox InterfaceName;
		private Label label10;
		private ColumnHeader ApplyColumn;
		private RadioButton Skip;
		private RadioButton Pass;
		private Label label11;
		private TextBox ProcessInfo;
		private LinkLabel OnlyLocal;
		private SplitContainer splitContainer;
		private ColumnHeader ListProcess;
		private Label label9;
		private TextBox AdapterName;
		private CheckBox Log;
		private Button ViewLog;
		private Button Clear;
		private FlowLayoutPanel flowLayoutPanel1;
		private ComboBox Packets;
		private Label label12;
		private TextBox ProcessFilter;
		private Label label13;
		private Label FiltersAmount;
		/// <summary>
		/// Format text for FiltersAmount, where {0} is the number of selected filters.
		/// </summary>
		string filter_str = "Select filters which you wish to use ({0} filter(s) selected):";
		
		/// <summary>
		/// The tooltip text describes the patterns typed into ProcessFilter, whose text is later
		/// passed to WordComparer.Compare.
		/// </summary>
		public IPMonitor(MainForm mf)
		{
			InitializeComponent();
			this.mf = mf;
			lvs1 = new ListViewSaver(IPMonitorList, new int[]{0,1,2,3,4,5});
			lvs2 = new ListViewSaver(SavedFilters, new int[]{0,1,2,3});
			tt = new ToolTip();
			tt.SetToolTip(ProcessFilter,
			    "Enter here the text which process name should contain. * (any sequence of characters) and ? (any character) is allowed." + Environment.NewLine +
			    "Type %XXXX if you want to use non-printable character, where XXXX is the hexadecimal character code (ex. %000D, %FFFF)." + Environment.NewLine +
			    "Type ^XXXX if you want to skip XXXX characters, where XXXX is decimal amount of characters to skip." + Environment.NewLine +
			    "If you want to use reserved characters *, ?, %, ^, / then you should type /*, /?, /%, /^, //." + Environment.NewLine +
			    "Example: *telnet*");
			tt.InitialDelay = 100;
			tt.AutoPopDelay = 30000;
			tt.ShowAlways = true;
		}
		/// <summary>
		/// Opens the rule dialog that matches the selected row's protocol, prefilled with
		/// exact-match host masks, ports for TCP or UDP, and the adapter index. If the user
		/// confirms, the result is passed to MainForm.AddNewItem.
		/// </summary>
		private void AddRule(object sender, System.EventArgs e)
		{
			try
			{
				IPListItem item;
				lock (this)
				{
					if (IPMonitorList.SelectedItems.Count == 0)
						return;
					item = IPMonitorList.SelectedItems[0] as IPListItem;
				}
				// ICMP and TCP/UDP get their own dialogs. Any other protocol, including GRE, uses
				// the IP4 dialog, which stores the raw protocol number.
				switch(item.packet.prot)
				{
					case MainForm.IPPROTO_ICMP:
						ICMPFilterItem icmpfi = new ICMPFilterItem(0);
						icmpfi.addr.SetDefVal();
						icmpfi.addr.addr_mode = FilterMode.And;
						icmpfi.addr.s_equal = FilterValue.Equal;
						icmpfi.addr.d_equal = FilterValue.Equal;
						icmpfi.addr.SetSource(item.source, "255.255.255.255");
						icmpfi.addr.SetDestination(item.dest, "255.255.255.255");
						icmpfi.head.index = item.packet.index;
						ICMPFilter icmpf = new ICMPFilter(icmpfi, mf, -1);
						if (icmpf.ShowDialog() == DialogResult.OK)
							mf.AddNewItem(FilterType.ICMP, icmpf.icmpf);
						break;
					case MainForm.IPPROTO_TCP:
					case MainForm.IPPROTO_UDP:
						TCPUDPFilterItem tufi;
						if (item.packet.prot == MainForm.IPPROTO_UDP)
							tufi = new TCPUDPFilterItem(FilterType.UDP, 0);
						else
							tufi = new TCPUDPFilterItem(FilterType.TCP, 0);
						tufi.addr.SetDefVal();
						tufi.addr.addr_mode = FilterMode.And;
						tufi.addr.s_equal = FilterValue.Equal;
						tufi.addr.d_equal = FilterValue.Equal;
						tufi.sp_equal = FilterValue.Equal;
						tufi.dp_equal = FilterValue.Equal;
						tufi.port_mode = FilterMode.And;
						tufi.addr.SetSource(item.source, "255.255.255.255");
						tufi.addr.SetDestination(item.dest, "255.255.255.255");
						tufi.s_port = (int)item.packet.sp;
						tufi.d_port = (int)item.packet.dp;
						tufi.head.index = item.packet.index;
						TCPUDPFilter tuff;
						if (item.packet.prot == MainForm.IPPROTO_UDP)
						{
							tuff = new TCPUDPFilter(tufi, true, mf, -1);
							if (tuff.ShowDialog() == DialogResult.OK)
								mf.AddNewItem(FilterType.UDP, tuff.tuf);
						}
						else
						{
							tuff = new TCPUDPFilter(tufi, false, mf, -1);
							if (tuff.ShowDialog() == DialogResult.OK)
								mf.AddNewItem(FilterType.TCP, tuff.tuf);
						}
						break;
					default:
						// IP
						IP4FilterItem ip4fi = new IP4FilterItem(0);
						ip4fi.addr.SetDefVal();
						ip4fi.addr.addr_mode = FilterMode.And;
						ip4fi.addr.s_equal = FilterValue.Equal;
						ip4fi.addr.d_equal = FilterValue.Equal;
						ip4fi.addr.SetSource(item.source, "255.255.255.255");
						ip4fi.addr.SetDestination(item.dest, "255.255.255.255");
						ip4fi.head.index = item.packet.index;
						ip4fi.prot = item.packet.prot;
						IP4Filter ip4f = new IP4Filter(ip4fi, mf, -1);
						if (ip4f.ShowDialog() == DialogResult.OK)
							mf.AddNewItem(FilterType.IP4, ip4f.ip4f);
						break;
				}
			}
			catch (Exception err)
			{
				MessageBox.Show (err.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}
		/// <summary>
		/// Copies the selected row into the filter editor fields only. Nothing is added to
		/// SavedFilters until Add is clicked.
		/// </summary>
		private void AddFilter(object sender, System.EventArgs e)
		{
			try
			{
				IPListItem item;
				lock (this)
				{
					if (IPMonitorList.SelectedItems.Count == 0)
						return;
					item = IPMonitorList.SelectedItems[0] as IPListItem;
				}
				Protocol.Text = item.packet.prot.ToString();
				Interface.Text = item.packet.index.ToString();
				SourceAddress.Text = item.source;
				DestinationAddress.Text = item.dest;
				SourceMask.Text = "255.255.255.255";
				DestinationMask.Text = "255.255.255.255";
				// Ports are filled only for TCP and UDP. For other protocols the port boxes keep
				// whatever they held before.
				if (item.packet.prot == MainForm.IPPROTO_TCP || item.packet.prot == MainForm.IPPROTO_UDP)
				{
					SourcePort.Text = item.packet.sp.ToString();
					DestinationPort.Text = item.packet.dp.ToString();
				}
			}
			catch (Exception err)
			{
				MessageBox.Show (err.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		private void IPMonitorList_DoubleClick(object sender, System.EventArgs e)
		{
			AddRule(sender, e);
		}
		/// <summary>
		/// Sets up the packet mode list, the context menus and their shortcut keys. It then calls
		/// GetPacket until it returns 0 and throws away what it filled, and only after that starts
		/// the one-second timer.
		/// </summary>
		private void IPMonitor_Load(object sender, System.EventArgs e)
		{
			Packets.Items.AddRange(new object[]{"All packets",
			                               "Dropped packets",
			                               "Passed packets"});
			Packets.SelectedIndex = 0;
			this.IPMonitorList.ContextMenuStrip = new ContextMenuStrip();
			this.IPMonitorList.ContextMenuStrip.Items.Add(new ToolStripMenuItem("Add to rule list", null, AddRule, Keys.Control | Keys.Enter));
			this.IPMonitorList.ContextMenuStrip.Items.Add(new ToolStripMenuItem("Add to filters", null, AddFilter, Keys.Insert));
			this.SavedFilters.ContextMenuStrip = new ContextMenuStrip();
			this.SavedFilters.ContextMenuStrip.Items.Add(new ToolStripMenuItem("Remove", null, Remove_Click, Keys.Delete));
			FiltersAmount.Text = string.Format(filter_str, 0);
			this.AddressMode.SelectedIndex = this.PortMode.SelectedIndex = 0;
			uint []pakt = new uint[8];
			do{}while(MainForm.GetPacket(pakt)!=0);
			tmr.Tick += new System.EventHandler(this.tmr_Tick);
			tmr.Interval = 1000;
			tmr.Start();
		}

		/// <summary>
		/// Stopping the timer here means no tick runs against the list while the form is closing.
		/// </summary>
		private void IPMonitor_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			tmr.Stop();
		}
		
		/// <summary>
		/// Counts ticks, so the row refresh runs on every fifth tick.
		/// </summary>
		private int showtime = 0;
		/// <summary>
		/// Set by filter, selection and radio-button changes. It makes the next tick re-check every
		/// shown row and refresh at once instead of waiting for the fifth tick.
		/// </summary>
		private volatile bool filter_changed = false;
		/// <summary>
		/// Runs on each timer tick. The first phase refreshes existing rows; the second reads all
		/// pending packets, applies the packet mode and the filters, then adds or updates rows and
		/// appends to the log. Any exception stops the timer, so monitoring halts until the window
		/// is opened again.
		/// </summary>
		private void tmr_Tick(object sender, System.EventArgs e)
		{
			try
			{
				bool pass;
				uint []pakt;
				IPListItem item;
				DateTime now;
				lock (this)
				{
					pakt = new uint[8];
					IPMonitorList.BeginUpdate();
					showtime ++;
					// Only on refresh ticks: re-filter rows if the filters changed, drop rows idle
					// for more than ten seconds, and update speeds on the rest. The selection is
					// cleared first.
					if (showtime == 5 || filter_changed)
					{
						showtime = 0;
						now = DateTime.Now;
						IPMonitorList.SelectedItems.Clear();
						foreach (IPListItem row in IPMonitorList.Items)
						{
							item = row;
							if (filter_changed)
							{
							lock (apply_order)
							{
								if (apply_order.Count > 0)
								{
									pass = true;
									foreach(IPFilterItem fi in apply_order)
										if (fi.Check(item.packet.source,
											     item.packet.dest,
											     (int)item.packet.sp,
											     (int)item.packet.dp,
											     item.packet.prot,
											     item.packet.index))
									{
										pass = false;
										break;
									}
									// pass is true only when no selected filter matched. In Show
									// mode a row that matches nothing is dropped; in Do not show
									// mode a row that matches any filter is dropped.
									if (pass == this.Pass.Checked)
									{
										listtbl.Remove(item.packet);
										item.Remove();
										continue;
									}
								}
							}
							}
							if ((now - item.lastaccess).TotalSeconds > 10) // 10 sec
							{
								listtbl.Remove(item.packet);
								item.Remove();
							}
							else
								item.ShowSpeed();
						}
						filter_changed = false;
					}
					// The pakt array is read as: 0 source, 1 destination, 2 source port, 3
					// destination port, 4 size, 5 adapter index, 6 rule number, 7 protocol in the
					// low byte and action in bits 16 to 23.
					while (MainForm.GetPacket(pakt) != 0)
					{
						byte prot = (byte)(pakt[7] & 0xFF);
						byte action = (byte)((pakt[7]>>16) & 0xFF);
						
						// Mode 1 shows only drops, so packets with action 1 are skipped. Mode 2
						// shows only passes, so packets with action 0 are skipped. Mode 0 keeps
						// both.
						switch (this.Packets.SelectedIndex)
						{
							case 1:
								if (action == 1) // pass
									continue;
								break;
							case 2:
								if (action == 0) // drop
									continue;
								break;
						}
						
						// This is the same keep/hide rule used on existing rows, applied here to
						// incoming packets before any row is built.
						lock (apply_order)
						{
							if (apply_order.Count > 0)
							{
								pass = true;
								foreach(IPFilterItem fi in apply_order)
									if (fi.Check(pakt[0],pakt[1],(int)pakt[2],(int)pakt[3],prot,pakt[5]))
									{
										pass = false;
										break;
									}
								if (pass == this.Pass.Checked)
									continue;
							}
						}
						// The argument order differs from the array order: index (pakt[5]) comes
						// before the ports.
						IPMonitorPacket pck = new IPMonitorPacket(pakt[0],pakt[1],pakt[5],pakt[2],pakt[3],prot,pakt[4],action,pakt[6]);
						// A flow not yet in listtbl gets a new row, but only if the process filter
						// is empty or matches. A rejected row is not stored, so the next packet of
						// that flow builds a row and looks up the process again.
						if (!listtbl.TryGetValue(pck, out item))
						{
							// packet not registered
							item = new IPListItem(pck);
							if (ProcessFilter.Text.Length > 0)
							{
								if (WordComparer.Compare(item.process, ProcessFilter.Text))
								{
									listtbl.Add(pck, item);
									this.IPMonitorList.Items.Add(item);
								}
							}
							else
							{
								listtbl.Add(pck,item);
								this.IPMonitorList.Items.Add(item);
							}
						}
						else
						{
							// same packet
							item.size += pck.size;
							item.lastaccess = DateTime.Now;
						}
						// The log line is written for every packet that passed the mode and filter
						// checks, including one whose new row the process filter rejected. The
						// file is reopened in append mode for each line.
						lock (Log)
						{
							if (Log.Checked)
							{
								using(StreamWriter fs = new StreamWriter(mf.prog_path + "log_ipmonitor.txt", true, Encoding.Unicode))
								{
									DateTime time = DateTime.Now;
									fs.WriteLine("{0}   {1} | {2} | {3} | {4} | {5}", time.ToLongTimeString(), item, item.packet.prot, pck.size, item.process, item.adapter);
								}
							}
						}
					}
					IPMonitorList.EndUpdate();
				}
			}
			catch (Exception err)
			{
				tmr.Stop();
				IPMonitorList.EndUpdate();
				MessageBox.Show (err.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		/// <summary>
		/// Lets the user pick an adapter. Writing its index into Interface fires
		/// Interface_TextChanged, which fills in the name.
		/// </summary>
		private void GetInterface_Click(object sender, System.EventArgs e)
		{
			try
			{
				AdapterInfo frm = new AdapterInfo();
				if (frm.ShowDialog() == DialogResult.OK)
				{
					uint index = frm.sel_index;
					Interface.Text = index.ToString();
				}
			}
			catch (Exception err)
			{
				MessageBox.Show (err.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		/// <summary>
		/// Maps the combo position to a protocol code. Positions 0 to 3 follow the combo's TCP,
		/// UDP, ICMP, GRE item order.
		/// </summary>
		private void ProtocolList_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			try
			{
				switch (ProtocolList.SelectedIndex)
				{
					case 0:
						Protocol.Text = MainForm.IPPROTO_TCP.ToString();
						break;
					case 1:
						Protocol.Text = MainForm.IPPROTO_UDP.ToString();
						break;
					case 2:
						Protocol.Text = MainForm.IPPROTO_ICMP.ToString();
						break;
					case 3:
						Protocol.Text = MainForm.IPPROTO_GRE.ToString();
						break;
				}
			}
			catch (Exception err)
			{
				MessageBox.Show (err.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		/// <summary>
		/// Builds an IPFilterItem from the editor fields. Each field is parsed in its own try
		/// block, so a parse error moves focus to that box before the outer catch shows the
		/// message.
		/// </summary>
		private void Add_Click(object sender, System.EventArgs e)
		{
			try
			{
				IPFilterItem item = new IPFilterItem();
				try
				{
					if (SourceAddress.Text.Length != 0)
						item.source = System.Net.IPAddress.Parse(SourceAddress.Text);
				}
				catch
				{
					SourceAddress.Focus();
					throw;
				}
				try
				{
					if (SourceMask.Text.Length != 0)
						item.s_mask = System.Net.IPAddress.Parse(SourceMask.Text);
					else
						item.s_mask = System.Net.IPAddress.Parse("255.255.255.255");
				}
				catch
				{
					SourceMask.Focus();
					throw;
				}
				try
				{
					if (DestinationAddress.Text.Length != 0)
						item.destination = System.Net.IPAddress.Parse(DestinationAddress.Text);
				}
				catch
				{
					DestinationAddress.Focus();
					throw;
				}
				try
				{
					if (DestinationMask.Text.Length != 0)
						item.d_mask = System.Net.IPAddress.Parse(DestinationMask.Text);
					else
						item.d_mask = System.Net.IPAddress.Parse("255.255.255.255");
				}
				catch
				{
					DestinationMask.Focus();
					throw;
				}
				try
				{
					// An empty port box leaves 0, which Check treats as any. Empty protocol and
					// interface boxes likewise keep -1 and uint.MaxValue.
					if (SourcePort.Text.Length != 0)
						item.sp = System.Convert.ToInt32(SourcePort.Text);
				}
				catch
				{
					SourcePort.Focus();
					throw;
				}
				try
				{
					if (DestinationPort.Text.Length != 0)
						item.dp = System.Convert.ToInt32(DestinationPort.Text);
				}
				catch
				{
					DestinationPort.Focus();
					throw;
				}
				try
				{
					if (Protocol.Text.Length != 0)
						item.protocol = System.Convert.ToInt32(Protocol.Text);
				}
				catch
				{
					Protocol.Focus();
					throw;
				}
				try
				{
					if (Interface.Text.Length != 0)
						item.int_index = System.Convert.ToUInt32(Interface.Text);
				}
				catch
				{
					Interface.Focus();
					throw;
				}
				// The combo index is cast straight to Mode, so the item order "&", "Or" must stay
				// in line with Mode's values.
				item.AddressMode = (Mode)this.AddressMode.SelectedIndex;
				item.PortMode = (Mode)this.PortMode.SelectedIndex;
				item.Update();
				// Selecting the new row fires SavedFilters_ItemSelectionChanged, which makes the
				// filter active right away.
				SavedFilters.Items.Add(item);
				item.Selected = true;
				item.Focused = true;
				this.SavedFilters.Focus();
			}
			catch (Exception err)
			{
				MessageBox.Show (err.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}
		/// <summary>
		/// Only updates the count label. Adding to and removing from apply_order happens in the
		/// ItemSelectionChanged handler.
		/// </summary>
		private void SavedFilters_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			try
			{
				if (SavedFilters.SelectedItems.Count == 0)
				{
					this.InterfaceName.Clear();
					FiltersAmount.Text = string.Format(filter_str, 0);
					return;
				}
				FiltersAmount.Text = string.Format(filter_str, SavedFilters.SelectedItems.Count);
			}
			catch (Exception err)
			{
				MessageBox.Show (err.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		/// <summary>
		/// Shows the adapter name for the typed index. A non-numeric index, or an index that is not
		/// a key in adapter_info (the indexer throws), shows "Unknown". An empty box shows "Any".
		/// </summary>
		private void Interface_TextChanged(object sender, System.EventArgs e)
		{
			try
			{
				try
				{
					if (Interface.Text.Length == 0)
					{
						this.InterfaceName.Text = "Any";
						return;
					}
					uint index = System.Convert.ToUInt32(Interface.Text);
					string str = MainForm.adapter_info[index];
					if (str != null)
						this.InterfaceName.Text = str;
					else
						this.InterfaceName.Text = "Unknown";
				}
				catch
				{
					this.InterfaceName.Text = "Unknown";
				}
			}
			catch (Exception err)
			{
				MessageBox.Show (err.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		/// <summary>
		/// Keeps ProtocolList in step with the typed code. A code outside the four listed ones, or
		/// text that is not a number, clears the selection.
		/// </summary>
		private void Protocol_TextChanged(object sender, System.EventArgs e)
		{
			try
			{
				try
				{
					if (Protocol.Text.Length == 0)
					{
						ProtocolList.SelectedIndex = -1;
						return;
					}
					switch (System.Convert.ToInt32(Protocol.Text))
					{
						case MainForm.IPPROTO_ICMP:
							ProtocolList.SelectedIndex = 2;
							break;
						case MainForm.IPPROTO_TCP:
							ProtocolList.SelectedIndex = 0;
							break;
						case MainForm.IPPROTO_UDP:
							ProtocolList.SelectedIndex = 1;
							break;
						case MainForm.IPPROTO_GRE:
							ProtocolList.SelectedIndex = 3;
							break;
						default:
							ProtocolList.SelectedIndex = -1;
							break;
					}
				}
				catch
				{
					ProtocolList.SelectedIndex = -1;
				}
			}
			catch (Exception err)
			{
				MessageBox.Show (err.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		private void Remove_Click(object sender, System.EventArgs e)
		{
			try
			{
				if (SavedFilters.SelectedItems.Count == 0)
					return;
				if (MessageBox.Show("Are you sure you want to remove selected items?","Question",
						 MessageBoxButtons.YesNo,MessageBoxIcon.Question) == DialogResult.No)
					return;
				// Always removes index 0 because each removal shifts the selection collection.
				// A removed filter leaves apply_order, and the shown rows are filtered again.
				lock (apply_order)
				{
					filter_changed = true;
					while (SavedFilters.SelectedItems.Count > 0)
					{
						apply_order.Remove(SavedFilters.SelectedItems[0]);
						SavedFilters.SelectedItems[0].Remove();
					}
				}
			}
			catch (Exception err)
			{
				MessageBox.Show (err.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		private void IPMonitor_FormClosed(object sender, FormClosedEventArgs e)
		{
			// Clears the shared reference to this window under the type lock that
			// MenuIPMonitor_Click takes to open it.
			lock (typeof(IPMonitor))
				MainForm.ipmon = null;
		}

		/// <summary>
		/// Selecting a filter adds it to the end of apply_order and labels it with its 1-based
		/// position; deselecting removes it and clears the label. For example, selecting two
		/// filters one after the other labels them 1 and 2.
		/// </summary>
		private void SavedFilters_ItemSelectionChanged(object sender, ListViewItemSelectionChangedEventArgs e)
		{
			try
			{
				lock (apply_order)
				{
					filter_changed = true;
					if (!e.IsSelected)
					{
						apply_order.Remove (e.Item);
						e.Item.Text = string.Empty;
					}
					else
						e.Item.Text = (apply_order.Add (e.Item) + 1).ToString();
				}
			}
			catch (Exception err)
			{
				MessageBox.Show (err.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		/// <summary>
		/// The two detail boxes show the selected row's process and adapter, and are cleared when
		/// no row is selected.
		/// </summary>
		private void IPMonitorList_SelectedIndexChanged(object sender, EventArgs e)
		{
			try
			{
				if (IPMonitorList.SelectedItems.Count != 1)
				{
					this.ProcessInfo.Clear();
					this.AdapterName.Clear();
					return;
				}
				IPListItem item = IPMonitorList.SelectedItems[0] as IPListItem;
				ProcessInfo.Text = item.process;
				AdapterName.Text = item.adapter;
			}
			catch (Exception err)
			{
				MessageBox.Show (err.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		/// <summary>
		/// Adds one filter per local unicast address that matches it as source or destination (Or).
		/// It selects each one and switches to Show, so only traffic to or from this machine's
		/// addresses stays visible.
		/// </summary>
		private void OnlyLocal_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			try
			{
				NetworkInterface[] ni = NetworkInterface.GetAllNetworkInterfaces();
				IPInterfaceProperties ipip;
				foreach(NetworkInterface i in ni)
				{
					ipip = i.GetIPProperties();
					if (ipip != null)
					{
						foreach (IPAddressInformation ipai in ipip.UnicastAddresses)
						{
							IPFilterItem item = new IPFilterItem();
							item.source = ipai.Address;
							item.s_mask = IPAddress.Parse("255.255.255.255");
							item.destination = ipai.Address;
							item.d_mask = item.s_mask;
							item.AddressMode = Mode.Or;
							item.Update();
							SavedFilters.Items.Add(item);
							item.Selected = true;
							item.Focused = true;
						}
					}
				}
				this.Pass.Checked = true;
				this.Skip.Checked = false;
			}
			catch (Exception err)
			{
				MessageBox.Show (err.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		/// <summary>
		/// Forces the next tick to re-check existing rows under the new Show/Do not show choice.
		/// </summary>
		private void Pass_CheckedChanged(object sender, EventArgs e)
		{
			this.filter_changed=true;
		}

		/// <summary>
		/// Leaves it to MainForm.GetMask to fill the mask box from the address that was typed.
		/// </summary>
		private void SourceAddress_Leave(object sender, EventArgs e)
		{
			this.mf.GetMask(SourceAddress.Text, SourceMask);
		}

		private void DestinationAddress_Leave(object sender, EventArgs e)
		{
			this.mf.GetMask(DestinationAddress.Text, DestinationMask);
		}

		private void Log_CheckedChanged(object sender, EventArgs e)
		{
			try
			{
				// Turning logging on deletes any existing log file, so each logging session starts
				// with a new file. The lock on Log is the same one the tick loop holds while
				// writing.
				lock (Log)
				{
					// enable
					if (Log.Checked && File.Exists(mf.prog_path + "log_ipmonitor.txt"))
						File.Delete(mf.prog_path + "log_ipmonitor.txt");
				}
			}
			catch (Exception err)
			{
				MessageBox.Show (err.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		/// <summary>
		/// Opens the log file with the program associated with its type, if the file exists.
		/// </summary>
		private void ViewLog_Click(object sender, EventArgs e)
		{
			try
			{
				lock (Log)
				{
					if (File.Exists(mf.prog_path + "log_ipmonitor.txt"))
					{
						Process.Start(mf.prog_path + "log_ipmonitor.txt");
					}
				}
			}
			catch (Exception err)
			{
				MessageBox.Show (err.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		/// <summary>
		/// Deselecting first fires the selection handler for each active filter, so they leave
		/// apply_order before the rows are removed.
		/// </summary>
		private void Clear_Click(object sender, EventArgs e)
		{
			this.SavedFilters.SelectedItems.Clear();
			this.SavedFilters.Items.Clear();
		}

		/// <summary>
		/// Removes rows that the new packet mode excludes. Switching back to "All packets" does not
		/// bring removed rows back; they return only as new packets arrive.
		/// </summary>
		private void Packets_SelectedIndexChanged(object sender, EventArgs e)
		{
			try
			{
				if (Packets.SelectedIndex == 0)
					return;
				lock (this)
				{
					if (Packets.SelectedIndex == 1)
					{
						foreach (IPListItem item in IPMonitorList.Items)
						{
							if (item.packet.action == 1)
							{
								listtbl.Remove(item.packet);
								item.Remove();
							}
						}
					}
					if (Packets.SelectedIndex == 2)
					{
						foreach (IPListItem item in IPMonitorList.Items)
						{
							if (item.packet.action == 0)
							{
								listtbl.Remove(item.packet);
								item.Remove();
							}
						}
					}
				}
			}
			catch (Exception err)
			{
				MessageBox.Show (err.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		/// <summary>
		/// Removes rows whose process text does not match the new pattern. Clearing the box removes
		/// nothing and restores nothing.
		/// </summary>
		private void ProcessFilter_TextChanged(object sender, EventArgs e)
		{
			try
			{
				if (ProcessFilter.Text.Length == 0)
					return;
				lock (this)
				{
					foreach (IPListItem item in IPMonitorList.Items)
					{
						if (!WordComparer.Compare(item.process, ProcessFilter.Text))
						{
							listtbl.Remove(item.packet);
							item.Remove();
						}
					}
				}
			}
			catch (Exception err)
			{
				MessageBox.Show (err.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		/// <summary>
		/// The first click on any column sorts ascending, and later clicks alternate between
		/// descending and ascending. The new comparer carries the matching sign.
		/// </summary>
		private void IPMonitorList_ColumnClick(object sender, ColumnClickEventArgs e)
		{
			try
			{
				int coef;
				if (IPMonitorList.Sorting == SortOrder.Ascending)
				{
					IPMonitorList.Sorting = SortOrder.Descending;
					coef = -1;
				}
				else
				if (IPMonitorList.Sorting == SortOrder.Descending)
				{
					IPMonitorList.Sorting = SortOrder.Ascending;
					coef = 1;
				}
				else
				{
					IPMonitorList.Sorting = SortOrder.Ascending;
					coef = 1;
				}
				this.IPMonitorList.ListViewItemSorter = new ListViewItemComparer(e.Column, coef);
			}
			catch (Exception err)
			{
				MessageBox.Show (err.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// The tooltip is created in the constructor rather than by the designer, so it is
			// disposed here next to the designer components.
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
				if(tt != null)
					tt.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.IPMonitorList = new System.Windows.Forms.ListView();
			this.ListAddr = new System.Windows.Forms.ColumnHeader();
			this.ListIndex = new System.Windows.Forms.ColumnHeader();
			this.ListProtocol = new System.Windows.Forms.ColumnHeader();
			this.ListSpeed = new System.Windows.Forms.ColumnHeader();
			this.AvListSpeed = new System.Windows.Forms.ColumnHeader();
			this.ListSize = new System.Windows.Forms.ColumnHeader();
			this.ListProcess = new System.Windows.Forms.ColumnHeader();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.FiltersAmount = new System.Windows.Forms.Label();
			this.ProcessFilter = new System.Windows.Forms.TextBox();
			this.Packets = new System.Windows.Forms.ComboBox();
			this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
			this.Skip = new System.Windows.Forms.RadioButton();
			this.Pass = new System.Windows.Forms.RadioButton();
			this.OnlyLocal = new System.Windows.Forms.LinkLabel();
			this.Clear = new System.Windows.Forms.Button();
			this.InterfaceName = new System.Windows.Forms.TextBox();
			this.Add = new System.Windows.Forms.Button();
			this.GetInterface = new System.Windows.Forms.Button();
			this.Interface = new System.Windows.Forms.TextBox();
			this.ProtocolList = new System.Windows.Forms.ComboBox();
			this.Protocol = new System.Windows.Forms.TextBox();
			this.DestinationPort = new System.Windows.Forms.TextBox();
			this.SavedFilters = new System.Windows.Forms.ListView();
			this.ApplyColumn = new System.Windows.Forms.ColumnHeader();
			this.AddressesColumn = new System.Windows.Forms.ColumnHeader();
			this.PortsColumn = new System.Windows.Forms.ColumnHeader();
			this.ProtocolColumn = new System.Windows.Forms.ColumnHeader();
			this.InterfaceColumn = new System.Windows.Forms.ColumnHeader();
			this.label6 = new System.Windows.Forms.Label();
			this.PortMode = new System.Windows.Forms.ComboBox();
			this.SourcePort = new System.Windows.Forms.TextBox();
			this.SourceAddress = new System.Windows.Forms.TextBox();
			this.label5 = new System.Windows.Forms.Label();
			this.SourceMask = new System.Windows.Forms.TextBox();
			this.DestinationMask = new System.Windows.Forms.TextBox();
			this.AddressMode = new System.Windows.Forms.ComboBox();
			this.DestinationAddress = new System.Windows.Forms.TextBox();
			this.label4 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.label10 = new System.Windows.Forms.Label();
			this.label8 = new System.Windows.Forms.Label();
			this.label7 = new System.Windows.Forms.Label();
			this.label13 = new System.Windows.Forms.Label();
			this.label12 = new System.Windows.Forms.Label();
			this.label11 = new System.Windows.Forms.Label();
			this.ProcessInfo = new System.Windows.Forms.TextBox();
			this.splitContainer = new System.Windows.Forms.SplitContainer();
			this.ViewLog = new System.Windows.Forms.Button();
			this.Log = new System.Windows.Forms.CheckBox();
			this.label9 = new System.Windows.Forms.Label();
			this.AdapterName = new System.Windows.Forms.TextBox();
			this.groupBox1.SuspendLayout();
			this.flowLayoutPanel1.SuspendLayout();
			this.splitContainer.Panel1.SuspendLayout();
			this.splitContainer.Panel2.SuspendLayout();
			this.splitContainer.SuspendLayout();
			this.SuspendLayout();
			// 
			// IPMonitorList
			// 
			this.IPMonitorList.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.IPMonitorList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.ListAddr,
            this.ListIndex,
            this.ListProtocol,
            this.ListSpeed,
            this.AvListSpeed,
            this.ListSize,
            this.ListProcess});
			this.IPMonitorList.FullRowSelect = true;
			this.IPMonitorList.GridLines = true;
			this.IPMonitorList.HideSelection = false;
			this.IPMonitorList.Location = new System.Drawing.Point(3, 12);
			this.IPMonitorList.MultiSelect = false;
			this.IPMonitorList.Name = "IPMonitorList";
			this.IPMonitorList.Size = new System.Drawing.Size(749, 200);
			this.IPMonitorList.TabIndex = 1;
			this.IPMonitorList.UseCompatibleStateImageBehavior = false;
			this.IPMonitorList.View = System.Windows.Forms.View.Details;
			this.IPMonitorList.DoubleClick += new System.EventHandler(this.IPMonitorList_DoubleClick);
			this.IPMonitorList.SelectedIndexChanged += new System.EventHandler(this.IPMonitorList_SelectedIndexChanged);
			this.IPMonitorList.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.IPMonitorList_ColumnClick);
			// 
			// ListAddr
			// 
			this.ListAddr.Text = "Addresses";
			this.ListAddr.Width = 250;
			// 
			// ListIndex
			// 
			this.ListIndex.DisplayIndex = 3;
			this.ListIndex.Text = "Index";
			this.ListIndex.Width = 56;
			// 
			// ListProtocol
			// 
			this.ListProtocol.DisplayIndex = 1;
			this.ListProtocol.Text = "Prot.";
			this.ListProtocol.Width = 45;
			// 
			// ListSpeed
			// 
			this.ListSpeed.DisplayIndex = 4;
			this.ListSpeed.Text = "Speed";
			this.ListSpeed.Width = 70;
			// 
			// AvListSpeed
			// 
			this.AvListSpeed.DisplayIndex = 5;
			this.AvListSpeed.Text = "Av. speed";
			this.AvListSpeed.Width = 70;
			// 
			// ListSize
			// 
			this.ListSize.DisplayIndex = 6;
			this.ListSize.Text = "Size";
			this.ListSize.Width = 63;
			// 
			// ListProcess
			// 
			this.ListProcess.DisplayIndex = 2;
			this.ListProcess.Text = "Process";
			this.ListProcess.Width = 190;
			// 
			// groupBox1
			// 
			this.groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.groupBox1.Controls.Add(this.FiltersAmount);
			this.groupBox1.Controls.Add(this.ProcessFilter);
			this.groupBox1.Controls.Add(this.Packets);
			this.groupBox1.Controls.Add(this.flowLayoutPanel1);
			this.groupBox1.Controls.Add(this.Clear);
			this.groupBox1.Controls.Add(this.InterfaceName);
			this.groupBox1.Controls.Add(this.Add);
			this.groupBox1.Controls.Add(this.GetInterface);
			this.groupBox1.Controls.Add(this.Interface);
			this.groupBox1.Controls.Add(this.ProtocolList);
			this.groupBox1.Controls.Add(this.Protocol);
			this.groupBox1.Controls.Add(this.DestinationPort);
			this.groupBox1.Controls.Add(this.SavedFilters);
			this.groupBox1.Controls.Add(this.label6);
			this.groupBox1.Controls.Add(this.PortMode);
			this.groupBox1.Controls.Add(this.SourcePort);
			this.groupBox1.Controls.Add(this.SourceAddress);
			this.groupBox1.Controls.Add(this.label5);
			this.groupBox1.Controls.Add(this.SourceMask);
			this.groupBox1.Controls.Add(this.DestinationMask);
			this.groupBox1.Controls.Add(this.AddressMode);
			this.groupBox1.Controls.Add(this.DestinationAddress);
			this.groupBox1.Controls.Add(this.label4);
			this.groupBox1.Controls.Add(this.label3);
			this.groupBox1.Controls.Add(this.label1);
			this.groupBox1.Controls.Add(this.label2);
			this.groupBox1.Controls.Add(this.label10);
			this.groupBox1.Controls.Add(this.label8);
			this.groupBox1.Controls.Add(this.label7);
			this.groupBox1.Controls.Add(this.label13);
			this.groupBox1.Controls.Add(this.label12);
			this.groupBox1.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.groupBox1.Location = new System.Drawing.Point(3, 3);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(749, 227);
			this.groupBox1.TabIndex = 4;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Filters";
			// 
			// FiltersAmount
			// 
			this.FiltersAmount.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.FiltersAmount.Location = new System.Drawing.Point(274, 40);
			this.FiltersAmount.Name = "FiltersAmount";
			this.FiltersAmount.Size = new System.Drawing.Size(463, 16);
			this.FiltersAmount.TabIndex = 30;
			this.FiltersAmount.Text = "label14";
			this.FiltersAmount.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// ProcessFilter
			// 
			this.ProcessFilter.Location = new System.Drawing.Point(143, 32);
			this.ProcessFilter.Name = "ProcessFilter";
			this.ProcessFilter.Size = new System.Drawing.Size(128, 20);
			this.ProcessFilter.TabIndex = 28;
			this.ProcessFilter.TextChanged += new System.EventHandler(this.ProcessFilter_TextChanged);
			// 
			// Packets
			// 
			this.Packets.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.Packets.FormattingEnabled = true;
			this.Packets.Location = new System.Drawing.Point(9, 32);
			this.Packets.Name = "Packets";
			this.Packets.Size = new System.Drawing.Size(128, 21);
			this.Packets.TabIndex = 26;
			this.Packets.SelectedIndexChanged += new System.EventHandler(this.Packets_SelectedIndexChanged);
			// 
			// flowLayoutPanel1
			// 
			this.flowLayoutPanel1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.flowLayoutPanel1.Controls.Add(this.Skip);
			this.flowLayoutPanel1.Controls.Add(this.Pass);
			this.flowLayoutPanel1.Controls.Add(this.OnlyLocal);
			this.flowLayoutPanel1.FlowDirection = System.Windows.Forms.FlowDirection.RightToLeft;
			this.flowLayoutPanel1.Location = new System.Drawing.Point(274, 12);
			this.flowLayoutPanel1.Margin = new System.Windows.Forms.Padding(0);
			this.flowLayoutPanel1.Name = "flowLayoutPanel1";
			this.flowLayoutPanel1.Size = new System.Drawing.Size(466, 24);
			this.flowLayoutPanel1.TabIndex = 25;
			// 
			// Skip
			// 
			this.Skip.Anchor = System.Windows.Forms.AnchorStyles.Right;
			this.Skip.AutoSize = true;
			this.Skip.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.Skip.Location = new System.Drawing.Point(372, 3);
			this.Skip.Name = "Skip";
			this.Skip.Size = new System.Drawing.Size(91, 18);
			this.Skip.TabIndex = 3;
			this.Skip.Text = "Do not show";
			this.Skip.UseVisualStyleBackColor = true;
			// 
			// Pass
			// 
			this.Pass.Anchor = System.Windows.Forms.AnchorStyles.Right;
			this.Pass.AutoSize = true;
			this.Pass.Checked = true;
			this.Pass.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.Pass.Location = new System.Drawing.Point(308, 3);
			this.Pass.Name = "Pass";
			this.Pass.Size = new System.Drawing.Size(58, 18);
			this.Pass.TabIndex = 2;
			this.Pass.TabStop = true;
			this.Pass.Text = "Show";
			this.Pass.UseVisualStyleBackColor = true;
			this.Pass.CheckedChanged += new System.EventHandler(this.Pass_CheckedChanged);
			// 
			// OnlyLocal
			// 
			this.OnlyLocal.Anchor = System.Windows.Forms.AnchorStyles.Right;
			this.OnlyLocal.AutoSize = true;
			this.OnlyLocal.Location = new System.Drawing.Point(192, 5);
			this.OnlyLocal.Name = "OnlyLocal";
			this.OnlyLocal.Size = new System.Drawing.Size(110, 13);
			this.OnlyLocal.TabIndex = 1;
			this.OnlyLocal.TabStop = true;
			this.OnlyLocal.Text = "Show only local traffic";
			this.OnlyLocal.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.OnlyLocal.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.OnlyLocal_LinkClicked);
			// 
			// Clear
			// 
			this.Clear.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.Clear.Location = new System.Drawing.Point(555, 199);
			this.Clear.Name = "Clear";
			this.Clear.Size = new System.Drawing.Size(90, 21);
			this.Clear.TabIndex = 24;
			this.Clear.Text = "Clear";
			this.Clear.UseVisualStyleBackColor = true;
			this.Clear.Click += new System.EventHandler(this.Clear_Click);
			// 
			// InterfaceName
			// 
			this.InterfaceName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.InterfaceName.Location = new System.Drawing.Point(498, 159);
			this.InterfaceName.Name = "InterfaceName";
			this.InterfaceName.ReadOnly = true;
			this.InterfaceName.Size = new System.Drawing.Size(242, 20);
			this.InterfaceName.TabIndex = 17;
			// 
			// Add
			// 
			this.Add.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.Add.Location = new System.Drawing.Point(652, 199);
			this.Add.Name = "Add";
			this.Add.Size = new System.Drawing.Size(90, 21);
			this.Add.TabIndex = 18;
			this.Add.Text = "Add";
			this.Add.UseVisualStyleBackColor = true;
			this.Add.Click += new System.EventHandler(this.Add_Click);
			// 
			// GetInterface
			// 
			this.GetInterface.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.GetInterface.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.GetInterface.Location = new System.Drawing.Point(441, 159);
			this.GetInterface.Name = "GetInterface";
			this.GetInterface.Size = new System.Drawing.Size(51, 21);
			this.GetInterface.TabIndex = 16;
			this.GetInterface.Text = "...";
			this.GetInterface.UseVisualStyleBackColor = true;
			this.GetInterface.Click += new System.EventHandler(this.GetInterface_Click);
			// 
			// Interface
			// 
			this.Interface.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.Interface.Location = new System.Drawing.Point(380, 159);
			this.Interface.Name = "Interface";
			this.Interface.Size = new System.Drawing.Size(55, 20);
			this.Interface.TabIndex = 15;
			this.Interface.TextChanged += new System.EventHandler(this.Interface_TextChanged);
			// 
			// ProtocolList
			// 
			this.ProtocolList.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.ProtocolList.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.ProtocolList.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.ProtocolList.FormattingEnabled = true;
			this.ProtocolList.Items.AddRange(new object[] {
            "TCP",
            "UDP",
            "ICMP",
            "GRE"});
			this.ProtocolList.Location = new System.Drawing.Point(315, 158);
			this.ProtocolList.Name = "ProtocolList";
			this.ProtocolList.Size = new System.Drawing.Size(59, 21);
			this.ProtocolList.TabIndex = 14;
			this.ProtocolList.SelectedIndexChanged += new System.EventHandler(this.ProtocolList_SelectedIndexChanged);
			// 
			// Protocol
			// 
			this.Protocol.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.Protocol.Location = new System.Drawing.Point(273, 159);
			this.Protocol.Name = "Protocol";
			this.Protocol.Size = new System.Drawing.Size(36, 20);
			this.Protocol.TabIndex = 13;
			this.Protocol.TextChanged += new System.EventHandler(this.Protocol_TextChanged);
			// 
			// DestinationPort
			// 
			this.DestinationPort.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.DestinationPort.Location = new System.Drawing.Point(380, 199);
			this.DestinationPort.Name = "DestinationPort";
			this.DestinationPort.Size = new System.Drawing.Size(55, 20);
			this.DestinationPort.TabIndex = 12;
			// 
			// SavedFilters
			// 
			this.SavedFilters.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.SavedFilters.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.ApplyColumn,
            this.AddressesColumn,
            this.PortsColumn,
            this.ProtocolColumn,
            this.InterfaceColumn});
			this.SavedFilters.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
			this.SavedFilters.FullRowSelect = true;
			this.SavedFilters.GridLines = true;
			this.SavedFilters.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.SavedFilters.HideSelection = false;
			this.SavedFilters.Location = new System.Drawing.Point(9, 59);
			this.SavedFilters.Name = "SavedFilters";
			this.SavedFilters.Size = new System.Drawing.Size(731, 80);
			this.SavedFilters.TabIndex = 4;
			this.SavedFilters.UseCompatibleStateImageBehavior = false;
			this.SavedFilters.View = System.Windows.Forms.View.Details;
			this.SavedFilters.SelectedIndexChanged += new System.EventHandler(this.SavedFilters_SelectedIndexChanged);
			this.SavedFilters.ItemSelectionChanged += new System.Windows.Forms.ListViewItemSelectionChangedEventHandler(this.SavedFilters_ItemSelectionChanged);
			// 
			// ApplyColumn
			// 
			this.ApplyColumn.Text = "#";
			this.ApplyColumn.Width = 27;
			// 
			// AddressesColumn
			// 
			this.AddressesColumn.Text = "Addresses (Source (Mask) - Destination (Mask))";
			this.AddressesColumn.Width = 375;
			// 
			// PortsColumn
			// 
			this.PortsColumn.Text = "Ports (S - D)";
			this.PortsColumn.Width = 90;
			// 
			// ProtocolColumn
			// 
			this.ProtocolColumn.Text = "Prot.";
			this.ProtocolColumn.Width = 40;
			// 
			// InterfaceColumn
			// 
			this.InterfaceColumn.Text = "Interface";
			this.InterfaceColumn.Width = 195;
			// 
			// label6
			// 
			this.label6.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.label6.AutoSize = true;
			this.label6.Location = new System.Drawing.Point(377, 183);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(53, 13);
			this.label6.TabIndex = 12;
			this.label6.Text = "Dest. port";
			// 
			// PortMode
			// 
			this.PortMode.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.PortMode.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.PortMode.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.PortMode.FormattingEnabled = true;
			this.PortMode.Items.AddRange(new object[] {
            "&",
            "Or"});
			this.PortMode.Location = new System.Drawing.Point(334, 199);
			this.PortMode.Name = "PortMode";
			this.PortMode.Size = new System.Drawing.Size(40, 21);
			this.PortMode.TabIndex = 11;
			// 
			// SourcePort
			// 
			this.SourcePort.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.SourcePort.Location = new System.Drawing.Point(273, 199);
			this.SourcePort.Name = "SourcePort";
			this.SourcePort.Size = new System.Drawing.Size(55, 20);
			this.SourcePort.TabIndex = 10;
			// 
			// SourceAddress
			// 
			this.SourceAddress.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.SourceAddress.Location = new System.Drawing.Point(9, 159);
			this.SourceAddress.Name = "SourceAddress";
			this.SourceAddress.Size = new System.Drawing.Size(95, 20);
			this.SourceAddress.TabIndex = 5;
			this.SourceAddress.Leave += new System.EventHandler(this.SourceAddress_Leave);
			// 
			// label5
			// 
			this.label5.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.label5.AutoSize = true;
			this.label5.Location = new System.Drawing.Point(270, 183);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(62, 13);
			this.label5.TabIndex = 9;
			this.label5.Text = "Source port";
			// 
			// SourceMask
			// 
			this.SourceMask.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.SourceMask.Location = new System.Drawing.Point(163, 159);
			this.SourceMask.Name = "SourceMask";
			this.SourceMask.Size = new System.Drawing.Size(95, 20);
			this.SourceMask.TabIndex = 6;
			// 
			// DestinationMask
			// 
			this.DestinationMask.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.DestinationMask.Location = new System.Drawing.Point(163, 199);
			this.DestinationMask.Name = "DestinationMask";
			this.DestinationMask.Size = new System.Drawing.Size(95, 20);
			this.DestinationMask.TabIndex = 9;
			// 
			// AddressMode
			// 
			this.AddressMode.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.AddressMode.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.AddressMode.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.AddressMode.FormattingEnabled = true;
			this.AddressMode.Items.AddRange(new object[] {
            "&",
            "Or"});
			this.AddressMode.Location = new System.Drawing.Point(112, 178);
			this.AddressMode.Name = "AddressMode";
			this.AddressMode.Size = new System.Drawing.Size(40, 21);
			this.AddressMode.TabIndex = 7;
			// 
			// DestinationAddress
			// 
			this.DestinationAddress.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.DestinationAddress.Location = new System.Drawing.Point(9, 199);
			this.DestinationAddress.Name = "DestinationAddress";
			this.DestinationAddress.Size = new System.Drawing.Size(95, 20);
			this.DestinationAddress.TabIndex = 8;
			this.DestinationAddress.Leave += new System.EventHandler(this.DestinationAddress_Leave);
			// 
			// label4
			// 
			this.label4.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.label4.AutoSize = true;
			this.label4.Location = new System.Drawing.Point(6, 183);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(100, 13);
			this.label4.TabIndex = 5;
			this.label4.Text = "Destination address";
			// 
			// label3
			// 
			this.label3.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(160, 183);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(88, 13);
			this.label3.TabIndex = 6;
			this.label3.Text = "Destination mask";
			// 
			// label1
			// 
			this.label1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(6, 143);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(81, 13);
			this.label1.TabIndex = 0;
			this.label1.Text = "Source address";
			// 
			// label2
			// 
			this.label2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(160, 143);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(69, 13);
			this.label2.TabIndex = 1;
			this.label2.Text = "Source mask";
			// 
			// label10
			// 
			this.label10.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.label10.AutoSize = true;
			this.label10.Location = new System.Drawing.Point(495, 143);
			this.label10.Name = "label10";
			this.label10.Size = new System.Drawing.Size(78, 13);
			this.label10.TabIndex = 23;
			this.label10.Text = "Interface name";
			// 
			// label8
			// 
			this.label8.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.label8.AutoSize = true;
			this.label8.Location = new System.Drawing.Point(377, 143);
			this.label8.Name = "label8";
			this.label8.Size = new System.Drawing.Size(33, 13);
			this.label8.TabIndex = 17;
			this.label8.Text = "Index";
			// 
			// label7
			// 
			this.label7.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.label7.AutoSize = true;
			this.label7.Location = new System.Drawing.Point(270, 142);
			this.label7.Name = "label7";
			this.label7.Size = new System.Drawing.Size(73, 13);
			this.label7.TabIndex = 14;
			this.label7.Text = "Protocol code";
			// 
			// label13
			// 
			this.label13.AutoSize = true;
			this.label13.Location = new System.Drawing.Point(140, 16);
			this.label13.Name = "label13";
			this.label13.Size = new System.Drawing.Size(67, 13);
			this.label13.TabIndex = 29;
			this.label13.Text = "Process filter";
			// 
			// label12
			// 
			this.label12.AutoSize = true;
			this.label12.Location = new System.Drawing.Point(7, 16);
			this.label12.Name = "label12";
			this.label12.Size = new System.Drawing.Size(75, 13);
			this.label12.TabIndex = 27;
			this.label12.Text = "Packets mode";
			// 
			// label11
			// 
			this.label11.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.label11.Location = new System.Drawing.Point(5, 241);
			this.label11.Name = "label11";
			this.label11.Size = new System.Drawing.Size(82, 26);
			this.label11.TabIndex = 2;
			this.label11.Text = "Process info";
			this.label11.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// ProcessInfo
			// 
			this.ProcessInfo.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.ProcessInfo.Location = new System.Drawing.Point(93, 245);
			this.ProcessInfo.Name = "ProcessInfo";
			this.ProcessInfo.ReadOnly = true;
			this.ProcessInfo.Size = new System.Drawing.Size(555, 20);
			this.ProcessInfo.TabIndex = 21;
			this.ProcessInfo.TabStop = false;
			// 
			// splitContainer
			// 
			this.splitContainer.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.splitContainer.Dock = System.Windows.Forms.DockStyle.Fill;
			this.splitContainer.Location = new System.Drawing.Point(0, 0);
			this.splitContainer.Name = "splitContainer";
			this.splitContainer.Orientation = System.Windows.Forms.Orientation.Horizontal;
			// 
			// splitContainer.Panel1
			// 
			this.splitContainer.Panel1.Controls.Add(this.ViewLog);
			this.splitContainer.Panel1.Controls.Add(this.Log);
			this.splitContainer.Panel1.Controls.Add(this.label9);
			this.splitContainer.Panel1.Controls.Add(this.AdapterName);
			this.splitContainer.Panel1.Controls.Add(this.IPMonitorList);
			this.splitContainer.Panel1.Controls.Add(this.label11);
			this.splitContainer.Panel1.Controls.Add(this.ProcessInfo);
			this.splitContainer.Panel1MinSize = 100;
			// 
			// splitContainer.Panel2
			// 
			this.splitContainer.Panel2.Controls.Add(this.groupBox1);
			this.splitContainer.Panel2MinSize = 140;
			this.splitContainer.Size = new System.Drawing.Size(761, 516);
			this.splitContainer.SplitterDistance = 272;
			this.splitContainer.SplitterWidth = 2;
			this.splitContainer.TabIndex = 5;
			// 
			// ViewLog
			// 
			this.ViewLog.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.ViewLog.Location = new System.Drawing.Point(654, 243);
			this.ViewLog.Name = "ViewLog";
			this.ViewLog.Size = new System.Drawing.Size(98, 23);
			this.ViewLog.TabIndex = 3;
			this.ViewLog.Text = "View log";
			this.ViewLog.UseVisualStyleBackColor = true;
			this.ViewLog.Click += new System.EventHandler(this.ViewLog_Click);
			// 
			// Log
			// 
			this.Log.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.Log.AutoSize = true;
			this.Log.Location = new System.Drawing.Point(659, 221);
			this.Log.Name = "Log";
			this.Log.Size = new System.Drawing.Size(76, 17);
			this.Log.TabIndex = 2;
			this.Log.Text = "Enable log";
			this.Log.UseVisualStyleBackColor = true;
			this.Log.CheckedChanged += new System.EventHandler(this.Log_CheckedChanged);
			// 
			// label9
			// 
			this.label9.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.label9.Location = new System.Drawing.Point(5, 215);
			this.label9.Name = "label9";
			this.label9.Size = new System.Drawing.Size(82, 26);
			this.label9.TabIndex = 4;
			this.label9.Text = "Adapter name";
			this.label9.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// AdapterName
			// 
			this.AdapterName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.AdapterName.Location = new System.Drawing.Point(93, 219);
			this.AdapterName.Name = "AdapterName";
			this.AdapterName.ReadOnly = true;
			this.AdapterName.Size = new System.Drawing.Size(555, 20);
			this.AdapterName.TabIndex = 20;
			this.AdapterName.TabStop = false;
			// 
			// IPMonitor
			// 
			this.AcceptButton = this.Add;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(761, 516);
			this.Controls.Add(this.splitContainer);
			this.MinimumSize = new System.Drawing.Size(650, 500);
			this.Name = "IPMonitor";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "IP Monitor";
			this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.IPMonitor_FormClosed);
			this.Closing += new System.ComponentModel.CancelEventHandler(this.IPMonitor_Closing);
			this.Load += new System.EventHandler(this.IPMonitor_Load);
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			this.flowLayoutPanel1.ResumeLayout(false);
			this.flowLayoutPanel1.PerformLayout();
			this.splitContainer.Panel1.ResumeLayout(false);
			this.splitContainer.Panel1.PerformLayout();
			this.splitContainer.Panel2.ResumeLayout(false);
			this.splitContainer.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion
	}
}
