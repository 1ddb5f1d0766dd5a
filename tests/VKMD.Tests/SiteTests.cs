/*
 * Runs VKMD's login, search and download against the stub site. SiteFixture starts one VkStub per
 * test class on a free loopback port and makes it the default web proxy, so web requests that use
 * the default proxy reach it. Expected counts, sizes and names come from the stub's data file.
 * Download tests work in fresh temporary folders and delete them afterwards.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace VKMD.Tests
{
	public class SiteFixture : IDisposable
	{
		private VkStub.VkStub _site;

		public SiteFixture()
		{
			TcpListener free = new TcpListener(IPAddress.Loopback, 0);
			free.Start();
			// Port 0 lets the system pick a free port; the listener is stopped again so the stub
			// can take it.
			int port = ((IPEndPoint)free.LocalEndpoint).Port;
			free.Stop();
			this._site = new VkStub.VkStub(port);
			this._site.Start();
			// A proxy receives the full address, and the stub routes each request by its host and
			// path.
			WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + port + "/");
		}

		public void Dispose()
		{
			this._site.Stop();
		}
	}

	public class SiteTests : IClassFixture<SiteFixture>
	{
		private static string NewFolder()
		{
			return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
		}

		private static VKLogin LogIn()
		{
			VKLogin login = new VKLogin("ivan.petrov@mail.ru", "qwerty123");
			login.LogIn();
			return login;
		}

		[Fact]
		public void WindowLogsInSearchesAndDownloads()
		{
			// The window saves all four settings, so the originals are put back and saved in
			// finally.
			bool agreed = Settings.Default.Agreed;
			string email = Settings.Default.Email;
			string password = Settings.Default.Password;
			string saved = Settings.Default.Folder;
			string folder = SiteTests.NewFolder();
			try
			{
				Settings.Default.Agreed = false;
				FrmMain main = LicenceTests.Show();
				LicenceTests.Click("btnYes");
				main.Controls["txtEmail"].Text = "ivan.petrov@mail.ru";
				main.Controls["txtPassword"].Text = "qwerty123";
				((Button)main.Controls["btnLogin"]).PerformClick();
				Assert.Equal("qwerty123", Settings.Default.Password);
				// An id= query lists that user's tracks, as IdQueryListsThatUsersTracks also
				// checks.
				main.Controls["txtQuery"].Text = "id=1001";
				((Button)main.Controls["btnSearch"]).PerformClick();
				CheckedListBox files = (CheckedListBox)main.Controls["clbFiles"];
				Assert.Equal(4, files.Items.Count);
				files.SetItemChecked(0, true);
				main.Controls["txtFolder"].Text = folder;
				((Button)main.Controls["btnDownload"]).PerformClick();
				// Polls for up to 15 seconds (300 × 50 ms), pumping messages so the worker's
				// BeginInvoke updates run and Download is re-enabled.
				for (int i = 0; i < 300 && !main.Controls["btnDownload"].Enabled; i++)
				{
					Thread.Sleep(50);
					Application.DoEvents();
				}
				Assert.Equal("Кино - Группа крови 04:05: загружено", main.Controls["lblStatus"].Text);
				Assert.Equal(100, ((ProgressBar)main.Controls["pbDownload"]).Value);
				// Searched in subfolders because the track lands in a dated folder.
				Assert.Single(Directory.GetFiles(folder, "Кино - Группа крови.mp3", SearchOption.AllDirectories));
				main.Close();
			}
			finally
			{
				Settings.Default.Agreed = agreed;
				Settings.Default.Email = email;
				Settings.Default.Password = password;
				Settings.Default.Folder = saved;
				Settings.Default.Save();
				Directory.Delete(folder, true);
			}
		}

		[Fact]
		public void RightLoginGivesSessionCookie()
		{
			VKLogin login = SiteTests.LogIn();
			Assert.True(login.LoggedIn);
			Assert.False(login.Error);
			// The stub sets remixmid before remixsid, which is the order this pattern needs.
			Assert.Matches("remixmid=1001 .*remixsid=\\w+;", login.Cookie);
		}

		[Fact]
		public void WrongLoginsFail()
		{
			VKLogin login = new VKLogin("ivan.petrov@mail.ru", "wrong-password");
			login.LogIn();
			Assert.False(login.LoggedIn);
			Assert.True(login.Error);
			// A wrong password gives an error with no description; a malformed e-mail or a
			// five-letter password is rejected by the constructor.
			Assert.Null(login.ErrorDescription);
			Assert.Throws<FormatException>(() => new VKLogin("ivan.petrov", "qwerty123"));
			Assert.Throws<FormatException>(() => new VKLogin("ivan.petrov@mail.ru", "qwert"));
		}

		[Fact]
		public void SearchFindsMatchingTracks()
		{
			VKLogin login = SiteTests.LogIn();
			// The stub matches every word case-insensitively within artist and title, so only one
			// track fits; its 245 seconds show as 04:05 (4 × 60 + 5).
			AudioFile[] files = new VKSearch(350, login).Search("кино КРОВИ");
			AudioFile file = Assert.Single(files);
			Assert.Equal("Кино", file.Artist);
			Assert.Equal("Группа крови", file.Song);
			Assert.Equal(245, file.Duration);
			Assert.Equal(501, file.Host);
			Assert.Equal(1001, file.UserId);
			Assert.Equal("a3f9c1e2", file.File);
			Assert.Equal("Кино - Группа крови 04:05", file.ToString());
			Assert.Equal(2, new VKSearch(350, login).Search("muse").Length);
			Assert.Null(new VKSearch(350, login).Search(string.Empty));
		}

		[Fact]
		public void IdQueryListsThatUsersTracks()
		{
			AudioFile[] files = new VKSearch(350, SiteTests.LogIn()).Search("id=1002");
			Assert.Equal(4, files.Length);
			Assert.All(files, f => Assert.Equal(1002, f.UserId));
		}

		[Fact]
		public void SearchWithoutLoginEndsInError()
		{
			// LogIn is never called, so no session cookie is sent and the stub redirects to its
			// login page; the search returns an empty array with Error set.
			VKSearch search = new VKSearch(350, new VKLogin("ivan.petrov@mail.ru", "qwerty123"));
			Assert.Empty(search.Search("muse"));
			Assert.True(search.Error);
		}

		private static AudioFile Find(string query, string folder)
		{
			AudioFile file = Assert.Single(new VKSearch(350, SiteTests.LogIn()).Search(query));
			file.Directory = folder;
			// Each file gets its own StopThread, as the form would give it, so Download can run
			// outside a window.
			file.Stop = new StopThread();
			return file;
		}

		[Fact]
		public void DownloadWritesTrackIntoDatedFolder()
		{
			string folder = SiteTests.NewFolder();
			// The current short date with slashes removed, so the folder name depends on the
			// culture.
			string dated = Path.Combine(folder, DateTime.Now.ToShortDateString().Replace("/", ""));
			try
			{
				AudioFile file = SiteTests.Find("группа крови", folder);
				int progress = 0;
				file.OnDownloading += (sender, percentage, completed) => progress = percentage;
				file.Download();
				Assert.False(file.Error);
				Assert.True(file.Completed);
				Assert.Equal(100, progress);
				byte[] bytes = File.ReadAllBytes(Path.Combine(dated, "Кино - Группа крови.mp3"));
				// The stub's track is this many bytes cycling through the file id, so the whole
				// body must arrive unchanged.
				Assert.Equal(1960000, bytes.Length);
				for (int i = 0; i < bytes.Length; i++)
				{
					Assert.Equal((byte)"a3f9c1e2"[i % 8], bytes[i]);
				}

				// Downloading the same track again adds a 1 to the name rather than overwriting.
				file.Download();
				Assert.True(file.Completed);
				Assert.True(File.Exists(Path.Combine(dated, "Кино - Группа крови1.mp3")));

				SiteTests.Find("night/day", folder).Download();
				// This track's name contains a slash, and the test expects it to be saved under
				// its file id.
				Assert.True(File.Exists(Path.Combine(dated, "d4b6f2a7.mp3")));

				// A file where the folder should be, then a folder where the track should be: each
				// download ends in an error with its response closed, or the third gets no connection.
				AudioFile blocked = SiteTests.Find("hysteria", Path.Combine(dated, "d4b6f2a7.mp3"));
				blocked.Download();
				Assert.True(blocked.Error);
				blocked.Directory = folder;
				string track = Path.Combine(dated, "Muse - Hysteria.mp3");
				Directory.CreateDirectory(track);
				for (int i = 0; i < 2; i++)
				{
					blocked.Download();
					Assert.True(blocked.Error);
				}
				Directory.Delete(track);
				// Once the folder is gone, the same AudioFile succeeds, so earlier errors leave it
				// reusable.
				blocked.Download();
				Assert.True(blocked.Completed);
			}
			finally
			{
				Directory.Delete(folder, true);
			}
		}

		[Fact]
		public void StopEndsDownloadWithoutFile()
		{
			string folder = SiteTests.NewFolder();
			try
			{
				AudioFile file = SiteTests.Find("hysteria", folder);
				// Sets the flag at the first progress report, which ends the download mid-track
				// and leaves no file, not even a partial one.
				file.OnDownloading += (sender, percentage, completed) => sender.Stop.Stop = true;
				file.Download();
				Assert.True(file.Error);
				Assert.Equal("Thread was aborted", file.ErrorDescription);
				Assert.Empty(Directory.GetFiles(folder, "*", SearchOption.AllDirectories));
			}
			finally
			{
				Directory.Delete(folder, true);
			}
		}
	}
}
