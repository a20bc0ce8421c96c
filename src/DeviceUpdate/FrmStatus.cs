/*
 * Status window with a text label and a progress bar that a long-running task drives through these
 * setters. Each setter calls Update so the change is repainted at once, even while the caller
 * keeps the UI thread busy.
 */
using System;
using System.Windows.Forms;

namespace DeviceUpdate
{
	/// <summary>
	/// Shows what a long task is doing while it runs.
	/// </summary>
	public class FrmStatus : System.Windows.Forms.Form
	{
		#region Windows Form Designer generated code

		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ProgressBar progressBar1;

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.label1 = new System.Windows.Forms.Label();
			this.progressBar1 = new System.Windows.Forms.ProgressBar();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(3, 100);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(234, 40);
			this.label1.Text = "Please Wait...";
			// 
			// progressBar1
			// 
			this.progressBar1.Location = new System.Drawing.Point(3, 143);
			this.progressBar1.Name = "progressBar1";
			this.progressBar1.Size = new System.Drawing.Size(234, 20);
			// 
			// FrmStatus
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.ClientSize = new System.Drawing.Size(240, 268);
			this.Controls.Add(this.progressBar1);
			this.Controls.Add(this.label1);
			this.ControlBox = false;
			this.Menu = this.mainMenu1;
			this.MinimizeBox = false;
			this.Name = "FrmStatus";
			this.Text = "Device Update";
			this.ResumeLayout(false);

		}
		#endregion

		public FrmStatus()
		{
			InitializeComponent();
		}

		public void SetLabel1(string text)
		{
			this.label1.Text = text;
			this.label1.Update();
		}

		public void SetProgress1Max(int max)
		{
			this.progressBar1.Maximum = max;
			this.progressBar1.Update();
		}

		public void SetProgress1Current(int current)
		{
			// Values above Maximum are clamped, so extra IncrementProgress1 calls hold at the end:
			// with Maximum 3 and Value 3, Min(4, 3) keeps 3.
			this.progressBar1.Value = Math.Min(current, this.progressBar1.Maximum);
			this.progressBar1.Update();
		}

		public void IncrementProgress1()
		{
			SetProgress1Current(this.progressBar1.Value + 1);
		}
	}
}
