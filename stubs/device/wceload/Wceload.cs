// Stand-in for the device's wceload.exe, the Windows Mobile CAB installer:
// `wceload [/noui] <file>` records the file's name as installed in the device's
// registry (HKLM\Software\Apps\<name>, Instl = 1) and deletes the file, as the
// device does after an install.
using System;
using System.IO;

using Microsoft.Win32;

static class Wceload
{
	static int Main(string[] args)
	{
		if (args.Length == 0)
		{
			Console.Error.WriteLine("usage: wceload [/noui] <file>");
			return 1;
		}
		string file = args[args.Length - 1];
		if (!File.Exists(file))
		{
			Console.Error.WriteLine("wceload: " + file + " not found");
			return 1;
		}
		string name = Path.GetFileName(file);
		RegistryKey key = Registry.LocalMachine.CreateSubKey("Software\\Apps\\" + name);
		key.SetValue("Instl", 1);
		key.Close();
		File.Delete(file);
		Console.WriteLine("wceload: installed " + name);
		return 0;
	}
}
