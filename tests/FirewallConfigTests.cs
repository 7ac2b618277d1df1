/*
 * Runs the firewall wizard with scripted answers and compares the rule list it builds, one line
 * per row, against the expected rules.
 */
using System;
using System.Windows.Forms;
using IPFilterGUI;
using Xunit;

namespace IPFilter.Tests
{
	/// <summary>
	/// The firewall configuration wizard.
	/// </summary>
	public class FirewallConfigTests : IDisposable
	{
		readonly MainForm f = UI.ShowMain();

		public void Dispose()
		{
			UI.CloseMain(f);
		}

		/// <summary>
		/// Returns a dialog handler that ticks the given box, checks the list entry whose text
		/// matches the service, then presses OK.
		/// </summary>
		static Action<Form> Choose(string box, string list, string service)
		{
			return delegate(Form d)
			{
				Dialogs.Fill(d, box, true);
				CheckedListBox lb = (CheckedListBox)UI.Get(d, list);
				for (int i = 0; i < lb.Items.Count; i++)
					if (lb.Items[i].ToString() == service)
						lb.SetItemChecked(i, true);
				Dialogs.Press(d, "OK");
			};
		}

		static string Describe(DataGridViewRow row)
		{
			TCPUDPFilterItem r = (TCPUDPFilterItem)row.Tag;
			// The row's Tag holds the rule object. The line lists name, type, direction, ports,
			// port mode, connection init flag and action.
			return string.Format("{0} {1} {2} {3}:{4} {5} {6} {7}", r.head.name, r.head.type, r.head.direction, r.s_port, r.d_port, r.port_mode, r.tcp_con_init, r.head.equal_action);
		}

		[Fact]
		public void TheWizardBuildsTheRulesOfItsThreeBoxes()
		{
			// Action is set away from index 0 so the check after the run shows that the wizard
			// resets it.
			f.Action.SelectedIndex = 1;
			using (new Dialogs(delegate(Form d)
			{
				Choose("BlockIncoming", "IncomingList", "HTTP (80)")(d);
			}))
				UI.Click(f, "MenuFirewallConfig_Click");
			Assert.Equal(new string[] {
				"Pass in HTTP (80) TCP In 0:80 And True Pass",
				"Block all incoming TCP In 0:0 And True Drop",
				"Pass other TCP TCP InAndOut 0:0 And Any Pass",
				"All UDP UDP InAndOut 0:0 And Any Pass",
			}, Rules());
			Assert.Equal(0, f.Action.SelectedIndex);

			// The list is replaced, after the question whether to delete it.
			using (new Dialogs(delegate(Form d)
			{
				// With rules already present, the wizard first asks to delete them; the Yes answer
				// below lets the new four rules replace the old ones.
				Dialogs.Fill(d, "BlockOutgoing", true);
				Choose("BlockUDP", "UDPList", "DNS (53)")(d);
			}, Dialogs.Answer(DialogResult.Yes)))
				UI.Click(f, "MenuFirewallConfig_Click");
			Assert.Equal(new string[] {
				"Block all outgoing TCP Out 0:0 And True Drop",
				"Pass DNS (53) UDP InAndOut 53:53 Or Any Pass",
				"Pass other TCP TCP InAndOut 0:0 And Any Pass",
				"All UDP UDP InAndOut 0:0 And Any Drop",
			}, Rules());
		}

		string[] Rules()
		{
			string[] res = new string[f.RulesList.Rows.Count];
			for (int i = 0; i < res.Length; i++)
				res[i] = Describe(f.RulesList.Rows[i]);
			return res;
		}
	}
}
