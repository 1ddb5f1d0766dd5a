/*
 * Main window: it fills the login and folder boxes from saved settings and, while the licence is
 * not agreed, stays disabled until a licence window closes. A successful login is kept and saved,
 * and it enables search. Each search lists AudioFile items that share one stop flag and report
 * progress here. Download hands the checked items to a worker thread, which touches controls only
 * through BeginInvoke. Stop and closing set the shared flag, and closing also waits for the
 * worker.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
namespace VKMD
{
	public class FrmMain : Form
	{
		private const int SEARCHLIMIT = 350;
		private Settings _settings = Settings.Default;
		private VKLogin _login;
		/// <summary>
		/// Shared by the download loop and every listed AudioFile, so the Stop button and closing
		/// reach both through one flag.
		/// </summary>
		private StopThread _stop = new StopThread();
		private Thread _download;
		private Label lblEmail;
		private TextBox txtEmail;
		private Label lblPassword;
		private TextBox txtPassword;
		private Button btnLogin;
		private Button btnAbout;
		private TextBox txtQuery;
		private Button btnSearch;
		private CheckedListBox clbFiles;
		private Label lblFolder;
		private TextBox txtFolder;
		private Button btnFolder;
		private Button btnDownload;
		private Button btnStop;
		private ProgressBar pbDownload;
		private Label lblStatus;
		private FolderBrowserDialog dlgFolder;
		private IContainer components = null;
		public FrmMain()
		{
			this.InitializeComponent();
			this.txtEmail.Text = this._settings.Email;
			this.txtPassword.Text = this._settings.Password;
			this.txtFolder.Text = this._settings.Folder;
		}
		private void FrmMain_Shown(object sender, EventArgs e)
		{
			if (!this._settings.Agreed)
			{
				base.Enabled = false;
				FrmLicence licence = new FrmLicence(ref this._settings, this);
				licence.FormClosed += new FormClosedEventHandler(this.licence_FormClosed);
				licence.Show();
			}
		}
		private void licence_FormClosed(object sender, FormClosedEventArgs e)
		{
			base.Enabled = true;
		}
		private void btnAbout_Click(object sender, EventArgs e)
		{
			new FrmAbout().ShowDialog();
		}
		private void btnLogin_Click(object sender, EventArgs e)
		{
			VKLogin login;
			try
			{
				login = new VKLogin(this.txtEmail.Text, this.txtPassword.Text);
			}
			catch (FormatException ex)
			{
				MessageBox.Show(ex.Message);
				return;
			}
			login.LogIn();
			// Only a successful login replaces _login and is saved, so a failed attempt keeps any
			// earlier session for searching.
			if (login.LoggedIn && !login.Error)
			{
				this._login = login;
				this._settings.Email = login.EMail;
				this._settings.Password = login.Password;
				this._settings.Save();
				this.btnSearch.Enabled = true;
			}
			else
			{
				MessageBox.Show("Не удалось войти. " + login.ErrorDescription);
			}
		}
		private void btnSearch_Click(object sender, EventArgs e)
		{
			VKSearch search = new VKSearch(FrmMain.SEARCHLIMIT, this._login);
			AudioFile[] files = search.Search(this.txtQuery.Text);
			// Cleared before the null check, so a null result leaves an empty list and shows no
			// message.
			this.clbFiles.Items.Clear();
			if (files == null)
			{
				return;
			}
			foreach (AudioFile file in files)
			{
				file.Stop = this._stop;
				file.OnDownloading += new AudioFile.Progressing(this.file_OnDownloading);
				this.clbFiles.Items.Add(file);
			}
			if (search.Error)
			{
				MessageBox.Show(search.ErrorDescription);
			}
		}
		private void btnFolder_Click(object sender, EventArgs e)
		{
			this.dlgFolder.SelectedPath = this.txtFolder.Text;
			if (this.dlgFolder.ShowDialog() == DialogResult.OK)
			{
				this.txtFolder.Text = this.dlgFolder.SelectedPath;
			}
		}
		private void btnDownload_Click(object sender, EventArgs e)
		{
			if (this.txtFolder.Text == string.Empty)
			{
				MessageBox.Show("Выберите папку для сохранения");
				return;
			}
			this._settings.Folder = this.txtFolder.Text;
			this._settings.Save();
			// Copied on the UI thread so the worker never reads the list control.
			AudioFile[] files = new AudioFile[this.clbFiles.CheckedItems.Count];
			this.clbFiles.CheckedItems.CopyTo(files, 0);
			foreach (AudioFile file in files)
			{
				file.Directory = this.txtFolder.Text;
			}
			// Reset first, or an earlier Stop would end this batch before its first file.
			this._stop.Stop = false;
			// Stays disabled until the worker re-enables it, so a second batch cannot be started
			// meanwhile.
			this.btnDownload.Enabled = false;
			this._download = new Thread(new ParameterizedThreadStart(this.DownloadFiles));
			this._download.Start(files);
		}
		private void btnStop_Click(object sender, EventArgs e)
		{
			this._stop.Stop = true;
		}
		private void DownloadFiles(object files)
		{
			foreach (AudioFile file in (AudioFile[])files)
			{
				// Checked only between files; stopping inside a file is left to AudioFile, which
				// holds the same flag.
				if (this._stop.Stop)
				{
					break;
				}
				file.Download();
				// Built on the worker and captured per iteration, so each queued update shows its
				// own file's message.
				string status = file.ToString() + ": " + (file.Error ? file.ErrorDescription : "загружено");
				base.BeginInvoke(new MethodInvoker(delegate
				{
					this.lblStatus.Text = status;
				}));
			}
			base.BeginInvoke(new MethodInvoker(delegate
			{
				this.btnDownload.Enabled = true;
			}));
		}
		/// <summary>
		/// Raised during Download on the worker thread, hence BeginInvoke; percentage must stay
		/// within the bar's default 0 to 100 or setting Value throws.
		/// </summary>
		private void file_OnDownloading(AudioFile sender, int percentage, long completed)
		{
			base.BeginInvoke(new MethodInvoker(delegate
			{
				this.pbDownload.Value = percentage;
			}));
		}
		private void FrmMain_FormClosing(object sender, FormClosingEventArgs e)
		{
			this._stop.Stop = true;
			if (this._download != null)
			{
				// Blocks until the worker ends; with the flag set, its loop stops before the next
				// file.
				this._download.Join();
			}
		}
		protected override void Dispose(bool disposing)
		{
			if (disposing && this.components != null)
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}
		private void InitializeComponent()
		{
			this.lblEmail = new Label();
			this.txtEmail = new TextBox();
			this.lblPassword = new Label();
			this.txtPassword = new TextBox();
			this.btnLogin = new Button();
			this.btnAbout = new Button();
			this.txtQuery = new TextBox();
			this.btnSearch = new Button();
			this.clbFiles = new CheckedListBox();
			this.lblFolder = new Label();
			this.txtFolder = new TextBox();
			this.btnFolder = new Button();
			this.btnDownload = new Button();
			this.btnStop = new Button();
			this.pbDownload = new ProgressBar();
			this.lblStatus = new Label();
			this.dlgFolder = new FolderBrowserDialog();
			base.SuspendLayout();
			this.lblEmail.AutoSize = true;
			this.lblEmail.Location = new Point(12, 15);
			this.lblEmail.Name = "lblEmail";
			this.lblEmail.Size = new Size(39, 13);
			this.lblEmail.TabIndex = 0;
			this.lblEmail.Text = "E-mail:";
			this.txtEmail.Location = new Point(65, 12);
			this.txtEmail.Name = "txtEmail";
			this.txtEmail.Size = new Size(160, 20);
			this.txtEmail.TabIndex = 1;
			this.lblPassword.AutoSize = true;
			this.lblPassword.Location = new Point(235, 15);
			this.lblPassword.Name = "lblPassword";
			this.lblPassword.Size = new Size(48, 13);
			this.lblPassword.TabIndex = 2;
			this.lblPassword.Text = "Пароль:";
			this.txtPassword.Location = new Point(290, 12);
			this.txtPassword.Name = "txtPassword";
			this.txtPassword.Size = new Size(110, 20);
			this.txtPassword.TabIndex = 3;
			this.txtPassword.UseSystemPasswordChar = true;
			this.btnLogin.Location = new Point(412, 10);
			this.btnLogin.Name = "btnLogin";
			this.btnLogin.Size = new Size(75, 23);
			this.btnLogin.TabIndex = 4;
			this.btnLogin.Text = "Войти";
			this.btnLogin.UseVisualStyleBackColor = true;
			this.btnLogin.Click += new EventHandler(this.btnLogin_Click);
			this.btnAbout.Location = new Point(493, 10);
			this.btnAbout.Name = "btnAbout";
			this.btnAbout.Size = new Size(85, 23);
			this.btnAbout.TabIndex = 5;
			this.btnAbout.Text = "О программе";
			this.btnAbout.UseVisualStyleBackColor = true;
			this.btnAbout.Click += new EventHandler(this.btnAbout_Click);
			this.txtQuery.Location = new Point(12, 41);
			this.txtQuery.Name = "txtQuery";
			this.txtQuery.Size = new Size(475, 20);
			this.txtQuery.TabIndex = 6;
			this.btnSearch.Enabled = false;
			this.btnSearch.Location = new Point(493, 39);
			this.btnSearch.Name = "btnSearch";
			this.btnSearch.Size = new Size(85, 23);
			this.btnSearch.TabIndex = 7;
			this.btnSearch.Text = "Найти";
			this.btnSearch.UseVisualStyleBackColor = true;
			this.btnSearch.Click += new EventHandler(this.btnSearch_Click);
			this.clbFiles.CheckOnClick = true;
			this.clbFiles.Location = new Point(12, 70);
			this.clbFiles.Name = "clbFiles";
			this.clbFiles.Size = new Size(566, 214);
			this.clbFiles.TabIndex = 8;
			this.lblFolder.AutoSize = true;
			this.lblFolder.Location = new Point(12, 301);
			this.lblFolder.Name = "lblFolder";
			this.lblFolder.Size = new Size(40, 13);
			this.lblFolder.TabIndex = 9;
			this.lblFolder.Text = "Папка:";
			this.txtFolder.Location = new Point(65, 298);
			this.txtFolder.Name = "txtFolder";
			this.txtFolder.Size = new Size(300, 20);
			this.txtFolder.TabIndex = 10;
			this.btnFolder.Location = new Point(371, 296);
			this.btnFolder.Name = "btnFolder";
			this.btnFolder.Size = new Size(30, 23);
			this.btnFolder.TabIndex = 11;
			this.btnFolder.Text = "...";
			this.btnFolder.UseVisualStyleBackColor = true;
			this.btnFolder.Click += new EventHandler(this.btnFolder_Click);
			this.btnDownload.Location = new Point(412, 296);
			this.btnDownload.Name = "btnDownload";
			this.btnDownload.Size = new Size(75, 23);
			this.btnDownload.TabIndex = 12;
			this.btnDownload.Text = "Скачать";
			this.btnDownload.UseVisualStyleBackColor = true;
			this.btnDownload.Click += new EventHandler(this.btnDownload_Click);
			this.btnStop.Location = new Point(493, 296);
			this.btnStop.Name = "btnStop";
			this.btnStop.Size = new Size(85, 23);
			this.btnStop.TabIndex = 13;
			this.btnStop.Text = "Стоп";
			this.btnStop.UseVisualStyleBackColor = true;
			this.btnStop.Click += new EventHandler(this.btnStop_Click);
			this.pbDownload.Location = new Point(12, 327);
			this.pbDownload.Name = "pbDownload";
			this.pbDownload.Size = new Size(566, 23);
			this.pbDownload.TabIndex = 14;
			this.lblStatus.AutoSize = true;
			this.lblStatus.Location = new Point(12, 358);
			this.lblStatus.Name = "lblStatus";
			this.lblStatus.Size = new Size(0, 13);
			this.lblStatus.TabIndex = 15;
			base.AutoScaleDimensions = new SizeF(6f, 13f);
			base.AutoScaleMode = AutoScaleMode.Font;
			base.ClientSize = new Size(590, 380);
			base.Controls.Add(this.lblStatus);
			base.Controls.Add(this.pbDownload);
			base.Controls.Add(this.btnStop);
			base.Controls.Add(this.btnDownload);
			base.Controls.Add(this.btnFolder);
			base.Controls.Add(this.txtFolder);
			base.Controls.Add(this.lblFolder);
			base.Controls.Add(this.clbFiles);
			base.Controls.Add(this.btnSearch);
			base.Controls.Add(this.txtQuery);
			base.Controls.Add(this.btnAbout);
			base.Controls.Add(this.btnLogin);
			base.Controls.Add(this.txtPassword);
			base.Controls.Add(this.lblPassword);
			base.Controls.Add(this.txtEmail);
			base.Controls.Add(this.lblEmail);
			base.FormBorderStyle = FormBorderStyle.FixedSingle;
			base.MaximizeBox = false;
			base.Name = "FrmMain";
			base.StartPosition = FormStartPosition.CenterScreen;
			this.Text = "VKMusic Downloader";
			base.Shown += new EventHandler(this.FrmMain_Shown);
			base.FormClosing += new FormClosingEventHandler(this.FrmMain_FormClosing);
			base.ResumeLayout(false);
			base.PerformLayout();
		}
	}
}
