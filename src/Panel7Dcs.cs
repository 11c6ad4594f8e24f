using System;
using System.Collections.Generic;
using System.Windows.Forms;
using SpecopsSoft.Gui;

namespace EvleTra.ActiveDirectoryJanitor
{
	/// <summary>
	/// Page choosing which domain controllers of each domain are queried; Apply saves the
	/// choice per domain.
	/// </summary>
	internal class Panel7Dcs : ChildPanel
	{
		private System.Windows.Forms.Label lblWelcome;
		private System.Windows.Forms.TreeView treeDcs;
		private System.Windows.Forms.Button btnApply;
		private bool dirty;
		// Domains whose pending values have been loaded at least once.
		private readonly List<AdjDomain> loadedDomains = new List<AdjDomain>();

		public Panel7Dcs(ChildPanel previousPanel, OnSelectPanel onSelectPanel) : base(previousPanel, onSelectPanel)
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
			treeDcs.BeginUpdate();
			try
			{
				treeDcs.Nodes.Clear();
				foreach (AdjDomain domain in DomainManager.Domains)
				{
					// Pending values are reloaded from Active the first time and after Apply or No.
					bool reload = domain.ResetNewDcValues || !loadedDomains.Contains(domain);
					TreeNode domainNode = new TreeNode(domain.Name);
					domainNode.Tag = domain;
					foreach (AdjDomainController dc in domain.DomainControllers)
					{
						if (reload)
							dc.ActiveNewValue = dc.Active;
						TreeNode dcNode = new TreeNode(dc.Name);
						dcNode.Tag = dc;
						dcNode.Checked = dc.ActiveNewValue;
						domainNode.Nodes.Add(dcNode);
					}
					domain.ResetNewDcValues = false;
					if (!loadedDomains.Contains(domain))
						loadedDomains.Add(domain);
					treeDcs.Nodes.Add(domainNode);
					domainNode.Expand();
				}
			}
			finally
			{
				treeDcs.EndUpdate();
			}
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
				if (result == DialogResult.Yes)
				{
					UpdateSettings();
				}
				else if (result == DialogResult.Cancel)
				{
					okClose = false;
				}
				else
				{
					// No drops the pending values.
					foreach (TreeNode domainNode in treeDcs.Nodes)
						((AdjDomain) domainNode.Tag).ResetNewDcValues = true;
					Dirty = false;
				}
			}
			return okClose;
		}

		void UpdateSettings()
		{
			foreach (TreeNode domainNode in treeDcs.Nodes)
			{
				AdjDomain domain = (AdjDomain) domainNode.Tag;
				foreach (AdjDomainController dc in domain.DomainControllers)
					dc.Active = dc.ActiveNewValue;
				domain.Save();
				domain.ResetNewDcValues = true;
			}
			Dirty = false;
		}

		private void btnApply_Click(object sender, EventArgs e)
		{
			UpdateSettings();
		}

		private void treeDcs_BeforeCheck(object sender, TreeViewCancelEventArgs e)
		{
			// Only the domain controllers have a check box that counts.
			if (!(e.Node.Tag is AdjDomainController))
				e.Cancel = true;
		}

		private void treeDcs_AfterCheck(object sender, TreeViewEventArgs e)
		{
			((AdjDomainController) e.Node.Tag).ActiveNewValue = e.Node.Checked;
			Dirty = true;
		}

		#region Form Designer

		private void InitializeComponent()
		{
			this.lblWelcome = new System.Windows.Forms.Label();
			this.treeDcs = new System.Windows.Forms.TreeView();
			this.btnApply = new System.Windows.Forms.Button();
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
			this.lblWelcome.Size = new System.Drawing.Size(170, 24);
			this.lblWelcome.TabIndex = 0;
			this.lblWelcome.Text = "Domain controllers";
			// 
			// treeDcs
			// 
			this.treeDcs.Anchor = ((System.Windows.Forms.AnchorStyles) ((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
				| System.Windows.Forms.AnchorStyles.Left)
				| System.Windows.Forms.AnchorStyles.Right)));
			this.treeDcs.CheckBoxes = true;
			this.treeDcs.Location = new System.Drawing.Point(24, 56);
			this.treeDcs.Name = "treeDcs";
			this.treeDcs.Size = new System.Drawing.Size(520, 368);
			this.treeDcs.TabIndex = 1;
			this.treeDcs.BeforeCheck += new System.Windows.Forms.TreeViewCancelEventHandler(this.treeDcs_BeforeCheck);
			this.treeDcs.AfterCheck += new System.Windows.Forms.TreeViewEventHandler(this.treeDcs_AfterCheck);
			// 
			// btnApply
			// 
			this.btnApply.Anchor = ((System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.btnApply.Enabled = false;
			this.btnApply.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnApply.Location = new System.Drawing.Point(24, 440);
			this.btnApply.Name = "btnApply";
			this.btnApply.Size = new System.Drawing.Size(75, 23);
			this.btnApply.TabIndex = 2;
			this.btnApply.Text = "&Apply";
			this.btnApply.Click += new System.EventHandler(this.btnApply_Click);
			// 
			// Panel7Dcs
			// 
			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add(this.btnApply);
			this.Controls.Add(this.treeDcs);
			this.Controls.Add(this.lblWelcome);
			this.Name = "Panel7Dcs";
			this.Size = new System.Drawing.Size(557, 474);
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion
	}
}
