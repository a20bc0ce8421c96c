/*
 * Drives the program through its main form, one job per test. Each test runs inside Ui.Run, resets
 * the device's registry values, starts FrmMain and then clicks menu items or buttons, or sets tree
 * checks. It asserts on tree texts, recorded message-box texts, registry values and files. The
 * expected names, versions, ratings and counts come from the catalogue the server returns and are
 * taken as given here.
 */
using System;
using System.IO;
using System.Windows.Forms;

using Microsoft.Win32;
using Xunit;

namespace DeviceUpdate.Tests
{
	/// <summary>
	/// The program's jobs, from FrmMain's start, on the stand-in device and server.
	/// </summary>
	public class JobTests
	{
		/// <summary>
		/// These are menu indexes for Ui.Item. Install and Menu are top-level items, and About,
		/// Options, MyDevices and Exit are positions inside Menu, so About and Install can both be
		/// 0.
		/// </summary>
		const int Install = 0, Menu = 1, About = 0, Options = 1, MyDevices = 2, Exit = 3;
		// GetUniqueID of the stand-in device: the hex of its preset and platform ids.
		const string DeviceId = "5052455345542D30303031-504C4154464F524D2D3432";

		[Fact]
		public void StartWarnsThenShowsTheCatalogueByType()
		{
			Ui.Run(() =>
			{
				// "0" leaves the startup warning on, so that warning is the first recorded
				// message.
				Ui.ResetDevice("0");
				Ui.SetInstalled("TaskManager", "10");
				Ui.SetInstalled("Sudoku", "4");
				// A device without the unsigned-install policy starts as well.
				Registry.LocalMachine.OpenSubKey("Security\\Policies\\Policies", true).DeleteValue("0000101a", false);
				FrmMain form = Ui.StartMain();
				Assert.Contains("downloads data from the Internet", Ui.Messages[0]);
				TreeView tv = Ui.Find<TreeView>(form, "tv");
				Assert.Equal(new[] { "Available Updates", "Games", "System" }, Ui.Texts(tv.Nodes));
				Assert.Equal(new[] { "Sudoku v2.0" }, Ui.Texts(tv.Nodes[0].Nodes));
				Assert.Equal(new[] { "Chess v1.2" }, Ui.Texts(tv.Nodes[1].Nodes));
			});
		}

		[Fact]
		public void RequiredUpdatesAreShownAloneAndAnUnsupportedDeviceIsTold()
		{
			Ui.Run(() =>
			{
				Ui.ResetDevice("1");
				try
				{
					// The finally block sets this variable back to null so later tests start
					// without it.
					Environment.SetEnvironmentVariable("DEVICE_OEMINFO", "Old Firmware Phone");
					TreeView tv = Ui.Find<TreeView>(Ui.StartMain(), "tv");
					Assert.Equal(new[] { "Required Updates" }, Ui.Texts(tv.Nodes));
					Assert.Equal(new[] { "FirmwareFix v2.1" }, Ui.Texts(tv.Nodes[0].Nodes));

					Environment.SetEnvironmentVariable("DEVICE_OEMINFO", "Unknown Phone");
					// The start stops there: nothing is offered to install.
					Assert.ThrowsAny<Exception>(() => Ui.StartMain());
					// ResetDevice("1") suppressed the startup warning, so the first recorded box
					// is the unsupported-device notice.
					Assert.Contains("not currently supported", Ui.Messages[0]);
				}
				finally
				{
					Environment.SetEnvironmentVariable("DEVICE_OEMINFO", null);
				}
			});
		}

		[Fact]
		public void IsNewerComparesVersionNumbers()
		{
			// No forms are shown here, so Ui.Run is not needed.
			Ui.ResetDevice("1");
			Ui.SetInstalled("Chess", "1.9");
			// Parts are compared as numbers: 1 equals 1, then 10 beats 9, so this is true, while a
			// text comparison would rank "1.10" below "1.9".
			Assert.True(Utilities.IsNewer("Chess", "1.10"));
			Assert.False(Utilities.IsNewer("Chess", "1.9"));
			// The second part, 8, is below 9, so the 5 is never reached.
			Assert.False(Utilities.IsNewer("Chess", "1.8.5"));
			// Sudoku has no registry key after the reset, so there is no recorded version and the
			// answer is false.
			Assert.False(Utilities.IsNewer("Sudoku", "2"));
		}

