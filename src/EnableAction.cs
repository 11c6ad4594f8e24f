/*
 * Enables accounts after a Yes/No confirmation that defaults to No. Invoke clears the disabled
 * flag in Active Directory first and only then updates the row's AccountDisabled cell, so a failed
 * write leaves the grid unchanged.
 */
using System.DirectoryServices;
using System.Windows.Forms;

namespace EvleTra.ActiveDirectoryJanitor
{
	class EnableAction : ActionBase
	{
		public EnableAction()
		{
			name = "Enable selected";
			caption = "Enabling objects";
		}

		public override bool Initialize(System.Windows.Forms.IWin32Window owner)
		{
			DialogResult result = MessageBox.Show(owner, "You are about to enable the selected accounts in Active Directory. Do you want to proceed?", "Enable Accounts", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button2);
			return (result == DialogResult.Yes);
		}

		public override void Invoke(ScanObjectRow row)
		{
			PropertyScannerBase.EnableAccount(row.ScanObject.LdapPath);
			row.Cells["AccountDisabled"].Value = false;
		}
	}
}
