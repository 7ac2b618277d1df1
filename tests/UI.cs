using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using IPFilterGUI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IPFilter.Tests
{
	/// <summary>
	/// Reaches the program's private members and shows MainForm as the program does.
	/// </summary>
	static class UI
	{
		const BindingFlags All = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

		/// <summary>
		/// Folder of the test build, where the program's files (the placeholder driver among them)
		/// are.
		/// </summary>
		public static readonly string BinPath = Path.GetDirectoryName(typeof(UI).Assembly.Location) + Path.DirectorySeparatorChar;

		static MemberInfo Member(Type t, string name)
		{
			for (; t != null; t = t.BaseType)
			{
				MemberInfo[] m = t.GetMember(name, All);
				if (m.Length > 0)
					return m[0];
			}
			throw new MissingMemberException(name);
		}

		/// <summary>
		/// A field or property of o, or a static one when o is a Type.
		/// </summary>
		public static object Get(object o, string name)
		{
			Type t = o as Type ?? o.GetType();
			MemberInfo m = Member(t, name);
			object target = o is Type ? null : o;
			return m is FieldInfo ? ((FieldInfo)m).GetValue(target) : ((PropertyInfo)m).GetValue(target, null);
		}

		public static void Set(object o, string name, object value)
		{
			Type t = o as Type ?? o.GetType();
			MemberInfo m = Member(t, name);
			object target = o is Type ? null : o;
			if (m is FieldInfo)
				((FieldInfo)m).SetValue(target, value);
			else
				((PropertyInfo)m).SetValue(target, value, null);
		}

		public static object Call(object o, string name, params object[] args)
		{
			Type t = o as Type ?? o.GetType();
			try
			{
				return ((MethodInfo)Member(t, name)).Invoke(o is Type ? null : o, args);
			}
			catch (TargetInvocationException ex)
			{
				throw ex.InnerException;
			}
		}

		/// <summary>
		/// Raises a private event handler of a form, e.g. a menu item's Click.
		/// </summary>
		public static void Click(object o, string handler)
		{
			Call(o, handler, null, EventArgs.Empty);
		}

		/// <summary>
		/// Shows a new main window. Its Load starts the static poll thread, which can start once per
		/// thread object, so a fresh one is put in place first. Its files go to the test build.
		/// </summary>
		public static MainForm ShowMain()
		{
			Set(typeof(MainForm), "running", true);
			Set(typeof(MainForm), "DrvPollThread", new Thread(MainForm.DrvPoll));
			MainForm f = new MainForm();
			f.prog_path = BinPath;
			f.Show();
			Application.DoEvents();
			return f;
		}

		/// <summary>
		/// Closes the main window without its export prompt and waits for the poll thread.
		/// </summary>
		public static void CloseMain(MainForm f)
		{
			Set(f, "ListChanged", false);
			f.Close();
			((Thread)Get(typeof(MainForm), "DrvPollThread")).Join();
			f.Dispose();
		}

		/// <summary>
		/// Installs the driver from the menu, answering its two messages.
		/// </summary>
		public static void Install(MainForm f)
		{
			Environment.SetEnvironmentVariable("PROCESSOR_ARCHITECTURE", "AMD64");
			using (Dialogs d = new Dialogs(Dialogs.Answer(DialogResult.OK), Dialogs.Answer(DialogResult.OK)))
			{
				Click(f, "MenuInstallDriver_Click");
				Assert.Equal("Driver installed!", d.Messages[0]);
			}
		}

		/// <summary>
		/// Closes the device and removes the service, so the next test starts without a driver.
		/// </summary>
		public static void Uninstall()
		{
			((Driver)Get(typeof(MainForm), "drv")).Close();
			Driver.UnregisterDriver("IPFilter");
		}

		/// <summary>
		/// Appends lines to the traffic file that the driver's stand-in reads.
		/// </summary>
		public static void Traffic(params string[] lines)
		{
			File.AppendAllText(Environment.GetEnvironmentVariable("IPFILTER_TRAFFIC"), string.Join("\n", lines) + "\n");
		}

		/// <summary>
		/// Lets the window process its messages for the given time.
		/// </summary>
		public static void Wait(int ms)
		{
			DateTime end = DateTime.Now.AddMilliseconds(ms);
			while (DateTime.Now < end)
			{
				Application.DoEvents();
				Thread.Sleep(10);
			}
		}
	}

	/// <summary>
	/// Answers the modal windows that open while it lives, in order, one handler each. A window
	/// with no handler left is cancelled and counted in Unexpected. The handlers run after the
	/// window is shown, outside the timer, so a handler can open a further window.
	/// </summary>
	class Dialogs : IDisposable
	{
		readonly System.Windows.Forms.Timer tmr = new System.Windows.Forms.Timer();
		readonly Queue<Action<Form>> handlers;
		readonly List<Form> seen = new List<Form>();
		readonly HashSet<Form> watched = new HashSet<Form>();
		/// <summary>
		/// Texts of the message boxes, in order.
		/// </summary>
		public readonly List<string> Messages = new List<string>();
		public int Unexpected;

		public Dialogs(params Action<Form>[] handlers)
		{
			this.handlers = new Queue<Action<Form>>(handlers);
			tmr.Interval = 50;
			tmr.Tick += Tick;
			tmr.Start();
		}

		void Tick(object sender, EventArgs e)
		{
			List<Form> open = new List<Form>();
			foreach (Form f in Application.OpenForms)
				open.Add(f);
			foreach (Form f in open)
			{
				if (!f.Modal || !f.Visible || seen.Contains(f))
					continue;
				seen.Add(f);
				// A dialog object shows the same form each time, so once hidden it counts as new.
				if (watched.Add(f))
					f.VisibleChanged += delegate(object o, EventArgs a) { if (!((Form)o).Visible) seen.Remove((Form)o); };
				if (f.GetType().Name == "MessageBoxForm")
					Messages.Add((string)UI.Get(f, "msgbox_text"));
				Action<Form> h;
				if (handlers.Count > 0)
					h = handlers.Dequeue();
				else
				{
					Unexpected++;
					h = Answer(DialogResult.Cancel);
				}
				Form form = f;
				f.BeginInvoke(new MethodInvoker(delegate { h(form); }));
			}
		}

		public static Action<Form> Answer(DialogResult res)
		{
			return delegate(Form f) { f.DialogResult = res; };
		}

		/// <summary>
		/// Types a file name into the program's file dialog and presses its Open or Save button.
		/// </summary>
		public static Action<Form> File(FileDialog dlg, string name)
		{
			return delegate(Form f)
			{
				((ComboBox)UI.Get(dlg, "fileNameComboBox")).Text = name;
				((Button)UI.Get(dlg, "openSaveButton")).PerformClick();
			};
		}

		public void Dispose()
		{
			tmr.Stop();
			tmr.Dispose();
			Assert.Equal(0, Unexpected);
			Assert.Empty(handlers);
		}
	}
}
