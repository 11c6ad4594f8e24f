/*
 * Reads the scanned values of a user account, mostly straight from the DirectoryEntry supplied by
 * PropertyScannerBase. Last logon, last logon server, logon count, bad password count and bad
 * password time are gathered together on first use by LoadDistributedValues. It binds to the user
 * on each active domain controller, sums the counts and keeps the latest timestamps. Failures are
 * kept as message strings that the getters rethrow. Group membership comes from tokenGroups,
 * cached once in groupSids and shared by IsAdmin, IsPowerUser and Groups. SecurityRiskWeight
 * combines several of these values into one score.
 */
using System;
using System.Text;
using SpecopsSoft.Net.ActiveDirectory;
using SpecopsSoft.Security;
using SpecopsSoft.Diagnostics;
using System.DirectoryServices;

namespace EvleTra.ActiveDirectoryJanitor
{
	internal class UserPropertyScanner : PropertyScannerBase
	{
		public UserPropertyScanner(AdjObjectName scanObject)
			: base(scanObject)
		{ }

		/// <summary>
		/// Returns DateTime.MinValue when the attribute is absent; otherwise the large-integer
		/// value is converted by the base helper.
		/// </summary>
		public DateTime AccountExpires
		{
			get
			{
				if (DirectoryEntry.Properties.Contains("accountExpires"))
				{
					return ConvertAdLargeIntPropertyToDateTime(DirectoryEntry.Properties["accountExpires"]);
				}
				return DateTime.MinValue;
			}
		}

		public bool AccountLockedOut
		{
			// Lockout time is set to this\domain object when the object is locked out.
			// When the lockout duration is passed, it is still set, but the account is not inaccessable.
			// When the object is unlocked by an admin the value is set to zero.
			get
			{
				// Example: with a 30-minute lockout duration and a lockout at 10:00 UTC, the
				// account reads as locked at 10:20 and unlocked at 10:40. A missing or cleared
				// lockOutTime gives MinValue and so false.
				return LockOutTime != DateTime.MinValue &&
					LockOutTime + Domain.LockOutDuration > DateTime.UtcNow;
			}
		}

		public bool PasswordExpired
		{
			get
			{
				// The stored flags are checked first, so the extra directory call below is skipped
				// when this bit is already set.
				int accountFlags = (int)DirectoryEntry.Properties["userAccountControl"].Value;
				// If flag: PasswordExpired is set then the object must change the password
				if ((accountFlags & AccountBits_PasswordExpired) == AccountBits_PasswordExpired)
					return true;

				// If "computed flag": PasswordExpired is set then the object must change the password
				object[] names = { "msDS-User-Account-Control-Computed" };
				// msDS-User-Account-Control-Computed is a constructed attribute that is not in the
				// normal property cache, so GetInfoEx has to load it before it can be read.
				DirectoryEntry.Invoke("GetInfoEx", new object[] { names, 0 });
				// Parsing the ToString text lets the value be read as a long whatever numeric type
				// the cache boxes it as.
				long computedAccountFlags = long.Parse(DirectoryEntry.Properties["msDS-User-Account-Control-Computed"].Value.ToString());
				return (computedAccountFlags & AccountBits_PasswordExpired) == AccountBits_PasswordExpired;
			}
		}

		public bool PasswordMustBeChanged
		{
			get
			{
				// A PasswordLastSet of DateTime.MinValue, the value this class uses for an unset
				// date, is treated as a pending forced change.
				return PasswordLastSet == DateTime.MinValue;
			}
		}

		public bool PasswordNeverExpires
		{
			get
			{
				int accountFlags = (int)DirectoryEntry.Properties["userAccountControl"].Value;
				// Only the stored userAccountControl flags are consulted here, not the computed
				// ones.
				return ((accountFlags & AccountBits_PasswordNeverExpires) == AccountBits_PasswordNeverExpires);
			}
		}


		#region Distributed values

		public int BadPasswordCount
		{
			get
			{
				// Each distributed getter triggers the one shared load on first access. A
				// domain-controller-wide error is thrown before the error for this specific value.
				if (!distributedValuesLoaded)
					LoadDistributedValues();

				if (!string.IsNullOrEmpty(distributedError))
					throw new Exception(distributedError);

				if (!string.IsNullOrEmpty(distributedErrorBadPasswordCount))
					throw new Exception(distributedErrorBadPasswordCount);

				return badPasswordCount;
			}
		}

