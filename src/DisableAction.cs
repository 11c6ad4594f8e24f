/*
 * Disables accounts after a Yes/No confirmation that defaults to No. Invoke writes the disabled
 * flag to Active Directory first and only then marks the row's AccountDisabled cell, so a failed
 * write leaves the grid unchanged.
 */
using System.DirectoryServices;
using System.Windows.Forms;


namespace EvleTra.ActiveDirectoryJanitor
{
	class DisableAction : ActionBase
	{
		public DisableAction()
		{
			name = "Disable selected";
			caption = "Disabling objects";
		}

		public override bool Initialize(System.Windows.Forms.IWin32Window owner)
		{
			DialogResult result = MessageBox.Show(owner, "You are about to disable the selected accounts in Active Directory. Do you want to proceed?", "Disable Accounts", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button2);
			return (result == DialogResult.Yes);
		}

		public override void Invoke(ScanObjectRow row)
		{
			PropertyScannerBase.DisableAccount(row.ScanObject.LdapPath);
			row.Cells["AccountDisabled"].Value = true;
		}
	}
}
