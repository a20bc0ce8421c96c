/*
 * On load, shows a status form, fetches this device's application list from the update server
 * using the device's unique ID, installs each application that is missing or has a newer version,
 * then resets the device. All of this runs on the UI thread inside the Load handler, with
 * Application.DoEvents calls so the status form can repaint between blocking steps. A response
 * that is not XML is shown as a message and nothing is installed. Closing the form also exits the
 * application.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Drawing;
using System.Xml;
using System.Collections.Generic;

namespace DeviceUpdate
{
	/// <summary>
	/// Downloads and installs the applications listed for this device.
	/// </summary>
	public class FrmAutoInstall : System.Windows.Forms.Form
	{
		#region Windows Form Designer generated code

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;

		private System.Windows.Forms.MainMenu mainMenu1;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.SuspendLayout();
            // 
            // FrmAutoInstall
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(240, 268);
            this.ControlBox = false;
            this.MinimizeBox = false;
            this.Name = "FrmAutoInstall";
            this.Text = "Device Update";
            this.Load += new System.EventHandler(this.FrmAutoInstall_Load);
            this.Closed += new System.EventHandler(this.FrmAutoInstall_Closed);
            this.ResumeLayout(false);

		}
        #endregion


		/// <summary>
		/// Used for Parsing the XML Config file
		/// </summary>
		private System.Xml.XmlDocument xmlDocument = new XmlDocument();


		public FrmAutoInstall()
		{
			InitializeComponent();
		}

        private void FrmAutoInstall_Load(object sender, System.EventArgs e)
        {
            FrmStatus frmStatus = new FrmStatus();
            frmStatus.SetProgress1Max(3);
            frmStatus.Show();
            // Lets the status form paint before the blocking device and network calls below.
            Application.DoEvents();

            frmStatus.SetLabel1("Loading autoinstall data... Please Wait...");

            // GetUniqueID throws if the ID query is unsupported or fails; nothing catches it here,
            // so it propagates out of this handler.
            string deviceId = CoreDLL.GetUniqueID();

            string xml = FileDownloadManager.DownloadToString(
                "http://updates.example/deviceupdate/client/autoinstall.xml?deviceid=" + deviceId);

            // Only a response starting with an XML declaration is treated as the install list; any
            // other text is taken as a server message.
            if (xml.StartsWith("<?xml version"))
            {
                // Load the XML file.
                xmlDocument.XmlResolver = null;
                xmlDocument.LoadXml(xml);

                // Parse the XML file.
                List<ApplicationData> applications = 
                    ApplicationData.ParseXml(xmlDocument, frmStatus);

                int numRun = 0;

                // Three progress steps per application, so four applications give a maximum of 12.
                frmStatus.SetProgress1Max(applications.Count * 3);

                // Install any applications required
                foreach (ApplicationData appData in applications)
                {
                    numRun++;

                    bool isInstalled = Utilities.IsInstalled(appData.Name);
                    bool isNewer = Utilities.IsNewer(appData.Name, appData.Version);

                    // Install when the application is absent or the listed version is newer.
                    if (!isInstalled || isNewer)
                    {
                        frmStatus.SetLabel1("Downloading " + appData.Name + " (" + 
                                 numRun + " of " + applications.Count + ")");
                        frmStatus.IncrementProgress1();
                        string tempFile = FileDownloadManager.DownloadTempFile(appData.InstallLink);
                        // The download is renamed to the application name in the same directory,
                        // and any earlier file with that name is deleted first, since File.Move
                        // fails if the destination exists.
                        string renamed = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(tempFile), appData.Name);

                        //Overwrite existing Downloaded file if it exists
                        if (System.IO.File.Exists(renamed))
                            System.IO.File.Delete(renamed);
                        System.IO.File.Move(tempFile, renamed);

                        Utilities.DecompressFile(renamed, frmStatus);
                        Application.DoEvents();

                        Utilities.InstallCABFile(appData.Name, renamed, frmStatus);
                    }

                }
                frmStatus.SetLabel1("Rebooting device....");
                // The reset is requested after the loop even when nothing was installed.
                CoreDLL.ResetPocketPC();

            }
            else if (xml != "")
            {
                // An empty response shows nothing and just exits.
                MessageBox.Show(xml);
            }
            frmStatus.Hide();
            System.Windows.Forms.Application.Exit();
        }

        private void FrmAutoInstall_Closed(object sender, System.EventArgs e)
        {
            // Closing the form ends the whole application.
            System.Windows.Forms.Application.Exit();
        }
	}
}