		public DateTime LockOutTime
		{
			get
			{
				if (DirectoryEntry.Properties.Contains("lockOutTime"))
				{
					return ConvertAdLargeIntPropertyToDateTime(DirectoryEntry.Properties["lockOutTime"]);
				}
				return DateTime.MinValue;
			}
		}

		public DateTime BadPasswordTime
		{
			get
			{
				if (!distributedValuesLoaded)
					LoadDistributedValues();

				if (!string.IsNullOrEmpty(distributedError))
					throw new Exception(distributedError);

				if (!string.IsNullOrEmpty(distributedErrorBadPasswordTime))
					throw new Exception(distributedErrorBadPasswordTime);

				return badPasswordTime;
			}
		}

		public int LogonCount
		{
			get
			{
				if (!distributedValuesLoaded)
					LoadDistributedValues();

				if (!string.IsNullOrEmpty(distributedError))
					throw new Exception(distributedError);

				if (!string.IsNullOrEmpty(distributedErrorLogonCount))
					throw new Exception(distributedErrorLogonCount);

				return logonCount;
			}
		}

		#endregion

		public string HomeDirectory
		{
			get
			{
				// Only the first value is used, and a missing attribute gives an empty string.
				if (DirectoryEntry.Properties["homeDirectory"].Count != 0)
					return DirectoryEntry.Properties["homeDirectory"][0].ToString();
				else
					return "";
			}
		}

		public string ProfilePath
		{
			get
			{
				if (DirectoryEntry.Properties["profilePath"].Count != 0)
					return DirectoryEntry.Properties["profilePath"][0].ToString();
				else
					return "";
			}
		}

		public string Addresses
		{
			get
			{
				string email = "";
				if (DirectoryEntry.Properties["proxyAddresses"].Count != 0)
				{
					foreach (string address in DirectoryEntry.Properties["proxyAddresses"])
					{
						// The comparison is case-sensitive, so lower-case "smtp:" entries are
						// skipped. If several entries match, the last one wins. Example:
						// ["smtp:a@x", "SMTP:b@x"] gives "b@x".
						if (address.Substring(0, 4) == "SMTP")
							email = address.Replace("SMTP:", "");
					}

				}
				return email;
			}
		}

		public string PrincipalName
		{
			get
			{
				if (DirectoryEntry.Properties["userPrincipalName"].Count != 0)
					return DirectoryEntry.Properties["userPrincipalName"][0].ToString();
				else
					return "";
			}
		}

		public bool IsAdmin
		{
			get
			{
				// tokenGroups includes nested groups, so indirect membership of Domain Admins also
				// counts.
				return IsMemberOfGroup(Authorization.GetWellKnowSid(WellKnownSids.DomainAdmins));
			}
		}

		public bool IsPowerUser
		{
			get
			{
				return IsMemberOfGroup(Authorization.GetWellKnowSid(WellKnownSids.PowerUsers));
			}
		}

		public string Groups
		{
			get
			{
				StringBuilder sb = new StringBuilder();
				foreach (byte[] sidBytes in GroupSids)
				{
					string accountName;
					try
					{
						// A SID that cannot be resolved to an account name is shown in its string
						// SID form instead.
						accountName = Authorization.GetAccountNameFromSid(sidBytes);
					}
					catch
					{
						accountName = Authorization.ConvertSidToString(sidBytes);
					}

					sb.Append(accountName);
					// Every name is followed by ", ", so the result keeps a trailing separator.
					sb.Append(", ");
				}
				return sb.ToString();
			}
		}

		/// <summary>
		/// Null until GroupSids first loads it; afterwards it is reused for the life of this
		/// scanner.
		/// </summary>
		byte[][] groupSids;
		private byte[][] GroupSids
		{
			get
			{
				if (groupSids == null)
				{
					// Refresh token groups to get all nested groups
					string[] groups = { "tokenGroups" }; 
					// tokenGroups is also constructed, so it is only present after RefreshCache
					// requests it by name.
					DirectoryEntry.RefreshCache(groups);

					if (DirectoryEntry.Properties.Contains("tokenGroups"))
					{
						groupSids = new byte[DirectoryEntry.Properties["tokenGroups"].Count][];
						int i = 0;
						foreach (byte[] sidBytes in DirectoryEntry.Properties["tokenGroups"])
						{
							groupSids[i] = sidBytes;
							i++;
						}
					}
				}
				return groupSids;
			}
		}

