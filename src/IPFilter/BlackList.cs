/*
 * A Windows Forms dialog for editing a list of address/mask entries with optional names. Entries
 * passed to the constructor keep their index in that array; entries added by hand or by import get
 * -1. Leaving the address box fills in a default mask, Import replaces the list from a
 * comma-separated file, and Export writes it in the same format. While the driver is open, a
 * one-second timer shows statistics for a single selected entry. OK copies the rows into result
 * only if something changed.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Net;
using System.Text;
using System.Windows.Forms;
using IPFilterGUI;

namespace IPFilter
{
	class BlackList : Form
	{
		/// <summary>
		/// Row that keeps the entry it displays and that entry's index in the constructor array, or
		/// -1 when it has none; a null name leaves the first column empty.
		/// </summary>
		class LVItem : ListViewItem
		{
			public BlackListItem itm;
			public int i_index;

			public LVItem(BlackListItem itm, int i_index)
			{
				this.itm = itm;
				this.i_index = i_index;

				if (itm.name != null)
					Text = itm.name;
				SubItems.Add(itm.addr.ToString());
				SubItems.Add(itm.mask.ToString());
			}
		}

		readonly Timer tmr = new Timer();
		/// <summary>
		/// One-element buffer that GetBlackListStatistics fills; element 0 is what Stat shows.
		/// </summary>
		readonly ulong[] f_stat = new ulong[1];
		private IContainer components;
		private ListView List;
		private Button OK;
		private Button Cancel;
		private TextBox ItemName;
		private TextBox Address;
		private TextBox Mask;
		private Button Add;
		private Label label1;
		private Label label2;
		private Label label3;
		private ColumnHeader NameColumn;
		private ColumnHeader AddressColumn;
		private ColumnHeader MaskColumn;
		private OpenFileDialog openFileDialog1;
		private SaveFileDialog saveFileDialog1;
		private Label label4;
		private TextBox Stat;
		readonly ListViewSaver lvs;
		public BlackListItem[] result;
		/// <summary>
		/// export_only makes OK return OK without building result; DriverOpened gates the
		/// statistics polling.
		/// </summary>
		readonly bool export_only, DriverOpened;
		/// <summary>
		/// Set by Add, Delete and Import; OK returns Cancel while it is false.
		/// </summary>
		bool changed;

		public BlackList(BlackListItem[] itms, bool export_only, bool DriverOpened)
		{
			InitializeComponent();

			this.export_only = export_only;
			this.DriverOpened = DriverOpened;
			lvs = new ListViewSaver(List);
			if (itms != null)
			{
				for (int i = 0; i < itms.Length; i++)
					List.Items.Add(new LVItem(itms[i], i));
			}
		}

		void tmr_Tick(object sender, EventArgs e)
		{
			try
			{
				if (!DriverOpened)
					return;

				if (List.SelectedItems.Count == 1)
				{
					int i = ((LVItem)List.SelectedItems[0]).i_index;

					// Rows added in this dialog have index -1, so no statistics can be requested
					// for them.
					if (i < 0)
					{
						Stat.Clear();
						return;
					}

					int status = MainForm.GetBlackListStatistics((ulong)i, f_stat);
					if (status != 0)
						Stat.Text = "Error: " + status;
					else
						Stat.Text = f_stat[0].ToString();
					return;
				}
				Stat.Clear();
			}
			catch (Exception ex)
			{
				// Stopping first keeps a lasting failure from raising a new message box on every
				// tick.
				tmr.Stop();
				MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}
		void GetMask(string addr, TextBox tb)
		{
			if (tb.Text.Length > 0)
				return;

			IPAddress ip;
			if (IPAddress.TryParse(addr, out ip))
			{
				if (ip.AddressFamily != System.Net.Sockets.AddressFamily.InterNetwork)
					return;

				byte[] msk = { 255, 255, 255, 255 };

				byte[] ipb = ip.GetAddressBytes();

				int i;
				for (i = ipb.Length - 1; i >= 0; i--)
				{
					if (ipb[i] != 0)
						break;
					msk[i] = 0;
				}

				tb.Text = String.Format("{0}.{1}.{2}.{3}", msk[0], msk[1], msk[2], msk[3]);
			}
		}
		void Address_Leave(object sender, EventArgs e)
		{
			// Clearing first matters because GetMask leaves a non-empty box alone; without it the
			// mask of the previous address would stay.
			Mask.Clear();
			GetMask(Address.Text, Mask);
		}
		void Add_Click(object sender, EventArgs e)
		{
			try
			{
				IPAddress addr = IPAddress.Parse(Address.Text);
				// A mask typed by the user is kept; only an empty box gets the default. A bad
				// address or mask throws before anything is added.
				GetMask(Address.Text, Mask);
				IPAddress mask = IPAddress.Parse(Mask.Text);

				List.Items.Add(new LVItem(new BlackListItem(ItemName.Text.Length > 0 ? ItemName.Text : null, addr, mask), -1));
				changed = true;
				ItemName.Clear();
				Address.Clear();
				Mask.Clear();
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}
		void List_SelectedIndexChanged(object sender, EventArgs e)
		{
			try
			{
				// Delete is enabled whenever at least one row is selected.
				List.ContextMenuStrip.Items[0].Enabled = List.SelectedItems.Count != 0;

				if (List.SelectedItems.Count != 1)
				{
					ItemName.Clear();
					Address.Clear();
					Mask.Clear();
					return;
				}
				LVItem l = (LVItem)List.SelectedItems[0];
				if (l.itm.name != null)
					ItemName.Text = l.itm.name;
				Address.Text = l.itm.addr.ToString();
				Mask.Text = l.itm.mask.ToString();
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}
		void BlackList_Load(object sender, EventArgs e)
		{
			List.ContextMenuStrip = new ContextMenuStrip();
			List.ContextMenuStrip.Items.Add(new ToolStripMenuItem("Delete", null, Delete_Clicked, Keys.Delete));
			List.ContextMenuStrip.Items[0].Enabled = false;
			List.ContextMenuStrip.Items.Add(new ToolStripMenuItem("Import", null, Import_Clicked, Keys.F5));
			List.ContextMenuStrip.Items.Add(new ToolStripMenuItem("Export", null, Export_Clicked, Keys.F6));
			tmr.Tick += tmr_Tick;
			tmr.Interval = 1000;
			tmr.Start();
		}
		void Delete_Clicked(object sender, EventArgs e)
		{
			try
			{
				if (List.SelectedItems.Count == 0)
					return;

				if (List.SelectedItems.Count == 1)
				{
					if (MessageBox.Show("Are you sure you want to delete selected item?", "Question", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.No)
						return;
				}
				else if (MessageBox.Show("Are you sure you want to delete selected items?", "Question", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.No)
					return;

				// Each Remove shrinks SelectedItems, so the first selected row is taken until none
				// remain.
				while (List.SelectedItems.Count > 0)
				{
					List.SelectedItems[0].Remove();
					changed = true;
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}
		void Import_Clicked(object sender, EventArgs e)
		{
			try
			{
				if (openFileDialog1.ShowDialog() != DialogResult.OK)
					return;
				using (StreamReader sr = new StreamReader(openFileDialog1.FileName, Encoding.Default))
				{
					string line;
					char[] c = new char[] { ',' };
					// The list is cleared and marked changed before any line is read, so a file
					// with bad lines still replaces the whole list.
					List.Items.Clear();
					changed = true;
					int lin = 0;
					while ((line = sr.ReadLine()) != null)
					{
						lin++;
						if (line.Length == 0 || line[0] == ';')
							continue;
						string[] itm = line.Split(c, 3);
						try
						{
							List.Items.Add(new LVItem(new BlackListItem(itm[2].Length > 0 ? itm[2] : null, IPAddress.Parse(itm[0]), IPAddress.Parse(itm[1])), -1));
						}
						catch (Exception ex)
						{
							MessageBox.Show(ex.Message, "Line " + lin);
						}
					}
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}
		void Export_Clicked(object sender, EventArgs e)
		{
			try
			{
				if (saveFileDialog1.ShowDialog() != DialogResult.OK)
					return;

				using (StreamWriter sw = new StreamWriter(saveFileDialog1.FileName, false, Encoding.Default))
				{
					foreach (LVItem itm in List.Items)
					{
						// Same field order that Import reads; a null name is written as empty,
						// which Import turns back into null.
						sw.WriteLine(string.Format("{0},{1},{2}", itm.itm.addr.ToString(), itm.itm.mask.ToString(), (itm.itm.name != null ? itm.itm.name : string.Empty)));
					}
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}
		void OK_Click(object sender, EventArgs e)
		{
			try
			{
				if (export_only)
				{
					DialogResult = DialogResult.OK;
					return;
				}
				if (!changed)
				{
					DialogResult = DialogResult.Cancel;
					return;
				}
				// When the list is empty, result stays null even though OK is returned.
				if (!export_only && List.Items.Count > 0)
				{
					result = new BlackListItem[List.Items.Count];
					int n = 0;
					foreach (LVItem itm in List.Items)
					{
						result[n++] = itm.itm;
					}
				}
				DialogResult = DialogResult.OK;
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}
		void BlackList_FormClosing(object sender, FormClosingEventArgs e)
		{
			// Stops polling so no tick queries the driver after the dialog closes.
			tmr.Stop();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			List = new ListView();
			NameColumn = new ColumnHeader();
			AddressColumn = new ColumnHeader();
			MaskColumn = new ColumnHeader();
			OK = new Button();
			Cancel = new Button();
			ItemName = new TextBox();
			Address = new TextBox();
			Mask = new TextBox();
			Add = new Button();
			label1 = new Label();
			label2 = new Label();
			label3 = new Label();
			openFileDialog1 = new OpenFileDialog();
			saveFileDialog1 = new SaveFileDialog();
			label4 = new Label();
			Stat = new TextBox();
			SuspendLayout();
			// 
			// List
			// 
			List.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
			List.Columns.AddRange(new ColumnHeader[] {
                NameColumn,
                AddressColumn,
                MaskColumn});
			List.FullRowSelect = true;
			List.GridLines = true;
			List.Location = new Point(12, 12);
			List.Name = "List";
			List.Size = new Size(540, 171);
			List.Sorting = SortOrder.Ascending;
			List.TabIndex = 0;
			List.UseCompatibleStateImageBehavior = false;
			List.View = View.Details;
			List.SelectedIndexChanged += new EventHandler(List_SelectedIndexChanged);
			// 
			// NameColumn
			// 
			NameColumn.Text = "Name";
			NameColumn.Width = 295;
			// 
			// AddressColumn
			// 
			AddressColumn.Text = "Address";
			AddressColumn.Width = 120;
			// 
			// MaskColumn
			// 
			MaskColumn.Text = "Mask";
			MaskColumn.Width = 120;
			// 
			// OK
			// 
			OK.Anchor = (AnchorStyles.Bottom | AnchorStyles.Right);
			OK.Location = new Point(477, 231);
			OK.Name = "OK";
			OK.Size = new Size(75, 23);
			OK.TabIndex = 5;
			OK.Text = "OK";
			OK.UseVisualStyleBackColor = true;
			OK.Click += new EventHandler(OK_Click);
			// 
			// Cancel
			// 
			Cancel.Anchor = (AnchorStyles.Bottom | AnchorStyles.Right);
			Cancel.DialogResult = DialogResult.Cancel;
			Cancel.Location = new Point(396, 231);
			Cancel.Name = "Cancel";
			Cancel.Size = new Size(75, 23);
			Cancel.TabIndex = 6;
			Cancel.Text = "Cancel";
			Cancel.UseVisualStyleBackColor = true;
			// 
			// ItemName
			// 
			ItemName.Anchor = (AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
			ItemName.Location = new Point(12, 202);
			ItemName.Name = "ItemName";
			ItemName.Size = new Size(226, 20);
			ItemName.TabIndex = 1;
			// 
			// Address
			// 
			Address.Anchor = (AnchorStyles.Bottom | AnchorStyles.Right);
			Address.Location = new Point(244, 202);
			Address.Name = "Address";
			Address.Size = new Size(119, 20);
			Address.TabIndex = 2;
			Address.Leave += new EventHandler(Address_Leave);
			// 
			// Mask
			// 
			Mask.Anchor = (AnchorStyles.Bottom | AnchorStyles.Right);
			Mask.Location = new Point(369, 202);
			Mask.Name = "Mask";
			Mask.Size = new Size(119, 20);
			Mask.TabIndex = 3;
			// 
			// Add
			// 
			Add.Anchor = (AnchorStyles.Bottom | AnchorStyles.Right);
			Add.Location = new Point(494, 200);
			Add.Name = "Add";
			Add.Size = new Size(58, 23);
			Add.TabIndex = 4;
			Add.Text = "Add";
			Add.UseVisualStyleBackColor = true;
			Add.Click += new EventHandler(Add_Click);
			// 
			// label1
			// 
			label1.Anchor = (AnchorStyles.Bottom | AnchorStyles.Left);
			label1.AutoSize = true;
			label1.Location = new Point(12, 186);
			label1.Name = "label1";
			label1.Size = new Size(35, 13);
			label1.TabIndex = 7;
			label1.Text = "Name";
			// 
			// label2
			// 
			label2.Anchor = (AnchorStyles.Bottom | AnchorStyles.Right);
			label2.AutoSize = true;
			label2.Location = new Point(241, 186);
			label2.Name = "label2";
			label2.Size = new Size(45, 13);
			label2.TabIndex = 8;
			label2.Text = "Address";
			// 
			// label3
			// 
			label3.Anchor = (AnchorStyles.Bottom | AnchorStyles.Right);
			label3.AutoSize = true;
			label3.Location = new Point(366, 186);
			label3.Name = "label3";
			label3.Size = new Size(33, 13);
			label3.TabIndex = 9;
			label3.Text = "Mask";
			// 
			// openFileDialog1
			// 
			openFileDialog1.DefaultExt = "eif";
			openFileDialog1.Filter = "Extended IPFilter black-list files (*.txt)|*.txt|All files|*.*";
			openFileDialog1.ShowReadOnly = true;
			// 
			// saveFileDialog1
			// 
			saveFileDialog1.DefaultExt = "eif";
			saveFileDialog1.Filter = "Extended IPFilter black-list files (*.txt)|*.txt|All files|*.*";
			// 
			// label4
			// 
			label4.Anchor = (AnchorStyles.Bottom | AnchorStyles.Left);
			label4.AutoSize = true;
			label4.Location = new Point(12, 237);
			label4.Name = "label4";
			label4.Size = new Size(73, 13);
			label4.TabIndex = 10;
			label4.Text = "Item statistics:";
			// 
			// Stat
			// 
			Stat.Anchor = (AnchorStyles.Bottom | AnchorStyles.Left);
			Stat.Location = new Point(91, 233);
			Stat.Name = "Stat";
			Stat.ReadOnly = true;
			Stat.Size = new Size(100, 20);
			Stat.TabIndex = 11;
			Stat.TabStop = false;
			// 
			// BlackList
			// 
			AcceptButton = Add;
			AutoScaleDimensions = new SizeF(6F, 13F);
			AutoScaleMode = AutoScaleMode.Font;
			CancelButton = Cancel;
			ClientSize = new Size(564, 266);
			Controls.Add(Stat);
			Controls.Add(label4);
			Controls.Add(Add);
			Controls.Add(Mask);
			Controls.Add(Address);
			Controls.Add(ItemName);
			Controls.Add(Cancel);
			Controls.Add(OK);
			Controls.Add(List);
			Controls.Add(label3);
			Controls.Add(label2);
			Controls.Add(label1);
			Name = "BlackList";
			StartPosition = FormStartPosition.CenterParent;
			Text = "Black list";
			FormClosing += new FormClosingEventHandler(BlackList_FormClosing);
			Load += new EventHandler(BlackList_Load);
			ResumeLayout(false);
			PerformLayout();

		}
	}
}
