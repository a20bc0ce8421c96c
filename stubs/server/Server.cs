// Stand-in for the Device Update server (www.deviceupdate.example and
// updates.example). The program reaches it as its HTTP proxy, so requests for
// either host arrive here and are routed by path alone.
// Usage: server.exe [port] [data folder]; defaults 8089 and the data/ beside it.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Text;
using System.Xml;

static class Server
{
	static XmlDocument catalogue = new XmlDocument();
	static string dataFolder;
	static Dictionary<string, string> registrations = new Dictionary<string, string>();

	static void Main(string[] args)
	{
		string port = args.Length > 0 ? args[0] : "8089";
		dataFolder = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data");
		catalogue.Load(Path.Combine(dataFolder, "catalogue.xml"));
		HttpListener listener = new HttpListener();
		listener.Prefixes.Add("http://*:" + port + "/");
		listener.Start();
		Console.WriteLine("server: listening on port " + port);
		while (true)
		{
			HttpListenerContext context = listener.GetContext();
			try
			{
				Handle(context);
			}
			catch (Exception e)
			{
				Console.Error.WriteLine("server: " + e.Message);
				context.Response.StatusCode = 500;
			}
			context.Response.Close();
		}
	}

	static void Handle(HttpListenerContext context)
	{
		HttpListenerRequest request = context.Request;
		string path = request.Url.AbsolutePath;
		string deviceId = request.QueryString["deviceid"];
		Console.WriteLine("server: " + path + request.Url.Query);
		if (path == "/deviceupdate/client/index.xml.gz")
		{
			string device = request.QueryString["device"];
			XmlDocument index = Index("application[device='" + device.Replace("'", "") + "']");
			if (index.DocumentElement.ChildNodes.Count == 0)
			{
				index.DocumentElement.InnerXml = "<application><type>Unsupported Device</type><name>" + System.Security.SecurityElement.Escape(device) + "</name></application>";
			}
			Send(context, Gzip(Encoding.UTF8.GetBytes(index.OuterXml)));
		}
		else if (path == "/deviceupdate/client/register.pl")
		{
			string email = request.QueryString["email"];
			registrations[deviceId] = email;
			Send(context, "Device " + deviceId + " is now registered to " + email + ".");
		}
		else if (path == "/deviceupdate/client/registration-check.pl")
		{
			if (registrations.ContainsKey(deviceId))
			{
				Send(context, "Device " + deviceId + " is registered to " + registrations[deviceId] + ".");
			}
			else
			{
				Send(context, "Device " + deviceId + " is not registered.");
			}
		}
		else if (path == "/deviceupdate/client/autoinstall.xml")
		{
			if (!registrations.ContainsKey(deviceId))
			{
				Send(context, "Device " + deviceId + " is not registered. Register it first under My Devices.");
				return;
			}
			string picks = "account[@email='" + registrations[deviceId].Replace("'", "") + "']/autoinstall";
			Send(context, Index("application[name=/catalogue/" + picks + "]").OuterXml);
		}
		else if (path.StartsWith("/deviceupdate/files/") && path.EndsWith(".gz"))
		{
			string name = Path.GetFileName(path.Substring(0, path.Length - 3));
			Send(context, Gzip(File.ReadAllBytes(Path.Combine(dataFolder, "files", name))));
		}
		else
		{
			context.Response.StatusCode = 404;
		}
	}

	// The index XML of the catalogue's applications that the XPath step selects.
	static XmlDocument Index(string select)
	{
		XmlDocument index = new XmlDocument();
		index.AppendChild(index.CreateXmlDeclaration("1.0", "utf-8", null));
		index.AppendChild(index.CreateElement("applications"));
		foreach (XmlNode application in catalogue.SelectNodes("/catalogue/" + select))
		{
			XmlNode copy = index.ImportNode(application, true);
			foreach (XmlNode device in copy.SelectNodes("device"))
			{
				copy.RemoveChild(device);
			}
			index.DocumentElement.AppendChild(copy);
		}
		return index;
	}

	static byte[] Gzip(byte[] data)
	{
		MemoryStream buffer = new MemoryStream();
		using (GZipStream gzip = new GZipStream(buffer, CompressionMode.Compress))
		{
			gzip.Write(data, 0, data.Length);
		}
		return buffer.ToArray();
	}

	static void Send(HttpListenerContext context, string text)
	{
		context.Response.ContentType = "text/plain; charset=utf-8";
		Send(context, new UTF8Encoding(false).GetBytes(text));
	}

	static void Send(HttpListenerContext context, byte[] body)
	{
		context.Response.ContentLength64 = body.Length;
		context.Response.OutputStream.Write(body, 0, body.Length);
	}
}
