/*
 * Edits the SettingsManager values through a tracked Dirty flag. Initialize loads each control and
 * then clears Dirty, because loading raises the same change events that set it. Any edit calls
 * setting_Changed, which sets Dirty and so enables Apply. UpdateSettings writes all values back
 * and clears Dirty; it runs from Apply, or from OkToClose when the user answers Yes to the prompt
 * about unapplied changes.
 */
using System;
using System.Windows.Forms;
using SpecopsSoft.Gui;

namespace EvleTra.ActiveDirectoryJanitor
{
	/// <summary>
	/// Page editing the settings kept by SettingsManager; Apply writes them back.
	/// </summary>
	internal class Panel6Options : ChildPanel
	{
		private System.Windows.Forms.Label lblWelcome;
		private System.Windows.Forms.Label lblThreadCount;
		private System.Windows.Forms.NumericUpDown numThreadCount;
		private System.Windows.Forms.CheckBox chkConnectOffline;
		private System.Windows.Forms.CheckBox chkLogging;
		private System.Windows.Forms.Label lblTraceFile;
		private System.Windows.Forms.CheckBox chkCheckForUpdates;
		private System.Windows.Forms.Label lblInventoryServer;
		private System.Windows.Forms.TextBox txtInventoryServer;
		private System.Windows.Forms.Button btnApply;
		/// <summary>
		/// Backing field for Dirty; use the property instead so the Apply button stays in step with
		/// it.
		/// </summary>
		private bool dirty;

		public Panel6Options(ChildPanel previousPanel, OnSelectPanel onSelectPanel) : base(previousPanel, onSelectPanel)
		{
			InitializeComponent();
		}

		bool Dirty
		{
			get { return dirty; }
			set
			{
				dirty = value;
				btnApply.Enabled = dirty;
			}
		}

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
			// The stored count is clamped to the control's range, 1 to 1000, before it is
			// assigned, e.g. 0 becomes 1 and 5000 becomes 1000.
			numThreadCount.Value = Math.Max(numThreadCount.Minimum, Math.Min(numThreadCount.Maximum, SettingsManager.ThreadCount));
			chkConnectOffline.Checked = SettingsManager.ConnectToOfflineComputers;
			chkLogging.Checked = SettingsManager.Logging;
			lblTraceFile.Text = Program.TraceFile;
			chkCheckForUpdates.Checked = SettingsManager.CheckForUpdates;
			txtInventoryServer.Text = SettingsManager.SpecopsInventoryDatabaseServerName;
			// Loading the controls raised their change events.
			Dirty = false;
		}

		public override bool OkToClose()
		{
			bool okClose = true;

			if (Dirty)
			{
				DialogResult result = MessageBox.Show(this.ParentForm,
					"The options on this page have been changed. Do you wish to apply the changes?.",
					"Apply Changes", MessageBoxButtons.YesNoCancel,
					MessageBoxIcon.Warning);
				// Yes saves and allows closing, No drops the edits and allows closing, and Cancel
				// keeps the page open.
				if (result == DialogResult.Yes)
				{
					UpdateSettings();
				}
				else if (result == DialogResult.Cancel)
				{
					okClose = false;
				}
			}
			return okClose;
		}

		void UpdateSettings()
		{
			// Each setter saves to the registry.
			SettingsManager.ThreadCount = (int) numThreadCount.Value;
			SettingsManager.ConnectToOfflineComputers = chkConnectOffline.Checked;
			SettingsManager.Logging = chkLogging.Checked;
			SettingsManager.CheckForUpdates = chkCheckForUpdates.Checked;
			// The server name is saved trimmed, so a blank entry is stored as an empty string.
			SettingsManager.SpecopsInventoryDatabaseServerName = txtInventoryServer.Text.Trim();
			Dirty = false;
		}

		private void btnApply_Click(object sender, EventArgs e)
		{
			UpdateSettings();
		}

		/// <summary>
		/// Handles the change events of every editable control; the trace file label only displays
		/// text and is not wired to it.
		/// </summary>
		private void setting_Changed(object sender, EventArgs e)
		{
			Dirty = true;
		}

		#region Form Designer

