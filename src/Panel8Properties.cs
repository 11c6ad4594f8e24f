/*
 * Shows a wizard page where the user picks which scan properties to collect, sorted into four
 * checked lists by how costly each property is to gather. Each time the page becomes visible, the
 * lists are refilled from the current scan operation's properties, and any check change marks the
 * page dirty. Back, Start scanning and Apply copy the check states onto the ScanProperty objects
 * and write the settings to the registry. OkToClose asks before pending changes are dropped.
 * Resizing shares the inner panel's width evenly among the lists.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Windows.Forms;
using System.DirectoryServices;

using SpecopsSoft;
using SpecopsSoft.Gui;
using Xceed.Grid;
using Xceed.SmartUI;

namespace EvleTra.ActiveDirectoryJanitor
{
	internal class Panel8Properties :  ChildPanel
	{
		#region Fields (19) 

		private System.Windows.Forms.Button btnApply;
		private System.Windows.Forms.CheckedListBox chkBoxAD;
		private System.Windows.Forms.CheckedListBox chkBoxClient;
		private System.Windows.Forms.CheckedListBox chkBoxDC;
		private System.Windows.Forms.CheckedListBox chkBoxNet;
		private System.Windows.Forms.ToolTip toolTip1;
		private System.Windows.Forms.Label lblDC;
		private System.Windows.Forms.Label lblNet;
		private SpecopsSoft.Gui.ImageLink imageLink1;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;
		/// <summary>
		/// True once a check has changed since the last load or apply; the link handlers read and
		/// clear it directly, bypassing the Dirty setter.
		/// </summary>
		private bool dirty;
		private System.Windows.Forms.Label lblAD;
		private System.Windows.Forms.Label lblClient;
		private SpecopsSoft.Gui.ImageLink mainLinkScan2;
		private System.Windows.Forms.Label lblWelcome;
		private System.Windows.Forms.Panel pnlPick1;
		private System.Windows.Forms.Label label1;
		private TextBox txtHelp;
		private Panel panel5;

		#endregion Fields 

		#region Constructors (1) 

		public Panel8Properties(ChildPanel previousPanel, OnSelectPanel onSelectPanel) : base(previousPanel, onSelectPanel)
		{
			InitializeComponent();

			// Matching the parent's background makes the read-only help box look like plain text.
			txtHelp.ReadOnly = true;
			txtHelp.BackColor = txtHelp.Parent.BackColor;

			// These replace the tooltips set for lblClient and lblNet in InitializeComponent and
			// add tooltips for lblAD and lblDC.
			toolTip1.SetToolTip(lblAD,"These properties are collected from Active Directory\nwhich means that the closest DC will supply the information.");
			toolTip1.SetToolTip(lblDC,"These properties are not replicated between domain controllers.\nTo collect these properties Contoso Active Directory Janitor queries\nall the domain controllers.");
			toolTip1.SetToolTip(lblNet,"These properties are collected by asking the DNS server\nand by sending a ping message to the client.");
			toolTip1.SetToolTip(lblClient,"These properties requires than Active Directory searches on the client computers.\nThis of course requires that the computer is online and that the user that is running\nthe application has sufficent permissions.");
		}
		#endregion Constructors 

        #region Properties (2) 

        /// <summary>
        /// The setter keeps btnApply enabled only while there are unapplied changes.
        /// </summary>
        bool Dirty
        {
            get { return dirty; }
            set
            {
                dirty = value;
                btnApply.Enabled = dirty;
            }
        }

        /// <summary>
        /// Applies the theme's palette to the page, the help box, the frame panels and both links
        /// on top of the base theme.
        /// </summary>
        public override Theme Theme
        {
            get
            {
                return base.Theme;
            }

            set
            {
                base.Theme = value;
                this.BackColor = value.LightGray;
                txtHelp.BackColor = value.LightGray;
                lblWelcome.ForeColor = value.SpecopsGray;
                pnlPick1.BackColor = value.DarkGray;
                panel5.BackColor = value.Gray;
                mainLinkScan2.LinkColor = value.SpecopsGray;
                imageLink1.LinkColor = value.SpecopsGray;

            }
        }

        #endregion Properties 

		#region Methods (12) 

        // Protected Methods (1) 

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if ( components != null ) 
					components.Dispose();
			} 
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Panel8Properties));
			this.txtHelp = new System.Windows.Forms.TextBox();
			this.lblWelcome = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.pnlPick1 = new System.Windows.Forms.Panel();
			this.panel5 = new System.Windows.Forms.Panel();
			this.chkBoxClient = new System.Windows.Forms.CheckedListBox();
			this.chkBoxNet = new System.Windows.Forms.CheckedListBox();
			this.chkBoxDC = new System.Windows.Forms.CheckedListBox();
			this.chkBoxAD = new System.Windows.Forms.CheckedListBox();
			this.lblClient = new System.Windows.Forms.Label();
			this.lblNet = new System.Windows.Forms.Label();
			this.lblDC = new System.Windows.Forms.Label();
			this.lblAD = new System.Windows.Forms.Label();
			this.btnApply = new System.Windows.Forms.Button();
			this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
			this.mainLinkScan2 = new SpecopsSoft.Gui.ImageLink();
			this.imageLink1 = new SpecopsSoft.Gui.ImageLink();
			this.pnlPick1.SuspendLayout();
			this.panel5.SuspendLayout();
			this.SuspendLayout();
			// 
			// txtHelp
			// 
			this.txtHelp.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right);
			this.txtHelp.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.txtHelp.Location = new System.Drawing.Point(24, 55);
			this.txtHelp.Multiline = true;
			this.txtHelp.Name = "txtHelp";
			this.txtHelp.Size = new System.Drawing.Size(520, 121);
			this.txtHelp.TabIndex = 40;
			this.txtHelp.TabStop = false;
			this.txtHelp.Text = resources.GetString("txtHelp.Text");
			// 
			// lblWelcome
			// 
			this.lblWelcome.AutoSize = true;
			this.lblWelcome.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lblWelcome.ForeColor = System.Drawing.Color.FromArgb(((System.Byte)(100)), ((System.Byte)(135)), ((System.Byte)(220)));
			this.lblWelcome.Location = new System.Drawing.Point(16, 16);
			this.lblWelcome.Name = "lblWelcome";
			this.lblWelcome.Size = new System.Drawing.Size(143, 24);
			this.lblWelcome.TabIndex = 39;
			this.lblWelcome.Text = "Scan Properties";
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label1.Location = new System.Drawing.Point(24, 192);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(114, 13);
			this.label1.TabIndex = 46;
			this.label1.Text = "Properties to scan:";
			// 
			// pnlPick1
			// 
			this.pnlPick1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right));
			this.pnlPick1.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(210)), ((System.Byte)(228)), ((System.Byte)(219)));
			this.pnlPick1.Controls.Add(this.panel5);
			this.pnlPick1.Location = new System.Drawing.Point(24, 216);
			this.pnlPick1.Name = "pnlPick1";
			this.pnlPick1.Padding = new System.Windows.Forms.Padding(1);
			this.pnlPick1.Size = new System.Drawing.Size(520, 208);
			this.pnlPick1.TabIndex = 2;
			this.pnlPick1.TabStop = true;
			// 
			// panel5
			// 
			this.panel5.AutoScroll = true;
			this.panel5.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(240)), ((System.Byte)(244)), ((System.Byte)(242)));
			this.panel5.Controls.Add(this.chkBoxClient);
			this.panel5.Controls.Add(this.chkBoxNet);
			this.panel5.Controls.Add(this.chkBoxDC);
			this.panel5.Controls.Add(this.chkBoxAD);
			this.panel5.Controls.Add(this.lblClient);
			this.panel5.Controls.Add(this.lblNet);
			this.panel5.Controls.Add(this.lblDC);
			this.panel5.Controls.Add(this.lblAD);
			this.panel5.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel5.Location = new System.Drawing.Point(1, 1);
			this.panel5.Name = "panel5";
			this.panel5.Size = new System.Drawing.Size(518, 206);
			this.panel5.TabIndex = 0;
			this.panel5.TabStop = true;
			this.panel5.Resize += new System.EventHandler(this.panel5_Resize);
			// 
			// chkBoxClient
			// 
			this.chkBoxClient.CheckOnClick = true;
			this.chkBoxClient.Location = new System.Drawing.Point(389, 34);
			this.chkBoxClient.Name = "chkBoxClient";
			this.chkBoxClient.Size = new System.Drawing.Size(117, 139);
			this.chkBoxClient.TabIndex = 4;
			this.chkBoxClient.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.checkedListBox1_ItemCheck);
			this.chkBoxClient.MouseMove += new System.Windows.Forms.MouseEventHandler(this.chkBoxAD_MouseMove);
			// 
			// chkBoxNet
			// 
			this.chkBoxNet.CheckOnClick = true;
			this.chkBoxNet.Location = new System.Drawing.Point(263, 34);
			this.chkBoxNet.Name = "chkBoxNet";
			this.chkBoxNet.Size = new System.Drawing.Size(117, 139);
			this.chkBoxNet.TabIndex = 3;
			this.chkBoxNet.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.checkedListBox1_ItemCheck);
			this.chkBoxNet.MouseMove += new System.Windows.Forms.MouseEventHandler(this.chkBoxAD_MouseMove);
			// 
			// chkBoxDC
			// 
			this.chkBoxDC.CheckOnClick = true;
			this.chkBoxDC.Location = new System.Drawing.Point(137, 34);
			this.chkBoxDC.Name = "chkBoxDC";
			this.chkBoxDC.Size = new System.Drawing.Size(117, 139);
			this.chkBoxDC.TabIndex = 2;
			this.chkBoxDC.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.checkedListBox1_ItemCheck);
			this.chkBoxDC.MouseMove += new System.Windows.Forms.MouseEventHandler(this.chkBoxAD_MouseMove);
			// 
			// chkBoxAD
			// 
			this.chkBoxAD.CheckOnClick = true;
			this.chkBoxAD.Location = new System.Drawing.Point(11, 34);
			this.chkBoxAD.Name = "chkBoxAD";
			this.chkBoxAD.Size = new System.Drawing.Size(117, 139);
			this.chkBoxAD.TabIndex = 1;
			this.chkBoxAD.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.checkedListBox1_ItemCheck);
			this.chkBoxAD.MouseMove += new System.Windows.Forms.MouseEventHandler(this.chkBoxAD_MouseMove);
			// 
			// lblClient
			// 
			this.lblClient.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lblClient.Location = new System.Drawing.Point(387, 13);
			this.lblClient.Name = "lblClient";
			this.lblClient.Size = new System.Drawing.Size(72, 16);
			this.lblClient.TabIndex = 70;
			this.lblClient.Text = "From Client";
			this.toolTip1.SetToolTip(this.lblClient, resources.GetString("lblClient.ToolTip"));
			// 
			// lblNet
			// 
			this.lblNet.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lblNet.Location = new System.Drawing.Point(262, 13);
			this.lblNet.Name = "lblNet";
			this.lblNet.Size = new System.Drawing.Size(91, 16);
			this.lblNet.TabIndex = 67;
			this.lblNet.Text = "From Network";
			this.toolTip1.SetToolTip(this.lblNet, "These properties are collected by asking the DNS server and by sending a ping mes" +
					"sage to the client.");
			// 
			// lblDC
			// 
			this.lblDC.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lblDC.Location = new System.Drawing.Point(135, 13);
			this.lblDC.Name = "lblDC";
			this.lblDC.Size = new System.Drawing.Size(137, 16);
			this.lblDC.TabIndex = 60;
			this.lblDC.Text = "From All DCs";
			// 
			// lblAD
			// 
			this.lblAD.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lblAD.Location = new System.Drawing.Point(8, 13);
			this.lblAD.Name = "lblAD";
			this.lblAD.Size = new System.Drawing.Size(160, 16);
			this.lblAD.TabIndex = 59;
			this.lblAD.Text = "From Active Directory";
			// 
			// btnApply
			// 
			this.btnApply.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this.btnApply.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnApply.Location = new System.Drawing.Point(24, 440);
			this.btnApply.Name = "btnApply";
			this.btnApply.Size = new System.Drawing.Size(75, 23);
			this.btnApply.TabIndex = 8;
			this.btnApply.Text = "&Apply";
			this.btnApply.Visible = false;
			this.btnApply.Click += new System.EventHandler(this.btnApply_Click);
			// 
			// toolTip1
			// 
			this.toolTip1.AutomaticDelay = 1500;
			// 
			// mainLinkScan2
			// 
			this.mainLinkScan2.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this.mainLinkScan2.Image1 = ((System.Drawing.Image)(resources.GetObject("mainLinkScan2.Image1")));
			this.mainLinkScan2.Image2 = ((System.Drawing.Image)(resources.GetObject("mainLinkScan2.Image2")));
			this.mainLinkScan2.LinkColor = System.Drawing.Color.FromArgb(((System.Byte)(0)), ((System.Byte)(0)), ((System.Byte)(255)));
			this.mainLinkScan2.LinkEnabled = true;
			this.mainLinkScan2.Location = new System.Drawing.Point(438, 440);
			this.mainLinkScan2.Name = "mainLinkScan2";
			this.mainLinkScan2.Size = new System.Drawing.Size(127, 27);
			this.mainLinkScan2.TabIndex = 47;
			this.mainLinkScan2.Text = "Start scanning";
			this.mainLinkScan2.Click += new System.EventHandler(this.mainLinkScan2_Click);
			// 
			// imageLink1
			// 
			this.imageLink1.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this.imageLink1.Image1 = ((System.Drawing.Image)(resources.GetObject("imageLink1.Image1")));
			this.imageLink1.Image2 = ((System.Drawing.Image)(resources.GetObject("imageLink1.Image2")));
			this.imageLink1.LinkColor = System.Drawing.Color.FromArgb(((System.Byte)(0)), ((System.Byte)(0)), ((System.Byte)(255)));
			this.imageLink1.LinkEnabled = true;
			this.imageLink1.Location = new System.Drawing.Point(363, 440);
			this.imageLink1.Name = "imageLink1";
			this.imageLink1.Size = new System.Drawing.Size(101, 27);
			this.imageLink1.TabIndex = 48;
			this.imageLink1.Text = "Back";
			this.imageLink1.Click += new System.EventHandler(this.imageLink1_Click);
			// 
			// Panel8Properties
			// 
			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add(this.mainLinkScan2);
			this.Controls.Add(this.btnApply);
			this.Controls.Add(this.pnlPick1);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.txtHelp);
			this.Controls.Add(this.lblWelcome);
			this.Controls.Add(this.imageLink1);
			this.Name = "Panel8Properties";
			this.Size = new System.Drawing.Size(557, 474);
			this.VisibleChanged += new System.EventHandler(this.Panel8Properties_VisibleChanged);
			this.pnlPick1.ResumeLayout(false);
			this.panel5.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		/// <summary>
		/// Starts with a clean state so the first check change enables Apply.
		/// </summary>
		public override void Initialize()
		{
			Dirty = false;
			chkBoxAD.Focus();
		}

		/// <summary>
		/// Yes copies the checks onto the properties without writing the registry, No discards
		/// them, and Cancel keeps the page open.
		/// </summary>
		public override bool OkToClose()
		{
			bool okClose = true;

			if ( Dirty )
			{
				DialogResult result = MessageBox.Show(this.ParentForm, 
					"The options on this page have been changed. Do you wish to apply the changes?.",
					"Apply Changes", MessageBoxButtons.YesNoCancel, 
					MessageBoxIcon.Warning);
				if ( result == DialogResult.Yes)
				{
					UpdateSettings();
				}
				else if ( result == DialogResult.Cancel)
				{
					okClose = false;
				}
			}
			return okClose;
		}

		/// <summary>
		/// The foreach walks the items in list order, so the counter i is the matching index for
		/// GetItemChecked. This relies on every item being a ScanProperty.
		/// </summary>
		void UpdateSettings()
		{
			int i = 0;
			foreach (ScanProperty p in chkBoxAD.Items)
			{				
				p.Enabled = chkBoxAD.GetItemChecked(i);
				i++;
			}

			i = 0;
			foreach (ScanProperty p in chkBoxDC.Items)
			{				
				p.Enabled = chkBoxDC.GetItemChecked(i);
				i++;
			}

			i = 0;
			foreach (ScanProperty p in chkBoxNet.Items)
			{				
				p.Enabled = chkBoxNet.GetItemChecked(i);
				i++;
			}

			i = 0;
			foreach (ScanProperty p in chkBoxClient.Items)
			{				
				p.Enabled = chkBoxClient.GetItemChecked(i);
				i++;
			}

			Dirty = false;
		}
        
		#region Events
		/// <summary>
		/// Unlike the two links, this path does not set SelectionIsDirty.
		/// </summary>
		private void btnApply_Click(object sender, System.EventArgs e)
		{
			UpdateSettings();
			Program.CurrentScanOperation.WriteSettingsToRegistry();
			ShowNextPanel();
		}

		/// <summary>
		/// Properties whose Cost matches none of the four cases are not shown, so their Enabled
		/// value is left unchanged. Dirty is cleared after filling, so the load itself never leaves
		/// the page dirty.
		/// </summary>
		private void Panel8Properties_VisibleChanged(object sender, System.EventArgs e)
		{
			if (this.Visible)
			{
				// Load Form Items
				chkBoxAD.Items.Clear();
				chkBoxDC.Items.Clear();
				chkBoxNet.Items.Clear();
				chkBoxClient.Items.Clear();

				foreach (ScanProperty p in Program.CurrentScanOperation.ScanProperties)
				{
					switch(p.Cost)
					{
						case PropertyCost.AD_Cheap:
							chkBoxAD.Items.Add(p,p.Enabled);
							break;
						case PropertyCost.DC_Medium:
							chkBoxDC.Items.Add(p,p.Enabled);
							break;
						case PropertyCost.Net_Expensive:
							chkBoxNet.Items.Add(p,p.Enabled);
							break;
						case PropertyCost.Client_VeryExpensive:
							chkBoxClient.Items.Add(p,p.Enabled);
							break;
						default:
							break;
					}
				}
				Dirty = false;
			}
		}

		private void checkedListBox1_ItemCheck(object sender, System.Windows.Forms.ItemCheckEventArgs e)
		{
			Dirty = true;
		}


		/// <summary>
		/// Shared by all four lists. The row under the pointer is TopIndex plus Y divided by the
		/// first item's height, e.g. TopIndex 2, height 15, Y 40 gives row 4. Past the last row the
		/// tooltip is cleared. An empty list leaves the tooltip as it was.
		/// </summary>
		private void chkBoxAD_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			CheckedListBox clb = (CheckedListBox)sender;
			// Show tooltips
			if (clb.Items.Count > 0)
			{
				int i = clb.TopIndex + e.Y/clb.GetItemHeight(0);
				
				if ( (i >= 0) && (i <= clb.Items.Count -1))
				{
					ScanProperty p = (ScanProperty)clb.Items[i];
					toolTip1.SetToolTip(clb, p.Tip);
				}
				else
				{
					toolTip1.SetToolTip(clb, "");
				}
			}
		}

		private void panel5_Resize(object sender, System.EventArgs e)
		{
			int boxWidth;
			int boxHeight;

			Rectangle r = panel5.ClientRectangle;

			// 45 covers the 9 px left margin plus three 9 px gaps. For a client width of 518, (518
			// - 45) / 4 = 118 px per list.
			boxWidth = (r.Width - 45) / 4;
			// The 40 px covers the labels and the list's top offset. For a height of 206 this
			// gives 166, and it is clamped at 0 on small sizes.
			boxHeight = Math.Max((panel5.ClientRectangle.Height - 40),0);
            
			// AD
			chkBoxAD.Left = 9;
			chkBoxAD.Width = boxWidth;
			chkBoxAD.Height = boxHeight;
			// Each label sits 2 px left of its list. Only Left changes, so the list tops stay at
			// the designer value.
			lblAD.Left = chkBoxAD.Left -2;

			// DC
			chkBoxDC.Left = chkBoxAD.Right + 9;
			chkBoxDC.Width = boxWidth;
			chkBoxDC.Height = boxHeight;
			lblDC.Left = chkBoxDC.Left - 2;


			chkBoxNet.Left = chkBoxDC.Right + 9;
			chkBoxNet.Width = boxWidth;
			chkBoxNet.Height = boxHeight;
			lblNet.Left = chkBoxNet.Left - 2;

			chkBoxClient.Left = chkBoxNet.Right + 9;
			chkBoxClient.Width = boxWidth;
			chkBoxClient.Height = boxHeight;
			lblClient.Left = chkBoxClient.Left - 2;

		}

		/// <summary>
		/// SelectionIsDirty tells the scan operation that the selection changed. Setting
		/// PreviousPanel lets the next page return here.
		/// </summary>
		private void mainLinkScan2_Click(object sender, System.EventArgs e)
		{
			if (dirty)
			{
				UpdateSettings();
				Program.CurrentScanOperation.SelectionIsDirty = true;
				Program.CurrentScanOperation.WriteSettingsToRegistry();
				dirty = false;
			}

			nextPanel.PreviousPanel = this;
			ShowNextPanel();
		}

		/// <summary>
		/// Saves pending changes the same way as Start scanning, then moves back instead of
		/// forward.
		/// </summary>
		private void imageLink1_Click(object sender, System.EventArgs e)
		{
			if (dirty)
			{
				UpdateSettings();
				Program.CurrentScanOperation.SelectionIsDirty = true;
				Program.CurrentScanOperation.WriteSettingsToRegistry();
				dirty = false;
			}

			ShowPreviousPanel();
		}
		#endregion
		#endregion Methods 
	}
}
