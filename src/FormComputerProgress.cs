/*
 * Applies a caller-supplied action to a list of rows one at a time on the calling thread, while
 * this modeless dialog shows progress. Show fills the caption and bar range, then for each row
 * shows its name, pumps messages, runs the action, records any exception beside the name, and
 * advances the bar. After the loop it writes a summary and enables Close, the form's only way to
 * close since ControlBox is off.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace EvleTra.ActiveDirectoryJanitor
{
	/// <summary>
	/// Runs an action on each row in turn on the UI thread, listing the rows that failed.
	/// </summary>
	internal class FormComputerProgress : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label lblObject;
		private System.Windows.Forms.ProgressBar progressBar1;
		private System.Windows.Forms.ListView lstFailed;
		private System.Windows.Forms.ColumnHeader colName;
		private System.Windows.Forms.ColumnHeader colError;
		private System.Windows.Forms.Label lblResult;
		private System.Windows.Forms.Button btnClose;

		public FormComputerProgress()
		{
			InitializeComponent();
		}

		public void Show(IWin32Window owner, List<ScanObjectRow> rows, ActionBase action)
		{
			Text = action.Caption;
			// One Increment per row fills the bar exactly; with no rows the loop is skipped and
			// the summary reads "0 succeeded, 0 failed".
			progressBar1.Maximum = rows.Count;
			Show(owner);
			int failures = 0;
			foreach (ScanObjectRow row in rows)
			{
				// The name is read first, as DeleteAction removes the row.
				string name = row.ScanObject.Name;
				lblObject.Text = name;
				Application.DoEvents();
				try
				{
					action.Invoke(row);
				}
				catch (Exception ex)
				{
					// A failing row is counted once and the loop carries on with the next row.
					failures++;
					lstFailed.Items.Add(new ListViewItem(new string[] { name, ex.Message }));
				}
				progressBar1.Increment(1);
				Application.DoEvents();
			}
			lblObject.Text = "";
			// For example, 10 rows with 3 exceptions gives "7 succeeded, 3 failed".
			lblResult.Text = string.Format("{0} succeeded, {1} failed", rows.Count - failures, failures);
			btnClose.Enabled = true;
		}

		private void btnClose_Click(object sender, EventArgs e)
		{
			Close();
		}

		#region Form Designer

		private void InitializeComponent()
		{
			this.lblObject = new System.Windows.Forms.Label();
			this.progressBar1 = new System.Windows.Forms.ProgressBar();
			this.lstFailed = new System.Windows.Forms.ListView();
			this.colName = new System.Windows.Forms.ColumnHeader();
			this.colError = new System.Windows.Forms.ColumnHeader();
			this.lblResult = new System.Windows.Forms.Label();
			this.btnClose = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// lblObject
			// 
			this.lblObject.Location = new System.Drawing.Point(8, 8);
			this.lblObject.Name = "lblObject";
			this.lblObject.Size = new System.Drawing.Size(392, 16);
			this.lblObject.TabIndex = 0;
			// 
			// progressBar1
			// 
			this.progressBar1.Location = new System.Drawing.Point(8, 28);
			this.progressBar1.Name = "progressBar1";
			this.progressBar1.Size = new System.Drawing.Size(392, 16);
			this.progressBar1.TabIndex = 1;
			// 
			// lstFailed
			// 
			this.lstFailed.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
				this.colName,
				this.colError});
			this.lstFailed.Location = new System.Drawing.Point(8, 52);
			this.lstFailed.Name = "lstFailed";
			this.lstFailed.Size = new System.Drawing.Size(392, 120);
			this.lstFailed.TabIndex = 2;
			this.lstFailed.View = System.Windows.Forms.View.Details;
			// 
			// colName
			// 
			this.colName.Text = "Name";
			this.colName.Width = 120;
			// 
			// colError
			// 
			this.colError.Text = "Error";
			this.colError.Width = 250;
			// 
			// lblResult
			// 
			this.lblResult.Location = new System.Drawing.Point(8, 184);
			this.lblResult.Name = "lblResult";
			this.lblResult.Size = new System.Drawing.Size(304, 16);
			this.lblResult.TabIndex = 3;
			// 
			// btnClose
			// 
			this.btnClose.Enabled = false;
			this.btnClose.Location = new System.Drawing.Point(325, 180);
			this.btnClose.Name = "btnClose";
			this.btnClose.TabIndex = 4;
			this.btnClose.Text = "Close";
			this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
			// 
			// FormComputerProgress
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(408, 210);
			this.ControlBox = false;
			this.Controls.Add(this.btnClose);
			this.Controls.Add(this.lblResult);
			this.Controls.Add(this.lstFailed);
			this.Controls.Add(this.progressBar1);
			this.Controls.Add(this.lblObject);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Name = "FormComputerProgress";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.ResumeLayout(false);
		}

		#endregion
	}
}