		private void InitializeComponent()
		{
			this.lblWelcome = new System.Windows.Forms.Label();
			this.lblThreadCount = new System.Windows.Forms.Label();
			this.numThreadCount = new System.Windows.Forms.NumericUpDown();
			this.chkConnectOffline = new System.Windows.Forms.CheckBox();
			this.chkLogging = new System.Windows.Forms.CheckBox();
			this.lblTraceFile = new System.Windows.Forms.Label();
			this.chkCheckForUpdates = new System.Windows.Forms.CheckBox();
			this.lblInventoryServer = new System.Windows.Forms.Label();
			this.txtInventoryServer = new System.Windows.Forms.TextBox();
			this.btnApply = new System.Windows.Forms.Button();
			((System.ComponentModel.ISupportInitialize) (this.numThreadCount)).BeginInit();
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
			this.lblWelcome.Size = new System.Drawing.Size(80, 24);
			this.lblWelcome.TabIndex = 0;
			this.lblWelcome.Text = "Settings";
			// 
			// lblThreadCount
			// 
			this.lblThreadCount.Location = new System.Drawing.Point(24, 59);
			this.lblThreadCount.Name = "lblThreadCount";
			this.lblThreadCount.Size = new System.Drawing.Size(160, 16);
			this.lblThreadCount.TabIndex = 1;
			this.lblThreadCount.Text = "Thread count:";
			// 
			// numThreadCount
			// 
			this.numThreadCount.Location = new System.Drawing.Point(192, 56);
			this.numThreadCount.Maximum = new decimal(new int[] {1000, 0, 0, 0});
			this.numThreadCount.Minimum = new decimal(new int[] {1, 0, 0, 0});
			this.numThreadCount.Name = "numThreadCount";
			this.numThreadCount.Size = new System.Drawing.Size(64, 20);
			this.numThreadCount.TabIndex = 2;
			this.numThreadCount.Value = new decimal(new int[] {50, 0, 0, 0});
			this.numThreadCount.ValueChanged += new System.EventHandler(this.setting_Changed);
			// 
			// chkConnectOffline
			// 
			this.chkConnectOffline.Location = new System.Drawing.Point(24, 88);
			this.chkConnectOffline.Name = "chkConnectOffline";
			this.chkConnectOffline.Size = new System.Drawing.Size(384, 20);
			this.chkConnectOffline.TabIndex = 3;
			this.chkConnectOffline.Text = "Connect to offline computers";
			this.chkConnectOffline.CheckedChanged += new System.EventHandler(this.setting_Changed);
			// 
			// chkLogging
			// 
			this.chkLogging.Location = new System.Drawing.Point(24, 116);
			this.chkLogging.Name = "chkLogging";
			this.chkLogging.Size = new System.Drawing.Size(160, 20);
			this.chkLogging.TabIndex = 4;
			this.chkLogging.Text = "Logging";
			this.chkLogging.CheckedChanged += new System.EventHandler(this.setting_Changed);
			// 
			// lblTraceFile
			// 
			this.lblTraceFile.Anchor = ((System.Windows.Forms.AnchorStyles) (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
				| System.Windows.Forms.AnchorStyles.Right)));
			this.lblTraceFile.Location = new System.Drawing.Point(192, 119);
			this.lblTraceFile.Name = "lblTraceFile";
			this.lblTraceFile.Size = new System.Drawing.Size(352, 16);
			this.lblTraceFile.TabIndex = 5;
			// 
			// chkCheckForUpdates
			// 
			this.chkCheckForUpdates.Location = new System.Drawing.Point(24, 144);
			this.chkCheckForUpdates.Name = "chkCheckForUpdates";
			this.chkCheckForUpdates.Size = new System.Drawing.Size(384, 20);
			this.chkCheckForUpdates.TabIndex = 6;
			this.chkCheckForUpdates.Text = "Check for updates";
			this.chkCheckForUpdates.CheckedChanged += new System.EventHandler(this.setting_Changed);
			// 
			// lblInventoryServer
			// 
			this.lblInventoryServer.Location = new System.Drawing.Point(24, 179);
			this.lblInventoryServer.Name = "lblInventoryServer";
			this.lblInventoryServer.Size = new System.Drawing.Size(160, 16);
			this.lblInventoryServer.TabIndex = 7;
			this.lblInventoryServer.Text = "Inventory database server:";
			// 
			// txtInventoryServer
			// 
			this.txtInventoryServer.Location = new System.Drawing.Point(192, 176);
			this.txtInventoryServer.Name = "txtInventoryServer";
			this.txtInventoryServer.Size = new System.Drawing.Size(216, 20);
			this.txtInventoryServer.TabIndex = 8;
			this.txtInventoryServer.TextChanged += new System.EventHandler(this.setting_Changed);
			// 
			// btnApply
			// 
			this.btnApply.Enabled = false;
			this.btnApply.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnApply.Location = new System.Drawing.Point(24, 216);
			this.btnApply.Name = "btnApply";
			this.btnApply.Size = new System.Drawing.Size(75, 23);
			this.btnApply.TabIndex = 9;
			this.btnApply.Text = "&Apply";
			this.btnApply.Click += new System.EventHandler(this.btnApply_Click);
			// 
			// Panel6Options
			// 
			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add(this.btnApply);
			this.Controls.Add(this.txtInventoryServer);
			this.Controls.Add(this.lblInventoryServer);
			this.Controls.Add(this.chkCheckForUpdates);
			this.Controls.Add(this.lblTraceFile);
			this.Controls.Add(this.chkLogging);
			this.Controls.Add(this.chkConnectOffline);
			this.Controls.Add(this.numThreadCount);
			this.Controls.Add(this.lblThreadCount);
			this.Controls.Add(this.lblWelcome);
			this.Name = "Panel6Options";
			this.Size = new System.Drawing.Size(557, 474);
			((System.ComponentModel.ISupportInitialize) (this.numThreadCount)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion
	}
}
