using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Windows.Forms;
using IPFilterGUI;
using Xunit;

namespace IPFilter.Tests
{
	/// <summary>
	/// The command line: usage, the rule lists of its commands, its result and log without the
	/// driver, and the jumps of the rules it loads.
	/// </summary>
	public class CommandLineTests
	{
		static int Run(string args)
		{
			ProcessStartInfo psi = new ProcessStartInfo("mono", "\"" + UI.BinPath + "IPFilter.exe\" " + args);
			psi.UseShellExecute = false;
			using (Process p = Process.Start(psi))
			{
				Assert.True(p.WaitForExit(60000));
				return p.ExitCode;
			}
		}

		static string LastLogLine()
		{
			string[] lines = File.ReadAllLines(UI.BinPath + "cmdlog.txt", Encoding.Unicode);
			return lines[lines.Length - 1];
		}

		[Fact]
		public void WithoutTheDriverACommandFailsWithMinusOneAndLogsWhy()
		{
			Assert.Equal(255, Run("ruleon=1"));
			Assert.EndsWith(" Driver is not opened", LastLogLine());
			Assert.Equal(255, Run("/import missing.eif"));
			Assert.EndsWith(" File 'missing.eif' not exist", LastLogLine());
		}

		[Fact]
		public void QuestionMarkShowsTheUsage()
		{
			Dialogs.Start();
			try
			{
				using (Dialogs d = new Dialogs(Dialogs.Answer(DialogResult.OK)))
				{
					Assert.Equal(0, UI.Call(typeof(MainForm), "Main", (object)new string[] { "/?" }));
					Assert.StartsWith("Usage: IPFilter.exe [/import filename] [/import_text filename] command1", d.Messages[0]);
					Assert.Contains("\tIPFilter.exe ruleon=3,5,10-20,22-25", d.Messages[0]);
				}
			}
			finally
			{
				Dialogs.Stop();
			}
		}

		static int[] Rules(string list)
		{
			return ((List<int>)UI.Call(typeof(MainForm), "GetRulesList", list)).ToArray();
		}

		[Fact]
		public void RuleListsTurnIntoZeroBasedPositions()
		{
			Assert.Equal(new int[] { 2, 4, 9, 10, 11 }, Rules("3,5,10-12"));
			// Reversed ranges, zero, negative and other items are skipped; repeats stay.
			Assert.Equal(new int[] { 1, 1 }, Rules("5-3,0,-2,x,2,2"));
		}
	}
}
