/*
 * Gives the tests a single-threaded-apartment UI thread, and reads message-box text through a
 * private field of a nested type in the Windows Forms assembly. It also resets the registry values
 * the program reads and finds controls and menu items by name or index. A test that shows forms
 * must run inside Run: its timer calls AnswerMessageBoxes every 100 ms, and afterwards Run
 * disposes every open form so the next test starts with none. Tests run one at a time because
 * Messages, the registry and the open forms are shared by all of them.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

using Microsoft.Win32;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace DeviceUpdate.Tests
{
	/// <summary>
	/// Runs the program's forms on a thread of their own, answers every message box
	/// they open (on any thread) with OK and keeps what each said.
	/// </summary>
	static class Ui
	{
		public static List<string> Messages = new List<string>();
		/// <summary>
		/// Each box is recorded once, even if it is still open at the next timer tick.
		/// </summary>
		static List<Form> answered = new List<Form>();
		/// <summary>
		/// If the nested type is missing, GetType gives null and the field lookup fails when the
		/// class is first used.
		/// </summary>
		static FieldInfo messageText = typeof(Form).Assembly
			.GetType("System.Windows.Forms.MessageBox+MessageBoxForm")
			.GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);

		public static void Run(Action body)
		{
			Messages.Clear();
			Exception error = null;
			// Exceptions from body are caught on this thread and rethrown, wrapped, after Join, so
			// the test still fails.
			Thread thread = new Thread(() =>
			{
				System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
				timer.Interval = 100;
				timer.Tick += delegate { AnswerMessageBoxes(); };
				timer.Start();
				try
				{
					body();
				}
				catch (Exception e)
				{
					error = e;
				}
				timer.Stop();
				foreach (Form form in Forms<Form>())
				{
					form.Dispose();
				}
			});
			thread.SetApartmentState(ApartmentState.STA);
			thread.Start();
			thread.Join();
			if (error != null)
			{
				throw new Exception("on the UI thread", error);
			}
		}

		static void AnswerMessageBoxes()
		{
			foreach (Form form in Forms<Form>())
			{
				if (messageText.DeclaringType.IsInstanceOfType(form) && !answered.Contains(form))
				{
					answered.Add(form);
					Messages.Add((string)messageText.GetValue(form));
					Form box = form;
					// Setting DialogResult closes the modal box. BeginInvoke runs it on the box's
					// own thread.
					box.BeginInvoke(new MethodInvoker(() => box.DialogResult = DialogResult.OK));
				}
			}
		}

		public static List<T> Forms<T>() where T : Form
		{
			List<T> forms = new List<T>();
			// The list comes out in reverse of OpenForms order, so [0] is the form opened last.
			for (int i = Application.OpenForms.Count - 1; i >= 0; i--)
			{
				T form = Application.OpenForms[i] as T;
				if (form != null)
				{
					forms.Add(form);
				}
			}
			return forms;
		}

		/// <summary>
		/// Keeps the UI thread's messages flowing until the condition holds.
		/// </summary>
		public static void WaitFor(Func<bool> condition)
		{
			// After 60 seconds the wait gives up and reports every message recorded so far.
			DateTime end = DateTime.Now.AddSeconds(60);
			while (!condition())
			{
				if (DateTime.Now > end)
				{
					throw new TimeoutException("messages so far: " + string.Join(" | ", Messages.ToArray()));
				}
				// Pumping messages here lets the program's own work and the timer's box answers go
				// on.
				Application.DoEvents();
				Thread.Sleep(20);
			}
		}

		/// <summary>
		/// A fresh device: nothing installed, the given options, the seed's policy.
		/// </summary>
		public static void ResetDevice(string skipStartupWarning)
		{
			// With false, a missing key does not throw.
			Registry.LocalMachine.DeleteSubKeyTree("Software\\Apps", false);
			RegistryKey options = Registry.LocalMachine.CreateSubKey("Software\\DeviceUpdate");
			options.SetValue("SkipStartupWarning", skipStartupWarning);
			options.SetValue("UseShellInstall", "0");
			// One test deletes this policy value, so every reset writes it again.
			Registry.LocalMachine.CreateSubKey("Security\\Policies\\Policies").SetValue("0000101a", 1);
		}

		public static void SetInstalled(string name, string version)
		{
			RegistryKey key = Registry.LocalMachine.CreateSubKey("Software\\Apps\\" + name);
			key.SetValue("Instl", 1);
			key.SetValue("Version", version);
		}

		public static FrmMain StartMain()
		{
			FrmMain form = new FrmMain();
			form.Show();
			return form;
		}

		public static T Find<T>(Form form, string name) where T : Control
		{
			// The search includes nested children. A name that is not found makes [0] throw.
			return (T)form.Controls.Find(name, true)[0];
		}

		/// <summary>
		/// Each index goes one level deeper: for example, Item(form, 1, 2, 0) is the first item
		/// under the third item of the second top-level menu item.
		/// </summary>
		public static MenuItem Item(Form form, params int[] path)
		{
			Menu menu = form.Menu;
			foreach (int index in path)
			{
				menu = menu.MenuItems[index];
			}
			return (MenuItem)menu;
		}

		public static List<string> Texts(TreeNodeCollection nodes)
		{
			List<string> texts = new List<string>();
			foreach (TreeNode node in nodes)
			{
				texts.Add(node.Text);
			}
			return texts;
		}
	}
}
