/*
 * Logs into a site over HTTP and downloads audio files, each job doing its work on a worker
 * thread. VKThreadBase owns the thread, a cookie field and the error flag and text; LogIn and
 * Download start the thread and then Join it, so callers block until the work ends and read Error
 * afterwards. VKLogin posts the credentials, checks the redirect and trims the Set-Cookie header;
 * AudioFile sends its inherited cookie field as a header while streaming a file to disk, raising a
 * progress event and polling a shared StopThread flag.
 */
using System;
using System.Threading;
using System.Net;
using System.Text;
using System.IO;
using System.Text.RegularExpressions;
using System.Web;
namespace VKMD
{
	internal class StopThread
	{
		/// <summary>
		/// Volatile so a flag set on another thread is seen by the download loop, which reads it
		/// before each read and before each progress report.
		/// </summary>
		public volatile bool Stop;
	}
	internal abstract class VKThreadBase
	{
		public static string THREADABORTED = "Thread was aborted";
		private Thread _thread;
		protected string _cookie;
		protected bool _error;
		protected string _errDescription;
		public bool Error
		{
			get
			{
				return this._error;
			}
		}
		public string ErrorDescription
		{
			get
			{
				return this._errDescription;
			}
		}
		protected abstract void Run();
		/// <summary>
		/// Thread.Abort raises ThreadAbortException in the worker, which the Run and DownloadFile
		/// handlers turn into the THREADABORTED description.
		/// </summary>
		public void Cancel()
		{
			if (this._thread.IsAlive)
			{
				this._thread.Abort();
			}
		}
		protected void Start()
		{
			this._thread = new Thread(new ThreadStart(this.Run));
			this._thread.Start();
		}
		protected void Join()
		{
			if (this._thread.IsAlive)
			{
				this._thread.Join();
			}
		}
		/// <summary>
		/// Any exception sets _error; an abort gets the fixed THREADABORTED text, anything else
		/// gets its message followed by the stack trace.
		/// </summary>
		protected void occuredException(Exception ex)
		{
			if (ex is ThreadAbortException)
			{
				this._errDescription = VKThreadBase.THREADABORTED;
			}
			else
			{
				this._errDescription = ex.Message + " " + ex.StackTrace;
			}
			this._error = true;
		}
	}
	internal class AudioFile : VKThreadBase
	{
		public delegate void Progressing(AudioFile sender, int percentage, long completed);
		private long _size;
		private long _downloaded;
		private string _path;
		private string _addr;
		public int Host;
		public int UserId;
		public int Duration;
		public string File;
		public string Artist;
		public string Song;
		public string Directory;
		public StopThread Stop;
		/// <summary>
		/// Whole percent of bytes read against Content-Length, e.g. 512000 of 2048000 gives 25.
		/// Returns 0 while no positive size is known, so a response without a length reports 0
		/// throughout.
		/// </summary>
		public int Progress
		{
			get
			{
				if (this._size > 0L)
				{
					return (int)((double)this._downloaded / this._size * 100.0);
				}
				return 0;
			}
		}
		public bool Error
		{
			get
			{
				return this._error;
			}
		}
		/// <summary>
		/// True only once a known, non-zero size has been read in full; a cancel resets _downloaded
		/// to 0, so it then stays false.
		/// </summary>
		public bool Completed
		{
			get
			{
				return (this._size != 0L) && this._downloaded == this._size;
			}
		}
		public event AudioFile.Progressing OnDownloading;
		/// <summary>
		/// Formats Duration as zero-padded mm:ss, e.g. 125 gives 02:05. Minutes drops whole hours,
		/// so 3725 seconds also shows 02:05.
		/// </summary>
		public override string ToString()
		{
			TimeSpan time = new TimeSpan(0, 0, this.Duration);
			string minutes = time.Minutes.ToString();
			string seconds = time.Seconds.ToString();
			if (minutes.Length == 1)
			{
				minutes = "0" + minutes;
			}
			if (seconds.Length == 1)
			{
				seconds = "0" + seconds;
			}
			return this.Artist + " - " + this.Song + " " + minutes + ":" + seconds;
		}
		/// <summary>
		/// Builds the file address from Host, UserId and File, makes a subfolder of Directory named
		/// after today's short date without slashes, picks the target name, then runs DownloadFile
		/// on a worker and waits for it.
		/// </summary>
		public void Download()
		{
			this._addr = "http://cs" + this.Host.ToString() + ".vkontakte.ru/u" + this.UserId.ToString() + "/audio/" + this.File + ".mp3";

			DirectoryInfo dir = new DirectoryInfo(this.Directory);
			DirectoryInfo newD;
			try
			{
				// A folder that already exists is returned rather than recreated, so downloads on
				// one day share it; a failure here sets Error and no thread starts.
				newD = dir.CreateSubdirectory(DateTime.Now.ToShortDateString().Replace("/", ""));
			}
			catch (Exception ex)
			{
				this.occuredException(ex);
				return;
			}
			string file = this.Artist + " - " + this.Song + ".mp3";
			// Any character not allowed in file names in Artist or Song makes the name fall back
			// to the File identifier.
			foreach (char e in Path.GetInvalidFileNameChars())
			{
				if (file.Contains(e.ToString()))
				{
					file = this.File + ".mp3";
					break;
				}
			}
			this._path = newD.FullName + "\\" + file;
			this.Start();
			this.Join();
		}
		protected override void Run()
		{
			try
			{
				this.DownloadFile();
			}
			catch (Exception ex)
			{
				this.occuredException(ex);
			}
		}
		private void DownloadFile()
		{
			this._error = false;
			this._downloaded = 0L;
			HttpWebRequest reqFile = WebRequest.Create(this._addr) as HttpWebRequest;
			reqFile.UserAgent = "Mozilla/5.0 (Windows; U; Windows NT 6.0; en-US; rv:1.9.0.6) Gecko/2009011913 Firefox/3.0.6 (.NET CLR 3.5.30729)";
			reqFile.AllowWriteStreamBuffering = false;
			reqFile.Referer = "http://vkontakte.ru/index.php";
			reqFile.Accept = "text/html,application/xhtml+xml,application/xml;q=0.9,*/*;q=0.8";
			reqFile.Headers["Cookie"] = this._cookie;
			HttpWebResponse resFile = null;
			Stream strm = null;
			FileInfo finfo = null;
			FileStream filer = null;
			try
			{
				resFile = reqFile.GetResponse() as HttpWebResponse;
			}
			catch (WebException ex)
			{
				if (resFile != null)
				{
					resFile.Close();
				}
				this.occuredException(ex);
				return;
			}
			if (resFile.StatusCode != HttpStatusCode.OK)
			{
				this._error = true;
				this._errDescription = "File httpstatuscode: " + resFile.StatusCode.ToString();
				resFile.Close();
			}
			else
			{
				this._size = resFile.ContentLength;
				BufferedStream buffer = null;
				try
				{
					strm = resFile.GetResponseStream();
					finfo = new FileInfo(this._path);
					int i = 1;
					// Avoids overwriting: song.mp3 becomes song1.mp3, then song2.mp3, until a free
					// name is found; Replace acts on every ".mp3" in the path.
					while (finfo.Exists)
					{
						finfo = new FileInfo(this._path.Replace(".mp3", i.ToString() + ".mp3"));
						i++;
					}
					filer = finfo.Create();
					// 35840 bytes, i.e. 35 KiB, is the size of both the read array and the write
					// buffer.
					buffer = new BufferedStream(filer, 35840);
					byte[] buff = new byte[35840];
					int cntReaded = 1;
					// Starts at 1 so the loop runs at least once, and ends when Read returns 0 at
					// end of stream. On a stop the partial file is closed and deleted, and the
					// error text becomes THREADABORTED.
					while (cntReaded > 0)
					{
						if (this.Stop.Stop)
						{
							this._downloaded = 0L;
							this._error = true;
							this._errDescription = VKThreadBase.THREADABORTED;
							buffer.Close();
							strm.Close();
							finfo.Delete();
							break;
						}
						cntReaded = strm.Read(buff, 0, buff.Length);
						this._downloaded += cntReaded;
						buffer.Write(buff, 0, cntReaded);
						buffer.Flush();
						// Raised on the worker thread, so handlers that touch UI controls must
						// marshal back themselves.
						if (!this.Stop.Stop && this.OnDownloading != null)
						{
							this.OnDownloading(this, this.Progress, this._downloaded);
						}
					}
				}
				catch (IOException ex)
				{
					this.occuredException(ex);
				}
				catch (WebException ex)
				{
					this.occuredException(ex);
				}
				catch (ThreadAbortException ex)
				{
					// buffer is assigned only after finfo is resolved, so a non-null buffer means
					// a file was created and can be deleted.
					if (buffer != null)
					{
						buffer.Close();
						finfo.Delete();
					}
					this._downloaded = 0L;
					this.occuredException(ex);
				}
				finally
				{
					if (buffer != null)
					{
						buffer.Close();
					}
					if (filer != null)
					{
						filer.Close();
					}
					if (strm != null)
					{
						strm.Close();
					}
					resFile.Close();
				}
			}
		}
	}
	internal class VKLogin : VKThreadBase
	{
		private const string LOGINADDRESS = "http://vkontakte.ru/login.php";
		private bool _loggedIn;
		private string _email;
		private string _password;
		private Stream _stream;
		public bool LoggedIn
		{
			get
			{
				return this._loggedIn;
			}
		}
		public string Cookie
		{
			get
			{
				return this._cookie;
			}
		}
		public string EMail
		{
			get
			{
				return this._email;
			}
			set
			{
				Regex regex = new Regex("[\\w\\.-]{2,}@[\\w\\.-]*(\\.([a-z]{2,}))$");
				if (regex.IsMatch(value.ToLower()))
				{
					this._email = value;
				}
				else
				{
					throw new FormatException("wrong email");
				}
			}
		}
		public string Password
		{
			get
			{
				return this._password;
			}
			set
			{
				if (value.Length < 6)
				{
					throw new FormatException("wrong password");
				}
				this._password = value;
			}
		}
		/// <summary>
		/// Goes through the EMail and Password setters, so a bad address or a password under six
		/// characters throws FormatException before any thread starts.
		/// </summary>
		public VKLogin(string email, string password)
		{
			this.EMail = email;
			this.Password = password;
		}
		public void LogIn()
		{
			this.Start();
			this.Join();
		}
		protected override void Run()
		{
			try
			{
				this.ProcessLogin();
			}
			catch (ThreadAbortException ex)
			{
				this.occuredException(ex);
			}
		}
		private void ProcessLogin()
		{
			this._error = false;
			string req = "email=" + HttpUtility.UrlEncode(this._email) + "&pass=" + HttpUtility.UrlEncode(this._password);
			byte[] data = Encoding.ASCII.GetBytes(req);
			HttpWebRequest cReq = WebRequest.Create(LOGINADDRESS) as HttpWebRequest;
			cReq.UserAgent = "Mozilla/5.0 (Windows; U; Windows NT 6.0; en-US; rv:1.9.0.6) Gecko/2009011913 Firefox/3.0.6 (.NET CLR 3.5.30729)";
			// Redirects are not followed because success is recognised by the 302 Found answer
			// itself and its Location and Set-Cookie headers.
			cReq.AllowAutoRedirect = false;
			cReq.Referer = "http://www.vkontakte.ru/index.php";
			cReq.ContentType = "application/x-www-form-urlencoded";
			cReq.Method = "POST";
			cReq.ContentLength = data.Length;
			HttpWebResponse cRes = null;
			try
			{
				this._stream = cReq.GetRequestStream();
				this._stream.Write(data, 0, data.Length);
				cRes = cReq.GetResponse() as HttpWebResponse;
			}
			catch (WebException ex)
			{
				this.occuredException(ex);
			}
			catch (ThreadAbortException ex)
			{
				this.occuredException(ex);
			}
			finally
			{
				if (this._stream != null)
				{
					this._stream.Close();
				}
			}
			// After a WebException cRes is still null and _error is set, so the status switch is
			// skipped.
			if (!this._error)
			{
				switch (cRes.StatusCode)
				{
				default:
					this._loggedIn = false;
					this._error = true;
					this._errDescription = "Login httpstatuscode: " + cRes.StatusCode.ToString();
					break;
				case HttpStatusCode.Found:
					this._loggedIn = true;
					this._cookie = cRes.Headers["Set-Cookie"];
					string newLocation = cRes.Headers["Location"];
					// Counts as logged in only when a cookie came back and Location is /id
					// followed by optional digits, e.g. /id12345; otherwise Error is set with no
					// description.
					if (this._cookie == null || !new Regex("^/id([0-9]*)$").IsMatch(newLocation))
					{
						this._loggedIn = false;
						this._error = true;
						break;
					}
					this.TransformCookie();
					break;
				}
			}
			if (cRes != null)
			{
				cRes.Close();
			}
		}
		/// <summary>
		/// Keeps six named parts of the Set-Cookie header and joins them with spaces in a fixed
		/// order; a missing part becomes an empty string and leaves a double space. The lang and
		/// chk parts must be a single digit followed by a semicolon.
		/// </summary>
		private void TransformCookie()
		{
			Regex cLng = new Regex("(?<remixlang>remixlang=\\d;)", RegexOptions.Compiled);
			Regex cChk = new Regex("(?<remixchk>remixchk=\\d;)", RegexOptions.Compiled);
			Regex cMid = new Regex("(?<remixmid>remixmid=\\d+)", RegexOptions.Compiled);
			Regex cEmail = new Regex("(?<remixemail>remixemail=.*?;)", RegexOptions.Compiled);
			Regex cPass = new Regex("(?<remixpass>remixpass=\\w+;)", RegexOptions.Compiled);
			Regex cSid = new Regex("(?<remixsid>remixsid=\\w+;)", RegexOptions.Compiled);
			string mRemixchk = cChk.Match(this._cookie).Groups[0].Value;
			string mRemixlang = cLng.Match(this._cookie).Groups[0].Value;
			string mRemixmid = cMid.Match(this._cookie).Groups[0].Value;
			string mRemixmail = cEmail.Match(this._cookie).Groups[0].Value;
			string mRemixsid = cSid.Match(this._cookie).Groups[0].Value;
			string mRemixpass = cPass.Match(this._cookie).Groups[0].Value;
			this._cookie = mRemixchk + " " + mRemixlang + " " + mRemixmid + " " + mRemixmail + " " + mRemixsid + " " + mRemixpass;
		}
	}
}
