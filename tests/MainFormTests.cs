/*
 * Drives the main window through the UI helper and the Dialogs answering queue, reading results
 * back from the grid. Each test gets its own freshly shown MainForm from the field initializer,
 * and Dispose closes it again. Rules are added in one of two ways: through the context menu, with
 * a queued handler that fills and confirms the rule dialog, or directly with AddNewItem. A row's
 * Tag holds its rule object, and column 6's Tag holds the rule description. Handlers answer modal
 * windows in the order they open, so the handlers passed to Dialogs must match the windows each
 * action shows.
 */
using System;
using System.Windows.Forms;
using IPFilterGUI;
using Xunit;

namespace IPFilter.Tests
{
	/// <summary>
	/// The main window: start, adding and editing rules through their dialogs, the rule
	/// descriptions, About.
	/// </summary>
	public class MainFormTests : IDisposable
	{
		/// <summary>
		/// xUnit builds one class instance per test, so every test starts with an empty list and a
		/// new poll thread.
		/// </summary>
		readonly MainForm f = UI.ShowMain();

		/// <summary>
		/// CloseMain also removes the driver, and it fails the test if a modal window opened with
		/// no handler queued for it.
		/// </summary>
		public void Dispose()
		{
			UI.CloseMain(f);
		}

		/// <summary>
		/// Reads a status bar panel by position: 0 is driver status, 1 driver state and 2 filter
		/// state, as the start test asserts.
		/// </summary>
		string Status(int panel)
		{
			return ((StatusBar)UI.Get(f, "statusBar1")).Panels[panel].Text;
		}

		[Fact]
		public void StartShowsTheEmptyListAndTheDriverStatus()
		{
			Assert.EndsWith(" v" + System.Reflection.Assembly.GetEntryAssembly().GetName().Version.ToString(3), f.Text);
			Assert.Equal(0, f.RulesList.Rows.Count);
			Assert.Equal("Drop", f.Action.Text);
			Assert.Equal("Driver status: uninstalled", Status(0));
			Assert.Equal("Driver state: none", Status(1));
			Assert.Equal("Filter state: none", Status(2));
			// Menu items 0 to 5 must follow the order of the cases in EachAddMenuItemAddsItsRule,
			// since case i clicks item i.
			Assert.Equal("Add IP4 filter", f.RulesList.ContextMenuStrip.Items[0].Text);
		}

		[Fact]
		public void EachAddMenuItemAddsItsRule()
		{
			// Each case holds the type shown in column 3, the dialog field specific to that type,
			// the value typed into it, and a fragment the description must contain.
			string[][] cases = {
				new string[] { "IP4", "Protocol", "6", "; Protocol = 6" },
				new string[] { "TCP", "DestinationPort", "80", "Destination port = 80; Connection initiation = Any" },
				new string[] { "UDP", "SourcePort", "53", "; Source port = 53 AND Destination port = Any" },
				new string[] { "ICQUIN", "UIN", "12345", "; UIN = 12345" },
				new string[] { "ICMP", "ICMPType", "8", "; Type = 8 AND Code =  Any" },
				new string[] { "Content", "ContentText", "GET /", "; Text = GET /" },
			};
			for (int i = 0; i < cases.Length; i++)
			{
				// Declared inside the loop body, so each anonymous delegate captures its own
				// iteration's case.
				string[] c = cases[i];
				// The rule dialog is modal, so the click returns only after this handler has
				// pressed OK, and the asserts below see the new row.
				using (new Dialogs(delegate(Form d)
				{
					Dialogs.Fill(d, "RuleName", "rule " + c[0]);
					Dialogs.Fill(d, "SourceAddress", "10.1.0.0");
					Dialogs.Fill(d, "SourceMask", "255.255.0.0");
					Dialogs.Fill(d, c[1], c[2]);
					Dialogs.Press(d, "OK");
				}))
					f.RulesList.ContextMenuStrip.Items[i].PerformClick();
				Assert.Equal(i + 1, f.RulesList.Rows.Count);
				DataGridViewRow row = f.RulesList.Rows[i];
				// Column 0 holds the rule number as a uint, counting from 1 in add order.
				Assert.Equal((uint)(i + 1), row.Cells[0].Value);
				Assert.Equal(c[0], row.Cells[3].Value);
				Assert.Equal("rule " + c[0], row.Cells[4].Value);
				Assert.StartsWith("Source address = 10.1.0.0 (Mask 255.255.0.0) AND ", (string)row.Cells[6].Tag);
				Assert.Contains(c[3], (string)row.Cells[6].Tag);
			}
			// Row 2 is the UDP rule: unlike TCP, its description has no connection-initiation
			// part.
			Assert.DoesNotContain("Connection initiation", (string)f.RulesList.Rows[2].Cells[6].Tag);
			// Making a cell of row 5 current copies that row's description into the RuleInfo box.
			f.RulesList.CurrentCell = f.RulesList[3, 5];
			Assert.Equal(f.RulesList.Rows[5].Cells[6].Tag, ((TextBox)UI.Get(f, "RuleInfo")).Text);
		}

