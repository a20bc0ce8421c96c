using System;
using System.IO;
using System.Net;
using System.Text;

namespace DeviceUpdate
{
	/// <summary>
	/// Fetches files and answers from the update server.
	/// </summary>
	public static class FileDownloadManager
	{
		/// <summary>
		/// Saves the response in a new temporary file and returns its path.
		/// </summary>
		public static string DownloadTempFile(string url)
		{
			string tempFile = Path.GetTempFileName();
			new WebClient().DownloadFile(url, tempFile);
			return tempFile;
		}

		/// <summary>
		/// Returns the response as text.
		/// </summary>
		public static string DownloadToString(string url)
		{
			WebClient client = new WebClient();
			client.Encoding = Encoding.UTF8;
			return client.DownloadString(url);
		}
	}
}
