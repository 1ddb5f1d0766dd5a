/*
 * Shows a read-only licence text and records the user's yes or no answer in the settings object
 * passed in, saving it at once. Whenever the dialog closes without agreement, it re-enables and
 * closes the main form it was given, so a declined or dismissed licence also ends that form. The
 * text box is filled on Load, after InitializeComponent has created it.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
namespace VKMD
{
	public class FrmLicence : Form
	{
		private Settings _settings;
		private Form _main;
		private TextBox txtMIT;
		private Button btnNo;
		private Button btnYes;
		private Label lblAgree;
		private IContainer components = null;
		/// <summary>
		/// Settings is a class, so the stored field refers to the caller's object and later Agreed
		/// changes act on it; InitializeComponent runs first so the controls exist before anything
		/// else touches them.
		/// </summary>
		public FrmLicence(ref Settings settings, Form main)
		{
			this.InitializeComponent();
			this._settings = settings;
			this._main = main;
		}
		private void frmLicence_Load(object sender, EventArgs e)
		{
			string MIT = "VKMusic Downloader 0.8b" + Environment.NewLine + "Copyright (c) 2009 Петров Иван" + Environment.NewLine + "Данная лицензия разрешает, безвозмездно, лицам, получившим" + Environment.NewLine + "копию данного програмного обеспечения и сопутствующей документации" + Environment.NewLine + "(в дальнейшем именуемыми \"Программное Обеспечение\"), использовать" + Environment.NewLine + "Программное Обеспечение без ограничений, включая неограниченное право" + Environment.NewLine + "на использование, копирование, изменение, добавление, публикицию," + Environment.NewLine + "распространение, сублицензирование и/или продажу копий Программного" + Environment.NewLine + "Обеспечения, также как и лицам, которым предоставляется данное" + Environment.NewLine + "Программное Обеспечение, при соблюдении следующих условий:" + Environment.NewLine + "Вышеупомянутый копирайт и данные условия должны быть включены" + Environment.NewLine + "во все копии или значимые части данного Программного Обеспечения." + Environment.NewLine + "ДАННОЕ ПРОГРАММНОЕ ОБЕСПЕЧЕНИЕ ПРЕДОСТАВЛЯЕТСЯ «КАК ЕСТЬ»," + Environment.NewLine + "БЕЗ ЛЮБОГО ВИДА ГАРАНТИЙ, ЯВНО ВЫРАЖЕННЫХ ИЛИ " + Environment.NewLine + "ПОДРАЗУМЕВАЕМЫХ, ВКЛЮЧАЯ, НО НЕ ОГРАНИЧИВАЯСЬ " + Environment.NewLine + "ГАРАНТИЯМИ ТОВАРНОЙ ПРИГОДНОСТИ, СООТВЕТСТВИЯ " + Environment.NewLine + "ПО ЕГО КОНКРЕТНОМУ НАЗНАЧЕНИЮ И НЕНАРУШЕНИЯ ПРАВ." + Environment.NewLine + "НИ В КАКОМ СЛУЧАЕ АВТОРЫ ИЛИ ПРАВООБЛАДАТЕЛИ НЕ " + Environment.NewLine + "НЕСУТ ОТВЕТСТВЕННОСТИ ПО ИСКАМ О ВОЗМЕЩЕНИИ УЩЕРБА," + Environment.NewLine + "УБЫТКОВ ИЛИ ДРУГИХ ТРЕБОВАНИЙ ПО ДЕЙСТВУЮЩИМ" + Environment.NewLine + "КОНТРАКТАМ, ДЕЛИКТАМ ИЛИ ИНОМУ, ВОЗНИКШИМ ИЗ," + Environment.NewLine + "ИМЕЮЩИМ ПРИЧИНОЙ ИЛИ СВЯЗАННЫМ С ПРОГРАММНЫМ ОБЕСПЕЧЕНИЕМ" + Environment.NewLine + " ИЛИ ИСПОЛЬЗОВАНИЕМ ПРОГРАММНОГО ОБЕСПЕЧЕНИЯ ИЛИ ИНЫМИ" + Environment.NewLine + "ДЕЙСТВИЯМИ С ПРОГРАММНЫМ ОБЕСПЕЧЕНИЕМ.";
			this.txtMIT.Text = MIT;
		}
		private void btnNo_Click(object sender, EventArgs e)
		{
			// Agreed is set before Close because FormClosing reads it to decide whether the main
			// form must close too.
			this._settings.Agreed = false;
			this._settings.Save();
			base.Close();
		}
		private void btnYes_Click(object sender, EventArgs e)
		{
			this._settings.Agreed = true;
			this._settings.Save();
			base.Close();
		}
		private void FrmLicence_FormClosed(object sender, FormClosedEventArgs e)
		{
		}
		private void FrmLicence_FormClosing(object sender, FormClosingEventArgs e)
		{
			// Runs on every close, including the title-bar button, so leaving without pressing Yes
			// keeps Agreed at its stored value; a value already true from an earlier Save lets the
			// main form stay open.
			if (!this._settings.Agreed)
			{
				this._main.Enabled = true;
				this._main.Close();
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
			this.txtMIT = new TextBox();
			this.btnNo = new Button();
			this.btnYes = new Button();
			this.lblAgree = new Label();
			base.SuspendLayout();
			this.txtMIT.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
			this.txtMIT.Font = new Font("Tahoma", 8.25f, FontStyle.Regular, GraphicsUnit.Point, 204);
			this.txtMIT.Location = new Point(12, 12);
			this.txtMIT.Multiline = true;
			this.txtMIT.Name = "txtMIT";
			this.txtMIT.ReadOnly = true;
			this.txtMIT.ScrollBars = ScrollBars.Both;
			this.txtMIT.Size = new Size(476, 381);
			this.txtMIT.TabIndex = 0;
			this.txtMIT.WordWrap = false;
			this.btnNo.Anchor = (AnchorStyles.Bottom | AnchorStyles.Right);
			this.btnNo.Location = new Point(332, 412);
			this.btnNo.Name = "btnNo";
			this.btnNo.Size = new Size(75, 23);
			this.btnNo.TabIndex = 1;
			this.btnNo.Text = "НЕТ";
			this.btnNo.UseVisualStyleBackColor = true;
			this.btnNo.Click += new EventHandler(this.btnNo_Click);
			this.btnYes.Anchor = (AnchorStyles.Bottom | AnchorStyles.Right);
			this.btnYes.Location = new Point(413, 412);
			this.btnYes.Name = "btnYes";
			this.btnYes.Size = new Size(75, 23);
			this.btnYes.TabIndex = 2;
			this.btnYes.Text = "Да";
			this.btnYes.UseVisualStyleBackColor = true;
			this.btnYes.Click += new EventHandler(this.btnYes_Click);
			this.lblAgree.Anchor = AnchorStyles.Bottom;
			this.lblAgree.AutoSize = true;
			this.lblAgree.Location = new Point(12, 396);
			this.lblAgree.Name = "lblAgree";
			this.lblAgree.Size = new Size(322, 13);
			this.lblAgree.TabIndex = 3;
			this.lblAgree.Text = "Если вы принимаете условия лицензии нажмите кнопку \"Да\"";
			base.AutoScaleDimensions = new SizeF(6f, 13f);
			base.AutoScaleMode = AutoScaleMode.Font;
			base.ClientSize = new Size(500, 447);
			base.Controls.Add(this.lblAgree);
			base.Controls.Add(this.btnYes);
			base.Controls.Add(this.btnNo);
			base.Controls.Add(this.txtMIT);
			base.MaximizeBox = false;
			base.MinimizeBox = false;
			base.MinimumSize = new Size(516, 483);
			base.Name = "FrmLicence";
			this.Text = "Лицензия";
			base.TopMost = true;
			base.Load += new EventHandler(this.frmLicence_Load);
			base.FormClosed += new FormClosedEventHandler(this.FrmLicence_FormClosed);
			base.FormClosing += new FormClosingEventHandler(this.FrmLicence_FormClosing);
			base.ResumeLayout(false);
			base.PerformLayout();
		}
	}
}
