// Local stand-in for the vkontakte.ru site: answers login.php, audiosearch.php, audio.php and the
// csN.vkontakte.ru mp3 addresses from vk-data.txt, for the requests that reach it through http_proxy.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
namespace VkStub
{
	public class VkStub
	{
		private HttpListener _listener = new HttpListener();
		// The lines of vk-data.txt split by tabs: account, e-mail, password, user id;
		// track, owner user id, server, file id, duration, artist, title, size.
		private List<string[]> _accounts = new List<string[]>();
		private List<string[]> _tracks = new List<string[]>();
		private List<string> _sessions = new List<string>();
		public static void Main(string[] args)
		{
			int port = args.Length > 0 ? int.Parse(args[0]) : 8080;
			new VkStub(port).Start();
			Console.WriteLine("vkontakte.ru stand-in listens on port " + port);
			Thread.Sleep(Timeout.Infinite);
		}
		public VkStub(int port)
		{
			this._listener.Prefixes.Add("http://*:" + port + "/");
			foreach (string line in File.ReadAllLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "vk-data.txt"), Encoding.UTF8))
			{
				string[] fields = line.Split('\t');
				if (fields[0] == "account")
				{
					this._accounts.Add(fields);
				}
				else if (fields[0] == "track")
				{
					this._tracks.Add(fields);
				}
			}
		}
		public void Start()
		{
			this._listener.Start();
			Thread thread = new Thread(new ThreadStart(this.Listen));
			thread.IsBackground = true;
			thread.Start();
		}
		public void Stop()
		{
			this._listener.Close();
		}
		private void Listen()
		{
			while (this._listener.IsListening)
			{
				HttpListenerContext context;
				try
				{
					context = this._listener.GetContext();
				}
				catch (Exception)
				{
					return;
				}
				ThreadPool.QueueUserWorkItem(new WaitCallback(this.Answer), context);
			}
		}
		private void Answer(object state)
		{
			HttpListenerRequest request = ((HttpListenerContext)state).Request;
			HttpListenerResponse response = ((HttpListenerContext)state).Response;
			try
			{
				string page = request.Url.Host + request.Url.AbsolutePath;
				Match mp3 = Regex.Match(page, "^cs(\\d+)\\.vkontakte\\.ru/u(\\d+)/audio/(\\w+)\\.mp3$");
				if (mp3.Success)
				{
					this.SendTrack(response, mp3);
				}
				else if (page == "vkontakte.ru/login.php")
				{
					this.LogIn(VkStub.ReadForm(request), response);
				}
				else if (page == "vkontakte.ru/audiosearch.php" || page == "vkontakte.ru/audio.php")
				{
					this.ListTracks(request, response);
				}
				else
				{
					response.StatusCode = 404;
				}
			}
			catch (Exception ex)
			{
				// A download that the program stops ends the connection while the track is sent.
				Console.WriteLine(request.RawUrl + ": " + ex.Message);
			}
			finally
			{
				try
				{
					response.Close();
				}
				catch (Exception)
				{
				}
			}
		}
		private static NameValueCollection ReadForm(HttpListenerRequest request)
		{
			using (StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8))
			{
				return HttpUtility.ParseQueryString(reader.ReadToEnd(), Encoding.UTF8);
			}
		}
		private void LogIn(NameValueCollection form, HttpListenerResponse response)
		{
			response.StatusCode = 302;
			string[] account = this._accounts.Find(a => string.Equals(a[1], form["email"], StringComparison.OrdinalIgnoreCase) && a[2] == form["pass"]);
			if (account == null)
			{
				response.RedirectLocation = "/login.php?m=1";
				return;
			}
			string sid = Guid.NewGuid().ToString("N");
			lock (this._sessions)
			{
				this._sessions.Add(sid);
			}
			string pass = BitConverter.ToString(MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(account[2]))).Replace("-", "").ToLowerInvariant();
			response.RedirectLocation = "/id" + account[3];
			foreach (string cookie in new string[] { "remixchk=5", "remixlang=0", "remixmid=" + account[3], "remixemail=" + HttpUtility.UrlEncode(account[1]), "remixpass=" + pass, "remixsid=" + sid })
			{
				response.AppendHeader("Set-Cookie", cookie + "; path=/");
			}
		}
		private void ListTracks(HttpListenerRequest request, HttpListenerResponse response)
		{
			Match sid = Regex.Match(request.Headers["Cookie"] ?? string.Empty, "remixsid=(\\w+)");
			lock (this._sessions)
			{
				if (!sid.Success || !this._sessions.Contains(sid.Groups[1].Value))
				{
					response.StatusCode = 302;
					response.RedirectLocation = "/login.php";
					return;
				}
			}
			NameValueCollection form = VkStub.ReadForm(request);
			List<string[]> found;
			int offset;
			if (request.Url.AbsolutePath == "/audio.php")
			{
				found = this._tracks.FindAll(t => t[1] == form["id"]);
				offset = int.Parse(form["offset"]);
			}
			else
			{
				string[] words = (form["q"] ?? string.Empty).ToLowerInvariant().Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
				found = this._tracks.FindAll(t => Array.TrueForAll(words, w => (t[5] + " " + t[6]).ToLowerInvariant().Contains(w)));
				offset = int.Parse(form["st"]);
			}
			StringBuilder page = new StringBuilder("<div class=\"summary\">Найдено " + found.Count + " аудиозаписей</div>\n");
			for (int row = offset; row < found.Count && row < offset + 100; row++)
			{
				string[] t = found[row];
				page.AppendFormat("<div class=\"audioRow\"><a href=\"#\" onclick=\"return operate({0},{1},{2},'{3}',{4});\">&gt;</a> <b id=\"performer{0}\">{5}</b> - <span id=\"title{0}\">{6}</span></div>\n", row + 1, t[2], t[1], t[3], t[4], t[5], t[6]);
			}
			byte[] data = Encoding.UTF8.GetBytes(page.ToString());
			response.ContentType = "text/html; charset=utf-8";
			response.ContentLength64 = data.Length;
			response.OutputStream.Write(data, 0, data.Length);
		}
		private void SendTrack(HttpListenerResponse response, Match address)
		{
			string[] track = this._tracks.Find(t => t[2] == address.Groups[1].Value && t[1] == address.Groups[2].Value && t[3] == address.Groups[3].Value);
			if (track == null)
			{
				response.StatusCode = 404;
				return;
			}
			// Unlike a real audio file, the body only repeats the characters of the file id up to
			// the size listed in the data file.
			byte[] data = new byte[int.Parse(track[7])];
			for (int i = 0; i < data.Length; i++)
			{
				data[i] = (byte)track[3][i % track[3].Length];
			}
			response.ContentType = "audio/mpeg";
			response.ContentLength64 = data.Length;
			// Sent in pieces with a pause, so that the progress and the stop of a download can be seen.
			for (int sent = 0; sent < data.Length; sent += 32768)
			{
				response.OutputStream.Write(data, sent, Math.Min(32768, data.Length - sent));
				Thread.Sleep(20);
			}
		}
	}
}