		/// <summary>
		/// Serializes a rule with its own ConvertToString, so that two rules can be compared field
		/// by field as text.
		/// </summary>
		static string Text(FilterHeaderClass r)
		{
			System.IO.StringWriter sw = new System.IO.StringWriter();
			r.ConvertToString(sw);
			return sw.ToString();
		}

		[Fact]
		public void EditFillsTheDialogAndOkReplacesTheRule()
		{
			// Every header and TCP field is set off its default, so the dialog round trip below
			// would expose any field it drops.
			TCPUDPFilterItem tcp = new TCPUDPFilterItem(FilterType.TCP, 0);
			tcp.head.name = "web";
			tcp.head.active = false;
			tcp.head.log = true;
			tcp.head.equal_action = FilterAction.Pass;
			tcp.head.notequal_action = FilterAction.Drop;
			tcp.head.direction = FilterDirection.Out;
			tcp.head.index = 7;
			tcp.head.mirrored = true;
			tcp.addr.SetSource("10.0.0.0", "255.0.0.0");
			tcp.addr.s_equal = FilterValue.NotEqual;
			tcp.addr.SetDestination("192.168.0.1", "255.255.255.255");
			tcp.addr.addr_mode = FilterMode.Or;
			tcp.s_port = 1024;
			tcp.sp_equal = FilterValue.GEqual;
			tcp.d_port = 80;
			tcp.dp_equal = FilterValue.LEqual;
			tcp.port_mode = FilterMode.Or;
			tcp.tcp_con_init = FilterFlag.True;
			tcp.tcp_fin_flag = FilterFlag.False;
			tcp.tcp_rst_flag = FilterFlag.True;
			tcp.tcp_psh_flag = FilterFlag.False;
			tcp.speed = 64;
			f.AddNewItem(FilterType.TCP, tcp);
			// Makes row 0 current; the double-click handler is then called directly with the same
			// cell coordinates.
			f.RulesList.CurrentCell = f.RulesList[3, 0];
			string shown = null;
			bool stayed_open = false;
			// Two handlers are queued: the first drives the rule dialog, and the second answers
			// the error box that the out-of-range port raises from within that dialog.
			using (Dialogs d = new Dialogs(delegate(Form dlg)
			{
				// Records what the dialog was filled with before anything changes: name, source
				// address and mask, destination port and its compare sign.
				shown = ((TextBox)UI.Get(dlg, "RuleName")).Text + " " + ((TextBox)UI.Get(dlg, "SourceAddress")).Text + " " + ((TextBox)UI.Get(dlg, "SourceMask")).Text + " " + ((TextBox)UI.Get(dlg, "DestinationPort")).Text + " " + ((ComboBox)UI.Get(dlg, "DestinationPortEqual")).Text;
				// A bad port shows the error and keeps the dialog open.
				Dialogs.Fill(dlg, "DestinationPort", "70000");
				// Press returns only after the error box is answered, so Visible is read once
				// validation has run.
				Dialogs.Press(dlg, "OK");
				stayed_open = dlg.Visible;
				Dialogs.Fill(dlg, "DestinationPort", "443");
				Dialogs.Press(dlg, "OK");
			}, Dialogs.Answer(DialogResult.OK)))
			{
				// Messages holds the message box texts in the order they were shown within this
				// Dialogs scope; index 0 is the port error.
				UI.Call(f, "RulesList_CellDoubleClick", null, new DataGridViewCellEventArgs(3, 0));
				Assert.Equal("Value must be from 0 to 65535", d.Messages[0]);
			}
			// LEqual is shown in the compare box as <=.
			Assert.Equal("web 10.0.0.0 255.0.0.0 80 <=", shown);
			Assert.True(stayed_open);
			TCPUDPFilterItem res = (TCPUDPFilterItem)f.RulesList.Rows[0].Tag;
			// OK puts a new rule object into the row, and the original object still holds port 80.
			Assert.NotSame(tcp, res);
			Assert.Equal(443, res.d_port);
			// Once the changed port is restored, the two texts must match, which shows every other
			// field survived the dialog.
			res.d_port = 80;
			Assert.Equal(Text(tcp), Text(res));
			// Column 2's Tag is set on the edited row; ApplyStoresTheListAndCancelReloadsIt
			// expects it to be null after applying.
			Assert.NotNull(f.RulesList[2, 0].Tag);
			Assert.Contains("Destination port <= 443", ((TextBox)UI.Get(f, "RuleInfo")).Text);
		}

