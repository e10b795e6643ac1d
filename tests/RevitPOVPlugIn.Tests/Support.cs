using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace RevitPOVPlugIn.Tests
{
	/// <summary>
	/// What the tests share: the shipped settings put where the add-in reads them (as an installer
	/// would), and the answering of the dialogs the code opens.
	/// </summary>
	internal static class Support
	{
		private static bool s_installed;

		/// <summary>A Windows-style path of the add-in as a path of this machine.</summary>
		internal static string Native(string path)
		{
			return path.Replace('\\', '/');
		}

		internal static void InstallSettings()
		{
			if (s_installed) return;
			string target = Native(CPovSettings.POVSettingsXMLFilePath);
			Directory.CreateDirectory(Path.GetDirectoryName(target));
			File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Settings.xml"), target, true);
			s_installed = true;
		}

		/// <summary>
		/// Runs action while a timer answers each modal dialog that opens with answer(form, text);
		/// returns the texts (caption + message) of the dialogs seen.
		/// </summary>
		internal static List<string> AnswerDialogs(Action action, Func<Form, string, DialogResult> answer = null)
		{
			var seen = new List<string>();
			var timer = new Timer { Interval = 200 };
			timer.Tick += (s, e) =>
			{
				foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
				{
					if (!form.Visible || !form.Modal) continue;
					string text = form.Text + "|" + MessageText(form);
					seen.Add(text);
					form.DialogResult = answer == null ? DialogResult.OK : answer(form, text);
				}
			};
			timer.Start();
			try { action(); }
			finally { timer.Stop(); timer.Dispose(); }
			return seen;
		}

		private static string MessageText(Form form)
		{
			FieldInfo field = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
			if (field != null) return field.GetValue(form) as string;
			return string.Join(" ", form.Controls.Cast<Control>().Select(c => c.Text));
		}
	}
}
