/*
 * Hosts the scan step of a wizard: a grid of computers, a toolbar to start or stop a scan, run
 * actions on checked rows and export them. Computers arrive from the pick panel through
 * AddComputersToList, and ScanManager fills the grid. ScanManager reports back through two
 * callbacks, each marshalled onto the UI thread with Invoke. Toolbar and label state is kept in
 * step with the scan state and the checked-row count. Actions are rebuilt from
 * Program.CurrentScanOperation on every Initialize.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using SpecopsSoft.Diagnostics;
using SpecopsSoft.Gui;
using SpecopsSoft.Net.ActiveDirectory;
using Xceed.SmartUI;
using Xceed.SmartUI.Controls.ToolBar;

namespace EvleTra.ActiveDirectoryJanitor
{
	/// <summary>
	/// Wizard panel whose toolbar buttons are enabled or disabled from two inputs: whether
	/// ScanManager is scanning and how many grid rows are checked.
	/// </summary>
	internal class Panel3Scan : ChildPanel
	{
		/// <summary>
		/// Created last in the constructor because it needs the grid and both completion callbacks.
		/// </summary>
		private readonly ScanManager scanManager;

		/// <summary>
		/// One delegate instance, reused for every per-computer Invoke.
		/// </summary>
		private readonly UpdateProgressCallBack updateProgressCallBack;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.SaveFileDialog dlgSave;
		private ScanGrid grid;
		private ImageLink imageLink1;
		private System.Windows.Forms.ImageList images;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label lblProgress;
		private System.Windows.Forms.Label lblSelection;
		private System.Windows.Forms.ImageList menuImages;
		private System.Windows.Forms.ContextMenu mnuMain;
		/// <summary>
		/// Gives Initialize the selected computers; while it is null, menus and the list are left
		/// as they are.
		/// </summary>
		private Panel2Pick pickPanel;
		private System.Windows.Forms.Panel pnlMiddle;
		private System.Windows.Forms.ProgressBar progressBar1;
		private SeparatorTool separatorTool1;
		private SeparatorTool separatorTool2;
		private MenuTool toolActions;
		private SmartToolBar toolBar;
		private Tool toolExport;
		private Tool toolScan;
		private System.Windows.Forms.ToolTip toolTip1;

		public Panel3Scan(ChildPanel previousPanel, OnSelectPanel onSelectPanel) : base(previousPanel, onSelectPanel)
		{
			Xceed.Grid.Licenser.LicenseKey = "YOUR-XCEED-GRID-LICENSE-KEY";
			Xceed.SmartUI.Licenser.LicenseKey = "YOUR-XCEED-SMARTUI-LICENSE-KEY";

			// Must run first: InitializeGrid puts the grid into pnlMiddle and sets mnuMain as its
			// context menu, and both are created here.
			InitializeComponent();

			updateProgressCallBack = UpdateProgress;
			toolScan.ToolTipText = "Start the scanning operation of all\nthe accounts currently in the list.";
			toolExport.ToolTipText =
				"Export the selected (checked) account names to a file. This file can be used to import the same accounts later.";

			InitializeGrid();
			scanManager = new ScanManager(this, grid,
				onComputerCompleted,
				onScanCompleted);
		}

		public Panel2Pick PickPanel
		{
			get { return pickPanel; }
			set { pickPanel = value; }
		}

		/// <summary>
		/// Applies theme colours to the panel, the middle panel, the toolbar and the back link
		/// after the base class stores the theme.
		/// </summary>
		public override Theme Theme
		{
			get { return base.Theme; }
			set
			{
				base.Theme = value;

				BackColor = value.LightGray;
				pnlMiddle.BackColor = value.DarkGray;
				toolBar.BackColor = value.LightGray;
				imageLink1.LinkColor = value.SpecopsGray;
			}
		}

		public bool IsScanning
		{
			get { return scanManager.IsScanning; }
		}

		private delegate void UpdateProgressCallBack();

		/// <summary>
		/// Built in code, not in the designer; it fills pnlMiddle, and any checkbox change
		/// refreshes the counts and buttons.
		/// </summary>
		private void InitializeGrid()
		{
			grid = new ScanGrid
			{
				ContextMenu = mnuMain,
				Dock = DockStyle.Fill
			};

			pnlMiddle.Controls.Add(grid);
			grid.CheckedChanged += grid_CheckedChanged;
		}

		private void actionMenuItemClicked(object sender, EventArgs e)
		{
			var mnuItem = sender as ActionMenuItem;
			if (mnuItem != null)
			{
				DoAction(mnuItem.Action);
			}
		}

		/// <summary>
		/// Shared by toolbar items and context menu items. It stops with a message when unlicensed,
		/// and does nothing when action.Initialize returns false. Otherwise it opens a progress
		/// form over the checked rows.
		/// </summary>
		private void DoAction(ActionBase action)
		{
			if (!Licensing.LicenseIsOk)
			{
				MessageBox.Show(this, @"This feature is not available in the unregistered version.", @"Please Register", MessageBoxButtons.OK,
					MessageBoxIcon.Asterisk);
				return;
			}
			if (action.Initialize(this))
			{
				var dlg = new FormComputerProgress();
				dlg.Show(this, grid.CheckedRows, action);

				UpdateOperationButtonsState();
			}
		}


		/// <summary>
		/// Clearing both menus first stops repeated visits from stacking up duplicates. Each action
		/// gets a toolbar item, whose Tag carries the action, and a context menu item. The computer
		/// list is reloaded only when the pick panel has flagged its selection as changed. Refresh
		/// and DoEvents paint the panel before ToggleScanning, which starts a scan if none runs and
		/// stops one that does.
		/// </summary>
		public override void Initialize()
		{
			if (pickPanel != null)
			{
				mnuMain.MenuItems.Clear();
				toolActions.Items.Clear();
				Xceed.SmartUI.Controls.MenuBar.MenuItem mnuItem;
				EventHandler actionHandler = actionMenuItemClicked;
				SmartItemClickEventHandler itemHandler = menuItem_Click;
				foreach (ActionBase action in Program.CurrentScanOperation.Actions)
				{
					mnuItem = new Xceed.SmartUI.Controls.MenuBar.MenuItem(action.Name)
					{
						Tag = action
					};
					mnuItem.Click += itemHandler;
					toolActions.Items.Add(mnuItem);
					mnuMain.MenuItems.Add(new ActionMenuItem(action, actionHandler));
				}
				if (Panel2Pick.SelectionIsDirty)
				{
					AddComputersToList(pickPanel.SelectedComputers);
					Panel2Pick.SelectionIsDirty = false;
				}
			}
			toolBar.Focus();
			Refresh();
			System.Windows.Forms.Application.DoEvents();

			ToggleScanning();
		}

		private void menuItem_Click(object sender, SmartItemClickEventArgs e)
		{
			var cmdMenuItem = sender as Xceed.SmartUI.Controls.MenuBar.MenuItem;
			if (cmdMenuItem != null)
			{
				var action = (ActionBase) cmdMenuItem.Tag;
				DoAction(action);
			}
		}

		/// <summary>
		/// All three buttons are off while rows are added. Only Scan is re-enabled, and only if the
		/// grid has rows. Actions and Export wait for a checked-row change.
		/// </summary>
		public void AddComputersToList(List<AdObjectName> computers)
		{
			toolScan.Enabled = toolActions.Enabled = toolExport.Enabled = false;
			scanManager.AddComputersToList(computers);
			toolScan.Enabled = grid.DataRows.Count > 0;
			lblProgress.Text = @"0/" + grid.DataRows.Count;
			UpdateSelectionInformation();
		}

		/// <summary>
		/// Invoke runs UpdateProgress on the thread that owns the panel's controls and waits for
		/// it.
		/// </summary>
		private void onComputerCompleted(ScanObjectRow row)
		{
			lock (this)
			{
				Invoke(updateProgressCallBack);
			}
		}

		/// <summary>
		/// Adds one per finished computer; with Maximum 10, the third call shows "3/10".
		/// ProgressBar.Increment stops at Maximum.
		/// </summary>
		private void UpdateProgress()
		{
			progressBar1.Increment(1);
			lblProgress.Text = string.Format("{0}/{1}", progressBar1.Value, progressBar1.Maximum);
		}

		/// <summary>
		/// Puts the UI back into its idle state, then shows the scan time in a modal summary dialog
		/// and disposes it.
		/// </summary>
		private void ScanCompleted()
		{
			Tracer.LogEntrance();
			Tracer.Log("Clearing progress bar");
			progressBar1.Value = 0;
			Tracer.Log("Updating scan button");
			toolScan.Text = @"Start &Scanning";
			toolScan.ImageIndex = 0;
			toolScan.Enabled = true;
			grid.Sortable = true;
			imageLink1.Enabled = true;
			UpdateOperationButtonsState();

			Tracer.Log("Creating ScanSummaryDialog");
			var dlg = new ScanSummaryDialog(scanManager.ScanTime);
			Tracer.Log("Display ScanSummaryDialog");
			dlg.ShowDialog(this);
			dlg.Dispose();
			Tracer.LogExit();
		}

		private void onScanCompleted()
		{
			Tracer.LogEntrance();
			Invoke(new ScanCompletedDelegate(ScanCompleted));
			Tracer.LogExit();
		}

		/// <summary>
		/// Actions and Export both need at least one checked row and no scan running.
		/// </summary>
		private void UpdateOperationButtonsState()
		{
			var rowCount = grid.CheckedRows.Count;
			toolActions.Enabled = (rowCount > 0) && (!IsScanning);
			toolExport.Enabled = (rowCount > 0) && (!IsScanning);
		}

		public override bool OkToClose()
		{
			return true;
		}

		/// <summary>
		/// Writes a UTF-16 tab-separated file: a header row of column titles, then one line per
		/// checked row. Columns 0 and 1 are skipped in both, so headers line up with values. Each
		/// field is quoted, with inner quotes doubled, so a title She said "x" is written as "She
		/// said ""x""". Each line's trailing tab is removed before it is written.
		/// </summary>
		private void ExportCheckedObjects()
		{
			if (dlgSave.ShowDialog(this) == DialogResult.OK)
			{
				Cursor = Cursors.WaitCursor;
				StreamWriter tw = null;
				try
				{
					// The file is deleted first, so the append-mode writer below starts from an
					// empty file.
					File.Delete(dlgSave.FileName);
					tw = new StreamWriter(dlgSave.FileName, true, Encoding.Unicode);
					var sb = new StringBuilder();
					foreach (Xceed.Grid.Column col in grid.Columns)
					{
						if (col.Index > 1)
						{
							sb.AppendFormat("\"{0}\"\t", col.Title.Replace("\"", "\"\""));
						}
					}
					sb.Remove(sb.Length - 1, 1);
					tw.WriteLine(sb.ToString());
					string val;
					if (grid.CheckedRows.Count != 0)
					{
						foreach (ScanObjectRow row in grid.CheckedRows)
						{
							sb.Remove(0, sb.Length);
							foreach (Xceed.Grid.Cell cell in row.Cells)
							{
								if (cell.ParentColumn.Index > 1)
								{
									val = PropertyValueToString(cell.Value);
									sb.AppendFormat("\"{0}\"\t", val);
								}
							}
							sb.Remove(sb.Length - 1, 1);
							tw.WriteLine(sb.ToString());
						}
					}
				}
				catch (Exception ex)
				{
					ErrorDialog.DisplayError(this, ex);
				}
				finally
				{
					if (tw != null)
						tw.Close();
					Cursor = Cursors.Default;
				}
			}
		}

		/// <summary>
		/// Empty values, DateTime.MinValue, false and integer 0 all become an empty field. True
		/// becomes "Yes" and 42 becomes "42". Every other value uses ToString, and quotes are
		/// doubled for the export format.
		/// </summary>
		private static string PropertyValueToString(object value)
		{
			var s = "";
			if (value == null)
			{
				s = "";
			}
			else if (value is DateTime)
			{
				if ((DateTime) value != DateTime.MinValue)
				{
					s = value.ToString();
				}
			}
			else if (value is bool)
			{
				if ((bool) value) s = "Yes";
			}
			else if (value is int)
			{
				if ((int) value != 0)
				{
					s = value.ToString();
				}
			}
			else
			{
				s = value.ToString();
			}
			return s.Replace("\"", "\"\"");
		}

		/// <summary>
		/// Shown as checked/total, for example "3/20".
		/// </summary>
		private void UpdateSelectionInformation()
		{
			lblSelection.Text = grid.CheckedRows.Count + "/" + grid.DataRows.Count;
		}

		private void grid_CheckedChanged()
		{
			UpdateSelectionInformation();
			UpdateOperationButtonsState();
		}

		/// <summary>
		/// When scanning, it shows Aborting and disables the button until ScanCompleted re-enables
		/// it. Otherwise it resets progress to the current row count and locks sorting, the back
		/// link and the operation buttons. Then it starts the scan.
		/// </summary>
		private void ToggleScanning()
		{
			try
			{
				if (scanManager.IsScanning)
				{
					toolScan.Text = @"Aborting...";
					toolScan.ImageIndex = 2;
					toolScan.Enabled = false;
					scanManager.StopScanning();
				}
				else
				{
					progressBar1.Maximum = grid.DataRows.Count;
					progressBar1.Value = 0;
					lblProgress.Text = @"0 / " + progressBar1.Maximum;
					toolActions.Enabled = false;
					toolExport.Enabled = false;
					imageLink1.Enabled = false;
					grid.Sortable = false;
					toolScan.Enabled = false;
					// The handle is reset before StartScanning, so WaitOne below waits for a
					// signal from this start; the button turns into Stop only after that wait
					// returns.
					scanManager.WaitHandle.Reset();
					scanManager.StartScanning();
					scanManager.WaitHandle.WaitOne();
					toolScan.Text = @"Stop &Scanning";
					toolScan.ImageIndex = 1;
					toolScan.Enabled = true;
				}
			}
			catch (Exception ex)
			{
				ErrorDialog.DisplayError(this, ex, @"An error occured when starting or stopping the scanning operations.");
			}
		}

		#region ToolBar Events

		private void toolScan_Click(object sender, SmartItemClickEventArgs e)
		{
			ToggleScanning();
		}

		private void toolExport_Click(object sender, SmartItemClickEventArgs e)
		{
			if (grid.CheckedRows.Count > 0)
				ExportCheckedObjects();
		}

		#endregion

		private void imageLink1_Click(object sender, EventArgs e)
		{
			ShowPreviousPanel();
		}

		#region Form Designer

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
			var resources = new System.Resources.ResourceManager(typeof (Panel3Scan));
			this.images = new System.Windows.Forms.ImageList(this.components);
			this.progressBar1 = new System.Windows.Forms.ProgressBar();
			this.label1 = new System.Windows.Forms.Label();
			this.lblProgress = new System.Windows.Forms.Label();
			this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
			this.dlgSave = new System.Windows.Forms.SaveFileDialog();
			this.label2 = new System.Windows.Forms.Label();
			this.lblSelection = new System.Windows.Forms.Label();
			this.pnlMiddle = new System.Windows.Forms.Panel();
			this.mnuMain = new System.Windows.Forms.ContextMenu();
			this.toolBar = new Xceed.SmartUI.Controls.ToolBar.SmartToolBar(this.components);
			this.toolScan = new Xceed.SmartUI.Controls.ToolBar.Tool("Start scanning", 0);
			this.separatorTool1 = new Xceed.SmartUI.Controls.ToolBar.SeparatorTool();
			this.toolActions = new Xceed.SmartUI.Controls.ToolBar.MenuTool("Actions");
			this.separatorTool2 = new Xceed.SmartUI.Controls.ToolBar.SeparatorTool();
			this.toolExport = new Xceed.SmartUI.Controls.ToolBar.Tool("Export selected");
			this.menuImages = new System.Windows.Forms.ImageList(this.components);
			this.imageLink1 = new SpecopsSoft.Gui.ImageLink();
			((System.ComponentModel.ISupportInitialize) (this.toolBar)).BeginInit();
			this.SuspendLayout();
			// 
			// images
			// 
			this.images.ImageSize = new System.Drawing.Size(16, 16);
			this.images.ImageStream = ((System.Windows.Forms.ImageListStreamer) (resources.GetObject("images.ImageStream")));
			this.images.TransparentColor = System.Drawing.Color.Teal;
			// 
			// progressBar1
			// 
			this.progressBar1.Anchor = ((System.Windows.Forms.AnchorStyles)
				(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
				  | System.Windows.Forms.AnchorStyles.Right)));
			this.progressBar1.Location = new System.Drawing.Point(152, 450);
			this.progressBar1.Name = "progressBar1";
			this.progressBar1.Size = new System.Drawing.Size(184, 16);
			this.progressBar1.TabIndex = 8;
			// 
			// label1
			// 
			this.label1.Anchor = ((System.Windows.Forms.AnchorStyles)
				((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold,
				System.Drawing.GraphicsUnit.Point, ((byte) (0)));
			this.label1.Location = new System.Drawing.Point(8, 450);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(64, 16);
			this.label1.TabIndex = 9;
			this.label1.Text = "Progress:";
			// 
			// lblProgress
			// 
			this.lblProgress.Anchor = ((System.Windows.Forms.AnchorStyles)
				((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.lblProgress.Location = new System.Drawing.Point(67, 450);
			this.lblProgress.Name = "lblProgress";
			this.lblProgress.Size = new System.Drawing.Size(88, 16);
			this.lblProgress.TabIndex = 10;
			// 
			// toolTip1
			// 
			this.toolTip1.AutomaticDelay = 2000;
			// 
			// dlgSave
			// 
			this.dlgSave.DefaultExt = "txt";
			this.dlgSave.Filter = "Tab separated text files (*.txt)|*.txt|All Files (*.*)|*.*";
			// 
			// label2
			// 
			this.label2.Anchor = ((System.Windows.Forms.AnchorStyles)
				((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.label2.Location = new System.Drawing.Point(345, 450);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(51, 16);
			this.label2.TabIndex = 11;
			this.label2.Text = "Selected:";
			// 
			// lblSelection
			// 
			this.lblSelection.Anchor = ((System.Windows.Forms.AnchorStyles)
				((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.lblSelection.Location = new System.Drawing.Point(393, 450);
			this.lblSelection.Name = "lblSelection";
			this.lblSelection.Size = new System.Drawing.Size(80, 16);
			this.lblSelection.TabIndex = 12;
			// 
			// pnlMiddle
			// 
			this.pnlMiddle.Anchor = ((System.Windows.Forms.AnchorStyles)
				((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
				   | System.Windows.Forms.AnchorStyles.Left)
				  | System.Windows.Forms.AnchorStyles.Right)));
			this.pnlMiddle.DockPadding.All = 1;
			this.pnlMiddle.Location = new System.Drawing.Point(8, 32);
			this.pnlMiddle.Name = "pnlMiddle";
			this.pnlMiddle.Size = new System.Drawing.Size(536, 408);
			this.pnlMiddle.TabIndex = 13;
			// 
			// toolBar
			// 
			this.toolBar.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular,
				System.Drawing.GraphicsUnit.Point, ((byte) (0)));
			this.toolBar.Items.AddRange(new object[]
			{
				this.toolScan,
				this.separatorTool1,
				this.toolActions,
				this.separatorTool2,
				this.toolExport
			});
			this.toolBar.ItemsImageList = this.menuImages;
			this.toolBar.Location = new System.Drawing.Point(0, 0);
			this.toolBar.Name = "toolBar";
			this.toolBar.Size = new System.Drawing.Size(557, 26);
			this.toolBar.TabIndex = 14;
			this.toolBar.Text = "toolBar";
			// 
			// toolScan
			// 
			this.toolScan.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold,
				System.Drawing.GraphicsUnit.Point, ((byte) (0)));
			this.toolScan.ImageIndex = 0;
			this.toolScan.Text = "Start scanning";
			this.toolScan.Click += this.toolScan_Click;
			// 
			// toolActions
			// 
			this.toolActions.Text = "Actions";
			// 
			// toolExport
			// 
			this.toolExport.Text = "Export selected";
			this.toolExport.Click += this.toolExport_Click;
			// 
			// menuImages
			// 
			this.menuImages.ImageSize = new System.Drawing.Size(16, 16);
			this.menuImages.ImageStream = ((System.Windows.Forms.ImageListStreamer) (resources.GetObject("menuImages.ImageStream")));
			this.menuImages.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// imageLink1
			// 
			this.imageLink1.Anchor = ((System.Windows.Forms.AnchorStyles)
				((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.imageLink1.Image1 = ((System.Drawing.Image) (resources.GetObject("imageLink1.Image1")));
			this.imageLink1.Image2 = ((System.Drawing.Image) (resources.GetObject("imageLink1.Image2")));
			this.imageLink1.LinkColor = System.Drawing.Color.FromArgb(((int) (((byte) (0)))), ((int) (((byte) (0)))), ((int) (((byte) (255)))));
			this.imageLink1.Location = new System.Drawing.Point(477, 444);
			this.imageLink1.Name = "imageLink1";
			this.imageLink1.Size = new System.Drawing.Size(92, 27);
			this.imageLink1.TabIndex = 49;
			this.imageLink1.Text = "Back";
			this.imageLink1.Click += new System.EventHandler(this.imageLink1_Click);
			// 
			// Panel3Scan
			// 
			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add(this.imageLink1);
			this.Controls.Add(this.toolBar);
			this.Controls.Add(this.pnlMiddle);
			this.Controls.Add(this.lblSelection);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.progressBar1);
			this.Controls.Add(this.lblProgress);
			this.Controls.Add(this.label1);
			this.Name = "Panel3Scan";
			this.Size = new System.Drawing.Size(557, 474);
			((System.ComponentModel.ISupportInitialize) (this.toolBar)).EndInit();
			this.ResumeLayout(false);
		}

		#endregion
	}

	/// <summary>
	/// A standard context menu item that carries its ActionBase, so actionMenuItemClicked can get
	/// the action back from the sender.
	/// </summary>
	internal class ActionMenuItem : MenuItem
	{
		private readonly ActionBase action;

		public ActionMenuItem(ActionBase action, EventHandler handler) : base(action.Name, handler)
		{
			this.action = action;
		}

		public ActionBase Action
		{
			get { return action; }
		}
	}
}