		[Fact]
		public void RuleInfoDescribesEachType()
		{
			// Reuses the six off-default rules from RuleFileTests, so the expected texts cover the
			// description format of every type.
			RuleFileTests.AddSixRules(f);
			// The TCP rule's direction, index and log flag do not appear in its text; conditions,
			// TCP flags, speed and Mirrored do.
			Assert.Equal(new string[] {
				"Source address <> 10.0.0.0 (Mask 255.0.0.0) OR Destination address = Any; Protocol <> 47; Mirrored",
				"Source address = Any AND Destination address = 192.168.1.1 (Mask 255.255.255.255); Source port >= 50000 OR Destination port <= 80; Connection initiation = True; FIN = False; RST = True; PSH = False; Speed limit = 64 Kb/s",
				"Source address = Any AND Destination address = Any; Source port = Any AND Destination port = 53",
				"Source address = Any AND Destination address = Any; UIN <> 123456789",
				"Source address = Any AND Destination address = Any; Type = 8 OR Code <> 0",
				"Source address = Any AND Destination address = Any; Source port >= 1024 OR Destination port = 25; Protocol <> 6; Text <> MAIL FROM: a, b",
			}, Descriptions(f));
		}

		/// <summary>
		/// Collects each row's description from column 6's Tag, in grid order.
		/// </summary>
		internal static string[] Descriptions(MainForm f)
		{
			string[] res = new string[f.RulesList.Rows.Count];
			for (int i = 0; i < res.Length; i++)
				res[i] = (string)f.RulesList.Rows[i].Cells[6].Tag;
			return res;
		}

		[Fact]
		public void AboutShowsTheProgramAndItsVersion()
		{
			string text = null;
			// Reads the About dialog's ProgramName label, then closes the dialog with its OK
			// button.
			using (new Dialogs(delegate(Form d)
			{
				text = ((Label)UI.Get(d, "ProgramName")).Text;
				Dialogs.Press(d, "OK");
			}))
				UI.Click(f, "MenuAbout_Click");
			// This version comes from MainForm's own assembly, whereas the start test uses the
			// entry assembly's.
			Assert.Equal("IPFilter v" + typeof(MainForm).Assembly.GetName().Version.ToString(3), text);
		}
	}
}
