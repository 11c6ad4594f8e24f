/*
 * Shows an About page with the product version, the registration state and a documentation link,
 * themed like the other wizard panels.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using SpecopsSoft.Gui;

namespace EvleTra.ActiveDirectoryJanitor
{
	internal class Panel4About : ChildPanel
	{
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label lblRegistered;
		private System.Windows.Forms.Label lblVersion;
		private System.Windows.Forms.Label lblWelcome;
		private System.Windows.Forms.LinkLabel linkLabel1;

		public Panel4About(ChildPanel previousPanel, OnSelectPanel onSelectPanel) : base(previousPanel, onSelectPanel)
		{
			InitializeComponent();
		}

		/// <summary>
		/// Applies theme colours to the background, heading and link on top of the base theme.
		/// </summary>
		public override Theme Theme
		{
			get { return base.Theme; }
			set
			{
				base.Theme = value;
				BackColor = value.LightGray;
				lblWelcome.ForeColor = value.SpecopsGray;
				linkLabel1.LinkColor = value.SpecopsGray;
			}
		}

		/// <summary>
		/// Opens the documentation page through the shell, usually in the default browser.
		/// </summary>
		private void linkLabel1_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			Process.Start("http://www.vendor-site.example/web/active-directory-janitor-documentation.aspx");
		}

		private void Panel4About_Load(object sender, EventArgs e)
		{
			lblVersion.Text = Application.ProductVersion;
		}

		/// <summary>
		/// Re-read each time the panel becomes visible, so a registration made while the program
		/// runs shows up without a restart.
		/// </summary>
		private void Panel4About_VisibleChanged(object sender, EventArgs e)
		{
			if (Visible)
			{
				lblRegistered.Text = Licensing.LicenseIsOk ? "Registered version" : "Unregistered version";
			}
		}

		#region Form Designer

		private void InitializeComponent()
		{
			this.lblWelcome = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.lblVersion = new System.Windows.Forms.Label();
			this.linkLabel1 = new System.Windows.Forms.LinkLabel();
			this.lblRegistered = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// lblWelcome
			// 
			this.lblWelcome.AutoSize = true;
			this.lblWelcome.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Regular,
				System.Drawing.GraphicsUnit.Point, ((byte) (0)));
			this.lblWelcome.ForeColor = System.Drawing.Color.FromArgb(((int) (((byte) (100)))), ((int) (((byte) (135)))), ((int) (((byte) (220)))));
			this.lblWelcome.Location = new System.Drawing.Point(16, 16);
			this.lblWelcome.Name = "lblWelcome";
			this.lblWelcome.Size = new System.Drawing.Size(60, 24);
			this.lblWelcome.TabIndex = 39;
			this.lblWelcome.Text = "About";
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(24, 56);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(48, 23);
			this.label2.TabIndex = 42;
			this.label2.Text = "Version:";
			// 
			// lblVersion
			// 
			this.lblVersion.Location = new System.Drawing.Point(72, 56);
			this.lblVersion.Name = "lblVersion";
			this.lblVersion.Size = new System.Drawing.Size(304, 23);
			this.lblVersion.TabIndex = 43;
			// 
			// linkLabel1
			// 
			this.linkLabel1.Location = new System.Drawing.Point(27, 113);
			this.linkLabel1.Name = "linkLabel1";
			this.linkLabel1.Size = new System.Drawing.Size(120, 23);
			this.linkLabel1.TabIndex = 46;
			this.linkLabel1.TabStop = true;
			this.linkLabel1.Text = "www.vendor-site.example";
			this.linkLabel1.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel1_LinkClicked);
			// 
			// lblRegistered
			// 
			this.lblRegistered.Location = new System.Drawing.Point(24, 80);
			this.lblRegistered.Name = "lblRegistered";
			this.lblRegistered.Size = new System.Drawing.Size(384, 16);
			this.lblRegistered.TabIndex = 47;
			// 
			// Panel4About
			// 
			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add(this.lblRegistered);
			this.Controls.Add(this.linkLabel1);
			this.Controls.Add(this.lblVersion);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.lblWelcome);
			this.Name = "Panel4About";
			this.Size = new System.Drawing.Size(557, 474);
			this.Load += new System.EventHandler(this.Panel4About_Load);
			this.VisibleChanged += new System.EventHandler(this.Panel4About_VisibleChanged);
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion
	}
}
