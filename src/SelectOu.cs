using System.Windows.Forms;
using SpecopsSoft.Net.ActiveDirectory;

namespace EvleTra.ActiveDirectoryJanitor
{
	/// <summary>
	/// Dialog for picking a container in the current scan operation's domain.
	/// </summary>
	internal class SelectOu : System.Windows.Forms.Form
	{
		private OuBrowser ouBrowser;
		private System.Windows.Forms.Button btnOk;
		private System.Windows.Forms.Button btnCancel;
		private ADContainer selectedContainer;

		public SelectOu()
		{
			InitializeComponent();
			ouBrowser.LoadDomain(Program.CurrentScanOperation.CurrentDomain);
		}

		/// <summary>
		/// The browser's selection when OK was pressed, else null. It is kept because Mono's tree
		/// drops its selection once the dialog closes.
		/// </summary>
		public ADContainer SelectedContainer
		{
			get { return selectedContainer; }
		}

		private void btnOk_Click(object sender, System.EventArgs e)
		{
			selectedContainer = ouBrowser.SelectedContainer;
		}

		private void ouBrowser_AfterSelect(object sender, TreeViewEventArgs e)
		{
			btnOk.Enabled = ouBrowser.SelectedContainer != null;
		}

		#region Form Designer

		private void InitializeComponent()
		{
			this.ouBrowser = new EvleTra.ActiveDirectoryJanitor.OuBrowser();
			this.btnOk = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// ouBrowser
			// 
			this.ouBrowser.Anchor = ((System.Windows.Forms.AnchorStyles)
				((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
				   | System.Windows.Forms.AnchorStyles.Left)
				  | System.Windows.Forms.AnchorStyles.Right)));
			this.ouBrowser.Location = new System.Drawing.Point(8, 8);
			this.ouBrowser.Name = "ouBrowser";
			this.ouBrowser.Size = new System.Drawing.Size(264, 280);
			this.ouBrowser.TabIndex = 0;
			this.ouBrowser.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.ouBrowser_AfterSelect);
			// 
			// btnOk
			// 
			this.btnOk.Anchor = ((System.Windows.Forms.AnchorStyles)
				((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOk.Enabled = false;
			this.btnOk.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnOk.Location = new System.Drawing.Point(116, 296);
			this.btnOk.Name = "btnOk";
			this.btnOk.Size = new System.Drawing.Size(75, 23);
			this.btnOk.TabIndex = 1;
			this.btnOk.Text = "OK";
			this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)
				((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnCancel.Location = new System.Drawing.Point(197, 296);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(75, 23);
			this.btnCancel.TabIndex = 2;
			this.btnCancel.Text = "Cancel";
			// 
			// SelectOu
			// 
			this.AcceptButton = this.btnOk;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(280, 327);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOk);
			this.Controls.Add(this.ouBrowser);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "SelectOu";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Select container";
			this.ResumeLayout(false);
		}

		#endregion
	}
}
