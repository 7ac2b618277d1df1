/*
 * Checks the Driver wrapper and the main form against the installed driver service, with packets
 * injected by UI.Traffic. The first test registers the driver, opens it, starts and stops the
 * filter, and reads one packet record by hand. The second follows the same steps through the menus
 * and the status bar. The third sends real loopback traffic and checks the statistics boxes and
 * the pass and drop logs. Dispose removes the driver after every test, so the next one starts
 * uninstalled.
 */
using System;
using System.Diagnostics;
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
	/// The driver: its device and service calls, install and uninstall from the menu, the
	/// statistics panel and the log records.
	/// </summary>
	public class DriverTests : IDisposable
	{
		public void Dispose()
		{
			UI.RemoveDriver();
		}

		[Fact]
		public void DeviceOpensOnceTheServiceRunsAndAnswersTheProgram()
		{
			// drv is a static field of MainForm; before the service is registered, Open fails and
			// ReadIo returns -1.
			Driver drv = (Driver)UI.Get(typeof(MainForm), "drv");
			Assert.False(drv.Open("IPFilter"));
			Assert.Equal(-1, drv.ReadIo(1126326472, new byte[4], 4));

			string path = UI.BinPath + "IPFilter_x64.sys";
			Assert.Equal(0, Driver.RegisterDriver("IPFilter", "Driver for IPFilter", path, true));
			Assert.True(drv.Open("IPFilter"));
			Assert.Equal(@"SYSTEM\CurrentControlSet\Services\IPFilter", UI.Call(typeof(MainForm), "GetRegistryPath"));

			Assert.Equal(0, UI.Call(typeof(MainForm), "StartFilter"));
			Assert.Equal(1, UI.Call(typeof(MainForm), "FilterStatus"));
			uint[] rec = new uint[8];
			while (MainForm.GetPacket(rec) != 0) ;
			UI.Traffic("packet 192.168.1.2 10.0.0.1 40000 443 1500 2 3 6 pass");
			UI.Call(typeof(MainForm), "GetLogAndPacket");
			Assert.Equal(1, MainForm.GetPacket(rec));
			Assert.Equal(new uint[] { 0x0201A8C0, 0x0100000A, 40000, 443, 1500, 2, 3, 6 | 1 << 16 }, rec);
			Assert.Equal(0, MainForm.GetPacket(rec));
			Assert.Equal(0, UI.Call(typeof(MainForm), "StopFilter"));
			Assert.Equal(0, UI.Call(typeof(MainForm), "FilterStatus"));

			// The handle is closed before unregistering; once the service is gone, Open fails
			// again.
			drv.Close();
			Assert.Equal(0, Driver.UnregisterDriver("IPFilter"));
			Assert.False(drv.Open("IPFilter"));
		}

		static string Status(MainForm f)
		{
			StatusBar sb = (StatusBar)UI.Get(f, "statusBar1");
			return sb.Panels[0].Text + "; " + sb.Panels[1].Text + "; " + sb.Panels[2].Text;
		}

		[Fact]
		public void InstallStartStopAndUninstallShowInTheStatusBar()
		{
			MainForm f = UI.ShowMain();
			try
			{
				Assert.Equal("Driver status: uninstalled; Driver state: none; Filter state: none", Status(f));
				UI.Install(f);
				Assert.Equal("Driver status: installed; Driver state: opened; Filter state: stopped", Status(f));
				UI.Click(f, "MenuStartFilter_Click");
				Assert.Equal("Driver status: installed; Driver state: opened; Filter state: running", Status(f));
				UI.Click(f, "MenuStopFilter_Click");
				Assert.Equal("Driver status: installed; Driver state: opened; Filter state: stopped", Status(f));
				// Three questions are answered in order: No, No, then OK on the final message,
				// which is the third one recorded.
				using (Dialogs d = new Dialogs(Dialogs.Answer(DialogResult.No), Dialogs.Answer(DialogResult.No), Dialogs.Answer(DialogResult.OK)))
				{
					UI.Click(f, "MenuUninstallDriver_Click");
					Assert.Equal("Driver uninstalled!", d.Messages[2]);
				}
				Assert.Equal("Driver status: uninstalled; Driver state: none; Filter state: none", Status(f));
				// A second unregister no longer returns 0, which shows the menu removed the
				// service.
				Assert.Equal(1060, Driver.UnregisterDriver("IPFilter"));
			}
			finally
			{
				UI.CloseMain(f);
			}
		}

		static string Stat(MainForm f, string box)
		{
			return ((TextBox)UI.Get(f, box)).Text;
		}

		static string LastLine(string file)
		{
			string[] lines = File.ReadAllLines(file, Encoding.Unicode);
			return lines[lines.Length - 1];
		}

		[Fact]
		public void StatisticsCountThePacketsAndLogRecordsNameTheProcess()
		{
			MainForm f = UI.ShowMain();
			TcpListener server = new TcpListener(IPAddress.Loopback, 0);
			TcpClient client = new TcpClient(AddressFamily.InterNetwork);
			try
			{
				UI.Install(f);
				IP4FilterItem web = new IP4FilterItem(0);
				web.head.name = "web";
				web.head.equal_action = FilterAction.Pass;
				f.AddNewItem(FilterType.IP4, web);
				UI.Click(f, "ApplyChanges_Click");
				UI.Click(f, "MenuStartFilter_Click");

				server.Start();
				int sport = ((IPEndPoint)server.LocalEndpoint).Port;
				client.Connect(IPAddress.Loopback, sport);
				int cport = ((IPEndPoint)client.Client.LocalEndPoint).Port;
				server.AcceptTcpClient();
				UI.Traffic(
					"packet 127.0.0.1 127.0.0.1 " + cport + " " + sport + " 60 1 1 6 pass",
					"packet 127.0.0.1 127.0.0.1 " + cport + " " + sport + " 60 1 1 6 pass",
					"packet 10.0.0.1 10.0.0.2 0 0 84 1 0 1 drop",
					"blacklist 0",
					"log 1 web|TCP: 127.0.0.1:" + cport + " -> 127.0.0.1:" + sport + "; flags S",
					"log 0 |UDP: 10.0.0.1:53 -> 10.0.0.2:1000 (len 40)");
				// Selecting a cell in row 0 makes the per-rule boxes show the counts of the web
				// rule; the wait lets the timer refresh them.
				f.RulesList.CurrentCell = f.RulesList[3, 0];
				UI.WaitFor(() => Stat(f, "Stat_Equal") == "2");

				Assert.Equal("1", Stat(f, "Stat_Dropped"));
				Assert.Equal("2", Stat(f, "Stat_Passed"));
				Assert.Equal("1", Stat(f, "Stat_NoRule"));
				// Total is passed plus dropped: 2 + 1 = 3.
				Assert.Equal("3", Stat(f, "Stat_Total"));
				Assert.Equal("1", Stat(f, "Stat_BlackList"));
				Assert.Equal("2", Stat(f, "Stat_Equal"));
				Assert.Equal("1", Stat(f, "Stat_NotEqual"));

				Process me = Process.GetCurrentProcess();
				// The level 1 record goes to log_pass.txt with the process that owns the real
				// loopback connection; the level 0 record, with no rule name, goes to
				// log_drop.txt.
				Assert.Contains("   web - TCP: 127.0.0.1:" + cport + " -> 127.0.0.1:" + sport + "; flags S | " + me.Id + " | " + me.ProcessName + " (" + me.MainModule.FileName, LastLine("log_pass.txt"));
				Assert.EndsWith("    - UDP: 10.0.0.1:53 -> 10.0.0.2:1000 (len 40)", LastLine("log_drop.txt"));
			}
			finally
			{
				client.Close();
				server.Stop();
				UI.CloseMain(f);
			}
		}
	}
}
