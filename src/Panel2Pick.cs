/*
 * Collects the objects to scan into lsvSelected, which is handed to the current scan operation so
 * it adds and removes items itself. SelectedComputers reads them back from each item's Tag. Every
 * add or remove ends with UpdateLinks so the forward links follow the list count. File import
 * finishes later: btnImport disables the file section, which is enabled again at once on an error
 * or an empty file, or by ImportCompleted. Initialize rebuilds the domain list and applies the
 * operation's one-time clear request on each call.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using SpecopsSoft.Diagnostics;
using SpecopsSoft.Gui;
using SpecopsSoft.Net.ActiveDirectory;

namespace EvleTra.ActiveDirectoryJanitor
{
	/// <summary>
	/// Wizard step where the objects to scan are collected: from a container in the directory, by
	/// name, or from a file. The list and the progress bar are filled by the current scan operation.
	/// </summary>
	internal class Panel2Pick : ChildPanel
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Label lblCaption;
		private System.Windows.Forms.Label lblDomain;
		private System.Windows.Forms.ComboBox cboDomain;
		private ImageLink lnkBrowse;
		private System.Windows.Forms.Panel pnlBrowse;
		private OuBrowser ouBrowser;
		private System.Windows.Forms.CheckBox chkSubContainers;
		private System.Windows.Forms.Button btnAddAd;
		private ImageLink lnkName;
		private System.Windows.Forms.Panel pnlName;
		private System.Windows.Forms.TextBox txtName;
		private System.Windows.Forms.Button btnAddName;
		private ImageLink lnkFile;
		private System.Windows.Forms.Panel pnlFile;
		private System.Windows.Forms.TextBox txtFile;
		private System.Windows.Forms.Button btnBrowseFile;
		private System.Windows.Forms.CheckBox chkFirstLine;
		private System.Windows.Forms.Button btnImport;
		private System.Windows.Forms.ListView lsvSelected;
		private System.Windows.Forms.ImageList images;
		private System.Windows.Forms.Button btnRemove;
		private System.Windows.Forms.ProgressBar progFileImport;
		private System.Windows.Forms.OpenFileDialog dlgOpen;
		private ImageLink lnkBack;
		private ImageLink lnkNext;
		private ImageLink lnkStart;

		public Panel2Pick(ChildPanel previousPanel, OnSelectPanel onSelectPanel) : base(previousPanel, onSelectPanel)
		{
			InitializeComponent();

			// Built from the last entry up, since each entry moves the ones after it.
			LinkMenuItem fileItem = new LinkMenuItem(lnkFile, pnlFile, false, null);
			LinkMenuItem nameItem = new LinkMenuItem(lnkName, pnlName, false, fileItem);
			LinkMenuItem browseItem = new LinkMenuItem(lnkBrowse, pnlBrowse, true, nameItem);
			// Only the browse section starts open; the designer leaves all three panels hidden.
			browseItem.Expand();
			UpdateLinks();
		}

		public override Theme Theme
		{
			get { return base.Theme; }
			set
			{
				base.Theme = value;
				BackColor = value.LightGray;
				lblCaption.ForeColor = value.SpecopsGray;
				lnkBrowse.LinkColor = value.SpecopsGray;
				lnkName.LinkColor = value.SpecopsGray;
				lnkFile.LinkColor = value.SpecopsGray;
				lnkBack.LinkColor = value.SpecopsGray;
				lnkNext.LinkColor = value.SpecopsGray;
				lnkStart.LinkColor = value.SpecopsGray;
			}
		}

		/// <summary>
		/// The objects in the list, in list order.
		/// </summary>
		public List<AdObjectName> SelectedComputers
		{
			get
			{
				List<AdObjectName> objects = new List<AdObjectName>();
				foreach (ListViewItem item in lsvSelected.Items)
					objects.Add((AdObjectName) item.Tag);
				return objects;
			}
		}

		/// <summary>
		/// Shared with the scan panel and the properties panel through the current scan operation.
		/// </summary>
		public static bool SelectionIsDirty
		{
			// Static, so it reads whichever scan operation is current at the moment of the call.
			get { return Program.CurrentScanOperation.SelectionIsDirty; }
			set { Program.CurrentScanOperation.SelectionIsDirty = value; }
		}

		public override void Initialize()
		{
			ScanOperationBase scanOperation = Program.CurrentScanOperation;
			// ClearSelection is honoured once and then reset, so later visits to the page keep the
			// list as it was.
			if (scanOperation.ClearSelection)
			{
				lsvSelected.Items.Clear();
				scanOperation.ClearSelection = false;
			}
			lblCaption.Text = scanOperation.GetUserMessage(UserMessages.PickCaption);

			// Selecting the operation's domain loads it into the browser.
			AdjDomain current = scanOperation.CurrentDomain;
			// If the operation's domain is null or not among DomainManager.Domains, no item ends
			// up selected and no domain is loaded into the browser.
			cboDomain.Items.Clear();
			foreach (AdjDomain domain in DomainManager.Domains)
				cboDomain.Items.Add(domain);
			cboDomain.SelectedItem = current;
			UpdateLinks();
		}

		/// <summary>
		/// A scan of nothing never completes, so both forward links need at least one object.
		/// </summary>
		private void UpdateLinks()
		{
			lnkNext.LinkEnabled = lnkStart.LinkEnabled = lsvSelected.Items.Count > 0;
		}

		private void cboDomain_SelectedIndexChanged(object sender, EventArgs e)
		{
			// The as-cast gives null when nothing is selected, and that case is ignored.
			AdjDomain domain = cboDomain.SelectedItem as AdjDomain;
			if (domain != null)
			{
				Program.CurrentScanOperation.CurrentDomain = domain;
				ouBrowser.LoadDomain(domain);
			}
		}

		private void btnAddAd_Click(object sender, EventArgs e)
		{
			ADContainer container = ouBrowser.SelectedContainer;
			if (container != null)
			{
				// The operation adds the container's objects straight into lsvSelected, descending
				// into sub-containers when the box is checked.
				Program.CurrentScanOperation.AddObjectsFromAd(container, chkSubContainers.Checked, lsvSelected);
				UpdateLinks();
			}
		}

		private void btnAddName_Click(object sender, EventArgs e)
		{
			// A return of zero brings up an information box that names the objects with the
			// operation's own wording; the links are refreshed either way.
			if (Program.CurrentScanOperation.AddObjectsFromName(txtName.Text, lsvSelected) == 0)
			{
				MessageBox.Show(this,
					String.Format("No new {0} were added.", Program.CurrentScanOperation.GetUserMessage(UserMessages.ObjectsName)),
					lnkName.Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
			}
			UpdateLinks();
		}

		private void btnBrowseFile_Click(object sender, EventArgs e)
		{
			// Cancelling the dialog leaves the current path in place.
			if (dlgOpen.ShowDialog(this) == DialogResult.OK)
				txtFile.Text = dlgOpen.FileName;
		}

		private void btnImport_Click(object sender, EventArgs e)
		{
			// The section stays disabled while the lookups run; ImportCompleted enables it again.
			pnlFile.Enabled = false;
			try
			{
				Program.CurrentScanOperation.AddObjectsFromFile(txtFile.Text, chkFirstLine.Checked, lsvSelected,
					new OnFileImportCompleted(ImportCompleted), progFileImport);
				// A file without names starts no lookup, so no completion follows.
				if (progFileImport.Maximum == 0)
					pnlFile.Enabled = true;
			}
			catch (Exception ex)
			{
				// When the call throws, no completion is awaited, so the section is enabled before
				// the error is shown.
				pnlFile.Enabled = true;
				ErrorDialog.DisplayError(this, ex);
			}
		}

		/// <summary>
		/// Called on the UI thread after the last name's result.
		/// </summary>
		private void ImportCompleted()
		{
			// BeginInvoke queues the update to the thread that owns this control, so it runs there
			// whichever thread calls ImportCompleted.
			BeginInvoke(new MethodInvoker(delegate
			{
				pnlFile.Enabled = true;
				UpdateLinks();
			}));
		}

		private void btnRemove_Click(object sender, EventArgs e)
		{
			// The selection is copied into an array first so that removals made in the loop do not
			// disturb the collection being enumerated.
			ListViewItem[] items = new ListViewItem[lsvSelected.SelectedItems.Count];
			lsvSelected.SelectedItems.CopyTo(items, 0);
			foreach (ListViewItem item in items)
				Program.CurrentScanOperation.RemoveObject(item);
			UpdateLinks();
		}

		private void lnkBack_Click(object sender, EventArgs e)
		{
			ShowPreviousPanel();
		}

		private void lnkNext_Click(object sender, EventArgs e)
		{
			ShowNextPanel();
		}

		private void lnkStart_Click(object sender, EventArgs e)
		{
			// The scan panel's Back leads here when it is reached from this page.
			nextPanel.nextPanel.PreviousPanel = this;
			ShowNextNextPanel();
		}

		protected override void Dispose(bool disposing)
		{
			// components owns the image list created in InitializeComponent.
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Form Designer

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.lblCaption = new System.Windows.Forms.Label();
			this.lblDomain = new System.Windows.Forms.Label();
			this.cboDomain = new System.Windows.Forms.ComboBox();
			this.lnkBrowse = new SpecopsSoft.Gui.ImageLink();
			this.pnlBrowse = new System.Windows.Forms.Panel();
			this.ouBrowser = new EvleTra.ActiveDirectoryJanitor.OuBrowser();
			this.chkSubContainers = new System.Windows.Forms.CheckBox();
			this.btnAddAd = new System.Windows.Forms.Button();
			this.lnkName = new SpecopsSoft.Gui.ImageLink();
			this.pnlName = new System.Windows.Forms.Panel();
			this.txtName = new System.Windows.Forms.TextBox();
			this.btnAddName = new System.Windows.Forms.Button();
			this.lnkFile = new SpecopsSoft.Gui.ImageLink();
			this.pnlFile = new System.Windows.Forms.Panel();
			this.txtFile = new System.Windows.Forms.TextBox();
			this.btnBrowseFile = new System.Windows.Forms.Button();
			this.chkFirstLine = new System.Windows.Forms.CheckBox();
			this.btnImport = new System.Windows.Forms.Button();
			this.lsvSelected = new System.Windows.Forms.ListView();
			this.images = new System.Windows.Forms.ImageList(this.components);
			this.btnRemove = new System.Windows.Forms.Button();
			this.progFileImport = new System.Windows.Forms.ProgressBar();
			this.dlgOpen = new System.Windows.Forms.OpenFileDialog();
			this.lnkBack = new SpecopsSoft.Gui.ImageLink();
			this.lnkNext = new SpecopsSoft.Gui.ImageLink();
			this.lnkStart = new SpecopsSoft.Gui.ImageLink();
			this.pnlBrowse.SuspendLayout();
			this.pnlName.SuspendLayout();
			this.pnlFile.SuspendLayout();
			this.SuspendLayout();
			// 
			// lblCaption
			// 
			this.lblCaption.AutoSize = true;
			this.lblCaption.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Regular,
				System.Drawing.GraphicsUnit.Point, ((byte) (0)));
			this.lblCaption.ForeColor = System.Drawing.Color.FromArgb(((int) (((byte) (100)))), ((int) (((byte) (135)))), ((int) (((byte) (220)))));
			this.lblCaption.Location = new System.Drawing.Point(16, 16);
			this.lblCaption.Name = "lblCaption";
			this.lblCaption.Size = new System.Drawing.Size(0, 24);
			this.lblCaption.TabIndex = 39;
			// 
			// lblDomain
			// 
			this.lblDomain.Location = new System.Drawing.Point(24, 59);
			this.lblDomain.Name = "lblDomain";
			this.lblDomain.Size = new System.Drawing.Size(56, 16);
			this.lblDomain.TabIndex = 40;
			this.lblDomain.Text = "Domain:";
			// 
			// cboDomain
			// 
			this.cboDomain.DisplayMember = "Name";
			this.cboDomain.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cboDomain.Location = new System.Drawing.Point(80, 56);
			this.cboDomain.Name = "cboDomain";
			this.cboDomain.Size = new System.Drawing.Size(176, 21);
			this.cboDomain.TabIndex = 41;
			this.cboDomain.SelectedIndexChanged += new System.EventHandler(this.cboDomain_SelectedIndexChanged);
			// 
			// lnkBrowse
			// 
			this.lnkBrowse.LinkColor = System.Drawing.Color.FromArgb(((int) (((byte) (0)))), ((int) (((byte) (0)))), ((int) (((byte) (255)))));
			this.lnkBrowse.LinkEnabled = true;
			this.lnkBrowse.Location = new System.Drawing.Point(24, 88);
			this.lnkBrowse.Name = "lnkBrowse";
			this.lnkBrowse.Size = new System.Drawing.Size(232, 27);
			this.lnkBrowse.TabIndex = 42;
			this.lnkBrowse.Text = "Browse Active Directory";
			// 
			// pnlBrowse
			// 
			this.pnlBrowse.Anchor = ((System.Windows.Forms.AnchorStyles)
				(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
				  | System.Windows.Forms.AnchorStyles.Left)));
			this.pnlBrowse.Controls.Add(this.btnAddAd);
			this.pnlBrowse.Controls.Add(this.chkSubContainers);
			this.pnlBrowse.Controls.Add(this.ouBrowser);
			this.pnlBrowse.Location = new System.Drawing.Point(24, 127);
			this.pnlBrowse.Name = "pnlBrowse";
			this.pnlBrowse.Size = new System.Drawing.Size(232, 224);
			this.pnlBrowse.TabIndex = 43;
			this.pnlBrowse.Visible = false;
			// 
			// ouBrowser
			// 
			this.ouBrowser.Anchor = ((System.Windows.Forms.AnchorStyles)
				((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
				   | System.Windows.Forms.AnchorStyles.Left)
				  | System.Windows.Forms.AnchorStyles.Right)));
			this.ouBrowser.Location = new System.Drawing.Point(0, 0);
			this.ouBrowser.Name = "ouBrowser";
			this.ouBrowser.Size = new System.Drawing.Size(232, 168);
			this.ouBrowser.TabIndex = 0;
			// 
			// chkSubContainers
			// 
			this.chkSubContainers.Anchor = ((System.Windows.Forms.AnchorStyles)
				((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.chkSubContainers.Checked = true;
			this.chkSubContainers.CheckState = System.Windows.Forms.CheckState.Checked;
			this.chkSubContainers.Location = new System.Drawing.Point(0, 172);
			this.chkSubContainers.Name = "chkSubContainers";
			this.chkSubContainers.Size = new System.Drawing.Size(232, 20);
			this.chkSubContainers.TabIndex = 1;
			this.chkSubContainers.Text = "Include sub-containers";
			// 
			// btnAddAd
			// 
			this.btnAddAd.Anchor = ((System.Windows.Forms.AnchorStyles)
				((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnAddAd.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnAddAd.Location = new System.Drawing.Point(157, 198);
			this.btnAddAd.Name = "btnAddAd";
			this.btnAddAd.Size = new System.Drawing.Size(75, 23);
			this.btnAddAd.TabIndex = 2;
			this.btnAddAd.Text = "Add";
			this.btnAddAd.Click += new System.EventHandler(this.btnAddAd_Click);
			// 
			// lnkName
			// 
			this.lnkName.LinkColor = System.Drawing.Color.FromArgb(((int) (((byte) (0)))), ((int) (((byte) (0)))), ((int) (((byte) (255)))));
			this.lnkName.LinkEnabled = true;
			this.lnkName.Location = new System.Drawing.Point(24, 130);
			this.lnkName.Name = "lnkName";
			this.lnkName.Size = new System.Drawing.Size(232, 27);
			this.lnkName.TabIndex = 44;
			this.lnkName.Text = "Add by name";
			// 
			// pnlName
			// 
			this.pnlName.Controls.Add(this.btnAddName);
			this.pnlName.Controls.Add(this.txtName);
			this.pnlName.Location = new System.Drawing.Point(24, 169);
			this.pnlName.Name = "pnlName";
			this.pnlName.Size = new System.Drawing.Size(232, 54);
			this.pnlName.TabIndex = 45;
			this.pnlName.Visible = false;
			// 
			// txtName
			// 
			this.txtName.Location = new System.Drawing.Point(0, 0);
			this.txtName.Name = "txtName";
			this.txtName.Size = new System.Drawing.Size(232, 20);
			this.txtName.TabIndex = 0;
			// 
			// btnAddName
			// 
			this.btnAddName.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnAddName.Location = new System.Drawing.Point(157, 28);
			this.btnAddName.Name = "btnAddName";
			this.btnAddName.Size = new System.Drawing.Size(75, 23);
			this.btnAddName.TabIndex = 1;
			this.btnAddName.Text = "Add";
			this.btnAddName.Click += new System.EventHandler(this.btnAddName_Click);
			// 
			// lnkFile
			// 
			this.lnkFile.LinkColor = System.Drawing.Color.FromArgb(((int) (((byte) (0)))), ((int) (((byte) (0)))), ((int) (((byte) (255)))));
			this.lnkFile.LinkEnabled = true;
			this.lnkFile.Location = new System.Drawing.Point(24, 172);
			this.lnkFile.Name = "lnkFile";
			this.lnkFile.Size = new System.Drawing.Size(232, 27);
			this.lnkFile.TabIndex = 46;
			this.lnkFile.Text = "Import from file";
			// 
			// pnlFile
			// 
			this.pnlFile.Controls.Add(this.btnImport);
			this.pnlFile.Controls.Add(this.chkFirstLine);
			this.pnlFile.Controls.Add(this.btnBrowseFile);
			this.pnlFile.Controls.Add(this.txtFile);
			this.pnlFile.Location = new System.Drawing.Point(24, 211);
			this.pnlFile.Name = "pnlFile";
			this.pnlFile.Size = new System.Drawing.Size(232, 80);
			this.pnlFile.TabIndex = 47;
			this.pnlFile.Visible = false;
			// 
			// txtFile
			// 
			this.txtFile.Location = new System.Drawing.Point(0, 1);
			this.txtFile.Name = "txtFile";
			this.txtFile.Size = new System.Drawing.Size(152, 20);
			this.txtFile.TabIndex = 0;
			// 
			// btnBrowseFile
			// 
			this.btnBrowseFile.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnBrowseFile.Location = new System.Drawing.Point(157, 0);
			this.btnBrowseFile.Name = "btnBrowseFile";
			this.btnBrowseFile.Size = new System.Drawing.Size(75, 23);
			this.btnBrowseFile.TabIndex = 1;
			this.btnBrowseFile.Text = "Browse...";
			this.btnBrowseFile.Click += new System.EventHandler(this.btnBrowseFile_Click);
			// 
			// chkFirstLine
			// 
			this.chkFirstLine.Location = new System.Drawing.Point(0, 28);
			this.chkFirstLine.Name = "chkFirstLine";
			this.chkFirstLine.Size = new System.Drawing.Size(232, 20);
			this.chkFirstLine.TabIndex = 2;
			this.chkFirstLine.Text = "First line holds column names";
			// 
			// btnImport
			// 
			this.btnImport.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnImport.Location = new System.Drawing.Point(157, 54);
			this.btnImport.Name = "btnImport";
			this.btnImport.Size = new System.Drawing.Size(75, 23);
			this.btnImport.TabIndex = 3;
			this.btnImport.Text = "Import";
			this.btnImport.Click += new System.EventHandler(this.btnImport_Click);
			// 
			// lsvSelected
			// 
			this.lsvSelected.Anchor = ((System.Windows.Forms.AnchorStyles)
				((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
				   | System.Windows.Forms.AnchorStyles.Left)
				  | System.Windows.Forms.AnchorStyles.Right)));
			this.lsvSelected.HideSelection = false;
			this.lsvSelected.Location = new System.Drawing.Point(280, 56);
			this.lsvSelected.Name = "lsvSelected";
			this.lsvSelected.Size = new System.Drawing.Size(264, 344);
			this.lsvSelected.SmallImageList = this.images;
			this.lsvSelected.TabIndex = 48;
			this.lsvSelected.View = System.Windows.Forms.View.List;
			// 
			// images
			// 
			this.images.ImageSize = new System.Drawing.Size(16, 16);
			this.images.TransparentColor = System.Drawing.Color.Teal;
			// 
			// btnRemove
			// 
			this.btnRemove.Anchor = ((System.Windows.Forms.AnchorStyles)
				((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.btnRemove.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnRemove.Location = new System.Drawing.Point(280, 406);
			this.btnRemove.Name = "btnRemove";
			this.btnRemove.Size = new System.Drawing.Size(75, 23);
			this.btnRemove.TabIndex = 49;
			this.btnRemove.Text = "Remove";
			this.btnRemove.Click += new System.EventHandler(this.btnRemove_Click);
			// 
			// progFileImport
			// 
			this.progFileImport.Anchor = ((System.Windows.Forms.AnchorStyles)
				(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
				  | System.Windows.Forms.AnchorStyles.Right)));
			this.progFileImport.Location = new System.Drawing.Point(368, 409);
			this.progFileImport.Name = "progFileImport";
			this.progFileImport.Size = new System.Drawing.Size(176, 16);
			this.progFileImport.TabIndex = 50;
			// 
			// lnkBack
			// 
			this.lnkBack.Anchor = ((System.Windows.Forms.AnchorStyles)
				((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.lnkBack.LinkColor = System.Drawing.Color.FromArgb(((int) (((byte) (0)))), ((int) (((byte) (0)))), ((int) (((byte) (255)))));
			this.lnkBack.LinkEnabled = true;
			this.lnkBack.Location = new System.Drawing.Point(280, 440);
			this.lnkBack.Name = "lnkBack";
			this.lnkBack.Size = new System.Drawing.Size(75, 27);
			this.lnkBack.TabIndex = 51;
			this.lnkBack.Text = "Back";
			this.lnkBack.Click += new System.EventHandler(this.lnkBack_Click);
			// 
			// lnkNext
			// 
			this.lnkNext.Anchor = ((System.Windows.Forms.AnchorStyles)
				((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.lnkNext.LinkColor = System.Drawing.Color.FromArgb(((int) (((byte) (0)))), ((int) (((byte) (0)))), ((int) (((byte) (255)))));
			this.lnkNext.Location = new System.Drawing.Point(358, 440);
			this.lnkNext.Name = "lnkNext";
			this.lnkNext.Size = new System.Drawing.Size(75, 27);
			this.lnkNext.TabIndex = 52;
			this.lnkNext.Text = "Next";
			this.lnkNext.Click += new System.EventHandler(this.lnkNext_Click);
			// 
			// lnkStart
			// 
			this.lnkStart.Anchor = ((System.Windows.Forms.AnchorStyles)
				((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.lnkStart.LinkColor = System.Drawing.Color.FromArgb(((int) (((byte) (0)))), ((int) (((byte) (0)))), ((int) (((byte) (255)))));
			this.lnkStart.Location = new System.Drawing.Point(436, 440);
			this.lnkStart.Name = "lnkStart";
			this.lnkStart.Size = new System.Drawing.Size(117, 27);
			this.lnkStart.TabIndex = 53;
			this.lnkStart.Text = "Start scanning";
			this.lnkStart.Click += new System.EventHandler(this.lnkStart_Click);
			// 
			// Panel2Pick
			// 
			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add(this.lnkStart);
			this.Controls.Add(this.lnkNext);
			this.Controls.Add(this.lnkBack);
			this.Controls.Add(this.progFileImport);
			this.Controls.Add(this.btnRemove);
			this.Controls.Add(this.lsvSelected);
			this.Controls.Add(this.pnlFile);
			this.Controls.Add(this.lnkFile);
			this.Controls.Add(this.pnlName);
			this.Controls.Add(this.lnkName);
			this.Controls.Add(this.pnlBrowse);
			this.Controls.Add(this.lnkBrowse);
			this.Controls.Add(this.cboDomain);
			this.Controls.Add(this.lblDomain);
			this.Controls.Add(this.lblCaption);
			this.Name = "Panel2Pick";
			this.Size = new System.Drawing.Size(557, 474);
			this.pnlBrowse.ResumeLayout(false);
			this.pnlName.ResumeLayout(false);
			this.pnlName.PerformLayout();
			this.pnlFile.ResumeLayout(false);
			this.pnlFile.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion
	}
}
