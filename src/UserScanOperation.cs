/*
 * Configures a scan of user accounts on top of ScanOperationBase. The constructor loads three
 * icons from embedded resources and registers the disable, enable, delete and move actions.
 * InitializeProperties registers the columns. Each column names a property read from
 * UserPropertyScanner (or its base), whose instances CreatePropertyScanner supplies for each
 * object. The remaining overrides fetch users by container or by name through the current domain,
 * and supply the user-specific wording for messages.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using System.Reflection;
using SpecopsSoft.Net.ActiveDirectory;

namespace EvleTra.ActiveDirectoryJanitor
{
	internal class UserScanOperation : ScanOperationBase
	{

		private readonly Bitmap objectImage;
		private readonly Bitmap objectImageDisabled;
		private readonly Bitmap objectImageAborted;

		public UserScanOperation(IWin32Window owner)
			: base(owner)
		{
			// A missing resource leaves the bitmap null instead of throwing, and the matching
			// getter then returns null.
			using (Stream imgStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("EvleTra.ActiveDirectoryJanitor.Images.user1.png"))
			{
				if (imgStream != null)
					objectImage = new Bitmap(imgStream);
			}
			using (Stream imgStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("EvleTra.ActiveDirectoryJanitor.Images.user1Gray.png"))
			{
				if (imgStream != null)
					objectImageDisabled = new Bitmap(imgStream);
			}
			using (Stream imgStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("EvleTra.ActiveDirectoryJanitor.Images.user1Crossed.png"))
			{
				if (imgStream != null)
					objectImageAborted = new Bitmap(imgStream);
			}

			// The actions are registered in this order.
			AddAction(new DisableAction());
			AddAction(new EnableAction());
			AddAction(new DeleteAction());
			AddAction(new MoveAction());
		}

		public override Bitmap ObjectImage
		{
			get { return objectImage; }
		}

		public override Bitmap ObjectImageDisabled
		{
			get { return objectImageDisabled; }
		}

		public override Bitmap ObjectImageAborted
		{
			get { return objectImageAborted; }
		}

		protected override int ScanObjectIconIndex { get { return 4; } }
		public override int ScanObjectIconIndex2 { get { return 6; } }

		protected override void InitializeProperties()
		{
			string licenseText = "";
			// Outside a valid license, the columns that pass licenseText show the trial marker text in
			// place of the value.
			if (!Licensing.LicenseIsOk)
				licenseText = "(Hidden in trial)";


			Type userPropertyScannerType = typeof(UserPropertyScanner);
			// The positional arguments are the property name, the scanner type, the column header,
			// a width, a flag, the cost tier, the tooltip, a second flag and the value type.
			AddScanProperty(new ScanProperty("OU", userPropertyScannerType, "OU", 242, true, PropertyCost.AD_Cheap, "The organizational unit that the\ncomputer is contained in.", true, typeof(string)));
			// This longer overload also passes licenseText and a final flag. The columns holding
			// personal details pass licenseText, so their values can be masked without a valid
			// license.
			AddScanProperty(new ScanProperty("DisplayName", userPropertyScannerType, "Display name", 100, true, PropertyCost.AD_Cheap, "", true, typeof(string), licenseText, false));
			AddScanProperty(new ScanProperty("IsAdmin", userPropertyScannerType, "Administrator", 50, true, PropertyCost.AD_Cheap, "Flag indicating if the account is a member of the Domain Admins group", true, typeof(bool)));
			// The tooltip describes the formula in UserPropertyScanner.SecurityRiskWeight, which
			// gives at most 100 for admins and 30 for others. The column passes empty text, so it
			// is never masked, and true as its final flag, unlike the masked columns.
			AddScanProperty(new ScanProperty("SecurityRiskWeight", userPropertyScannerType, "Security risk", 40, true, PropertyCost.AD_Cheap, "A calculated value between 0 and 100 indicating how much of a security risk \nthe account may pose. The value is calculated as follows:\n\nAdmin accounts:\n+50\nPassword never expires +30\nPassword last set +0-20, 20 being 1 year+\n\nOther accounts:\nPassword never expires +20\nPassword last set +0-10, 10 being 1 year+", true, typeof(int), "", true));
			AddScanProperty(new ScanProperty("Groups", userPropertyScannerType, "Groups", 100, true, PropertyCost.AD_Cheap, "The complete list of security groups that the account is a member of", true, typeof(string)));
			AddScanProperty(new ScanProperty("Description", userPropertyScannerType, "Description", 100, true, PropertyCost.AD_Cheap, "The description of the user object.", true, typeof(string), licenseText, false));

			AddScanProperty(new ScanProperty("AccountLockedOut", userPropertyScannerType, "Locked out", 100, true, PropertyCost.AD_Cheap, "Flag indicating if the account is currently locked out", true, typeof(bool)));
			AddScanProperty(new ScanProperty("LockOutTime", userPropertyScannerType, "Locked out since", 100, true, PropertyCost.AD_Cheap, "If the account is locked out, this column displays the date when the lock out occured.\nThe value is displayed as GMT time.", true, typeof(DateTime)));

			AddScanProperty(new ScanProperty("AccountDisabled", userPropertyScannerType, "Disabled", 100, true, PropertyCost.AD_Cheap, "Flag indicating if the account is currently disabled", true, typeof(bool)));
			AddScanProperty(new ScanProperty("PasswordLastSet", userPropertyScannerType, "Password changed", 100, true, PropertyCost.AD_Cheap, "The last time the password was changed for the account.\nThe value is displayed as GMT time.", true, typeof(DateTime)));
			AddScanProperty(new ScanProperty("PasswordNeverExpires", userPropertyScannerType, "Password never expires", 100, true, PropertyCost.AD_Cheap, "Flag indicating if the password for the account is set to Never expires", true, typeof(bool)));
			AddScanProperty(new ScanProperty("PasswordExpired", userPropertyScannerType, "Password expired", 100, true, PropertyCost.AD_Cheap, "Flag indicating if the password has expired for the account", true, typeof(bool)));
			AddScanProperty(new ScanProperty("PasswordMustBeChanged", userPropertyScannerType, "Password must be changed", 100, true, PropertyCost.AD_Cheap, "Flag indicating if the password must be changed at the next logon", true, typeof(bool)));

			// LastLogon, LastLogonServer and LogonCount go through the per-DC load in
			// UserPropertyScanner and are tagged DC_Medium.
			AddScanProperty(new ScanProperty("LastLogon", userPropertyScannerType, "Last logon", 100, true, PropertyCost.DC_Medium, "The time of the last logon for the account.\nThe value is displayed as GMT time.", true, typeof(DateTime)));
			AddScanProperty(new ScanProperty("LastLogonServer", userPropertyScannerType, "Last DC", 100, true, PropertyCost.DC_Medium, "The domain controller that handled the last logon", true, typeof(string)));
			AddScanProperty(new ScanProperty("LogonCount", userPropertyScannerType, "Logons", 100, true, PropertyCost.DC_Medium, "The total number of logons for the account", true, typeof(int)));
			AddScanProperty(new ScanProperty("Addresses", userPropertyScannerType, "Email", 100, true, PropertyCost.AD_Cheap, "The email address for the user account", true, typeof(string), licenseText, false));
			AddScanProperty(new ScanProperty("PrincipalName", userPropertyScannerType, "PrincipalName", 100, true, PropertyCost.AD_Cheap, "", true, typeof(string), licenseText, false));
			AddScanProperty(new ScanProperty("Manager", userPropertyScannerType, "Manager", 100, true, PropertyCost.AD_Cheap, "Name of the manager for this user object as configured in Active Directory", true, typeof(string)));

			AddScanProperty(new ScanProperty("ProfilePath", userPropertyScannerType, "Profile path", 100, true, PropertyCost.AD_Cheap, "Path to the user profile for the user", true, typeof(string), licenseText, false));
			AddScanProperty(new ScanProperty("CreatedTime", userPropertyScannerType, "Created", 100, true, PropertyCost.AD_Cheap, "The time when the user account was first created.\nThe value is displayed as GMT time.", true, typeof(DateTime)));
			AddScanProperty(new ScanProperty("AccountExpires", userPropertyScannerType, "Expires", 100, true, PropertyCost.DC_Medium, "Time that the account will expire.\nThe value is displayed as GMT time.", true, typeof(DateTime)));
			AddScanProperty(new ScanProperty("BadPasswordCount", userPropertyScannerType, "Wrong password attempts", 100, true, PropertyCost.AD_Cheap, "The total number of failed logons from all the Domain Controllers.\n\nNote that this value is cleared from a domain controller\nonce a successful logon is performed by that DC.", true, typeof(int)));

			AddScanProperty(new ScanProperty("BadPasswordTime", userPropertyScannerType, "Last wrong password", 100, true, PropertyCost.DC_Medium, "The last time a failed logon occured.\nThe value is displayed as GMT time.", true, typeof(DateTime)));

			AddScanProperty(new ScanProperty("HomeDirectory", userPropertyScannerType, "Home directory", 100, true, PropertyCost.AD_Cheap, "The path to the home directory for the user account", true, typeof(string), licenseText, false));
			// The only column registered with false as its fifth argument and with the
			// Client_VeryExpensive cost.
			AddScanProperty(new ScanProperty("InventoryLastHeartBeat", userPropertyScannerType, "Caltafen Inventory Heartbeat", 85, false, PropertyCost.Client_VeryExpensive, "The heart beat time stamp for Caltafen Inventory. This is collected from the Caltafen Inventory server and indicates when the computer last reported inventory information.", true, typeof(DateTime)));
		}


		protected override System.Collections.Generic.List<AdObjectName> GetAdObjectsFromAdContainer(ADContainer container, bool recursive)
		{
			// recursive is passed straight through to the container's user lookup.
			return container.GetUsers(recursive);
		}

		public override PropertyScannerBase CreatePropertyScanner(AdjObjectName scanObject)
		{
			// A new scanner is returned on each call, so the group and distributed-value caches in
			// UserPropertyScanner never carry over between calls.
			return new UserPropertyScanner(scanObject);
		}

		public override string GetUserMessage(UserMessages message)
		{
			switch (message)
			{
				case UserMessages.ObjectsAddedFromOu:
					// {0} and {1} are composite-format placeholders filled in by the caller, for
					// example "5 user were added from Sales."
					return "{0} user were added from {1}.";

				case UserMessages.ObjectsAddedFromOuCaption:
					return "Users added";

				case UserMessages.ObjectName:
					return "user";

				case UserMessages.ObjectsName:
					return "users";

				case UserMessages.ObjectNameCapitalized:
					return "User";

				case UserMessages.ObjectsNamecapitalized:
					return "Users";

				case UserMessages.PickCaption:
					return "Select user accounts to scan";

				default:
					// Any message without a user-specific text gives an empty string.
					return "";
			}
		}

		protected override AdObjectName GetAdObjectFromName(string name)
		{
			// The name is lower-cased and trimmed before lookup, so " JDoe " is looked up as
			// "jdoe".
			return CurrentDomain.GetUserNameFromName(name.ToLower().Trim());
		}

		protected override AdObjectName[] GetAdObjectsNamesFromName(string name)
		{
			// Uses the same normalization as GetAdObjectFromName, but returns every matching user.
			return CurrentDomain.GetUsersFromName(name.ToLower().Trim());
		}

	}
}
