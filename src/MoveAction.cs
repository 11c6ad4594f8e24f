/*
 * Moves accounts into an organizational unit picked in a SelectOu dialog. Initialize must return
 * true before Invoke is used, because only a confirmed choice sets destination and the caption.
 * Invoke then moves each row's object to that container.
 */
using System.DirectoryServices;
using System.Windows.Forms;
using SpecopsSoft.Net.ActiveDirectory;

namespace EvleTra.ActiveDirectoryJanitor
{
	class MoveAction : ActionBase
	{
		private DirectoryEntry destination;

		public MoveAction()
		{
			name = "Move selected";
			caption = "Moving objects";
		}

		public override bool Initialize(IWin32Window owner)
		{
			var retAns = false;
			var fActSelOU = new SelectOu();
			if (fActSelOU.ShowDialog(owner) == DialogResult.OK)
			{
				var result = MessageBox.Show(owner, "You are about to move the selected accounts. Do you want to proceed?", "Move Accounts", MessageBoxButtons.YesNo,
				                              MessageBoxIcon.Exclamation,MessageBoxDefaultButton.Button2);
				if (result == DialogResult.Yes)
				{
					var selOU = fActSelOU.SelectedContainer;
					caption = string.Concat("Moving objects to ", selOU.Name);
					// This entry is reused by every later Invoke call. Cancelling either dialog
					// leaves it unset and returns false.
					destination = new DirectoryEntry(selOU.LDAPPath);
					retAns = true;
				}
			}
			// The dialog is disposed whether or not the move was confirmed.
			fActSelOU.Dispose();
			return retAns;
		}

		public override void Invoke(ScanObjectRow row)
		{
			using (var entry = new DirectoryEntry(row.ScanObject.LdapPath))
				entry.MoveTo(destination);
		}
	}
}
