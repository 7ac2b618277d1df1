/*
 * Drives the IP monitor window against the installed driver. The constructor installs the driver,
 * starts the filter and opens the monitor, in that order, before taking the static monitor
 * instance. Packets come from UI.Traffic, some with the ports of a real loopback connection so the
 * monitor can find the owning process. Tests cover flow rows, the process filter, saved view
 * filters and their Check, a double click that opens a rule dialog, and the monitor log. Dispose
 * closes the monitor before the sockets and the main form.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Windows.Forms;
using IPFilterGUI;
using Xunit;

namespace IPFilter.Tests
{
	/// <summary>
	/// The IP monitor: live flows with their process, the process and view filters, adding a
	/// flow as a rule, the log.
	/// </summary>
	public class IPMonitorTests : IDisposable
	{
		readonly MainForm f = UI.ShowMain();
		readonly IPMonitor m;
		readonly ListView flows;
		readonly TcpListener server = new TcpListener(IPAddress.Loopback, 0);
		readonly TcpClient client = new TcpClient(AddressFamily.InterNetwork);
		int sport, cport;

		public IPMonitorTests()
		{
			UI.Install(f);
			UI.Click(f, "MenuStartFilter_Click");
			UI.Click(f, "MenuIPMonitor_Click");
			// ipmon is a static field of MainForm, read after the menu item has opened the window.
			m = (IPMonitor)MainForm.ipmon;
			flows = (ListView)UI.Get(m, "IPMonitorList");
		}

		public void Dispose()
		{
			m.Close();
			client.Close();
			server.Stop();
			UI.CloseMain(f);
		}

		/// <summary>
		/// A local TCP connection of this process; its client port is above 32768.
		/// </summary>
		string Connect()
		{
			server.Start();
			sport = ((IPEndPoint)server.LocalEndpoint).Port;
			client.Connect(IPAddress.Loopback, sport);
			cport = ((IPEndPoint)client.Client.LocalEndPoint).Port;
			server.AcceptTcpClient();
			// Returns the flow's address and port fields in the order UI.Traffic packet lines
			// expect.
			return "127.0.0.1 127.0.0.1 " + cport + " " + sport;
		}

		static string Row(ListViewItem item)
		{
			// Takes the flow name, interface, protocol, size and process columns, leaving out
			// column 3, the speed, and column 4.
			return item.Text + " | " + item.SubItems[1].Text + " | " + item.SubItems[2].Text + " | " + item.SubItems[5].Text + " | " + item.SubItems[6].Text;
		}

		[Fact]
		public void FlowsShowTheirSizeSpeedAndProcess()
		{
			string flow = Connect();
			UI.Traffic("packet " + flow + " 1000 1 1 6 pass", "packet " + flow + " 3000 1 1 6 pass", "packet 10.0.0.5 10.0.0.9 0 0 84 2 0 1 drop");
			// Both TCP packets belong to one flow, so its size is 1000 + 3000 = 4000, and the ICMP
			// packet makes the second row.
			UI.WaitFor(() => flows.Items.Count == 2 && (ulong)UI.Get(flows.Items[0], "size") == 4000);
			// Choosing Show again makes the next tick show the speeds.
			UI.Click(m, "Pass_CheckedChanged");
			UI.WaitFor(() => flows.Items[0].SubItems[5].Text == "4000");
			Process me = Process.GetCurrentProcess();
			// Only the text before the first comma of the process column is compared.
			Assert.Equal("P1 127.0.0.1:" + cport + " -> 127.0.0.1:" + sport + " | 1 | TCP | 4000 | " + me.Id + " " + me.ProcessName + " (" + me.MainModule.FileName, Row(flows.Items[0]).Split(',')[0]);
			Assert.EndsWith(" Kb/s", flows.Items[0].SubItems[3].Text);
			// A dropped flow starts with D and has no process; ports of 0 leave the addresses
			// without a port.
			Assert.Equal("D0 10.0.0.5 -> 10.0.0.9 | 2 | ICMP | 84 | ", Row(flows.Items[1]));

			// The process filter keeps the flows of this process, UDP ones too (the port is above
			// 32768).
			Dialogs.Fill(m, "ProcessFilter", "*" + me.ProcessName + "*");
			// The wildcard pattern hides the ICMP flow, which has no process.
			Assert.Single(flows.Items);
			Assert.StartsWith("P1 127.0.0.1:" + cport, flows.Items[0].Text);
			using (UdpClient udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
			{
				// The source port comes from a bound UDP socket of this process, so the filter
				// keeps this flow.
				UI.Traffic("packet 127.0.0.1 127.0.0.1 " + ((IPEndPoint)udp.Client.LocalEndPoint).Port + " 9 60 1 1 17 pass");
				UI.WaitFor(() => flows.Items.Count == 2);
			}
			Assert.Equal("UDP", flows.Items[1].SubItems[2].Text);
		}

		/// <summary>
		/// Adds a view filter through the filter fields.
		/// </summary>
		ListViewItem AddFilter(string source, string source_mask, string destination, string ports, int port_mode, string protocol, string index)
		{
			Dialogs.Fill(m, "SourceAddress", source);
			Dialogs.Fill(m, "SourceMask", source_mask);
			Dialogs.Fill(m, "DestinationAddress", destination);
			Dialogs.Fill(m, "DestinationMask", "");
			Dialogs.Fill(m, "SourcePort", ports.Split(' ')[0]);
			Dialogs.Fill(m, "DestinationPort", ports.Split(' ')[1]);
			Dialogs.Fill(m, "PortMode", port_mode);
			Dialogs.Fill(m, "AddressMode", port_mode);
			Dialogs.Fill(m, "Protocol", protocol);
			Dialogs.Fill(m, "Interface", index);
			Dialogs.Press(m, "Add");
			ListView filters = (ListView)UI.Get(m, "SavedFilters");
			return filters.Items[filters.Items.Count - 1];
		}

		static bool Check(ListViewItem filter, string source, string destination, int sp, int dp, int prot, uint index)
		{
			// Addresses become uint as BitConverter reads their network-order bytes, matching the
			// packing of the packet records.
			return (bool)UI.Call(filter, "Check", BitConverter.ToUInt32(IPAddress.Parse(source).GetAddressBytes(), 0), BitConverter.ToUInt32(IPAddress.Parse(destination).GetAddressBytes(), 0), sp, dp, prot, index);
		}

		[Fact]
		public void ViewFiltersMatchPortsAddressesProtocolAndInterface()
		{
			// Mode 0 needs both ports to match; mode 1 needs either one.
			ListViewItem ports_and = AddFilter("", "", "", "80 443", 0, "", "");
			Assert.True(Check(ports_and, "1.1.1.1", "2.2.2.2", 80, 443, 6, 1));
			Assert.False(Check(ports_and, "1.1.1.1", "2.2.2.2", 80, 1, 6, 1));
			ListViewItem ports_or = AddFilter("", "", "", "80 443", 1, "", "");
			Assert.True(Check(ports_or, "1.1.1.1", "2.2.2.2", 80, 1, 6, 1));
			Assert.False(Check(ports_or, "1.1.1.1", "2.2.2.2", 1, 1, 6, 1));
			Assert.Equal("Any (255.255.255.255) Or Any (255.255.255.255) | 80 Or 443 | Any | Any", Columns(ports_or));

			ListViewItem network = AddFilter("10.0.0.0", "255.0.0.0", "", " ", 0, "", "");
			Assert.True(Check(network, "10.1.2.3", "2.2.2.2", 1, 1, 6, 1));
			Assert.False(Check(network, "11.0.0.1", "2.2.2.2", 1, 1, 6, 1));
			// Without a mask, an address matches one host; mode 0 needs both addresses to match,
			// mode 1 either.
			ListViewItem hosts_and = AddFilter("10.0.0.1", "", "10.0.0.2", " ", 0, "", "");
			Assert.True(Check(hosts_and, "10.0.0.1", "10.0.0.2", 1, 1, 6, 1));
			Assert.False(Check(hosts_and, "10.0.0.1", "10.0.0.3", 1, 1, 6, 1));
			ListViewItem hosts_or = AddFilter("10.0.0.1", "", "10.0.0.2", " ", 1, "", "");
			Assert.True(Check(hosts_or, "10.0.0.9", "10.0.0.2", 1, 1, 6, 1));
			Assert.False(Check(hosts_or, "10.0.0.9", "10.0.0.8", 1, 1, 6, 1));

			// Protocol 17 on interface 1: a TCP packet fails, and so does interface 3.
			ListViewItem udp_on_1 = AddFilter("", "", "", " ", 0, "17", "1");
			Assert.True(Check(udp_on_1, "1.1.1.1", "2.2.2.2", 1, 1, 17, 1));
			Assert.False(Check(udp_on_1, "1.1.1.1", "2.2.2.2", 1, 1, 6, 1));
			Assert.False(Check(udp_on_1, "1.1.1.1", "2.2.2.2", 1, 1, 17, 3));
			Assert.EndsWith(" | UDP | " + MainForm.adapter_info[1], Columns(udp_on_1));
			// An index that is not listed shows as unknown.
			Assert.EndsWith("| Unknown", Columns(AddFilter("", "", "", " ", 0, "", "4000000")));

			// Removed filters filter no more: a flow that none of them matches shows.
			foreach (ListViewItem filter in ((ListView)UI.Get(m, "SavedFilters")).Items)
				filter.Selected = true;
			// Removal asks for confirmation, answered Yes.
			using (new Dialogs(Dialogs.Answer(DialogResult.Yes)))
				UI.Click(m, "Remove_Click");
			UI.Traffic("packet 1.1.1.1 2.2.2.2 1 1 100 9 0 6 pass");
			UI.WaitFor(() => flows.Items.Count == 1);
			Assert.Single(flows.Items);
		}

		static string Columns(ListViewItem filter)
		{
			return filter.SubItems[1].Text + " | " + filter.SubItems[2].Text + " | " + filter.SubItems[3].Text + " | " + filter.SubItems[4].Text;
		}

		[Fact]
		public void ADoubleClickOnAFlowOpensOneRuleDialogFilledFromIt()
		{
			UI.Traffic("packet " + Connect() + " 60 1 0 6 drop");
			UI.WaitFor(() => flows.Items.Count == 1);
			flows.Items[0].Selected = true;
			Rectangle r = flows.Items[0].Bounds;
			// Screen point 20 pixels into the row at half its height, where xdotool clicks.
			Point p = flows.PointToScreen(new Point(r.X + 20, r.Y + r.Height / 2));
			string filled = null;
			using (new Dialogs(delegate(Form d)
			{
				filled = ((TextBox)UI.Get(d, "SourceAddress")).Text + ":" + ((TextBox)UI.Get(d, "SourcePort")).Text + " -> " + ((TextBox)UI.Get(d, "DestinationAddress")).Text + ":" + ((TextBox)UI.Get(d, "DestinationPort")).Text + " " + ((TextBox)UI.Get(d, "SourceMask")).Text;
				Dialogs.Press(d, "OK");
			}))
			{
				// A real double click through xdotool, so the list gets native mouse events.
				Process.Start("xdotool", "mousemove " + p.X + " " + p.Y + " click --repeat 2 --delay 60 1").WaitForExit();
				UI.WaitFor(() => f.RulesList.Rows.Count > 0);
				// The extra second gives time for any further rule to be added before the count
				// below is checked.
				UI.Wait(1000);
			}
			// The source field gets the single-host mask 255.255.255.255.
			Assert.Equal("127.0.0.1:" + cport + " -> 127.0.0.1:" + sport + " 255.255.255.255", filled);
			Assert.Equal(1, f.RulesList.Rows.Count);
			Assert.Equal("TCP", f.RulesList[3, 0].Value);

			// Add to filters copies the flow into the filter fields.
			UI.Click(m, "AddFilter");
			Assert.Equal(cport + " " + sport + " 6", ((TextBox)UI.Get(m, "SourcePort")).Text + " " + ((TextBox)UI.Get(m, "DestinationPort")).Text + " " + ((TextBox)UI.Get(m, "Protocol")).Text);
		}

		[Fact]
		public void TheLogWritesTheSizeOfEachPacket()
		{
			// Turns on the monitor log before the two packets are sent.
			Dialogs.Fill(m, "Log", true);
			UI.Traffic("packet 10.0.0.1 10.0.0.2 1000 2000 100 1 0 6 pass", "packet 10.0.0.1 10.0.0.2 1000 2000 200 1 0 6 pass");
			string log = f.prog_path + "log_ipmonitor.txt";
			// Both packets share a flow, yet each gets its own line, of 100 and 200 bytes; the
			// file is read as UTF-16.
			UI.WaitFor(() => File.Exists(log) && File.ReadAllLines(log, Encoding.Unicode).Length == 2);
			string[] lines = File.ReadAllLines(log, Encoding.Unicode);
			Assert.EndsWith("   P0 10.0.0.1:1000 -> 10.0.0.2:2000 | 6 | 100 |  | " + MainForm.adapter_info[1], lines[0]);
			Assert.EndsWith("   P0 10.0.0.1:1000 -> 10.0.0.2:2000 | 6 | 200 |  | " + MainForm.adapter_info[1], lines[1]);
		}
	}
}
