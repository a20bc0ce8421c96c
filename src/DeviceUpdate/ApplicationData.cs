/*
 * Turns an update index XML document into a list of records, one per application element, each
 * holding the text of nine child elements as strings. ParseXml walks those elements and fills
 * every field through Read, which yields the child's inner text, or null when that child is
 * absent.
 */
using System;
using System.Xml;
using System.Collections.Generic;

namespace DeviceUpdate
{
	/// <summary>
	/// An application offered by the update server.
	/// </summary>
	public class ApplicationData
	{
		public string Type;
		public string Name;
		public string AppVersion;
		public string Version;
		public string InstallLink;
		public string Reboot;
		public string Description;
		public string Downloads;
		public string Rating;

		/// <summary>
		/// Reads each &lt;application&gt; of an index, in document order; a missing element stays null.
		/// </summary>
		public static List<ApplicationData> ParseXml(XmlDocument xmlDocument, FrmStatus frmStatus)
		{
			List<ApplicationData> applications = new List<ApplicationData>();
			// GetElementsByTagName matches at any depth in the document, not only direct children
			// of the root.
			foreach (XmlNode node in xmlDocument.GetElementsByTagName("application"))
			{
				ApplicationData appData = new ApplicationData();
				appData.Type = Read(node, "type");
				appData.Name = Read(node, "name");
				appData.AppVersion = Read(node, "appversion");
				appData.Version = Read(node, "version");
				appData.InstallLink = Read(node, "installlink");
				appData.Reboot = Read(node, "reboot");
				appData.Description = Read(node, "description");
				appData.Downloads = Read(node, "downloads");
				appData.Rating = Read(node, "rating");
				applications.Add(appData);
			}
			return applications;
		}

		private static string Read(XmlNode node, string element)
		{
			// The indexer returns the first child element with this name, so a repeated element
			// contributes only its first occurrence.
			XmlNode child = node[element];
			if (child == null)
			{
				return null;
			}
			return child.InnerText;
		}
	}
}
