// Stands in for the maker's version-checking client (namespace Specopssoft.VersionChecking). The
// maker's version server is replaced by a small XML document (version.xml) at the URL in the
// program's appSettings key "VersionDocumentUrl"; a relative URL is taken from the program's folder.
using System;
using System.Configuration;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;

namespace Specopssoft.VersionChecking
{
	public class NewVersionInfo
	{
		public Exception Exception { get; set; }
		public bool NewVersionIsAvailable { get; set; }
		public string URL { get; set; }

		public override string ToString()
		{
			return Exception != null ? "Failed: " + Exception.Message : NewVersionIsAvailable + " " + URL;
		}
	}

	public static class NewVersionChecker
	{
		public const string UrlSetting = "VersionDocumentUrl";

		/// <summary>Reads the document (the setting is read anew on each call); any failure is returned in Exception.</summary>
		public static NewVersionInfo CheckForNewVersion(string product, string component, string currentVersion)
		{
			NewVersionInfo info = new NewVersionInfo();
			try
			{
				ConfigurationManager.RefreshSection("appSettings");
				string setting = ConfigurationManager.AppSettings[UrlSetting] ?? "version.xml";
				Uri url = new Uri(new Uri(AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\') + "/"), setting);
				XDocument document;
				using (WebClient client = new WebClient())
					document = XDocument.Parse(client.DownloadString(url));
				XElement newest = document.Root.Elements("product").Where(p => (string)p.Attribute("name") == product)
					.Elements("component").First(c => (string)c.Attribute("name") == component);
				info.NewVersionIsAvailable = ParseVersion((string)newest.Attribute("version")) > ParseVersion(currentVersion);
				info.URL = (string)newest.Attribute("url");
			}
			catch (Exception ex)
			{
				info.Exception = ex;
			}
			return info;
		}

		/// <summary>Checks on a pool thread; the callback runs on the caller's SynchronizationContext, if it has one.</summary>
		public static void CheckForNewVersionAsync(string product, string component, string currentVersion, Action<NewVersionInfo> callback)
		{
			SynchronizationContext context = SynchronizationContext.Current;
			ThreadPool.QueueUserWorkItem(delegate
			{
				NewVersionInfo info = CheckForNewVersion(product, component, currentVersion);
				if (context != null)
					context.Post(delegate { callback(info); }, null);
				else
					callback(info);
			});
		}

		// "1.0.0+4f2c1e" (an informational version with source revision) compares as 1.0.0.
		private static Version ParseVersion(string version)
		{
			return new Version(Regex.Match(version, @"^\d+(\.\d+){1,3}").Value);
		}
	}
}