		[Fact]
		public void OptionsAreKeptForTheNextStart()
		{
			Ui.Run(() =>
			{
				Ui.ResetDevice("0");
				FrmMain first = Ui.StartMain();
				// The first Options item sets UseShellInstall and the second sets
				// SkipStartupWarning, as the registry asserts below show.
				Ui.Item(first, Menu, Options, 0).PerformClick();
				Ui.Item(first, Menu, Options, 1).PerformClick();
				RegistryKey key = Registry.LocalMachine.OpenSubKey("Software\\DeviceUpdate");
				Assert.Equal("1", key.GetValue("UseShellInstall"));
				Assert.Equal("1", key.GetValue("SkipStartupWarning"));
				first.Close();

				// The first start showed the warning, so its text is cleared before the second
				// start is checked.
				Ui.Messages.Clear();
				FrmMain second = Ui.StartMain();
				Assert.Empty(Ui.Messages);
				Assert.True(Ui.Item(second, Menu, Options, 0).Checked);
				// A second click turns the stored value back to "0", so this item toggles.
				Ui.Item(second, Menu, Options, 1).PerformClick();
				Assert.Equal("0", key.GetValue("SkipStartupWarning"));
			});
		}

		[Fact]
		public void CheckingATypeChecksItsApplicationsAndEnterToggles()
		{
			Ui.Run(() =>
			{
				Ui.ResetDevice("1");
				TreeView tv = Ui.Find<TreeView>(Ui.StartMain(), "tv");
				// OnKeyDown is protected, so it is called through reflection on the form that
				// holds the tree.
				Action enter = () => typeof(Control).GetMethod("OnKeyDown", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
					.Invoke(tv.FindForm(), new object[] { new KeyEventArgs(Keys.Enter) });
				tv.SelectedNode = null;
				// Enter with no selected node must not throw.
				enter();
				TreeNode games = tv.Nodes[0];
				// With nothing installed, Nodes[0] is the Games type, and checking it is expected
				// to check each of its applications.
				games.Checked = true;
				Assert.True(games.Nodes[0].Checked && games.Nodes[1].Checked);
				tv.SelectedNode = games.Nodes[0];
				// Enter on a checked application unchecks it.
				enter();
				Assert.False(games.Nodes[0].Checked);
			});
		}

		[Fact]
		public void ProgramInfoShowsTheSelectedApplication()
		{
			Ui.Run(() =>
			{
				Ui.ResetDevice("1");
				FrmMain form = Ui.StartMain();
				TreeView tv = Ui.Find<TreeView>(form, "tv");
				Button info = Ui.Find<Button>(form, "InfoBtn");
				tv.SelectedNode = tv.Nodes[0].Nodes[0];
				info.PerformClick();
				Assert.Equal("Chess v.1.2", Ui.Find<Label>(form, "AppName").Text);
				Assert.Equal("Chess against the device, in three levels.", Ui.Find<TextBox>(form, "AppDescription").Text);
				Assert.Equal("Downloads: 120", Ui.Find<Label>(form, "AppDownloads").Text);
				Assert.True(Ui.Find<PictureBox>(form, "pb_4star").Visible);
				Assert.Equal("Back", info.Text);
				info.PerformClick();
				Assert.False(Ui.Find<Panel>(form, "DetailsPanel").Visible);
				// The next application shows its own rating alone.
				tv.SelectedNode = tv.Nodes[0].Nodes[1];
				info.PerformClick();
				Assert.True(Ui.Find<PictureBox>(form, "pb_3star").Visible);
				Assert.False(Ui.Find<PictureBox>(form, "pb_4star").Visible);
			});
		}

		[Fact]
		public void InstallDownloadsAndInstallsTheCheckedApplicationsThenExits()
		{
			Ui.Run(() =>
			{
				Ui.ResetDevice("1");
				FrmMain form = Ui.StartMain();
				Ui.Find<TreeView>(form, "tv").Nodes[0].Checked = true;
				Ui.Item(form, Install).PerformClick();
				// The install runs while the UI keeps pumping messages, and the form disposes
				// itself when it ends, so the test waits for that.
				Ui.WaitFor(() => form.IsDisposed);
				Assert.Equal("Downloaded and installed 2 addons!", Ui.Messages[0]);
				Assert.True(Utilities.IsInstalled("Chess") && Utilities.IsInstalled("Sudoku"));
				// No downloaded file named Chess may remain in the temp folder after installing.
				Assert.False(File.Exists(Path.Combine(Path.GetTempPath(), "Chess")));
			});
		}

		[Fact]
		public void InstallThatAsksForARebootResetsTheDeviceInstead()
		{
			Ui.Run(() =>
			{
				Ui.ResetDevice("1");
				FrmMain form = Ui.StartMain();
				TreeView tv = Ui.Find<TreeView>(form, "tv");
				// The last type node holds the application whose install asks for a reboot.
				tv.Nodes[tv.Nodes.Count - 1].Checked = true;
				Ui.Item(form, Install).PerformClick();
				// The wait ends once a message is recorded and exactly one FrmStatus window is
				// open. The main form must then still be open.
				Ui.WaitFor(() => Ui.Messages.Count > 0 && Ui.Forms<FrmStatus>().Count == 1);
				Assert.Contains("reset the device", Ui.Messages[0]);
				Assert.True(Utilities.IsInstalled("RadioFix"));
				Assert.False(form.IsDisposed);
			});
		}

		[Fact]
		public void AboutOpensAndClosesFromItsMenu()
		{
			Ui.Run(() =>
			{
				Ui.ResetDevice("1");
				Ui.Item(Ui.StartMain(), Menu, About).PerformClick();
				FrmAbout about = Ui.Forms<FrmAbout>()[0];
				Assert.Equal("Version 1.0.0.0", Ui.Find<Label>(about, "lblVersion").Text);
				// Index 0 is the About form's only menu item, OK.
				Ui.Item(about, 0).PerformClick();
				Assert.Empty(Ui.Forms<FrmAbout>());
			});
		}

		[Fact]
		public void RegisterThenCheckRegistrationShowsTheAccount()
		{
			Ui.Run(() =>
			{
				Ui.ResetDevice("1");
				FrmMain form = Ui.StartMain();
				Ui.Item(form, Menu, MyDevices, 0).PerformClick();
				FrmDeviceRegister register = Ui.Forms<FrmDeviceRegister>()[0];
				// The first click, with an empty address, only records the prompt and leaves the
				// form open.
				Ui.Item(register, 0).PerformClick();
				Assert.Equal(new[] { "Please enter the e-mail address of your account." }, Ui.Messages);
				Ui.Find<TextBox>(register, "txtEmail").Text = "someone@example.com";
				Ui.Item(register, 0).PerformClick();
				Assert.True(register.IsDisposed);
				Ui.Item(form, Menu, MyDevices, 1).PerformClick();
				// Messages[1] is the server's registration answer, and Messages[2] is the result
				// of the check.
				Assert.Equal("Device " + DeviceId + " is registered to someone@example.com.", Ui.Messages[2]);
			});
		}

		[Fact]
		public void ForceAutoinstallShowsANonXmlAnswerElseInstallsTheAccountsPicks()
		{
			Ui.Run(() =>
			{
				Ui.ResetDevice("1");
				// The variable is set back right after the click, so the later start uses the id
				// DeviceId.
				Environment.SetEnvironmentVariable("DEVICE_PLATFORM_ID", "UNREGISTERED");
				Ui.Item(Ui.StartMain(), Menu, MyDevices, 2).PerformClick();
				Environment.SetEnvironmentVariable("DEVICE_PLATFORM_ID", null);
				Assert.Contains("is not registered", Ui.Messages[0]);
				Assert.False(Utilities.IsInstalled("Chess"));

				// This registers DeviceId directly with an escaped address, so the forced
				// autoinstall below finds the account's picks.
				FileDownloadManager.DownloadToString("http://www.deviceupdate.example/deviceupdate/client/register.pl?deviceid=" + DeviceId + "&email=user%40example.com");
				FrmMain form = Ui.StartMain();
				Ui.Item(form, Menu, MyDevices, 2).PerformClick();
				Assert.True(form.IsDisposed);
				Assert.True(Utilities.IsInstalled("Chess") && Utilities.IsInstalled("TaskManager"));
				Assert.False(Utilities.IsInstalled("Sudoku"));
			});
		}

		[Fact]
		public void ExitClosesTheProgram()
		{
			Ui.Run(() =>
			{
				Ui.ResetDevice("1");
				FrmMain form = Ui.StartMain();
				Ui.Item(form, Menu, Exit).PerformClick();
				Assert.True(form.IsDisposed);
			});
		}
	}
}
