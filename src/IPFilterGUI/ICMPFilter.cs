/*
 * Edits one ICMP rule in a dialog built on FilterDialog. The constructor copies the rule's header,
 * addresses, type, code, their two comparison choices and the type/code mode into the controls.
 * BuildItem later reads the controls back into a new ICMPFilterItem.
 */
using System;
using System.Windows.Forms;

namespace IPFilterGUI
{
	/// <summary>
	/// Dialog of an ICMP rule. A null rule starts from the defaults; OK leaves the new rule in
	/// icmpf.
	/// </summary>
	internal class ICMPFilter : FilterDialog
	{
		public ICMPFilterItem icmpf;

		private System.Windows.Forms.GroupBox ICMPGroup;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox ICMPType;
		private System.Windows.Forms.ComboBox TypeEqual;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TextBox ICMPCode;
		private System.Windows.Forms.ComboBox CodeEqual;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.ComboBox TypeAndCodeMode;

		public ICMPFilter(ICMPFilterItem item, MainForm mf, int row) : base(mf, row)
		{
			InitializeComponent();
			if (item == null)
				item = new ICMPFilterItem(0);
			// The shared header and address controls are handed to FilterDialog's FillCommon; only
			// the ICMP group is filled here.
			FillCommon(item.head, item.addr);
			// Type and code -1 are any.
			ICMPType.Text = ShowNumber(item.type, -1);
			// Combo positions must follow the enum's numeric order, because BuildItem casts
			// SelectedIndex straight back to the enum.
			FillCombo(TypeEqual, typeof(FilterValue), 2, (int)item.type_equal);
			ICMPCode.Text = ShowNumber(item.code, -1);
			FillCombo(CodeEqual, typeof(FilterValue), 2, (int)item.code_equal);
			FillCombo(TypeAndCodeMode, typeof(FilterMode), 2, (int)item.type_and_code_mode);
		}

		protected override void BuildItem()
		{
			// A fresh item is built instead of changing the one passed to the constructor, so the
			// caller's rule stays as it was until it takes icmpf.
			ICMPFilterItem res = new ICMPFilterItem(0);
			GetCommon(ref res.head, ref res.addr);
			// Type and code share the 0..255 range and the fallback -1, the value the constructor
			// shows as any.
			res.type = ParseNumber(ICMPType, 0, 255, -1);
			res.type_equal = (FilterValue)TypeEqual.SelectedIndex;
			res.code = ParseNumber(ICMPCode, 0, 255, -1);
			res.code_equal = (FilterValue)CodeEqual.SelectedIndex;
			res.type_and_code_mode = (FilterMode)TypeAndCodeMode.SelectedIndex;
			icmpf = res;
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.ICMPGroup = new System.Windows.Forms.GroupBox();
			this.label1 = new System.Windows.Forms.Label();
			this.ICMPType = new System.Windows.Forms.TextBox();
			this.TypeEqual = new System.Windows.Forms.ComboBox();
			this.label2 = new System.Windows.Forms.Label();
			this.ICMPCode = new System.Windows.Forms.TextBox();
			this.CodeEqual = new System.Windows.Forms.ComboBox();
			this.label3 = new System.Windows.Forms.Label();
			this.TypeAndCodeMode = new System.Windows.Forms.ComboBox();
			this.ICMPGroup.SuspendLayout();
			this.SuspendLayout();
			// 
			// ICMPGroup
			// 
			this.ICMPGroup.Controls.Add(this.label1);
			this.ICMPGroup.Controls.Add(this.ICMPType);
			this.ICMPGroup.Controls.Add(this.TypeEqual);
			this.ICMPGroup.Controls.Add(this.label2);
			this.ICMPGroup.Controls.Add(this.ICMPCode);
			this.ICMPGroup.Controls.Add(this.CodeEqual);
			this.ICMPGroup.Controls.Add(this.label3);
			this.ICMPGroup.Controls.Add(this.TypeAndCodeMode);
			this.ICMPGroup.Location = new System.Drawing.Point(12, 244);
			this.ICMPGroup.Name = "ICMPGroup";
			this.ICMPGroup.Size = new System.Drawing.Size(446, 76);
			this.ICMPGroup.TabIndex = 8;
			this.ICMPGroup.TabStop = false;
			this.ICMPGroup.Text = "ICMP";
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 22);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(85, 16);
			this.label1.Text = "Type";
			// 
			// ICMPType
			// 
			this.ICMPType.Location = new System.Drawing.Point(98, 19);
			this.ICMPType.Name = "ICMPType";
			this.ICMPType.Size = new System.Drawing.Size(50, 20);
			this.ICMPType.TabIndex = 0;
			// 
			// TypeEqual
			// 
			this.TypeEqual.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.TypeEqual.Location = new System.Drawing.Point(156, 18);
			this.TypeEqual.Name = "TypeEqual";
			this.TypeEqual.Size = new System.Drawing.Size(50, 21);
			this.TypeEqual.TabIndex = 1;
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(240, 22);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(75, 16);
			this.label3.Text = "Mode";
			// 
			// TypeAndCodeMode
			// 
			this.TypeAndCodeMode.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.TypeAndCodeMode.Location = new System.Drawing.Point(320, 18);
			this.TypeAndCodeMode.Name = "TypeAndCodeMode";
			this.TypeAndCodeMode.Size = new System.Drawing.Size(60, 21);
			this.TypeAndCodeMode.TabIndex = 2;
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(8, 49);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(85, 16);
			this.label2.Text = "Code";
			// 
			// ICMPCode
			// 
			this.ICMPCode.Location = new System.Drawing.Point(98, 46);
			this.ICMPCode.Name = "ICMPCode";
			this.ICMPCode.Size = new System.Drawing.Size(50, 20);
			this.ICMPCode.TabIndex = 3;
			// 
			// CodeEqual
			// 
			this.CodeEqual.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.CodeEqual.Location = new System.Drawing.Point(156, 45);
			this.CodeEqual.Name = "CodeEqual";
			this.CodeEqual.Size = new System.Drawing.Size(50, 21);
			this.CodeEqual.TabIndex = 4;
			// 
			// ICMPFilter
			// 
			this.ClientSize = new System.Drawing.Size(470, 366);
			this.Controls.Add(this.ICMPGroup);
			this.Name = "ICMPFilter";
			this.Text = "ICMP filter";
			this.ICMPGroup.ResumeLayout(false);
			this.ICMPGroup.PerformLayout();
			this.ResumeLayout(false);
		}
		#endregion
	}
}
