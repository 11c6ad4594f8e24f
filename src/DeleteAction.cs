/*
 * Deletes accounts from Active Directory. Initialize shows a Yes/No warning with No as the default
 * button. Invoke removes the object and its subtree by LDAP path, then drops the grid row only if
 * removal did not throw.
 */
using System.DirectoryServices;
using System.Windows.Forms;

namespace EvleTra.ActiveDirectoryJanitor
{
	class DeleteAction : ActionBase
	{
		public DeleteAction()
		{
			name = "Delete selected";
			caption = "Deleting objects";
		}

		public override bool Initialize(IWin32Window owner)
		{
			var result = MessageBox.Show(
				owner,
				"You are about to delete the selected accounts from Active Directory. This action cannot be undone. Do you want to proceed?",
				"Delete Accounts",
				MessageBoxButtons.YesNo,
				MessageBoxIcon.Exclamation,
				MessageBoxDefaultButton.Button2
			);
			return (result == DialogResult.Yes);
		}

		public override void Invoke(ScanObjectRow row)
		{
			PropertyScannerBase.RemoveComputerFromAD(row.ScanObject.LdapPath);
			row.Remove();
		}
	}
}
