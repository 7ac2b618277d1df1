/*
 * Dialog that shows the assembly's name and version, with one OK button that closes it.
 */
using System;
using System.Reflection;
using System.Windows.Forms;

namespace IPFilterGUI
{
	/// <summary>
	/// Shows the program's name and version as its assembly gives them.
	/// </summary>
	public class About : System.Windows.Forms.Form
	{
		private System.ComponentModel.Container components = null;
		private System.Windows.Forms.Label ProgramName;
		private System.Windows.Forms.Button OK;

		public About()
		{
			InitializeComponent();
			AssemblyName an = typeof(About).Assembly.GetName();
			ProgramName.Text = an.Name + " v" + an.Version.ToString(3);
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
		/// OK is both the accept and the cancel button, so Enter and Esc both close the dialog with
		/// OK.
		/// </summary>
		private void InitializeComponent()
		{
			this.ProgramName = new System.Windows.Forms.Label();
			this.OK = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// ProgramName
			// 
			this.ProgramName.Location = new System.Drawing.Point(12, 20);
			this.ProgramName.Name = "ProgramName";
			this.ProgramName.Size = new System.Drawing.Size(260, 23);
			this.ProgramName.TabIndex = 0;
			this.ProgramName.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// OK
			// 
			this.OK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.OK.Location = new System.Drawing.Point(105, 56);
			this.OK.Name = "OK";
			this.OK.Size = new System.Drawing.Size(75, 23);
			this.OK.TabIndex = 1;
			this.OK.Text = "OK";
			this.OK.UseVisualStyleBackColor = true;
			// 
			// About
			// 
			this.AcceptButton = this.OK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.OK;
			this.ClientSize = new System.Drawing.Size(284, 91);
			this.Controls.Add(this.OK);
			this.Controls.Add(this.ProgramName);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "About";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "About";
			this.ResumeLayout(false);
		}
		#endregion
	}
}
