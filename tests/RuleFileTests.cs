/*
 * Round-trips a rule list through the File menu. AddSixRules builds one rule of each type. Rules
 * flattens each row into a string of its number, serialized rule and description. The tests
 * export, clear, import and compare those strings. File dialogs are answered by queued handlers
 * that type a path and press the save or open button, so each menu click needs exactly one
 * handler.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using IPFilterGUI;
using Xunit;

namespace IPFilter.Tests
{
	/// <summary>
	/// File menu: a list of the six rule types exported and imported back, binary and text.
	/// </summary>
	public class RuleFileTests : IDisposable
	{
		/// <summary>
		/// A new window per test; Dispose closes it and removes the driver.
		/// </summary>
		readonly MainForm f = UI.ShowMain();

		public void Dispose()
		{
			UI.CloseMain(f);
		}

		/// <summary>
		/// One rule of each type with fields off their defaults; the first jumps to the third.
		/// </summary>
		internal static void AddSixRules(MainForm f)
		{
			IP4FilterItem ip4 = new IP4FilterItem(0);
			// ConvertToString separates fields with commas, so a comma in the name tests that text
			// export and import keep it intact.
			ip4.head.name = "ip4, with comma";
			ip4.addr.SetSource("10.0.0.0", "255.0.0.0");
			ip4.addr.s_equal = FilterValue.NotEqual;
			ip4.addr.addr_mode = FilterMode.Or;
			ip4.prot = 47;
			ip4.prot_equal = FilterValue.NotEqual;
			ip4.head.mirrored = true;
			f.AddNewItem(FilterType.IP4, ip4);

			TCPUDPFilterItem tcp = new TCPUDPFilterItem(FilterType.TCP, 0);
			tcp.head.name = "tcp";
			tcp.head.direction = FilterDirection.Out;
			tcp.head.index = 7;
			tcp.head.log = true;
			tcp.addr.SetDestination("192.168.1.1", "255.255.255.255");
			tcp.s_port = 50000;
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

			TCPUDPFilterItem udp = new TCPUDPFilterItem(FilterType.UDP, 0);
			// Left inactive, with Pass on match and only destination port 53 set; its description
			// therefore shows Source port = Any.
			udp.head.active = false;
			udp.head.equal_action = FilterAction.Pass;
			udp.d_port = 53;
			f.AddNewItem(FilterType.UDP, udp);

			ICQUINFilterItem icq = new ICQUINFilterItem(0);
			icq.head.name = "icq";
			icq.uin = "123456789";
			icq.uin_equal = FilterValue.NotEqual;
			f.AddNewItem(FilterType.ICQUIN, icq);

			ICMPFilterItem icmp = new ICMPFilterItem(0);
			icmp.type = 8;
			icmp.code = 0;
			icmp.code_equal = FilterValue.NotEqual;
			icmp.type_and_code_mode = FilterMode.Or;
			f.AddNewItem(FilterType.ICMP, icmp);

			ASCIITextFilterItem text = new ASCIITextFilterItem(0);
			text.head.name = "content";
			text.s_port = 1024;
			text.sp_equal = FilterValue.GEqual;
			text.d_port = 25;
			text.port_mode = FilterMode.Or;
			text.prot = 6;
			text.prot_equal = FilterValue.NotEqual;
			text.ascii_string = "MAIL FROM: a, b";
			text.ascii_equal = FilterValue.NotEqual;
			f.AddNewItem(FilterType.Content, text);

			// Set after all six are added, because the target's id, kept in column 7's Tag, exists
			// only once the third rule is in the grid; this changes the object the first row
			// already holds.
			ip4.head.equal_action = FilterAction.Jump;
			ip4.head.equal_jump_id = (int)f.RulesList[7, 2].Tag;
			ip4.head.notequal_action = FilterAction.Pass;
		}

		/// <summary>
		/// Every field of every rule in text form, with the jump targets as rule numbers.
		/// </summary>
		internal static List<string> Rules(MainForm f)
		{
			List<string> res = new List<string>();
			foreach (DataGridViewRow row in f.RulesList.Rows)
			{
				// Copied so that rewriting the jump id for comparison leaves the rule in the grid
				// unchanged.
				FilterHeaderClass r = ((FilterHeaderClass)row.Tag).Copy();
				if (r.head.equal_action == FilterAction.Jump)
					r.head.equal_jump_id = (int)f.rule_id_2_num[r.head.equal_jump_id];
				StringWriter sw = new StringWriter();
				r.ConvertToString(sw);
				// Number, serialized fields and description together, so an import that loses a
				// field or renumbers a rule changes the string.
				res.Add(row.Cells[0].Value + " " + sw + " " + row.Cells[6].Tag);
			}
			return res;
		}

		[Fact]
		public void ExportAndImportKeepEveryField()
		{
			AddSixRules(f);
			List<string> before = Rules(f);
			Assert.Equal(6, before.Count);
			SaveFileDialog save = (SaveFileDialog)UI.Get(f, "saveFileDialog1");
			OpenFileDialog open = (OpenFileDialog)UI.Get(f, "openFileDialog1");
			string bin = Path.Combine(Path.GetTempPath(), "ipfilter-test.eif");
			string txt = Path.Combine(Path.GetTempPath(), "ipfilter-test.txt");
			// Old files are deleted first, so a leftover from an earlier run cannot make the test
			// pass.
			File.Delete(bin);
			File.Delete(txt);

			// Two save dialogs are answered in order: the binary file first, then the text file.
			using (new Dialogs(Dialogs.File(save, bin), Dialogs.File(save, txt)))
			{
				UI.Click(f, "MenuExport_Click");
				UI.Click(f, "MenuExportText_Click");
			}

			// Rows are cleared directly, without the confirmation that ClearList asks for.
			f.RulesList.Rows.Clear();
			using (new Dialogs(Dialogs.File(open, bin)))
				UI.Click(f, "MenuImport_Click");
			// The binary import must reproduce numbers, fields, jump targets and descriptions.
			Assert.Equal(before, Rules(f));

			f.RulesList.Rows.Clear();
			using (new Dialogs(Dialogs.File(open, txt)))
				UI.Click(f, "MenuImportText_Click");
			Assert.Equal(before, Rules(f));

			// Appended rules are numbered on, and their jumps follow them.
			using (new Dialogs(Dialogs.File(open, bin)))
				UI.Click(f, "MenuAppendFrom_Click");
			// The six imported rules plus six appended ones.
			List<string> appended = Rules(f);
			Assert.Equal(12, appended.Count);
			// Row 6 is the first appended rule and gets number 7; its jump to the third appended
			// rule becomes rule 9, which is 3 plus the six rules already listed.
			Assert.StartsWith("7 0,3,0,3=9,1,", appended[6]);
		}

		[Fact]
		public void CorruptedFileIsRefused()
		{
			AddSixRules(f);
			string bin = Path.Combine(Path.GetTempPath(), "ipfilter-corrupt.eif");
			File.Delete(bin);
			using (new Dialogs(Dialogs.File((SaveFileDialog)UI.Get(f, "saveFileDialog1"), bin)))
				UI.Click(f, "MenuExport_Click");
			byte[] data = File.ReadAllBytes(bin);
			// The data LoadFromFile returns is 16 bytes shorter than the file.
			Assert.Equal(data.Length - 16, f.LoadFromFile(bin).Length);
			// Flipping the lowest bit of the last byte is enough for the load to refuse the file.
			data[data.Length - 1] ^= 1;
			File.WriteAllBytes(bin, data);
			Exception ex = Assert.Throws<Exception>(() => f.LoadFromFile(bin));
			Assert.Equal("File is corrupted", ex.Message);
		}
	}
}
