/*
 * Base of the rule dialogs. It holds the fields every rule shares and the checks that turn their
 * text into values. A subclass constructor calls FillCommon and then fills its own boxes. OK calls
 * the subclass's BuildItem, which calls GetCommon and parses its own fields; any exception keeps
 * the dialog open with the faulty box focused. Jump targets are not shown in a box: they live in
 * two fields that are set from the rule or from the JumpTo picker, and GetCommon writes them back
 * only for a Jump action.
 */
using System;
using System.ComponentModel;
using System.Net;
using System.Windows.Forms;

namespace IPFilterGUI
{
	/// <summary>
	/// Common part of the rule dialogs: name, actions, direction, interface index, the mirrored
	/// flag and the addresses. Each dialog adds its own fields below them, fills them from its rule
	/// and builds a new rule in BuildItem when OK is pressed. Active and log are not edited here.
	/// </summary>
	internal abstract class FilterDialog : System.Windows.Forms.Form
	{
		/// <summary>
		/// Gives the dialog the rule grid for the jump picker and GetMask for the mask boxes.
		/// </summary>
		protected MainForm mf;
		/// <summary>
		/// Grid row of the edited rule, -1 for a new rule; JumpTo leaves it out of its list.
		/// </summary>
		int row;
		/// <summary>
		/// The rule's jump targets, replaced when the picker returns a rule; GetCommon writes 0 for
		/// an action that is not Jump.
		/// </summary>
		int equal_jump_id, notequal_jump_id;
		/// <summary>
		/// True while FillCommon sets the action boxes, so a rule that already jumps does not open
		/// the picker.
		/// </summary>
		bool filling;

		private System.ComponentModel.Container components = null;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox RuleName;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.ComboBox EqualAction;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.ComboBox NotEqualAction;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.ComboBox Direction;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.TextBox Index;
		private System.Windows.Forms.Button GetIndex;
		private System.Windows.Forms.CheckBox Mirrored;
		private System.Windows.Forms.GroupBox AddressGroup;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.Label label8;
		private System.Windows.Forms.Label label9;
		private System.Windows.Forms.Label label10;
		private System.Windows.Forms.Label label11;
		private System.Windows.Forms.TextBox SourceAddress;
		private System.Windows.Forms.TextBox SourceMask;
		private System.Windows.Forms.ComboBox SourceEqual;
		private System.Windows.Forms.TextBox DestinationAddress;
		private System.Windows.Forms.TextBox DestinationMask;
		private System.Windows.Forms.ComboBox DestinationEqual;
		private System.Windows.Forms.ComboBox AddressMode;
		private System.Windows.Forms.FlowLayoutPanel ButtonPanel;
		private System.Windows.Forms.Button OK;
		private System.Windows.Forms.Button Cancel;

		protected FilterDialog(MainForm mf, int row)
		{
			InitializeComponent();
			this.mf = mf;
			this.row = row;
		}

		/// <summary>
		/// Builds the dialog's rule from the fields and keeps it in the dialog's result field. A bad
		/// field throws after focusing its box.
		/// </summary>
		protected abstract void BuildItem();

		/// <summary>
		/// Fills cb with the Description labels of the first count values of an enum and selects
		/// value; an item's index is the enum's numeric value.
		/// </summary>
		protected static void FillCombo(ComboBox cb, Type type, int count, int value)
		{
			// Items follow the order of Enum.GetValues, so an item's index equals the enum value
			// only while the values run 0, 1, 2 and so on.
			cb.Items.Clear();
			foreach (object v in Enum.GetValues(type))
			{
				if (cb.Items.Count == count)
					break;
				// Each listed enum value needs a Description attribute, or da[0] throws.
				DescriptionAttribute[] da = (DescriptionAttribute[])type.GetField(v.ToString()).GetCustomAttributes(typeof(DescriptionAttribute), false);
				cb.Items.Add(da[0].Description);
			}
			// value must be below count; a larger one makes SelectedIndex throw.
			cb.SelectedIndex = value;
		}

		/// <summary>
		/// An empty box gives empty_value. Text that is not a number from min to max focuses the
		/// box and throws.
		/// </summary>
		protected static int ParseNumber(TextBox tb, int min, int max, int empty_value)
		{
			// An empty box skips parsing, so "any" needs no typed number.
			if (tb.Text.Length == 0)
				return empty_value;
			try
			{
				// A parse error and the range error both reach the catch: with min 0 and max
				// 65535, "70000" focuses the box and throws "Value must be from 0 to 65535".
				int val = int.Parse(tb.Text);
				if (val < min || val > max)
					throw new Exception(string.Format("Value must be from {0} to {1}", min, max));
				return val;
			}
			catch
			{
				tb.Focus();
				throw;
			}
		}

