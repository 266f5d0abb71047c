// Small working replacement for the image search service that Elrorel's GoogImg talks to (Google Images of its day).
// mono ImageSearch.exe FOLDER [PORT] [PERPAGE]: FOLDER holds one folder a site of image files; listens on 127.0.0.1,
// serves /images?q=... as a results page computed from FOLDER, and /SITE/FILE as that image.
namespace ImageSearch
{
	using System;
	using System.Collections;
	using System.Drawing;
	using System.IO;
	using System.Net;
	using System.Text;

	public class Program
	{
		private const int perSite = 2;

		public static void Main(string[] args)
		{
			string folder = Path.GetFullPath(args[0]);
			int port = args.Length > 1 ? int.Parse(args[1]) : 8080;
			int perPage = args.Length > 2 ? int.Parse(args[2]) : 20;
			HttpListener listener = new HttpListener();
			listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
			listener.Start();
			Console.WriteLine("ImageSearch: serving " + folder + " at http://127.0.0.1:" + port);
			for (;;)
			{
				HttpListenerContext c = listener.GetContext();
				Console.WriteLine(c.Request.Url.PathAndQuery);
				try
				{
					if (c.Request.Url.AbsolutePath == "/images")
						Send(c, "text/html; charset=UTF-8", Encoding.UTF8.GetBytes(ResultsPage(c.Request, folder, perPage)));
					else
						SendImage(c, folder);
				}
				catch (Exception e)
				{
					Console.WriteLine(e.Message);
					c.Response.StatusCode = 500;
				}
				c.Response.Close();
			}
		}

		private static void Send(HttpListenerContext c, string type, byte[] data)
		{
			c.Response.ContentType = type;
			c.Response.ContentLength64 = data.Length;
			c.Response.OutputStream.Write(data, 0, data.Length);
		}

		private static void SendImage(HttpListenerContext c, string folder)
		{
			string[] parts = Uri.UnescapeDataString(c.Request.Url.AbsolutePath).Trim('/').Split('/');
			string path = parts.Length == 2 && parts[0] != ".." && parts[1] != ".." ? Path.Combine(folder, Path.Combine(parts[0], parts[1])) : "";
			string type = ImageType(path);
			if (type == null || !File.Exists(path))
				c.Response.StatusCode = 404;
			else
				Send(c, type, File.ReadAllBytes(path));
		}

		private static string ImageType(string path)
		{
			switch (Path.GetExtension(path).ToLower())
			{
				case ".png": return "image/png";
				case ".jpg": return "image/jpeg";
				case ".gif": return "image/gif";
			}
			return null;
		}

		private static bool SizeWanted(string imgsz, int longer)
		{
			switch (imgsz)
			{
				case "icon": return longer < 150;
				case "xxlarge": return longer >= 1024;
				case "small|medium|large|xlarge": return longer >= 150 && longer < 1024;
			}
			return true;
		}

		private static string ResultsPage(HttpListenerRequest request, string folder, int perPage)
		{
			string q = request.QueryString["q"] == null ? "" : request.QueryString["q"];
			string safe = request.QueryString["safe"];
			string imgsz = request.QueryString["imgsz"];
			int start = request.QueryString["start"] == null ? 0 : int.Parse(request.QueryString["start"]);
			string onlySite = null;
			ArrayList words = new ArrayList();
			foreach (string w in q.ToLower().Split(' '))
			{
				if (w.StartsWith("site:"))
					onlySite = w.Substring(5);
				else if (w.Length > 0)
					words.Add(w);
			}

			// the other parameters go along with the links of the page
			string rest = "";
			foreach (string p in request.Url.Query.TrimStart('?').Split('&'))
			{
				if (p.Length > 0 && !p.StartsWith("q=") && !p.StartsWith("start="))
					rest += "&" + p;
			}

			// every matching image, ordered by site then file name, as {site, file, width, height, bytes}
			ArrayList found = new ArrayList();
			Hashtable perSiteCount = new Hashtable();
			string[] sites = Directory.GetDirectories(folder);
			Array.Sort(sites);
			foreach (string siteDir in sites)
			{
				string site = Path.GetFileName(siteDir);
				if (onlySite != null && site.ToLower() != onlySite)
					continue;
				string[] files = Directory.GetFiles(siteDir);
				Array.Sort(files);
				foreach (string file in files)
				{
					string name = Path.GetFileName(file);
					string text = (name + " " + site).ToLower();
					// Safe filtering here drops only files whose name contains "unsafe" unless
					// safe=off, and words are matched against file and site names only, unlike the
					// real image search, which judges images and their pages.
					bool match = ImageType(file) != null && (safe == "off" || name.ToLower().IndexOf("unsafe") < 0);
					foreach (string w in words)
					{
						if (w.StartsWith("-") ? text.IndexOf(w.Substring(1)) >= 0 : text.IndexOf(w) < 0)
							match = false;
					}
					if (!match)
						continue;
					int width, height;
					using (Image img = Image.FromFile(file))
					{
						width = img.Width;
						height = img.Height;
					}
					if (!SizeWanted(imgsz, Math.Max(width, height)))
						continue;
					int n = perSiteCount[site] == null ? 1 : (int)perSiteCount[site] + 1;
					perSiteCount[site] = n;
					if (onlySite == null && n > perSite)
						continue;
					found.Add(new object[] { site, name, width, height, new FileInfo(file).Length });
				}
			}

			string host = "http://" + request.Url.Authority;
			StringBuilder page = new StringBuilder();
			page.Append("<html><head><title>" + WebUtility.HtmlEncode(q) + " - Image Search</title></head><body>\n");
			for (int i = start; i < found.Count && i < start + perPage; i++)
			{
				object[] r = (object[])found[i];
				string site = (string)r[0], name = (string)r[1];
				int width = (int)r[2], height = (int)r[3];
				long kb = ((long)r[4] + 1023) / 1024;
				string imgurl = host + "/" + site + "/" + name;
				int scale = Math.Max(1, Math.Max(width, height) / 100);
				page.Append("<a href=\"/imgres?imgurl=" + Uri.EscapeDataString(imgurl) + "&imgrefurl=" + Uri.EscapeDataString("http://" + site + "/")
					+ "&h=" + height + "&w=" + width + "&sz=" + kb + "\"><img src=\"" + imgurl + "\" width=" + width / scale + " height=" + height / scale + "></a><br>\n");
				page.Append(name + "<br>" + width + " x " + height + " pixels - " + kb + "k<br><font color=#008000>" + site + "</font><br>\n");
				bool lastOfSite = i + 1 == found.Count || (string)((object[])found[i + 1])[0] != site;
				if (onlySite == null && lastOfSite && (int)perSiteCount[site] > perSite)
					page.Append("<a class=fl href=\"/images?q=" + Uri.EscapeDataString(q + " site:" + site) + rest + "\">[ More results from " + site + " ]</a><br>\n");
			}
			if (start + perPage < found.Count)
				page.Append("<a href=\"/images?q=" + Uri.EscapeDataString(q) + rest + "&start=" + (start + perPage) + "\">Next</a>\n");
			page.Append("</body></html>\n");
			return page.ToString();
		}
	}
}
