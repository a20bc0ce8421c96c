/*
 * Shows an About window whose version line is filled in the constructor from the running
 * assembly's version. The single OK menu item closes it.
 */
using System;
using System.Reflection;
using System.Windows.Forms;

namespace DeviceUpdate
{
	/// <summary>
	/// The program's name, version and site.
	/// </summary>
	public class FrmAbout : System.Windows.Forms.Form
	{
		#region Windows Form Designer generated code

		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.MenuItem mnuOK;
		private System.Windows.Forms.Label lblName;
		private System.Windows.Forms.Label lblVersion;
		private System.Windows.Forms.Label lblSite;

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.mnuOK = new System.Windows.Forms.MenuItem();
			this.lblName = new System.Windows.Forms.Label();
			this.lblVersion = new System.Windows.Forms.Label();
			this.lblSite = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// mainMenu1
			// 
			this.mainMenu1.MenuItems.Add(this.mnuOK);
			// 
			// mnuOK
			// 
			this.mnuOK.Text = "OK";
			this.mnuOK.Click += new System.EventHandler(this.mnuOK_Click);
			// 
			// lblName
			// 
			this.lblName.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Bold);
			this.lblName.Location = new System.Drawing.Point(3, 20);
			this.lblName.Name = "lblName";
			this.lblName.Size = new System.Drawing.Size(234, 24);
			this.lblName.Text = "Device Update";
			// 
			// lblVersion
			// 
			this.lblVersion.Location = new System.Drawing.Point(3, 50);
			this.lblVersion.Name = "lblVersion";
			this.lblVersion.Size = new System.Drawing.Size(234, 20);
			// 
			// lblSite
			// 
			this.lblSite.Location = new System.Drawing.Point(3, 76);
			this.lblSite.Name = "lblSite";
			this.lblSite.Size = new System.Drawing.Size(234, 40);
			this.lblSite.Text = "http://www.deviceupdate.example/deviceupdate";
			// 
			// FrmAbout
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.ClientSize = new System.Drawing.Size(240, 268);
			this.Controls.Add(this.lblSite);
			this.Controls.Add(this.lblVersion);
			this.Controls.Add(this.lblName);
			this.Menu = this.mainMenu1;
			this.MinimizeBox = false;
			this.Name = "FrmAbout";
			this.Text = "About";
			this.ResumeLayout(false);

		}
		#endregion

		public FrmAbout()
		{
			InitializeComponent();
			this.lblVersion.Text = "Version " + Assembly.GetExecutingAssembly().GetName().Version;
		}

		private void mnuOK_Click(object sender, EventArgs e)
		{
			this.Close();
		}
	}
}