		/// <summary>
		/// The box shows nothing for the value that means "any".
		/// </summary>
		protected static string ShowNumber(int val, int any)
		{
			// With any 0, a port of 0 shows an empty box, and ParseNumber turns the empty box back
			// into 0.
			return val == any ? string.Empty : val.ToString();
		}

		protected void FillCommon(FilterHeader head, IP4Address addr)
		{
			// Set before the action boxes change, because filling them raises
			// Action_SelectedIndexChanged.
			filling = true;
			RuleName.Text = head.name;
			equal_jump_id = head.equal_jump_id;
			notequal_jump_id = head.notequal_jump_id;
			FillCombo(EqualAction, typeof(FilterAction), 4, (int)head.equal_action);
			FillCombo(NotEqualAction, typeof(FilterAction), 4, (int)head.notequal_action);
			FillCombo(Direction, typeof(FilterDirection), 3, (int)head.direction);
			// uint.MaxValue stands for no interface index and shows as an empty box; GetCommon
			// maps an empty box back to it.
			Index.Text = head.index == uint.MaxValue ? string.Empty : head.index.ToString();
			Mirrored.Checked = head.mirrored;
			SourceAddress.Text = addr.s_addr;
			SourceMask.Text = addr.s_mask;
			FillCombo(SourceEqual, typeof(FilterValue), 2, (int)addr.s_equal);
			DestinationAddress.Text = addr.d_addr;
			DestinationMask.Text = addr.d_mask;
			FillCombo(DestinationEqual, typeof(FilterValue), 2, (int)addr.d_equal);
			FillCombo(AddressMode, typeof(FilterMode), 2, (int)addr.addr_mode);
			filling = false;
		}

		protected void GetCommon(ref FilterHeader head, ref IP4Address addr)
		{
			// An empty name is stored as null.
			head.name = RuleName.Text.Length > 0 ? RuleName.Text : null;
			head.equal_action = (FilterAction)EqualAction.SelectedIndex;
			head.notequal_action = (FilterAction)NotEqualAction.SelectedIndex;
			// A remembered target survives only while the action is Jump.
			head.equal_jump_id = head.equal_action == FilterAction.Jump ? equal_jump_id : 0;
			head.notequal_jump_id = head.notequal_action == FilterAction.Jump ? notequal_jump_id : 0;
			head.direction = (FilterDirection)Direction.SelectedIndex;
			head.mirrored = Mirrored.Checked;
			try
			{
				// Text that is not a uint focuses the Index box and throws.
				head.index = Index.Text.Length > 0 ? uint.Parse(Index.Text) : uint.MaxValue;
			}
			catch
			{
				Index.Focus();
				throw;
			}
			// The compares and the mode are set first, because an empty address resets them.
			addr.s_equal = (FilterValue)SourceEqual.SelectedIndex;
			addr.d_equal = (FilterValue)DestinationEqual.SelectedIndex;
			addr.addr_mode = (FilterMode)AddressMode.SelectedIndex;
			try
			{
				// SetSource and SetDestination may throw; FocusAddress then focuses the box that
				// did not parse.
				addr.SetSource(SourceAddress.Text, SourceMask.Text);
			}
			catch
			{
				FocusAddress(SourceAddress, SourceMask);
				throw;
			}
			try
			{
				addr.SetDestination(DestinationAddress.Text, DestinationMask.Text);
			}
			catch
			{
				FocusAddress(DestinationAddress, DestinationMask);
				throw;
			}
		}

		/// <summary>
		/// Focuses the address box when it does not parse, else the mask box.
		/// </summary>
		static void FocusAddress(TextBox address, TextBox mask)
		{
			IPAddress ip;
			if (IPAddress.TryParse(address.Text, out ip))
				mask.Focus();
			else
				address.Focus();
		}

