/*
 * Asks for an account e-mail address. Register sends it with the device's id to the server's
 * registration script, shows the server's text answer as is and closes the form. Cancel closes
 * without a request.
 */
using System;
using System.Windows.Forms;

namespace DeviceUpdate
{
	/// <summary>
	/// Registers this device to the user's account on the update server.
	/// </summary>
	public class FrmDeviceRegister : System.Windows.Forms.Form
	{
		#region Windows Form Designer generated code

		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.MenuItem mnuRegister;
		private System.Windows.Forms.MenuItem mnuCancel;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox txtEmail;

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.mnuRegister = new System.Windows.Forms.MenuItem();
			this.mnuCancel = new System.Windows.Forms.MenuItem();
			this.label1 = new System.Windows.Forms.Label();
			this.txtEmail = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// mainMenu1
			// 
			this.mainMenu1.MenuItems.Add(this.mnuRegister);
			this.mainMenu1.MenuItems.Add(this.mnuCancel);
			// 
			// mnuRegister
			// 
			this.mnuRegister.Text = "Register";
			this.mnuRegister.Click += new System.EventHandler(this.mnuRegister_Click);
			// 
			// mnuCancel
			// 
			this.mnuCancel.Text = "Cancel";
			this.mnuCancel.Click += new System.EventHandler(this.mnuCancel_Click);
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(3, 3);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(234, 32);
			this.label1.Text = "E-mail address of your account:";
			// 
			// txtEmail
			// 
			this.txtEmail.Location = new System.Drawing.Point(3, 38);
			this.txtEmail.Name = "txtEmail";
			this.txtEmail.Size = new System.Drawing.Size(234, 21);
			this.txtEmail.TabIndex = 0;
			// 
			// FrmDeviceRegister
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.ClientSize = new System.Drawing.Size(240, 268);
			this.Controls.Add(this.txtEmail);
			this.Controls.Add(this.label1);
			this.Menu = this.mainMenu1;
			this.MinimizeBox = false;
			this.Name = "FrmDeviceRegister";
			this.Text = "Register Device";
			this.ResumeLayout(false);

		}
		#endregion

		public FrmDeviceRegister()
		{
			InitializeComponent();
		}

		private void mnuRegister_Click(object sender, EventArgs e)
		{
			// Blank or whitespace-only input only shows a prompt, and the form stays open for
			// another try.
			if (this.txtEmail.Text.Trim() == "")
			{
				MessageBox.Show("Please enter the e-mail address of your account.", "Register Device");
				return;
			}
			string deviceId = CoreDLL.GetUniqueID();
			// The trimmed address is escaped so that characters such as @ or & keep their meaning
			// inside the query string. The device id is appended unescaped.
			string result = FileDownloadManager.DownloadToString("http://www.deviceupdate.example/deviceupdate/client/register.pl?deviceid=" + deviceId + "&email=" + Uri.EscapeDataString(this.txtEmail.Text.Trim()));
			MessageBox.Show(result, "Register Device", MessageBoxButtons.OK, MessageBoxIcon.None);
			this.Close();
		}

		private void mnuCancel_Click(object sender, EventArgs e)
		{
			this.Close();
		}
	}
}