		private bool IsMemberOfGroup(string sid)
		{
			foreach (byte[] sidBytes in GroupSids)
			{
				string curSid = Authorization.ConvertSidToString(sidBytes);
				// String SIDs are compared case-insensitively.
				if (String.Compare(curSid, sid, true) == 0)
					return true;
			}
			return false;
		}

		public string Manager
		{
			get
			{
				if (DirectoryEntry.Properties["manager"].Count != 0)
					return DirectoryEntry.Properties["manager"][0].ToString();
				else
					return "";
			}
		}

		public DateTime LastLogon
		{
			get
			{
				if (!distributedValuesLoaded)
					LoadDistributedValues();

				if (!string.IsNullOrEmpty(distributedError))
					throw new Exception(distributedError);

				if (!string.IsNullOrEmpty(distributedErrorLastLogon))
					throw new Exception(distributedErrorLastLogon);

				return lastLogon;
			}
		}

		/// <summary>
		/// Disabled accounts score 0. For an enabled admin whose password never expires and was set
		/// 182.5 days ago, the score is 50 + 30 + 182.5 × 20 / 365 = 90. For a non-admin with a
		/// two-year-old password it is 10, because the age is capped at 365 days. The int cast
		/// truncates any fraction.
		/// </summary>
		public int SecurityRiskWeight
		{
			get
			{
				double weight = 0;

				if (Enabled)
				{
					if (IsAdmin)
					{
						weight += 50;
						if (PasswordNeverExpires)
							weight += 30;

						DateTime t = PasswordLastSet;
						// When no password set time is recorded, the account's creation time is
						// used as the password age origin.
						if (t == DateTime.MinValue) t = CreatedTime;
						TimeSpan passwordAge = DateTime.UtcNow - t;
						double passwordAgeDays = Math.Min(passwordAge.TotalDays, 365);
						weight += passwordAgeDays * 20 / 365;
					}
					else
					{
						if (PasswordNeverExpires)
							weight += 20;

						DateTime t = PasswordLastSet;
						if (t == DateTime.MinValue) t = CreatedTime;
						double passwordAgeDays = Math.Min((DateTime.UtcNow - t).TotalDays, 365);
						weight += passwordAgeDays * 10 / 365;
					}
				}

				return (int)weight;
			}
		}


		string lastLogonServer;
		public string LastLogonServer
		{
			get
			{
				if (!distributedValuesLoaded)
					LoadDistributedValues();

				if (!string.IsNullOrEmpty(distributedError))
					throw new Exception(distributedError);

				// The last logon server is found in the same pass as lastLogon, so it shares that
				// value's error message.
				if (!string.IsNullOrEmpty(distributedErrorLastLogon))
					throw new Exception(distributedErrorLastLogon);

				return lastLogonServer;
			}
		}

		/// <summary>
		/// Set in the finally block for each domain controller attempted, so later reads reuse the
		/// results. With no active domain controllers it stays false, and every getter reruns the
		/// empty loop.
		/// </summary>
		private bool distributedValuesLoaded;

		/// <summary>
		/// Holds a failure to reach or read a whole domain controller. The four fields below hold
		/// failures that affect only one value.
		/// </summary>
		private string distributedError = "";

		int badPasswordCount;
		DateTime badPasswordTime;
		int logonCount;
		DateTime lastLogon;

		private string distributedErrorBadPasswordCount = "";
		private string distributedErrorBadPasswordTime = "";
		private string distributedErrorLogonCount = "";
		private string distributedErrorLastLogon = "";