		/// <summary>
		/// Choosing Jump To opens the target picker. As in the rule grid, with no other rule or
		/// when nothing is picked the action falls back to Drop.
		/// </summary>
		private void Action_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			try
			{
				ComboBox cb = (ComboBox)sender;
				// Only a user's choice of Jump opens the picker; every other action keeps the
				// remembered ids.
				if (filling || cb.SelectedIndex != (int)FilterAction.Jump)
					return;
				IPFilter.JumpTo frm = null;
				// The edited rule's own row does not count as a target: editing row 0 of a one-row
				// grid needs 2 rows, so no picker opens and the action falls back to Drop.
				if (mf.RulesList.Rows.Count > (row < 0 ? 0 : 1))
				{
					frm = new IPFilter.JumpTo(mf.RulesList, row, cb == EqualAction ? equal_jump_id : notequal_jump_id);
					frm.ShowDialog(this);
				}
				// Setting Drop raises this handler again, which returns because Drop is not Jump.
				if (frm == null || frm.res == null)
					cb.SelectedIndex = (int)FilterAction.Drop;
				else if (cb == EqualAction)
					equal_jump_id = frm.res.id;
				else
					notequal_jump_id = frm.res.id;
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		private void GetIndex_Click(object sender, System.EventArgs e)
		{
			try
			{
				AdapterInfo frm = new AdapterInfo();
				// Only OK changes the box; Cancel leaves the typed index.
				if (frm.ShowDialog() == DialogResult.OK)
				{
					uint u = frm.sel_index;
					Index.Text = u.ToString();
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		private void SourceAddress_Leave(object sender, System.EventArgs e)
		{
			// Hands the address text and the mask box to mf.GetMask each time the source address
			// box loses focus.
			mf.GetMask(SourceAddress.Text, SourceMask);
		}

		private void DestinationAddress_Leave(object sender, System.EventArgs e)
		{
			// The same for the destination address and its mask box.
			mf.GetMask(DestinationAddress.Text, DestinationMask);
		}

		/// <summary>
		/// The dialog closes with OK only when the rule was built; otherwise the error is shown
		/// and the focused box can be corrected.
		/// </summary>
		private void OK_Click(object sender, System.EventArgs e)
		{
			// The OK button has no DialogResult of its own, so the dialog closes only when this
			// line is reached.
			try
			{
				BuildItem();
				this.DialogResult = DialogResult.OK;
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// The button panel is docked at the bottom, so it follows the client size that each
		/// subclass sets for its own group.
		/// </summary>
		private void InitializeComponent()
		{
			this.label1 = new System.Windows.Forms.Label();
			this.RuleName = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.EqualAction = new System.Windows.Forms.ComboBox();
			this.label3 = new System.Windows.Forms.Label();
			this.NotEqualAction = new System.Windows.Forms.ComboBox();
			this.label4 = new System.Windows.Forms.Label();
			this.Direction = new System.Windows.Forms.ComboBox();
			this.label5 = new System.Windows.Forms.Label();
			this.Index = new System.Windows.Forms.TextBox();
			this.GetIndex = new System.Windows.Forms.Button();
			this.Mirrored = new System.Windows.Forms.CheckBox();
			this.AddressGroup = new System.Windows.Forms.GroupBox();
			this.label6 = new System.Windows.Forms.Label();
			this.label7 = new System.Windows.Forms.Label();
			this.label8 = new System.Windows.Forms.Label();
			this.label9 = new System.Windows.Forms.Label();
			this.label10 = new System.Windows.Forms.Label();
			this.label11 = new System.Windows.Forms.Label();
			this.SourceAddress = new System.Windows.Forms.TextBox();
			this.SourceMask = new System.Windows.Forms.TextBox();
			this.SourceEqual = new System.Windows.Forms.ComboBox();
			this.DestinationAddress = new System.Windows.Forms.TextBox();
			this.DestinationMask = new System.Windows.Forms.TextBox();
			this.DestinationEqual = new System.Windows.Forms.ComboBox();
			this.AddressMode = new System.Windows.Forms.ComboBox();
			this.ButtonPanel = new System.Windows.Forms.FlowLayoutPanel();
			this.OK = new System.Windows.Forms.Button();
			this.Cancel = new System.Windows.Forms.Button();
			this.AddressGroup.SuspendLayout();
			this.ButtonPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(12, 18);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(95, 16);
			this.label1.Text = "Name";
			// 
			// RuleName
			// 
			this.RuleName.Location = new System.Drawing.Point(110, 15);
			this.RuleName.Name = "RuleName";
			this.RuleName.Size = new System.Drawing.Size(348, 20);
			this.RuleName.TabIndex = 0;
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(12, 45);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(95, 16);
			this.label2.Text = "Equal action";
			// 
			// EqualAction
			// 
			this.EqualAction.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.EqualAction.Location = new System.Drawing.Point(110, 42);
			this.EqualAction.Name = "EqualAction";
			this.EqualAction.Size = new System.Drawing.Size(120, 21);
			this.EqualAction.TabIndex = 1;
			this.EqualAction.SelectedIndexChanged += new System.EventHandler(this.Action_SelectedIndexChanged);
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(245, 45);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(100, 16);
			this.label3.Text = "Not equal action";
			// 
			// NotEqualAction
			// 
			this.NotEqualAction.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.NotEqualAction.Location = new System.Drawing.Point(350, 42);
			this.NotEqualAction.Name = "NotEqualAction";
			this.NotEqualAction.Size = new System.Drawing.Size(108, 21);
			this.NotEqualAction.TabIndex = 2;
			this.NotEqualAction.SelectedIndexChanged += new System.EventHandler(this.Action_SelectedIndexChanged);
			// 
			// label4
			// 
			this.label4.Location = new System.Drawing.Point(12, 72);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(95, 16);
			this.label4.Text = "Direction";
			// 
			// Direction
			// 
			this.Direction.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.Direction.Location = new System.Drawing.Point(110, 69);
			this.Direction.Name = "Direction";
			this.Direction.Size = new System.Drawing.Size(120, 21);
			this.Direction.TabIndex = 3;
			// 
			// label5
			// 
			this.label5.Location = new System.Drawing.Point(245, 72);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(100, 16);
			this.label5.Text = "Interface index";
			// 
			// Index
			// 
			this.Index.Location = new System.Drawing.Point(350, 69);
			this.Index.Name = "Index";
			this.Index.Size = new System.Drawing.Size(70, 20);
			this.Index.TabIndex = 4;
			// 
			// GetIndex
			// 
			this.GetIndex.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.GetIndex.Location = new System.Drawing.Point(426, 68);
			this.GetIndex.Name = "GetIndex";
			this.GetIndex.Size = new System.Drawing.Size(32, 22);
			this.GetIndex.TabIndex = 5;
			this.GetIndex.Text = "...";
			this.GetIndex.Click += new System.EventHandler(this.GetIndex_Click);
			// 
			// Mirrored
			// 
			this.Mirrored.Location = new System.Drawing.Point(110, 96);
			this.Mirrored.Name = "Mirrored";
			this.Mirrored.Size = new System.Drawing.Size(120, 20);
			this.Mirrored.TabIndex = 6;
			this.Mirrored.Text = "Mirrored";
			// 
			// AddressGroup
			// 
			this.AddressGroup.Controls.Add(this.label6);
			this.AddressGroup.Controls.Add(this.label7);
			this.AddressGroup.Controls.Add(this.label8);
			this.AddressGroup.Controls.Add(this.label9);
			this.AddressGroup.Controls.Add(this.label10);
			this.AddressGroup.Controls.Add(this.label11);
			this.AddressGroup.Controls.Add(this.SourceAddress);
			this.AddressGroup.Controls.Add(this.SourceMask);
			this.AddressGroup.Controls.Add(this.SourceEqual);
			this.AddressGroup.Controls.Add(this.DestinationAddress);
			this.AddressGroup.Controls.Add(this.DestinationMask);
			this.AddressGroup.Controls.Add(this.DestinationEqual);
			this.AddressGroup.Controls.Add(this.AddressMode);
			this.AddressGroup.Location = new System.Drawing.Point(12, 124);
			this.AddressGroup.Name = "AddressGroup";
			this.AddressGroup.Size = new System.Drawing.Size(446, 114);
			this.AddressGroup.TabIndex = 7;
			this.AddressGroup.TabStop = false;
			this.AddressGroup.Text = "Addresses";
			// 
			// label6
			// 
			this.label6.Location = new System.Drawing.Point(98, 16);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(110, 16);
			this.label6.Text = "Address";
			// 
			// label7
			// 
			this.label7.Location = new System.Drawing.Point(218, 16);
			this.label7.Name = "label7";
			this.label7.Size = new System.Drawing.Size(110, 16);
			this.label7.Text = "Mask";
			// 
			// label8
			// 
			this.label8.Location = new System.Drawing.Point(338, 16);
			this.label8.Name = "label8";
			this.label8.Size = new System.Drawing.Size(60, 16);
			this.label8.Text = "Compare";
			// 
			// label9
			// 
			this.label9.Location = new System.Drawing.Point(8, 37);
			this.label9.Name = "label9";
			this.label9.Size = new System.Drawing.Size(85, 16);
			this.label9.Text = "Source";
			// 
			// SourceAddress
			// 
			this.SourceAddress.Location = new System.Drawing.Point(98, 34);
			this.SourceAddress.Name = "SourceAddress";
			this.SourceAddress.Size = new System.Drawing.Size(110, 20);
			this.SourceAddress.TabIndex = 0;
			this.SourceAddress.Leave += new System.EventHandler(this.SourceAddress_Leave);
			// 
			// SourceMask
			// 
			this.SourceMask.Location = new System.Drawing.Point(218, 34);
			this.SourceMask.Name = "SourceMask";
			this.SourceMask.Size = new System.Drawing.Size(110, 20);
			this.SourceMask.TabIndex = 1;
			// 
			// SourceEqual
			// 
			this.SourceEqual.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.SourceEqual.Location = new System.Drawing.Point(338, 33);
			this.SourceEqual.Name = "SourceEqual";
			this.SourceEqual.Size = new System.Drawing.Size(50, 21);
			this.SourceEqual.TabIndex = 2;
			// 
			// label10
			// 
			this.label10.Location = new System.Drawing.Point(8, 63);
			this.label10.Name = "label10";
			this.label10.Size = new System.Drawing.Size(85, 16);
			this.label10.Text = "Destination";
			// 
			// DestinationAddress
			// 
			this.DestinationAddress.Location = new System.Drawing.Point(98, 60);
			this.DestinationAddress.Name = "DestinationAddress";
			this.DestinationAddress.Size = new System.Drawing.Size(110, 20);
			this.DestinationAddress.TabIndex = 3;
			this.DestinationAddress.Leave += new System.EventHandler(this.DestinationAddress_Leave);
			// 
			// DestinationMask
			// 
			this.DestinationMask.Location = new System.Drawing.Point(218, 60);
			this.DestinationMask.Name = "DestinationMask";
			this.DestinationMask.Size = new System.Drawing.Size(110, 20);
			this.DestinationMask.TabIndex = 4;
			// 
			// DestinationEqual
			// 
			this.DestinationEqual.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.DestinationEqual.Location = new System.Drawing.Point(338, 59);
			this.DestinationEqual.Name = "DestinationEqual";
			this.DestinationEqual.Size = new System.Drawing.Size(50, 21);
			this.DestinationEqual.TabIndex = 5;
			// 
			// label11
			// 
			this.label11.Location = new System.Drawing.Point(8, 89);
			this.label11.Name = "label11";
			this.label11.Size = new System.Drawing.Size(85, 16);
			this.label11.Text = "Address mode";
			// 
			// AddressMode
			// 
			this.AddressMode.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.AddressMode.Location = new System.Drawing.Point(98, 86);
			this.AddressMode.Name = "AddressMode";
			this.AddressMode.Size = new System.Drawing.Size(60, 21);
			this.AddressMode.TabIndex = 6;
			// 
			// ButtonPanel
			// 
			this.ButtonPanel.Controls.Add(this.Cancel);
			this.ButtonPanel.Controls.Add(this.OK);
			this.ButtonPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.ButtonPanel.FlowDirection = System.Windows.Forms.FlowDirection.RightToLeft;
			this.ButtonPanel.Name = "ButtonPanel";
			this.ButtonPanel.Padding = new System.Windows.Forms.Padding(0, 4, 6, 0);
			this.ButtonPanel.Size = new System.Drawing.Size(470, 40);
			this.ButtonPanel.TabIndex = 10;
			// 
			// OK
			// 
			this.OK.Name = "OK";
			this.OK.Size = new System.Drawing.Size(75, 23);
			this.OK.TabIndex = 0;
			this.OK.Text = "OK";
			this.OK.UseVisualStyleBackColor = true;
			this.OK.Click += new System.EventHandler(this.OK_Click);
			// 
			// Cancel
			// 
			this.Cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.Cancel.Name = "Cancel";
			this.Cancel.Size = new System.Drawing.Size(75, 23);
			this.Cancel.TabIndex = 1;
			this.Cancel.Text = "Cancel";
			this.Cancel.UseVisualStyleBackColor = true;
			// 
			// FilterDialog
			// 
			this.AcceptButton = this.OK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.Cancel;
			this.ClientSize = new System.Drawing.Size(470, 340);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.RuleName);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.EqualAction);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.NotEqualAction);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.Direction);
			this.Controls.Add(this.label5);
			this.Controls.Add(this.Index);
			this.Controls.Add(this.GetIndex);
			this.Controls.Add(this.Mirrored);
			this.Controls.Add(this.AddressGroup);
			this.Controls.Add(this.ButtonPanel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FilterDialog";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.AddressGroup.ResumeLayout(false);
			this.AddressGroup.PerformLayout();
			this.ButtonPanel.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion
	}
}
