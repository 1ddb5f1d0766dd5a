/*
 * Builds a fixed-size about dialog of four labels, one of them a link label whose click opens a
 * web page.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
namespace VKMD
{
	public class FrmAbout : Form
	{
		private Label lblAuthor;
		private LinkLabel linkLbl;
		private Label lblLicense;
		private Label lblDate;
		private IContainer components = null;
		public FrmAbout()
		{
			this.InitializeComponent();
		}
		/// <summary>
		/// Wired to LinkClicked in InitializeComponent; Process.Start hands the address to the
		/// system's default handler.
		/// </summary>
		private void linkLbl_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			Process.Start("http://downloader.example");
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
			this.lblAuthor = new Label();
			this.linkLbl = new LinkLabel();
			this.lblLicense = new Label();
			this.lblDate = new Label();
			base.SuspendLayout();
			this.lblAuthor.AutoSize = true;
			this.lblAuthor.Font = new Font("Calibri", 15f, FontStyle.Bold, GraphicsUnit.Pixel, 204);
			this.lblAuthor.Location = new Point(12, 9);
			this.lblAuthor.Name = "lblAuthor";
			this.lblAuthor.Size = new Size(181, 18);
			this.lblAuthor.TabIndex = 0;
			this.lblAuthor.Text = "Автор: Ivan Petrov";
			this.linkLbl.AutoSize = true;
			this.linkLbl.Font = new Font("Tahoma", 10f, FontStyle.Regular, GraphicsUnit.Point, 204);
			this.linkLbl.Location = new Point(12, 36);
			this.linkLbl.Name = "linkLbl";
			this.linkLbl.Size = new Size(145, 17);
			this.linkLbl.TabIndex = 1;
			this.linkLbl.TabStop = true;
			this.linkLbl.Text = "http://downloader.example";
			this.linkLbl.LinkClicked += new LinkLabelLinkClickedEventHandler(this.linkLbl_LinkClicked);
			this.lblLicense.AutoSize = true;
			this.lblLicense.Font = new Font("Tahoma", 9f, FontStyle.Regular, GraphicsUnit.Point, 204);
			this.lblLicense.Location = new Point(12, 62);
			this.lblLicense.Name = "lblLicense";
			this.lblLicense.Size = new Size(91, 14);
			this.lblLicense.TabIndex = 2;
			this.lblLicense.Text = "Лицензия: MIT";
			this.lblDate.AutoSize = true;
			this.lblDate.Location = new Point(207, 63);
			this.lblDate.Name = "lblDate";
			this.lblDate.Size = new Size(65, 13);
			this.lblDate.TabIndex = 3;
			this.lblDate.Text = "01/03/2009";
			base.AutoScaleDimensions = new SizeF(6f, 13f);
			base.AutoScaleMode = AutoScaleMode.Font;
			base.ClientSize = new Size(284, 83);
			base.Controls.Add(this.lblDate);
			base.Controls.Add(this.lblLicense);
			base.Controls.Add(this.linkLbl);
			base.Controls.Add(this.lblAuthor);
			base.FormBorderStyle = FormBorderStyle.FixedDialog;
			base.MaximizeBox = false;
			base.Name = "FrmAbout";
			base.StartPosition = FormStartPosition.CenterScreen;
			this.Text = "О программе";
			base.ResumeLayout(false);
			base.PerformLayout();
		}
	}
}
