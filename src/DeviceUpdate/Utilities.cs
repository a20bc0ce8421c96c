using System;
using System.IO;
using System.IO.Compression;
using System.Diagnostics;

using Microsoft.Win32;

namespace DeviceUpdate
{
	/// <summary>
	/// Index download, decompression and CAB installs on the device.
	/// </summary>
	public static class Utilities
	{
		/// <summary>
		/// Downloads the gzipped index and returns the path of its decompressed copy.
		/// </summary>
		public static string GetXMLIndex(string url, FrmStatus frmStatus)
		{
			frmStatus.SetLabel1("Downloading index... Please Wait...");
			string indexFile = FileDownloadManager.DownloadTempFile(url);
			DecompressFile(indexFile, frmStatus);
			return indexFile;
		}

		/// <summary>
		/// Replaces a gzip file by its content.
		/// </summary>
		public static void DecompressFile(string path, FrmStatus frmStatus)
		{
			frmStatus.SetLabel1("Decompressing " + Path.GetFileName(path) + "...");
			string tempFile = path + ".tmp";
			using (GZipStream input = new GZipStream(File.OpenRead(path), CompressionMode.Decompress))
			using (FileStream output = File.Create(tempFile))
			{
				byte[] buffer = new byte[4096];
				int read;
				while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
				{
					output.Write(buffer, 0, read);
				}
			}
			File.Delete(path);
			File.Move(tempFile, path);
		}

		/// <summary>
		/// True when the device records the application as installed.
		/// </summary>
		public static bool IsInstalled(string name)
		{
			object instl = GetAppValue(name, "Instl");
			return instl != null && instl.ToString() == "1";
		}

		/// <summary>
		/// True when the offered version is above the one the device records.
		/// </summary>
		public static bool IsNewer(string name, string version)
		{
			object installed = GetAppValue(name, "Version");
			if (installed == null || version == null)
			{
				return false;
			}
			string[] offered = version.Split('.');
			string[] current = installed.ToString().Split('.');
			for (int i = 0; i < Math.Max(offered.Length, current.Length); i++)
			{
				int o = i < offered.Length ? int.Parse(offered[i]) : 0;
				int c = i < current.Length ? int.Parse(current[i]) : 0;
				if (o != c)
				{
					return o > c;
				}
			}
			return false;
		}

		private static object GetAppValue(string name, string value)
		{
			RegistryKey key = Registry.LocalMachine.OpenSubKey("Software\\Apps\\" + name);
			if (key == null)
			{
				return null;
			}
			return key.GetValue(value);
		}

		/// <summary>
		/// Installs a CAB file with the device's wceload and waits for it.
		/// </summary>
		public static void InstallCABFile(string name, string path, FrmStatus frmStatus)
		{
			frmStatus.SetLabel1("Installing " + name + "...");
			RegistryKey key = Registry.LocalMachine.CreateSubKey("Software\\DeviceUpdate");
			string arguments = "\"" + path + "\"";
			if ((string)key.GetValue("UseShellInstall") != "1")
			{
				arguments = "/noui " + arguments;
			}
			ProcessStartInfo startInfo = new ProcessStartInfo("wceload.exe", arguments);
			startInfo.UseShellExecute = false;
			Process.Start(startInfo).WaitForExit();
			frmStatus.IncrementProgress1();
		}
	}
}
