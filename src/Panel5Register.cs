/*
 * Registration page: Initialize shows whether Licensing already reports a valid license and puts
 * the focus on the licensee box. Register rejects blank fields, passes the licensee and trimmed
 * key to Licensing.VerifyNewLicense, and on success refreshes the status label before calling the
 * optional OnNotifyRegistration callback.
 */
using System;
using System.Windows.Forms;
using SpecopsSoft.Gui;

namespace EvleTra.ActiveDirectoryJanitor
{
	/// <summary>
	/// Page where a licensee and a license key are entered and checked by Licensing.
	/// </summary>
	internal class Panel5Register : ChildPanel
	{
		private System.Windows.Forms.Label lblWelcome;
		private System.Windows.Forms.Label lblRegistered;
		private System.Windows.Forms.Label lblLicensee;
		private System.Windows.Forms.Label lblKey;
		private System.Windows.Forms.TextBox txtLicensee;
		private System.Windows.Forms.TextBox txtKey;
		private System.Windows.Forms.Button btnRegister;

		public Panel5Register(ChildPanel previousPanel, OnSelectPanel onSelectPanel) : base(previousPanel, onSelectPanel)
		{
			InitializeComponent();
		}

		/// <summary>
		/// Called after a key has been accepted.
		/// </summary>
		public NotifyRegistration OnNotifyRegistration { get; set; }

		public override Theme Theme
		{
			get { return base.Theme; }
			set
			{
				base.Theme = value;
				BackColor = value.LightGray;
				lblWelcome.ForeColor = value.SpecopsGray;
			}
		}

		public override void Initialize()
		{
			lblRegistered.Text = Licensing.LicenseIsOk ? "Registered version" : "Unregistered version";
			txtLicensee.Focus();
		}

		private void btnRegister_Click(object sender, EventArgs e)
		{
			// Whitespace-only input counts as blank; the key is trimmed before checking but the
			// licensee is sent as typed, so " ABC " as a key is checked as "ABC".
			if (txtLicensee.Text.Trim().Length == 0 || txtKey.Text.Trim().Length == 0)
			{
				MessageBox.Show(this.ParentForm, "Please enter the licensee and the license key.", "Register",
					MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}
			// Licensing stores the key only when it matches.
			if (!Licensing.VerifyNewLicense(txtLicensee.Text, txtKey.Text.Trim()))
			{
				MessageBox.Show(this.ParentForm, "The license key is not valid.", "Register",
					MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}
			MessageBox.Show(this.ParentForm, "Thank you for registering.", "Register",
				MessageBoxButtons.OK, MessageBoxIcon.Information);
			// Initialize runs again so the label reads LicenseIsOk anew and shows the registered
			// state before the callback fires.
			Initialize();
			if (OnNotifyRegistration != null)
				OnNotifyRegistration();
		}

		#region Form Designer

		private void InitializeComponent()
		{
			this.lblWelcome = new System.Windows.Forms.Label();
			this.lblRegistered = new System.Windows.Forms.Label();
			this.lblLicensee = new System.Windows.Forms.Label();
			this.lblKey = new System.Windows.Forms.Label();
			this.txtLicensee = new System.Windows.Forms.TextBox();
			this.txtKey = new System.Windows.Forms.TextBox();
			this.btnRegister = new System.Windows.Forms.Button();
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
			this.lblWelcome.Size = new System.Drawing.Size(150, 24);
			this.lblWelcome.TabIndex = 0;
			this.lblWelcome.Text = "Enter license key";
			// 
			// lblRegistered
			// 
			this.lblRegistered.Location = new System.Drawing.Point(24, 56);
			this.lblRegistered.Name = "lblRegistered";
			this.lblRegistered.Size = new System.Drawing.Size(384, 16);
			this.lblRegistered.TabIndex = 1;
			// 
			// lblLicensee
			// 
			this.lblLicensee.Location = new System.Drawing.Point(24, 91);
			this.lblLicensee.Name = "lblLicensee";
			this.lblLicensee.Size = new System.Drawing.Size(80, 16);
			this.lblLicensee.TabIndex = 2;
			this.lblLicensee.Text = "Licensee:";
			// 
			// txtLicensee
			// 
			this.txtLicensee.Location = new System.Drawing.Point(112, 88);
			this.txtLicensee.Name = "txtLicensee";
			this.txtLicensee.Size = new System.Drawing.Size(296, 20);
			this.txtLicensee.TabIndex = 3;
			// 
			// lblKey
			// 
			this.lblKey.Location = new System.Drawing.Point(24, 123);
			this.lblKey.Name = "lblKey";
			this.lblKey.Size = new System.Drawing.Size(80, 16);
			this.lblKey.TabIndex = 4;
			this.lblKey.Text = "License key:";
			// 
			// txtKey
			// 
			this.txtKey.Location = new System.Drawing.Point(112, 120);
			this.txtKey.Name = "txtKey";
			this.txtKey.Size = new System.Drawing.Size(296, 20);
			this.txtKey.TabIndex = 5;
			// 
			// btnRegister
			// 
			this.btnRegister.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnRegister.Location = new System.Drawing.Point(112, 152);
			this.btnRegister.Name = "btnRegister";
			this.btnRegister.Size = new System.Drawing.Size(75, 23);
			this.btnRegister.TabIndex = 6;
			this.btnRegister.Text = "&Register";
			this.btnRegister.Click += new System.EventHandler(this.btnRegister_Click);
			// 
			// Panel5Register
			// 
			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add(this.btnRegister);
			this.Controls.Add(this.txtKey);
			this.Controls.Add(this.lblKey);
			this.Controls.Add(this.txtLicensee);
			this.Controls.Add(this.lblLicensee);
			this.Controls.Add(this.lblRegistered);
			this.Controls.Add(this.lblWelcome);
			this.Name = "Panel5Register";
			this.Size = new System.Drawing.Size(557, 474);
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion
	}
}
