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

		/// <summary>
		/// Calls a method of o, or a static one when o is a Type; overloads are told apart by their
		/// number of parameters.
		/// </summary>
		public static object Call(object o, string name, params object[] args)
		{
			Type t = o as Type ?? o.GetType();
			MethodInfo m = null;
			for (; m == null && t != null; t = t.BaseType)
				foreach (MethodInfo mi in t.GetMethods(All | BindingFlags.DeclaredOnly))
					if (mi.Name == name && mi.GetParameters().Length == args.Length)
						m = mi;
			if (m == null)
				throw new MissingMethodException(name);
			try
			{
				return m.Invoke(o is Type ? null : o, args);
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
			// A background thread, so that a test that fails before closing its window cannot
			// keep the runner from exiting.
			Thread poll = new Thread(MainForm.DrvPoll);
			poll.IsBackground = true;
			Set(typeof(MainForm), "DrvPollThread", poll);
			Dialogs.Start();
			MainForm f = new MainForm();
			f.prog_path = BinPath;
			f.Show();
			Application.DoEvents();
			return f;
		}

		/// <summary>
		/// Closes the main window without its export prompt, waits for the poll thread and removes
		/// the driver, so the next test starts without one.
		/// </summary>
		public static void CloseMain(MainForm f)
		{
			try
			{
				Set(f, "ListChanged", false);
				f.Close();
				((Thread)Get(typeof(MainForm), "DrvPollThread")).Join();
				// The dialogs the program shows and leaves to the collector are disposed, and the
				// rest finalized, now: Mono fails to finalize a dialog with an owner after its
				// drawing library has shut down, at the runner's exit.
				Dialogs.DisposeAll();
				f.Dispose();
				GC.Collect();
				GC.WaitForPendingFinalizers();
			}
			finally
			{
				RemoveDriver();
				Dialogs.Stop();
			}
		}

		/// <summary>
		/// Closes the device and removes the service, whether or not they are there.
		/// </summary>
		public static void RemoveDriver()
		{
			((Driver)Get(typeof(MainForm), "drv")).Close();
			Driver.UnregisterDriver("IPFilter");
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
		/// Appends lines to the traffic file that the driver's stand-in reads.
		/// </summary>
		public static void Traffic(params string[] lines)
		{
			File.AppendAllText(Environment.GetEnvironmentVariable("IPFILTER_TRAFFIC"), string.Join("\n", lines) + "\n");
		}

		/// <summary>
		/// Lets the windows process their messages until the condition holds, for 5 s at most.
		/// </summary>
		public static void WaitFor(Func<bool> done)
		{
			for (int i = 0; i < 50 && !done(); i++)
				Wait(100);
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
	/// Answers the modal windows that open, in order, one handler each. The answering runs from
	/// ShowMain to CloseMain; a window with no handler is cancelled and counted in Unexpected,
	/// which fails the test at CloseMain instead of blocking it. The handlers run after the window
	/// is shown, outside the timer, so a handler can open a further window.
	/// </summary>
	class Dialogs : IDisposable
	{
		static System.Windows.Forms.Timer tmr;
		static readonly Queue<Action<Form>> handlers = new Queue<Action<Form>>();
		static readonly List<Form> seen = new List<Form>();
		static readonly HashSet<Form> watched = new HashSet<Form>();
		static readonly List<string> messages = new List<string>();
		static readonly List<string> unexpected = new List<string>();

		public static void Start()
		{
			handlers.Clear();
			seen.Clear();
			unexpected.Clear();
			tmr = new System.Windows.Forms.Timer();
			tmr.Interval = 50;
			tmr.Tick += Tick;
			tmr.Start();
		}

		/// <summary>
		/// Disposes every dialog shown since Start.
		/// </summary>
		public static void DisposeAll()
		{
			foreach (Form f in watched)
				f.Dispose();
			watched.Clear();
		}

		public static void Stop()
		{
			tmr.Stop();
			tmr.Dispose();
			Assert.Empty(unexpected);
		}

		static void Tick(object sender, EventArgs e)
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
				string text = f.Text;
				if (f.GetType().Name == "MessageBoxForm")
					messages.Add(text = (string)UI.Get(f, "msgbox_text"));
				Action<Form> h;
				if (handlers.Count > 0)
					h = handlers.Dequeue();
				else
				{
					unexpected.Add(text);
					h = Answer(DialogResult.Cancel);
				}
				Form form = f;
				f.BeginInvoke(new MethodInvoker(delegate
				{
					// A failing handler fails the test and closes its window instead of leaving it open.
					try
					{
						h(form);
					}
					catch (Exception ex)
					{
						unexpected.Add(form.Text + ": " + ex);
						form.DialogResult = DialogResult.Cancel;
					}
				}));
			}
		}

		/// <summary>
		/// Texts of the message boxes answered in this scope.
		/// </summary>
		public List<string> Messages
		{
			get { return messages; }
		}

		public Dialogs(params Action<Form>[] hs)
		{
			messages.Clear();
			foreach (Action<Form> h in hs)
				handlers.Enqueue(h);
		}

		/// <summary>
		/// Sets the text of a text box, the item of a combo box or a check box that a form holds in
		/// a field.
		/// </summary>
		public static void Fill(Form f, string field, object value)
		{
			object c = UI.Get(f, field);
			if (c is ComboBox)
				((ComboBox)c).SelectedIndex = (int)value;
			else if (c is CheckBox)
				((CheckBox)c).Checked = (bool)value;
			else
				((Control)c).Text = (string)value;
		}

		/// <summary>
		/// Presses a button that a form holds in a field.
		/// </summary>
		public static void Press(Form f, string button)
		{
			((Button)UI.Get(f, button)).PerformClick();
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
			Assert.Empty(handlers);
		}
	}
}
