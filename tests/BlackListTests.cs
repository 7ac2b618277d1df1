/*
 * Exercises the black list dialog and the black list's byte and text formats through the main
 * form. xUnit builds a new instance for each test, so each test gets its own MainForm, which
 * Dispose closes. Dialog handlers run in order as each modal form opens. Stored entries are read
 * back with the form's own parser.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Windows.Forms;
using IPFilterGUI;
using Xunit;

namespace IPFilter.Tests
{
	/// <summary>
	/// The black list dialog and the black list's binary and text files.
	/// </summary>
	public class BlackListTests : IDisposable
	{
		readonly MainForm f = UI.ShowMain();

		public void Dispose()
		{
			UI.CloseMain(f);
		}

		/// <summary>
		/// Reads the stored list through a private call and parses it from offset 0; the parser
		/// moves pos past what it reads.
		/// </summary>
		BlackListItem[] Stored()
		{
			int pos = 0;
			return f.ByteArrayToBlackList((byte[])UI.Call(f, "GetCurrentBlackList"), ref pos);
		}

		static string Text(BlackListItem i)
		{
			return i.addr + "," + i.mask + "," + i.name;
		}

		[Fact]
		public void TheDialogSavesAppliesAndCountsEachEntry()
		{
			UI.Install(f);
			UI.Click(f, "MenuStartFilter_Click");
			using (new Dialogs(delegate(Form d)
			{
				Dialogs.Fill(d, "ItemName", "spam");
				Dialogs.Fill(d, "Address", "192.168.1.10");
				Dialogs.Press(d, "Add");
				Dialogs.Fill(d, "Address", "10.0.0.0");
				Dialogs.Press(d, "Add");
				Dialogs.Press(d, "OK");
			}))
				UI.Click(f, "BlackList_Click");
			BlackListItem[] stored = Stored();
			// The list is sorted by name.
			Assert.Equal(new string[] { "10.0.0.0,255.0.0.0,", "192.168.1.10,255.255.255.255,spam" }, Array.ConvertAll(stored, Text));

			// Two hits go to entry 1, which after sorting is the "spam" entry, so selecting row 1
			// below must show 2.
			UI.Traffic("blacklist 1", "blacklist 1");
			string hits = null;
			using (new Dialogs(delegate(Form d)
			{
				ListView list = (ListView)UI.Get(d, "List");
				list.Items[1].Selected = true;
				UI.WaitFor(() => ((TextBox)UI.Get(d, "Stat")).Text == "2");
				hits = ((TextBox)UI.Get(d, "Stat")).Text;
				list.Items[1].Selected = false;
				list.Items[0].Selected = true;
				UI.Click(d, "Delete_Clicked");
				Dialogs.Press(d, "OK");
			}, Dialogs.Answer(DialogResult.Yes)))
				UI.Click(f, "BlackList_Click");
			Assert.Equal("2", hits);
			Assert.Equal(new string[] { "192.168.1.10,255.255.255.255,spam" }, Array.ConvertAll(Stored(), Text));
		}

		[Fact]
		public void BinaryAndTextFilesKeepTheEntries()
		{
			string name = new string('n', 40);
			BlackListItem[] items = {
				new BlackListItem(null, IPAddress.Parse("1.2.3.4"), IPAddress.Parse("255.255.255.255")),
				new BlackListItem(name, IPAddress.Parse("10.0.0.0"), IPAddress.Parse("255.0.0.0")),
			};
			byte[] bin = f.BlackListToByteArray(items);
			// A 5-byte header comes before the fixed-size records, so the parse must end exactly
			// at bin.Length. Names are cut to 31 characters, and a null name reads back empty.
			Assert.Equal(5 + 2 * BlackListItem.Size, bin.Length);
			int pos = 0;
			Assert.Equal(new string[] { "1.2.3.4,255.255.255.255,", "10.0.0.0,255.0.0.0," + name.Substring(0, 31) }, Array.ConvertAll(f.ByteArrayToBlackList(bin, ref pos), Text));
			Assert.Equal(bin.Length, pos);
			// Changing the first header byte makes the parser reject the whole buffer and return
			// null.
			bin[0] = 2;
			pos = 0;
			Assert.Null(f.ByteArrayToBlackList(bin, ref pos));

			UI.Install(f);
			string import = Path.Combine(Path.GetTempPath(), "ipfilter-blacklist-in.txt");
			string export = Path.Combine(Path.GetTempPath(), "ipfilter-blacklist-out.txt");
			// The comment line and the empty line are skipped. Only the first two commas split a
			// line, so "home, office" stays one name.
			File.WriteAllText(import, "; comment\n\n192.168.0.1,255.255.255.0,home, office\n10.0.0.1,255.255.255.255,\n", Encoding.Default);
			File.Delete(export);
			Form bl = null;
			int listed = 0;
			using (new Dialogs(delegate(Form d)
			{
				bl = d;
				UI.Click(d, "Import_Clicked");
				listed = ((ListView)UI.Get(d, "List")).Items.Count;
				UI.Click(d, "Export_Clicked");
				Dialogs.Press(d, "Cancel");
			}, delegate(Form d) { Dialogs.File((FileDialog)UI.Get(bl, "openFileDialog1"), import)(d); },
			   delegate(Form d) { Dialogs.File((FileDialog)UI.Get(bl, "saveFileDialog1"), export)(d); }))
				UI.Click(f, "BlackList_Click");
			Assert.Equal(2, listed);
			Assert.Equal(new string[] { "10.0.0.1,255.255.255.255,", "192.168.0.1,255.255.255.0,home, office" }, File.ReadAllLines(export, Encoding.Default));
		}
	}
}
