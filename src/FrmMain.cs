/*
 * Main form of a device updater that lists downloadable applications for this device and installs
 * the ones the user checks. On load it starts a timer that keeps the device from idling, applies
 * saved options from the registry, downloads an index for this device and builds a checkbox tree
 * grouped by application type. Every application node carries its ApplicationData in Tag while
 * group nodes do not, and check cascading, the Info button and the install list all rely on that
 * difference. Install copies the checked entries into a locked list and starts a worker thread
 * that downloads, renames, decompresses and installs each one, then resets the device or exits.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;
using System.Xml;
using System.Collections.Generic;
using System.IO;


using Microsoft.Win32;

namespace DeviceUpdate
{
	public class FrmMain : System.Windows.Forms.Form
	{
		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.MenuItem mnuInstall;
		private System.Windows.Forms.MenuItem mnuMenu;
		private System.Windows.Forms.MenuItem mnuExit;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TreeView tv;
		/// <summary>
		/// Maps a type name to its group node so each type gets one group; only tv.Nodes is cleared
		/// when the tree is rebuilt, so entries here persist.
		/// </summary>
		private Dictionary<string, TreeNode> typeTreeNodes = new Dictionary<string,TreeNode>();

		/// <summary>
		/// Filled on the UI thread and copied on the worker thread; both sides lock on this list
		/// itself.
		/// </summary>
		private List<ApplicationData> applicationsToDownload = new List<ApplicationData>();
		private System.Windows.Forms.MenuItem mnuAbout;
		private System.Windows.Forms.Button InfoBtn;
		private System.Windows.Forms.Panel DetailsPanel;
		private System.Windows.Forms.TextBox AppDescription;
		private System.Windows.Forms.Label AppName;
		private System.Windows.Forms.Label AppDownloads;



		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.PictureBox pb_1star;
		private System.Windows.Forms.PictureBox pb_5star;
		private System.Windows.Forms.PictureBox pb_4star;
		private System.Windows.Forms.PictureBox pb_3star;
		private System.Windows.Forms.PictureBox pb_2star;
		private System.Windows.Forms.Label LblRating;
		private System.Windows.Forms.PictureBox pb_0star;


		/// <summary>
		/// Loaded in FrmMain_Load and then parsed by PopulateTreeView.
		/// </summary>
		XmlDocument xmlDocument = new XmlDocument();
		/// <summary>
		/// Set by the worker thread when any installed application has Reboot "1"; it decides
		/// between resetting the device and exiting.
		/// </summary>
		public bool RebootRequired = false;
        private System.Windows.Forms.Timer resetTimer;
        private MenuItem mnuOptions;
        private MenuItem menuPromptForInstall;
        private MenuItem menuSkipStartupWarning;
        private MenuItem mnuMyDevices;
        private MenuItem DeviceRegister;
        private MenuItem mnuCheckRegistration;
        private MenuItem mnuForceAutoInstall;

		public FrmMain()
		{
			InitializeComponent();	
			this.Resize+=new EventHandler(FrmMain_Resize);
			Application.DoEvents();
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

		private void FrmMain_Load(object sender, System.EventArgs e)
		{
			// The timer fires a little before the shortest power-off timeout, and each tick resets
			// the idle timer so the device stays on during long downloads.
			resetTimer.Interval = ShortestTimeoutInterval();
			resetTimer.Enabled = true;
			Application.DoEvents();
			string value;
			// CreateSubKey opens or creates the key, so an unset value reads as null, which is
			// unequal to "1"; on first run the option stays unchecked and the warning is shown.
			RegistryKey key = Registry.LocalMachine.CreateSubKey("Software\\DeviceUpdate");
            value = (string)key.GetValue("UseShellInstall");
			if(value == "1")
			{
				this.menuPromptForInstall.Checked = true;
			}
            value = (string)key.GetValue("SkipStartupWarning");
			if(value != "1")
			{
				MessageBox.Show("This application downloads data from the Internet. To reduce costs, connect to the internet using either ActiveSync or Wifi.", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
			else
			{
				this.menuSkipStartupWarning.Checked = true;
			}
            // A second source that can only turn the shell installer option on; Convert.ToString
            // turns a missing value into an empty string, so the item keeps its earlier state.
            key = Registry.LocalMachine.CreateSubKey("Security\\Policies\\Policies");
            value = Convert.ToString(key.GetValue("0000101a"));
            if (value == "0")
            {
                this.menuPromptForInstall.Checked = true;
            }
			FrmStatus frmStatus = new FrmStatus();
			frmStatus.Show();
			Application.DoEvents();

			// The OEM info is sent in the query string so the server can return an index for this
			// device model.
			string oemInfo = CoreDLL.GetOEMInfo();
			xmlDocument.Load(Utilities.GetXMLIndex("http://www.deviceupdate.example/deviceupdate/client/index.xml.gz?device="+oemInfo,frmStatus));

			this.PopulateTreeView(frmStatus);
            

		}

		/// <summary>
		/// Parses the loaded index and adds each application under its type group, reporting
		/// progress on the status form passed in. An "Unsupported Device" entry shows a message and
		/// throws, which ends the load. A shown "Required Updates" entry replaces the whole tree
		/// with that one application and stops the loop.
		/// </summary>
		private void PopulateTreeView(FrmStatus frmStatus)
		{
			frmStatus.SetProgress1Max(3);
			frmStatus.SetLabel1("Loading index data... Please Wait...");
			frmStatus.SetLabel1("Index loaded. Parsing data...");
			frmStatus.SetProgress1Current(2);

			List<ApplicationData> applications = ApplicationData.ParseXml(xmlDocument, frmStatus);

			this.tv.BeginUpdate();
			this.tv.Nodes.Clear();

			frmStatus.SetProgress1Max(applications.Count);
			frmStatus.SetLabel1("Processing Applications: 0 of " + applications.Count);

			int i = 0;
			foreach (ApplicationData appData in applications)
			{
				Application.DoEvents();
				i++;
				frmStatus.IncrementProgress1();
				frmStatus.SetLabel1("Processing Applications: " + i + " of " + applications.Count);

				if (appData.Type == "Unsupported Device")
				{
                    MessageBox.Show("Your device is not currently supported. Please try again later, or check the web site: http://www.deviceupdate.example/deviceupdate for more information.");
					throw new Exception("not supported device");
				}

				// Display text, e.g. Name "Foo" with AppVersion "1.2" gives "Foo v1.2"; with no
				// AppVersion it is just "Foo".
				string app;
				if (appData.AppVersion==null)
				{
					app = appData.Name;
				}
				else
				{
					app = appData.Name+" v" + appData.AppVersion;
				}
				// Not installed: shown under its own type. Installed and newer: shown, moved to
				// "Available Updates" unless it is a required update. Installed and not newer:
				// hidden.
				bool showApp = true;
				bool isInstalled = Utilities.IsInstalled(appData.Name);
				bool isNewer = Utilities.IsNewer(appData.Name, appData.Version);
				if(isInstalled && !isNewer) showApp = false;
				if(isInstalled)
				{
					if(isNewer && appData.Type != "Required Updates")
					{
						appData.Type = "Available Updates";
					}
				}
				if(showApp)
				{
					
					TreeNode typeNode;
					if (!this.typeTreeNodes.ContainsKey(appData.Type))
					{
						typeNode = new TreeNode(appData.Type);
						// The updates group goes first so updates stand out; other groups are
						// appended in the order their types first appear.
						if(appData.Type =="Available Updates")
						{
							this.tv.Nodes.Insert(0,typeNode);
							this.typeTreeNodes.Add(appData.Type, typeNode);
						}
						else
						{
							typeNode = this.tv.Nodes.Add(appData.Type);
							this.typeTreeNodes.Add(appData.Type, typeNode);
						}
					}
					else
					{
						typeNode = this.typeTreeNodes[appData.Type];
					}

					if(appData.Type=="Required Updates")
					{
						// Clearing the roots and this group leaves only the required update, so
						// Install can pick nothing else.
						tv.Nodes.Clear();
						typeNode.Nodes.Clear();
						typeNode = this.typeTreeNodes[appData.Type];
						this.tv.Nodes.Insert(0,typeNode);
						TreeNode newNode = typeNode.Nodes.Add(app);
						newNode.Tag = appData;
						tv.ExpandAll();
						break;
					}

					// The Tag is what GetApplicationsToUpdateFromTreeNode and the Info button read
					// back.
					TreeNode newNode2 = typeNode.Nodes.Add(app);
					newNode2.Tag =  appData;

				}
			}

			tv.EndUpdate();

			// The form appears only once the tree is built, and the status form then hides.
			this.Show();

			frmStatus.Hide();
		}

		/// <summary>
		/// The checked list is gathered here on the UI thread because the worker must not read the
		/// TreeView; the thread starts only after the list is filled.
		/// </summary>
		private void DownloadApplicationsToUpdate()
		{
			Thread downloadAppsThread = new Thread(new ThreadStart(this.DownloadApplicationsToUpdateThread));

			lock (this.applicationsToDownload)
			{
				this.applicationsToDownload.Clear();
				this.applicationsToDownload.AddRange(this.GetApplicationsToUpdateFromTreeView());
			}
			
			downloadAppsThread.Start();
		}

		/// <summary>
		/// Runs on the worker thread. It copies the shared list under the lock so a later Install
		/// click that refills it cannot change this loop. The progress maximum is count*3+3, e.g. 2
		/// applications give 9.
		/// </summary>
		private void DownloadApplicationsToUpdateThread()
		{
			FrmStatus frmStatus = new FrmStatus();
            frmStatus.Show();

			List<ApplicationData> _tempApplicationsToDownload;
			lock (this.applicationsToDownload)
			{
				_tempApplicationsToDownload = new List<ApplicationData>(this.applicationsToDownload);
			}
			int index = 0;
			frmStatus.SetProgress1Max((applicationsToDownload.Count*3)+3);
			foreach (ApplicationData appData in _tempApplicationsToDownload)
			{
				Application.DoEvents();
				index++;
				frmStatus.SetProgress1Current(index);
				frmStatus.SetLabel1("Downloading " + appData.Name + " (" + index + " of " + this.applicationsToDownload.Count + ")");
				frmStatus.IncrementProgress1();
				// The temporary download is renamed to the application name in the same directory,
				// and that path goes to decompression and installation; File.Move throws if that
				// name already exists.
				string destFilename = FileDownloadManager.DownloadTempFile(appData.InstallLink);
				string renamedFilename = Path.Combine(Path.GetDirectoryName(destFilename),appData.Name);
				File.Move(destFilename,renamedFilename);
				Utilities.DecompressFile(renamedFilename, frmStatus);
				Application.DoEvents();
				Utilities.InstallCABFile(appData.Name,renamedFilename,frmStatus);
				if (appData.Reboot == "1")
				{
					RebootRequired = true;
				}
			}


			frmStatus.Close();
			// index equals the number of applications processed and is reported in both messages.
			if (RebootRequired)
			{
				MessageBox.Show("Downloaded and installed " + index + " addons!"+"\n\nPress ok to reset the device and complete installation.", "Success!");
				CoreDLL.ResetPocketPC();
			}
			else
			{
				
				MessageBox.Show("Downloaded and installed " + index + " addons!","Success!");
				Application.Exit();
			}
		}

		/// <summary>
		/// Walks every root recursively and returns checked application nodes in tree order.
		/// </summary>
		private List<ApplicationData> GetApplicationsToUpdateFromTreeView()
		{
			List<ApplicationData> applicationsToUpdate = new List<ApplicationData>();
			foreach (TreeNode parentNode in this.tv.Nodes)
			{
				GetApplicationsToUpdateFromTreeNode(parentNode, applicationsToUpdate);
			}
			return applicationsToUpdate;
		}

		private void GetApplicationsToUpdateFromTreeNode(TreeNode parentNode, List<ApplicationData> applicationsToUpdate)
		{
			// Group nodes are never added themselves, but their children are still searched.
			if (parentNode.Tag != null && parentNode.Tag is ApplicationData && parentNode.Checked)
			{
				applicationsToUpdate.Add((ApplicationData)parentNode.Tag);
			}
			foreach (TreeNode node in parentNode.Nodes)
			{
				GetApplicationsToUpdateFromTreeNode(node, applicationsToUpdate);
			}
		}

		/// <summary>
		/// Setting Checked raises AfterCheck, which calls this again for that node, so checking a
		/// group cascades to every application below it. Direct recursion here happens only into
		/// nodes without ApplicationData.
		/// </summary>
		private void SetChildTreeNodesChecked(TreeNode parentNode, bool isChecked)
		{
			foreach (TreeNode node in parentNode.Nodes)
			{
				node.Checked = isChecked;
				if (node.Tag == null || !(node.Tag is ApplicationData))
				{
					this.SetChildTreeNodesChecked(node, isChecked);

				}
			}
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DeviceUpdate.FrmMain));
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.mnuInstall = new System.Windows.Forms.MenuItem();
			this.mnuMenu = new System.Windows.Forms.MenuItem();
			this.mnuAbout = new System.Windows.Forms.MenuItem();
			this.mnuOptions = new System.Windows.Forms.MenuItem();
			this.menuPromptForInstall = new System.Windows.Forms.MenuItem();
			this.menuSkipStartupWarning = new System.Windows.Forms.MenuItem();
			this.mnuMyDevices = new System.Windows.Forms.MenuItem();
			this.DeviceRegister = new System.Windows.Forms.MenuItem();
			this.mnuCheckRegistration = new System.Windows.Forms.MenuItem();
			this.mnuForceAutoInstall = new System.Windows.Forms.MenuItem();
			this.mnuExit = new System.Windows.Forms.MenuItem();
			this.label1 = new System.Windows.Forms.Label();
			this.tv = new System.Windows.Forms.TreeView();
			this.InfoBtn = new System.Windows.Forms.Button();
			this.DetailsPanel = new System.Windows.Forms.Panel();
			this.pb_0star = new System.Windows.Forms.PictureBox();
			this.pb_5star = new System.Windows.Forms.PictureBox();
			this.pb_4star = new System.Windows.Forms.PictureBox();
			this.pb_3star = new System.Windows.Forms.PictureBox();
			this.pb_2star = new System.Windows.Forms.PictureBox();
			this.pb_1star = new System.Windows.Forms.PictureBox();
			this.LblRating = new System.Windows.Forms.Label();
			this.AppDownloads = new System.Windows.Forms.Label();
			this.AppDescription = new System.Windows.Forms.TextBox();
			this.AppName = new System.Windows.Forms.Label();
			this.resetTimer = new System.Windows.Forms.Timer();
			this.DetailsPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// mainMenu1
			// 
			this.mainMenu1.MenuItems.Add(this.mnuInstall);
			this.mainMenu1.MenuItems.Add(this.mnuMenu);
			// 
			// mnuInstall
			// 
			this.mnuInstall.Text = "Install";
			this.mnuInstall.Click += new System.EventHandler(this.mnuInstall_Click);
			// 
			// mnuMenu
			// 
			this.mnuMenu.MenuItems.Add(this.mnuAbout);
			this.mnuMenu.MenuItems.Add(this.mnuOptions);
			this.mnuMenu.MenuItems.Add(this.mnuMyDevices);
			this.mnuMenu.MenuItems.Add(this.mnuExit);
			this.mnuMenu.Text = "Menu";
			// 
			// mnuAbout
			// 
			this.mnuAbout.Text = "&About";
			this.mnuAbout.Click += new System.EventHandler(this.mnuAbout_Click);
			// 
			// mnuOptions
			// 
			this.mnuOptions.MenuItems.Add(this.menuPromptForInstall);
			this.mnuOptions.MenuItems.Add(this.menuSkipStartupWarning);
			this.mnuOptions.Text = "Options";
			// 
			// menuPromptForInstall
			// 
			this.menuPromptForInstall.Text = "Use Shell Installer";
			this.menuPromptForInstall.Click += new System.EventHandler(this.menuPromptForInstall_Click);
			// 
			// menuSkipStartupWarning
			// 
			this.menuSkipStartupWarning.Text = "Skip Startup Warning";
			this.menuSkipStartupWarning.Click += new System.EventHandler(this.menuSkipStartupWarning_Click);
			// 
			// mnuMyDevices
			// 
			this.mnuMyDevices.MenuItems.Add(this.DeviceRegister);
			this.mnuMyDevices.MenuItems.Add(this.mnuCheckRegistration);
			this.mnuMyDevices.MenuItems.Add(this.mnuForceAutoInstall);
			this.mnuMyDevices.Text = "My Devices";
			// 
			// DeviceRegister
			// 
			this.DeviceRegister.Text = "Register";
			this.DeviceRegister.Click += new System.EventHandler(this.DeviceRegister_Click);
			// 
			// mnuCheckRegistration
			// 
			this.mnuCheckRegistration.Text = "Check Registration";
			this.mnuCheckRegistration.Click += new System.EventHandler(this.mnuCheckRegistration_Click);
			// 
			// mnuForceAutoInstall
			// 
			this.mnuForceAutoInstall.Text = "Force Autoinstall Now";
			this.mnuForceAutoInstall.Click += new System.EventHandler(this.mnuForceAutoInstall_Click);
			// 
			// mnuExit
			// 
			this.mnuExit.Text = "E&xit";
			this.mnuExit.Click += new System.EventHandler(this.mnuExit_Click);
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(3, 3);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(174, 12);
			this.label1.Text = "Available Updates/Addons:";
			// 
			// tv
			// 
			this.tv.CheckBoxes = true;
			this.tv.Location = new System.Drawing.Point(3, 18);
			this.tv.Name = "tv";
			System.Windows.Forms.TreeNode treeNode1 = new System.Windows.Forms.TreeNode("Windows Live Blah");
			System.Windows.Forms.TreeNode treeNode2 = new System.Windows.Forms.TreeNode("Applications", new System.Windows.Forms.TreeNode[] {
            treeNode1});
			this.tv.Nodes.AddRange(new System.Windows.Forms.TreeNode[] {
            treeNode2});
			this.tv.Size = new System.Drawing.Size(232, 220);
			this.tv.TabIndex = 2;
			this.tv.AfterCheck += new System.Windows.Forms.TreeViewEventHandler(this.tv_AfterCheck);
			this.tv.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.tv_AfterSelect);
			// 
			// InfoBtn
			// 
			this.InfoBtn.Enabled = false;
			this.InfoBtn.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular);
			this.InfoBtn.Location = new System.Drawing.Point(3, 244);
			this.InfoBtn.Name = "InfoBtn";
			this.InfoBtn.Size = new System.Drawing.Size(232, 20);
			this.InfoBtn.TabIndex = 4;
			this.InfoBtn.Text = "Program Info";
			this.InfoBtn.Click += new System.EventHandler(this.InfoBtn_Click);
			// 
			// DetailsPanel
			// 
			this.DetailsPanel.Controls.Add(this.pb_0star);
			this.DetailsPanel.Controls.Add(this.pb_5star);
			this.DetailsPanel.Controls.Add(this.pb_4star);
			this.DetailsPanel.Controls.Add(this.pb_3star);
			this.DetailsPanel.Controls.Add(this.pb_2star);
			this.DetailsPanel.Controls.Add(this.pb_1star);
			this.DetailsPanel.Controls.Add(this.LblRating);
			this.DetailsPanel.Controls.Add(this.AppDownloads);
			this.DetailsPanel.Controls.Add(this.AppDescription);
			this.DetailsPanel.Controls.Add(this.AppName);
			this.DetailsPanel.Location = new System.Drawing.Point(3, 3);
			this.DetailsPanel.Name = "DetailsPanel";
			this.DetailsPanel.Size = new System.Drawing.Size(234, 236);
			this.DetailsPanel.Visible = false;
			// 
			// pb_0star
			// 
			this.pb_0star.Image = ((System.Drawing.Image)(resources.GetObject("pb_0star.Image")));
			this.pb_0star.Location = new System.Drawing.Point(29, 48);
			this.pb_0star.Name = "pb_0star";
			this.pb_0star.Size = new System.Drawing.Size(65, 12);
			this.pb_0star.Visible = false;
			// 
			// pb_5star
			// 
			this.pb_5star.Image = ((System.Drawing.Image)(resources.GetObject("pb_5star.Image")));
			this.pb_5star.Location = new System.Drawing.Point(29, 138);
			this.pb_5star.Name = "pb_5star";
			this.pb_5star.Size = new System.Drawing.Size(65, 12);
			this.pb_5star.Visible = false;
			// 
			// pb_4star
			// 
			this.pb_4star.Image = ((System.Drawing.Image)(resources.GetObject("pb_4star.Image")));
			this.pb_4star.Location = new System.Drawing.Point(29, 120);
			this.pb_4star.Name = "pb_4star";
			this.pb_4star.Size = new System.Drawing.Size(65, 12);
			this.pb_4star.Visible = false;
			// 
			// pb_3star
			// 
			this.pb_3star.Image = ((System.Drawing.Image)(resources.GetObject("pb_3star.Image")));
			this.pb_3star.Location = new System.Drawing.Point(29, 102);
			this.pb_3star.Name = "pb_3star";
			this.pb_3star.Size = new System.Drawing.Size(65, 12);
			this.pb_3star.Visible = false;
			// 
			// pb_2star
			// 
			this.pb_2star.Image = ((System.Drawing.Image)(resources.GetObject("pb_2star.Image")));
			this.pb_2star.Location = new System.Drawing.Point(29, 84);
			this.pb_2star.Name = "pb_2star";
			this.pb_2star.Size = new System.Drawing.Size(65, 12);
			this.pb_2star.Visible = false;
			// 
			// pb_1star
			// 
			this.pb_1star.Image = ((System.Drawing.Image)(resources.GetObject("pb_1star.Image")));
			this.pb_1star.Location = new System.Drawing.Point(29, 66);
			this.pb_1star.Name = "pb_1star";
			this.pb_1star.Size = new System.Drawing.Size(65, 12);
			this.pb_1star.Visible = false;
			// 
			// LblRating
			// 
			this.LblRating.Location = new System.Drawing.Point(123, 216);
			this.LblRating.Name = "LblRating";
			this.LblRating.Size = new System.Drawing.Size(51, 16);
			this.LblRating.Text = "Rating:";
			// 
			// AppDownloads
			// 
			this.AppDownloads.Location = new System.Drawing.Point(3, 216);
			this.AppDownloads.Name = "AppDownloads";
			this.AppDownloads.Size = new System.Drawing.Size(102, 18);
			this.AppDownloads.Text = "Downloads: 0";
			// 
			// AppDescription
			// 
			this.AppDescription.Location = new System.Drawing.Point(3, 19);
			this.AppDescription.Multiline = true;
			this.AppDescription.Name = "AppDescription";
			this.AppDescription.ReadOnly = true;
			this.AppDescription.Size = new System.Drawing.Size(228, 194);
			this.AppDescription.TabIndex = 1;
			this.AppDescription.Text = "App Description";
			// 
			// AppName
			// 
			this.AppName.Location = new System.Drawing.Point(3, 0);
			this.AppName.Name = "AppName";
			this.AppName.Size = new System.Drawing.Size(208, 16);
			this.AppName.Text = "AppName";
			// 
			// resetTimer
			// 
			this.resetTimer.Tick += new System.EventHandler(this.resetTimer_Tick);
			// 
			// FrmMain
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.ClientSize = new System.Drawing.Size(240, 268);
			this.Controls.Add(this.DetailsPanel);
			this.Controls.Add(this.InfoBtn);
			this.Controls.Add(this.tv);
			this.Controls.Add(this.label1);
			this.KeyPreview = true;
			this.Menu = this.mainMenu1;
			this.Name = "FrmMain";
			this.Text = "Device Update";
			this.Load += new System.EventHandler(this.FrmMain_Load);
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.FrmMain_KeyDown);
			this.DetailsPanel.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion




		private void mnuInstall_Click(object sender, System.EventArgs e)
		{
			DownloadApplicationsToUpdate();
		}

		private void mnuExit_Click(object sender, System.EventArgs e)
		{
			Application.Exit();
		}

		private void mnuAbout_Click(object sender, System.EventArgs e)
		{
			FrmAbout _frmAbout = new FrmAbout();
			_frmAbout.Show();
		}

		private void FrmMain_Resize(object sender, EventArgs e)
		{
			// adj scales the margins: 1 below a height of 350, otherwise 2. E.g. Height 268 gives
			// adj 1, a tree height of 218 and InfoBtn.Top = 18+218+5 = 241.
			int adj=0;

			if (this.Height<350)
			{
				adj=1;
			}
			else
			{
				adj=2;
			}

			this.tv.Width = this.Width-(this.tv.Left*2);
			this.tv.Height = this.Height-(50*adj);
			this.InfoBtn.Top = this.tv.Top+this.tv.Height+(5*adj);
			this.InfoBtn.Width = this.tv.Width;
			this.DetailsPanel.Location = new Point(0,0);
			this.DetailsPanel.Height = this.InfoBtn.Top;
			this.DetailsPanel.Width = this.Width;
			this.AppDescription.Height = this.InfoBtn.Top-AppDescription.Top-AppDownloads.Height-(10*adj);
			this.AppDescription.Width = this.InfoBtn.Width;

			this.AppDownloads.Top = this.InfoBtn.Top-AppDownloads.Height-(5*adj);
			// All star images sit right-aligned to the description's right edge, two pixels below
			// the top of the downloads label.
			this.pb_0star.Location = new Point(AppDescription.Left+AppDescription.Width-pb_0star.Width,AppDownloads.Top+2);
			this.pb_1star.Location = new Point(AppDescription.Left+AppDescription.Width-pb_1star.Width,AppDownloads.Top+2);
			this.pb_2star.Location = new Point(AppDescription.Left+AppDescription.Width-pb_2star.Width,AppDownloads.Top+2);
			this.pb_3star.Location = new Point(AppDescription.Left+AppDescription.Width-pb_3star.Width,AppDownloads.Top+2);
			this.pb_4star.Location = new Point(AppDescription.Left+AppDescription.Width-pb_4star.Width,AppDownloads.Top+2);
			this.pb_5star.Location = new Point(AppDescription.Left+AppDescription.Width-pb_5star.Width,AppDownloads.Top+2);
			// The rating label sits left of the star images, overlapping them by 10 pixels.
			this.LblRating.Location = new Point(AppDescription.Left+AppDescription.Width-pb_5star.Width-LblRating.Width+10,AppDownloads.Top);
			
		}

		/// <summary>
		/// KeyPreview lets the form see Enter first; toggling Checked raises AfterCheck, so
		/// toggling a group also cascades to its children.
		/// </summary>
		private void FrmMain_KeyDown(object sender, KeyEventArgs e)
		{
			switch(e.KeyCode)
			{
				case Keys.Enter:
					if (tv.SelectedNode == null) break;
					if (tv.SelectedNode.Checked)
					{
						tv.SelectedNode.Checked = false;
					}
					else
					{
						tv.SelectedNode.Checked = true;
					}
					break;
			}
		}

		/// <summary>
		/// Toggles between the tree and the details panel. Hiding also hides every star image, so
		/// the next view shows only the one for its Rating "0" to "5"; any other rating shows none.
		/// </summary>
		private void InfoBtn_Click(object sender, EventArgs e)
		{
			if (this.DetailsPanel.Visible)
			{
				this.DetailsPanel.Visible = false;
				this.InfoBtn.Text = "Program Info";
				pb_0star.Visible = pb_1star.Visible = pb_2star.Visible = pb_3star.Visible = pb_4star.Visible = pb_5star.Visible = false;
				return;
			}

			// The button is enabled only when the selected node carries ApplicationData (see
			// tv_AfterSelect), which this cast depends on.
			ApplicationData appData = this.tv.SelectedNode.Tag as ApplicationData;
			if (appData.AppVersion == null)
			{
				AppName.Text = appData.Name;
			}
			else
			{
				AppName.Text = appData.Name + " v." + appData.AppVersion;
			}

			AppDescription.Text = appData.Description;
			AppDownloads.Text = "Downloads: "+appData.Downloads;

			if (appData.Rating=="0")
			{
				this.pb_0star.Location = new Point(AppDescription.Left+AppDescription.Width-pb_0star.Width,AppDownloads.Top+2);
				this.pb_0star.Visible = true;
			}
			else if (appData.Rating=="1")
			{
				this.pb_1star.Location = new Point(AppDescription.Left+AppDescription.Width-pb_1star.Width,AppDownloads.Top+2);
				this.pb_1star.Visible = true;
			}
			else if (appData.Rating=="2")
			{
				this.pb_2star.Location = new Point(AppDescription.Left+AppDescription.Width-pb_2star.Width,AppDownloads.Top+2);
				this.pb_2star.Visible = true;
			}
			else if (appData.Rating=="3")
			{
				this.pb_3star.Location = new Point(AppDescription.Left+AppDescription.Width-pb_3star.Width,AppDownloads.Top+2);
				this.pb_3star.Visible = true;
			}
			else if (appData.Rating=="4")
			{
				this.pb_4star.Location = new Point(AppDescription.Left+AppDescription.Width-pb_4star.Width,AppDownloads.Top+2);
				this.pb_4star.Visible = true;
			}
			else if (appData.Rating=="5")
			{
				this.pb_5star.Location = new Point(AppDescription.Left+AppDescription.Width-pb_5star.Width,AppDownloads.Top+2);
				this.pb_5star.Visible = true;
			}

			this.DetailsPanel.Visible = true;
			this.InfoBtn.Text = "Back";
		}

		/// <summary>
		/// The Info button is enabled only for application nodes, not group nodes.
		/// </summary>
		private void tv_AfterSelect(object sender, TreeViewEventArgs e)
		{
			if(this.tv.SelectedNode.Tag != null && this.tv.SelectedNode.Tag is ApplicationData)
			{
				this.InfoBtn.Enabled = true;
			} 
			else
			{
				this.InfoBtn.Enabled = false;
			}
			

		}

		private void tv_AfterCheck(object sender, TreeViewEventArgs e)
		{
			SetChildTreeNodesChecked(e.Node, e.Node.Checked);
		}

		/// <summary>
		/// Reads three power-off timeouts and takes the smallest positive integer value, capped at
		/// 1000, then returns 90% of it. E.g. 180, 60 and 0 give min(1000, 180, 60) = 60, then 54.
		/// Missing or non-integer values are ignored, so none at all give 900.
		/// </summary>
		private int ShortestTimeoutInterval()
		{
			int interval = 1000;
			RegistryKey key = Registry.LocalMachine.OpenSubKey("SYSTEM\\CurrentControlSet\\Control\\Power");
			object batt = key.GetValue("BattPowerOff");
			object ext = key.GetValue("ExtPowerOff");
			object screen = key.GetValue("ScreenPowerOff");
		
			if (batt is int)
			{
				int _batt = (int)batt;
				if (_batt > 0) interval = Math.Min(interval, _batt);
			}
			if (ext is int)
			{
				int _ext = (int)ext;
				if (_ext > 0) interval = Math.Min(interval, _ext);
			}
			if (screen is int)
			{
				int _screen = (int)screen;
				if (_screen > 0) interval = Math.Min(interval, _screen);
			}
			return interval*9/10;
		}

		private void resetTimer_Tick(object sender, EventArgs e)
		{
			// Each tick resets the system idle timer.
			CoreDLL.SystemIdleTimerReset();
		}

		/// <summary>
		/// Flips the check mark and stores "1" or "0" in the value FrmMain_Load reads at startup.
		/// </summary>
		private void menuPromptForInstall_Click(object sender, EventArgs e)
		{
			RegistryKey key = Registry.LocalMachine.CreateSubKey("Software\\DeviceUpdate");
			if (!this.menuPromptForInstall.Checked)
			{
				this.menuPromptForInstall.Checked = true;
                key.SetValue("UseShellInstall", "1");
			}
			else
			{
				this.menuPromptForInstall.Checked = false;
                key.SetValue("UseShellInstall", "0");
			}
		}

		/// <summary>
		/// Same pattern for the startup warning; "1" suppresses the message on the next load.
		/// </summary>
		private void menuSkipStartupWarning_Click(object sender, EventArgs e)
		{
			RegistryKey key = Registry.LocalMachine.CreateSubKey("Software\\DeviceUpdate");
			if (!this.menuSkipStartupWarning.Checked)
			{
				this.menuSkipStartupWarning.Checked = true;
				key.SetValue("SkipStartupWarning", "1");
			}
			else
			{
				this.menuSkipStartupWarning.Checked = false;
				key.SetValue("SkipStartupWarning", "0");
			}
		}
		#region Register
		
		private void DeviceRegister_Click(object sender, EventArgs e)
		{
			FrmDeviceRegister _frmDeviceRegister = new FrmDeviceRegister();
			_frmDeviceRegister.Show();
		}

		/// <summary>
		/// Sends the device's unique ID and shows the server's reply text as is.
		/// </summary>
		private void mnuCheckRegistration_Click(object sender, EventArgs e)
		{
			string deviceId = CoreDLL.GetUniqueID();
			string result = FileDownloadManager.DownloadToString("http://www.deviceupdate.example/deviceupdate/client/registration-check.pl?deviceid=" + deviceId);
			MessageBox.Show(result,"Registration Check",MessageBoxButtons.OK,MessageBoxIcon.None);
		}
		#endregion

		private void mnuForceAutoInstall_Click(object sender, EventArgs e)
		{
			FrmAutoInstall _frmAutoInstall = new FrmAutoInstall();
			_frmAutoInstall.Show();
		}
	}
}