		/// <summary>
		/// These attributes are kept separately by each domain controller, so every active DC is
		/// queried and the results are merged. Each DC's success or failure is also recorded on its
		/// AdjDomainController object.
		/// </summary>
		private void LoadDistributedValues()
		{
			string domainControllerLastLogon = "";
			int badPasswords = 0;
			long lastLogonInt = 0, badPwdTimestamp = 0;
			int totalLogonCount = 0;
			distributedError = "";

			Tracer.LogEntrance("Computer: " + LdapPath);
			foreach (AdjDomainController dc in Domain.ActiveDomainControllers)
			{
				string domainControllerName = dc.Name;
				bool success = true;

				try
				{
					DirectoryEntry entry;
					try
					{
						// Open the specified user on a specific domain controller
						entry = OpenObjectInAd("LDAP://" + domainControllerName + "/" + DirectoryEntry.Path.Replace("LDAP://", ""));
					}
					catch (System.Runtime.InteropServices.COMException ex)
					{
						success = false;
						// This one COM error code is reported as the DC not responding; any other
						// code carries the exception text.
						if (ex.ErrorCode == unchecked((int)0x8007203AL))
							distributedError = string.Format("DC {0} not responding, distributed values not displayed", domainControllerName);
						else
							distributedError = string.Format("DC {0} Error, distributed values not displayed. \"{1}\"", domainControllerName, ex.Message);

						// continue still runs the finally block below, so the DC is counted as
						// failed and the loaded flag is set.
						continue;
					}
					catch (Exception ex)
					{
						success = false;
						distributedError = string.Format("DC {0} Error, distributed values not displayed. \"{1}\"", domainControllerName, ex.Message);
						continue;
					}

					// Read the lastlogon of a specified user of the specified domain controller
					try
					{
						if (entry.Properties.Contains("lastLogon"))
						{
							// Keeps the largest lastLogon seen and the DC that holds it, treating
							// a null conversion as 0. Example: DC1 = 100 and DC2 = 250 give 250
							// and DC2.
							if (lastLogonInt < (ActiveDirectoryManager.ConvertAdLargeIntPropertyToLong(entry.Properties["lastLogon"]) ?? 0))
							{
								domainControllerLastLogon = domainControllerName;
								lastLogonInt = (ActiveDirectoryManager.ConvertAdLargeIntPropertyToLong(entry.Properties["lastLogon"]) ?? 0);
							}
						}
					}
					catch (Exception ex)
					{
						distributedErrorLastLogon = string.Format("DC Error {0} \"{1}\")", domainControllerName, ex.Message);
					}

					try
					{
						if (entry.Properties.Contains("badPasswordTime"))
						{
							// Same maximum rule as lastLogon, without recording the DC.
							if (badPwdTimestamp < (ActiveDirectoryManager.ConvertAdLargeIntPropertyToLong(entry.Properties["badPasswordTime"]) ?? 0))
							{
								badPwdTimestamp = (ActiveDirectoryManager.ConvertAdLargeIntPropertyToLong(entry.Properties["badPasswordTime"]) ?? 0);
							}
						}
					}
					catch (Exception ex)
					{
						distributedErrorBadPasswordTime = string.Format("DC Error {0} \"{1}\")", domainControllerName, ex.Message);
					}

					try
					{
						if (entry.Properties.Contains("badPwdCount"))
							badPasswords += (int)entry.Properties["badPwdCount"].Value;
					}
					catch (Exception ex)
					{
						distributedErrorBadPasswordCount = string.Format("DC Error {0} \"{1}\")", domainControllerName, ex.Message);
					}

					try
					{
						if (entry.Properties.Contains("logonCount"))
							totalLogonCount += (int)entry.Properties["logonCount"].Value;
					}
					catch (Exception ex)
					{
						distributedErrorLogonCount = string.Format("DC Error {0} \"{1}\")", domainControllerName, ex.Message);
					}
					// Reached only when the bind and the reads finish without an exception
					// escaping.
					entry.Dispose();
				}
				catch (System.Runtime.InteropServices.COMException ex)
				{
					success = false;
					if (ex.ErrorCode == unchecked((int)0x8007203AL))
						distributedError = string.Format("UNKNOWN (DC {0} not responding)", domainControllerName);
					else
						distributedError = string.Format("DC Error {0}  \"{1}\")", domainControllerName, ex.Message);
				}
				catch (Exception ex)
				{
					success = false;
					distributedError = string.Format("DC Error {0}  \"{1}\")", domainControllerName, ex.Message);
				}
				finally
				{
					distributedValuesLoaded = true;

					if (success)
						dc.IncrementSuccess();
					else
						dc.IncrementFailure();
				}
			}

			// Nothing is committed after a DC-wide error. Each value is committed only if its own
			// read never failed, which leaves the fields at their earlier values; the getters
			// throw in those cases anyway.
			if (string.IsNullOrEmpty(distributedError))
			{
				if (string.IsNullOrEmpty(distributedErrorLogonCount))
					logonCount = totalLogonCount;

				if (string.IsNullOrEmpty(distributedErrorBadPasswordCount))
					badPasswordCount = badPasswords;

				if (string.IsNullOrEmpty(distributedErrorLastLogon))
				{
					lastLogonServer = domainControllerLastLogon;
					lastLogon = ConvertLongToDateTime(lastLogonInt);
				}

				if (string.IsNullOrEmpty(distributedErrorBadPasswordTime))
					badPasswordTime = ConvertLongToDateTime(badPwdTimestamp);
			}

			Tracer.LogExit();
		}



	}
}
