using System;
using System.Windows.Forms;

namespace DeviceUpdate
{
	/// <summary>
	/// The program's start.
	/// </summary>
	public static class Program
	{
		[STAThread]
		static void Main()
		{
			Application.Run(new FrmMain());
		}
	}
}
