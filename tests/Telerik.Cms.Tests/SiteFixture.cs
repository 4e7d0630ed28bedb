using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace Telerik.Cms.Tests
{
	/// <summary>
	/// A fresh copy of web/ with the test store (Data/site.xml, Data/users.xml) in its App_Data,
	/// served by web/start on a free port until the tests of the collection end.
	/// </summary>
	public class SiteFixture : IDisposable
	{
		private readonly Process server;

		public SiteFixture() : this(null)
		{
		}

		/// <summary>A copy that <paramref name="prepare"/> changes (web.config, files) before it starts.</summary>
		protected SiteFixture(Action<string> prepare)
		{
			string repo = AppDomain.CurrentDomain.BaseDirectory;
			while (!File.Exists(Path.Combine(repo, "web", "start")))
				repo = Path.GetDirectoryName(repo.TrimEnd(Path.DirectorySeparatorChar));
			this.Root = Path.Combine(Path.GetTempPath(), "cms-site-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(this.Root);
			// cp keeps the symbolic links that give the second casing of a path.
			Process.Start("cp", "-a \"" + Path.Combine(repo, "web") + "/.\" \"" + this.Root + "\"").WaitForExit();
			string data = Path.Combine(repo, "tests", "Telerik.Cms.Tests", "Data");
			if (Directory.Exists(Path.Combine(this.Root, "App_Data")))
				Directory.Delete(Path.Combine(this.Root, "App_Data"), true);
			Directory.CreateDirectory(Path.Combine(this.Root, "App_Data"));
			File.Copy(Path.Combine(data, "site.xml"), Path.Combine(this.Root, "App_Data", "Cms.xml"), true);
			File.Copy(Path.Combine(data, "users.xml"), Path.Combine(this.Root, "App_Data", "Users.xml"), true);
			prepare?.Invoke(this.Root);

			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			this.Port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			// setsid makes the script lead its own process group, so Dispose ends nginx and mono too.
			ProcessStartInfo start = new ProcessStartInfo("setsid", "\"" + Path.Combine(repo, "web", "start") + "\" \"" + this.Root + "\"");
			start.UseShellExecute = false;
			start.RedirectStandardOutput = start.RedirectStandardError = true;
			start.EnvironmentVariables["PORT"] = this.Port.ToString();
			this.server = Process.Start(start);
			StringBuilder log = new StringBuilder();
			this.server.OutputDataReceived += (sender, e) => { lock (log) log.AppendLine(e.Data); };
			this.server.ErrorDataReceived += (sender, e) => { lock (log) log.AppendLine(e.Data); };
			this.server.BeginOutputReadLine();
			this.server.BeginErrorReadLine();

			using (HttpClient client = this.Client())
			{
				for (DateTime end = DateTime.Now.AddMinutes(2); ; Thread.Sleep(500))
				{
					try
					{
						HttpStatusCode status = client.GetAsync("/sitefinity/login.aspx").Result.StatusCode;
						if (status != HttpStatusCode.BadGateway)
							break;
					}
					catch (AggregateException)
					{
					}
					if (DateTime.Now > end || this.server.HasExited)
						throw new InvalidOperationException("The site did not start on port " + this.Port + ":\n" + log);
				}
			}
		}

		/// <summary>The site folder.</summary>
		public string Root { get; }

		public int Port { get; }

		/// <summary>A browser without redirects followed: its own cookies, the site as base address.</summary>
		public HttpClient Client()
		{
			HttpClientHandler handler = new HttpClientHandler { CookieContainer = new CookieContainer(), AllowAutoRedirect = false };
			return new HttpClient(handler) { BaseAddress = new Uri("http://127.0.0.1:" + this.Port), Timeout = TimeSpan.FromMinutes(2) };
		}

		/// <summary>GETs the page and posts its form back with the hidden fields and the given ones.</summary>
		public static HttpResponseMessage PostBack(HttpClient client, string url, IDictionary<string, string> fields)
		{
			string page = client.GetStringAsync(url).Result;
			Dictionary<string, string> form = Form(page, fields);
			return client.PostAsync(url, new FormUrlEncodedContent(form)).Result;
		}

		/// <summary>The given fields, with the hidden fields of <paramref name="page"/>'s form that they leave out.</summary>
		public static Dictionary<string, string> Form(string page, IDictionary<string, string> fields)
		{
			Dictionary<string, string> form = new Dictionary<string, string>(fields);
			foreach (Match hidden in Regex.Matches(page, "<input type=\"hidden\" name=\"([^\"]+)\" id=\"[^\"]*\" value=\"([^\"]*)\""))
				if (!form.ContainsKey(hidden.Groups[1].Value))
					form[hidden.Groups[1].Value] = WebUtility.HtmlDecode(hidden.Groups[2].Value);
			return form;
		}

		/// <summary>Signs in through the login page's Login control.</summary>
		public static HttpResponseMessage SignIn(HttpClient client, string returnUrl, string user, string password)
		{
			return PostBack(client, "/sitefinity/login.aspx?ReturnUrl=" + Uri.EscapeDataString(returnUrl), new Dictionary<string, string>
			{
				{ "Login$UserName", user }, { "Login$Password", password }, { "Login$LoginButton", "Log In" }
			});
		}

		public void Dispose()
		{
			if (!this.server.HasExited)
			{
				Process.Start("kill", "-TERM -- -" + this.server.Id).WaitForExit();
				this.server.WaitForExit(10000);
			}
			Process.Start("rm", "-rf \"" + this.Root + "\"").WaitForExit();
		}
	}

	[CollectionDefinition("Site")]
	public class SiteCollection : ICollectionFixture<SiteFixture>
	{
	}
}
