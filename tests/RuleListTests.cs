/*
 * Exercises the rule grid's context menu and cell editing by calling the form's private handlers
 * through UI and answering their prompts with queued Dialogs handlers. Helpers add named IP4
 * rules, list rows as number:name, find rows by name and select them. Edit replays the begin-edit,
 * parse and end-edit sequence, so the handlers see a value the way a user's edit delivers it.
 * Columns are addressed by position: 0 number, 1 active, 2 log, 4 name, 5 and 6 the match and
 * non-match actions (6's Tag the description), 7 direction (its Tag the rule id), 8 index. The
 * apply and cancel tests read and change the driver's service key in the registry.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using IPFilterGUI;
using Microsoft.Win32;
using Xunit;

namespace IPFilter.Tests
{
	/// <summary>
	/// The rule grid: copy, mirrored copy, delete, clear, moving by number, jumps, cell edits,
	/// replace index, apply and cancel, fix indexes.
	/// </summary>
	public class RuleListTests : IDisposable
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
		/// Adds plain IP4 rules in order, differing only by name; the tests identify rules by these
		/// names.
		/// </summary>
		void Add(params string[] names)
		{
			foreach (string name in names)
			{
				IP4FilterItem r = new IP4FilterItem(0);
				r.head.name = name;
				f.AddNewItem(FilterType.IP4, r);
			}
		}

		/// <summary>
		/// Lists rows in grid order as number:name, for example "1:a 2:b".
		/// </summary>
		string Names()
		{
			List<string> res = new List<string>();
			foreach (DataGridViewRow row in f.RulesList.Rows)
				res.Add(row.Cells[0].Value + ":" + row.Cells[4].Value);
			return string.Join(" ", res);
		}

		FilterHeaderClass Rule(int row)
		{
			return (FilterHeaderClass)f.RulesList.Rows[row].Tag;
		}

		/// <summary>
		/// The rule id stays with the rule when numbers change; jumps and rule_id_2_num refer to
		/// it.
		/// </summary>
		int Id(int row)
		{
			return (int)f.RulesList[7, row].Tag;
		}

		/// <summary>
		/// Selects rules through their name cells; delete and replace index act on the selection.
		/// </summary>
		void Select(params int[] rows)
		{
			f.RulesList.ClearSelection();
			foreach (int row in rows)
				f.RulesList[4, row].Selected = true;
		}

		/// <summary>
		/// Edits a cell: raises the grid's edit events in the order the grid on Windows raises
		/// them, with the text typed or the combo item picked. (Mono's grid never raises
		/// CellParsing and hands the parsed value to CellValidating; see the README.)
		/// </summary>
		void Edit(int col, int row, object value)
		{
			f.RulesList.CurrentCell = f.RulesList[col, row];
			UI.Call(f, "RulesList_CellBeginEdit", null, new DataGridViewCellCancelEventArgs(col, row));
			// Text goes through CellParsing as typed input does, and when the handler leaves it
			// unparsed it is converted to the column's type; an int instead picks the combo item
			// at that position.
			if (value is string)
			{
				DataGridViewCellParsingEventArgs e = new DataGridViewCellParsingEventArgs(row, col, value, f.RulesList.Columns[col].ValueType, f.RulesList[col, row].InheritedStyle);
				UI.Call(f, "RulesList_CellParsing", null, e);
				if (!e.ParsingApplied)
					e.Value = Convert.ChangeType(value, f.RulesList.Columns[col].ValueType);
				value = e.Value;
			}
			else
				value = ((DataGridViewComboBoxCell)f.RulesList.Columns[col].CellTemplate).Items[(int)value];
			// The value is set between parsing and end-edit, so CellEndEdit sees the new value as
			// it would after a real edit.
			f.RulesList[col, row].Value = value;
			UI.Call(f, "RulesList_CellEndEdit", null, new DataGridViewCellEventArgs(col, row));
		}

		/// <summary>
		/// The delete confirmation is answered Yes.
		/// </summary>
		void Delete(params int[] rows)
		{
			Select(rows);
			using (new Dialogs(Dialogs.Answer(DialogResult.Yes)))
				UI.Click(f, "RulesList_Delete");
		}

		[Fact]
		public void CopyAndMirroredCopySwapAddressesPortsAndCompares()
		{
			// One rule of each type, so mirrored copy is checked for every kind.
			FilterHeaderClass[] rules = {
				new IP4FilterItem(0), new TCPUDPFilterItem(FilterType.TCP, 0), new TCPUDPFilterItem(FilterType.UDP, 0),
				new ICQUINFilterItem(0), new ICMPFilterItem(0), new ASCIITextFilterItem(0) };
			foreach (FilterHeaderClass r in rules)
			{
				IP4Address addr = new IP4Address();
				addr.SetSource("10.0.0.0", "255.0.0.0");
				addr.s_equal = FilterValue.NotEqual;
				addr.SetDestination("192.168.0.1", "255.255.255.255");
				r.head.direction = FilterDirection.In;
				// Reached by reflection because the rules are held as FilterHeaderClass; each of
				// the six has a public field named addr.
				r.GetType().GetField("addr").SetValue(r, addr);
				// Only TCP, UDP and content rules get ports, and the mirrored check below expects
				// swapped ports for exactly those rows: 1, 2 and 5.
				if (r is TCPUDPFilterItem)
				{
					((TCPUDPFilterItem)r).s_port = 1024;
					((TCPUDPFilterItem)r).sp_equal = FilterValue.GEqual;
					((TCPUDPFilterItem)r).d_port = 80;
				}
				if (r is ASCIITextFilterItem)
				{
					((ASCIITextFilterItem)r).s_port = 1024;
					((ASCIITextFilterItem)r).sp_equal = FilterValue.GEqual;
					((ASCIITextFilterItem)r).d_port = 80;
				}
				f.AddNewItem(r.head.type, r);
			}
			f.RulesList.CurrentCell = f.RulesList[3, 0];
			UI.Click(f, "RulesList_Copy");
			// A plain copy is appended as row 6 with the same description, but as a new object.
			Assert.Equal(f.RulesList[6, 0].Tag, f.RulesList[6, 6].Tag);
			Assert.NotSame(Rule(0), Rule(6));

			// Each mirrored copy is appended after the plain copy, so row r's copy lands at row 7
			// + r.
			for (int row = 0; row < 6; row++)
			{
				f.RulesList.CurrentCell = f.RulesList[3, row];
				UI.Click(f, "RulesList_MirroredCopy");
				string mirrored = (string)f.RulesList[6, 7 + row].Tag;
				// The addresses swap together with their compare signs: the <> that was on the
				// source now applies to the destination.
				Assert.StartsWith("Source address = 192.168.0.1 (Mask 255.255.255.255) AND Destination address <> 10.0.0.0 (Mask 255.0.0.0);", mirrored);
				if (row == 1 || row == 2 || row == 5)
					Assert.Contains("; Source port = 80 AND Destination port >= 1024", mirrored);
				// Direction In becomes Out.
				Assert.Equal(FilterDirection.Out, Rule(7 + row).head.direction);
			}
		}

		[Fact]
		public void DeleteForgetsTheDeletedRulesAndClearRestartsNumbering()
		{
			Add("a", "b", "c");
			int a = Id(0);
			Delete(1, 2);
			Assert.Equal("1:a", Names());
			// Only the remaining rule's id is left in rule_id_2_num.
			Assert.Equal(new object[] { a }, new List<object>(f.rule_id_2_num.Keys).ToArray());

			// Re-adding gives 2:b and 3:c; deleting rows 0 and 1 then renumbers c to 1, and the
			// map follows.
			Add("b", "c");
			int c = Id(2);
			Delete(0, 1);
			Assert.Equal("1:c", Names());
			Assert.Equal(1u, f.rule_id_2_num[c]);

			using (new Dialogs(Dialogs.Answer(DialogResult.Yes)))
				f.ClearList(null, null);
			Assert.Equal(0, f.RulesList.Rows.Count);
			Add("d");
			Assert.Equal("1:d", Names());
		}

		/// <summary>
		/// The rules by number, whatever their order in the grid.
		/// </summary>
		string Numbered()
		{
			// Keyed by number, so the order in the grid does not matter; two rules with the same
			// number would make Add throw.
			SortedDictionary<uint, string> res = new SortedDictionary<uint, string>();
			foreach (DataGridViewRow row in f.RulesList.Rows)
				res.Add((uint)row.Cells[0].Value, row.Cells[0].Value + ":" + row.Cells[4].Value);
			return string.Join(" ", res.Values);
		}

		/// <summary>
		/// Returns the grid row of the rule with that name, or -1 if there is none.
		/// </summary>
		int Row(string name)
		{
			foreach (DataGridViewRow row in f.RulesList.Rows)
				if ((string)row.Cells[4].Value == name)
					return row.Index;
			return -1;
		}

		/// <summary>
		/// Types a new number for a rule. The grid is then sorted by number; Mono's grid sorts
		/// numbers by parsing their text, which the change marks break, so there the error is
		/// answered and the rules keep their places in the grid: their numbers are what counts.
		/// </summary>
		void Move(string name, string number)
		{
			// One message box is expected during the edit; Dispose fails the test if the queued
			// answer is left unused.
			using (new Dialogs(Dialogs.Answer(DialogResult.OK)))
				Edit(0, Row(name), number);
		}

		[Fact]
		public void MovingByNumberShiftsTheRulesBetween()
		{
			Add("a", "b", "c", "d", "e");
			// Moving b from 2 to 5 shifts c, d and e up by one; moving it back shifts them down
			// again.
			Move("b", "5");
			Assert.Equal("1:a 2:c 3:d 4:e 5:b", Numbered());
			Move("b", "2");
			Assert.Equal("1:a 2:b 3:c 4:d 5:e", Numbered());
			// A number past the end is clamped to the last one.
			Move("a", "9");
			Assert.Equal("1:b 2:c 3:d 4:e 5:a", Numbered());
			// The moved rule's number is shown with change marks after it.
			Assert.Equal("5*^", f.RulesList[0, Row("a")].FormattedValue);
		}

		[Fact]
		public void JumpToPicksATargetThatFollowsDeleteAndRenumber()
		{
			// With no other rule to jump to, the action falls back to Drop.
			Add("a");
			// Column 5 is the match action.
			Edit(5, 0, (int)FilterAction.Jump);
			Assert.Equal(FilterAction.Drop, Rule(0).head.equal_action);
			Assert.Equal("Drop", f.RulesList[5, 0].FormattedValue);
			// The list must still serialize with this rule; the result is ignored.
			UI.Call(f, "FilterToByteArray");

			Add("b", "c");
			using (new Dialogs(delegate(Form d)
			{
				// The picker lists the other rules as "number. name" and leaves out the rule being
				// edited.
				ListBox list = (ListBox)UI.Get(d, "RulesList");
				Assert.Equal(2, list.Items.Count);
				Assert.Equal("2. b", list.Items[0].ToString());
				Assert.Equal("3. c", list.Items[1].ToString());
				list.SelectedIndex = 1;
				Dialogs.Press(d, "OK");
			}))
				Edit(6, 0, (int)FilterAction.Jump);
			Assert.Equal(FilterAction.Jump, Rule(0).head.notequal_action);
			// The target is stored as a rule id, so it survives renumbering.
			Assert.Equal(Id(2), Rule(0).head.notequal_jump_id);
			Assert.Equal("#3", f.RulesList[6, 0].FormattedValue);

			Delete(1);
			// Deleting b renumbers c to 2, and the shown target follows.
			Assert.Equal("#2", f.RulesList[6, 0].FormattedValue);
			// In the array returned here, the target reads 1, one less than its number 2.
			FilterHeaderClass[] rules = (FilterHeaderClass[])UI.Call(f, "ByteArrayToFilter", UI.Call(f, "FilterToByteArray"), null, null, null);
			Assert.Equal(1, rules[0].head.notequal_jump_id);

			// Nothing picked falls back to Drop.
			using (new Dialogs(Dialogs.Answer(DialogResult.Cancel)))
				Edit(5, 1, (int)FilterAction.Jump);
			Assert.Equal(FilterAction.Drop, Rule(1).head.equal_action);
		}

		[Fact]
		public void CellEditsWriteIntoTheRule()
		{
			Add("a");
			// Check box cells are set directly, without the edit events.
			f.RulesList[1, 0].Value = false;
			f.RulesList[2, 0].Value = true;
			Edit(4, 0, "renamed");
			Edit(6, 0, (int)FilterAction.Pass);
			// Direction combo item 2 is Out.
			Edit(7, 0, 2);
			Edit(8, 0, "5");
			FilterHeader h = Rule(0).head;
			Assert.False(h.active);
			Assert.True(h.log);
			Assert.Equal("renamed", h.name);
			Assert.Equal(FilterAction.Pass, h.notequal_action);
			Assert.Equal(FilterDirection.Out, h.direction);
			Assert.Equal(5u, h.index);
			// The star after the number marks the row as changed since the last apply.
			Assert.Equal("1*", f.RulesList[0, 0].FormattedValue);
			// An empty index is any.
			Edit(8, 0, "");
			Assert.Equal(uint.MaxValue, Rule(0).head.index);
			Assert.Equal("Any", f.RulesList[8, 0].FormattedValue);
		}

		[Fact]
		public void ReplaceIndexTakesTheIndexPickedAmongTheAdapters()
		{
			Add("a", "b", "c");
			// Rows 0 and 2 are selected; row 1 must keep its index.
			Select(0, 2);
			string listed = null;
			// The first handler drives the replace-index dialog; its get_index button opens the
			// adapter list, which the second handler answers, and that pick fills NewIndex with 1.
			using (new Dialogs(delegate(Form d)
			{
				Dialogs.Press(d, "get_index");
				Assert.Equal("1", ((TextBox)UI.Get(d, "NewIndex")).Text);
				Dialogs.Press(d, "OK");
			}, delegate(Form d)
			{
				ListView list = (ListView)UI.Get(d, "AdapterList");
				listed = list.Items[0].SubItems[1].Text;
				list.Items[0].Selected = true;
				Dialogs.Press(d, "OK");
			}))
				UI.Click(f, "RulesList_ReplaceIndex");
			// The first listed adapter's name column matches adapter_info[1], and picking it gives
			// index 1.
			Assert.Equal(MainForm.adapter_info[1], listed);
			Assert.Equal(1u, Rule(0).head.index);
			Assert.Equal(uint.MaxValue, Rule(1).head.index);
			// The grid cell is updated as well as the rule.
			Assert.Equal(1u, f.RulesList[8, 2].Value);
		}

		/// <summary>
		/// Reads a value of the driver's service key in HKLM; the key must exist, as it does after
		/// UI.Install.
		/// </summary>
		static object Stored(string name)
		{
			using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\IPFilter"))
				return key.GetValue(name);
		}

		[Fact]
		public void ApplyStoresTheListAndCancelReloadsIt()
		{
			UI.Install(f);
			RuleFileTests.AddSixRules(f);
			// A different action is applied, so that cancel can be seen restoring it.
			f.Action.SelectedIndex = 1;
			List<string> applied = RuleFileTests.Rules(f);
			UI.Click(f, "ApplyChanges_Click");
			// FilterSize holds the length of the FilterData bytes.
			Assert.Equal(((byte[])Stored("FilterData")).Length, Stored("FilterSize"));
			// Applying clears column 2's Tag and the star after the number.
			Assert.Null(f.RulesList[2, 0].Tag);
			Assert.Equal("1", f.RulesList[0, 0].FormattedValue);

			// An unapplied change to a rule and to the action must both be undone by cancel.
			f.RulesList[1, 0].Value = false;
			f.Action.SelectedIndex = 0;
			UI.Click(f, "CancelChanges_Click");
			Assert.Equal(applied, RuleFileTests.Rules(f));
			Assert.Equal(1, f.Action.SelectedIndex);
		}

		[Fact]
		public void CancelWithNothingStoredRestartsNumbering()
		{
			UI.Install(f);
			Add("a", "b", "c");
			using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\IPFilter", true))
				key.DeleteValue("FilterSize");
			UI.Click(f, "CancelChanges_Click");
			Assert.Equal(0, f.RulesList.Rows.Count);
			Add("d");
			// Numbering restarts at 1, as after clearing.
			Assert.Equal("1:d", Names());
		}

		[Fact]
		public void FixIndexesRebindsRulesByAdapterName()
		{
			Add("a", "b");
			Rule(0).head.index = 42;
			Rule(1).head.index = 43;
			// Only index 42 has an entry, mapped to the lower-cased name of the adapter now at
			// index 1, so only rule a is rebound.
			MainForm.index_diff = new Dictionary<uint, string> { { 42, MainForm.adapter_info[1].ToLower() } };
			using (Dialogs d = new Dialogs(Dialogs.Answer(DialogResult.OK)))
			{
				UI.Call(f, "FixIndexes_LinkClicked", null, null);
				// The message counts the rules whose index changed.
				Assert.Equal("1 index(es) changed", d.Messages[0]);
			}
			Assert.Equal(1u, Rule(0).head.index);
			Assert.Equal(1u, f.RulesList[8, 0].Value);
			Assert.Equal(43u, Rule(1).head.index);
		}
	}
}
