// Stands in for the maker's SpecopsSoft.Security library: well-known group SIDs and SID-to-name
// lookups in the directory (through System.DirectoryServices).
using System.Collections.Generic;
using System.DirectoryServices;
using System.Security.Principal;
using SpecopsSoft.Net.ActiveDirectory;

namespace SpecopsSoft.Security
{
	public enum WellKnownSids { DomainAdmins, PowerUsers }

	public static class Authorization
	{
		/// <summary>Domain Admins of the computer's domain (domain SID plus RID 512), or BUILTIN\Power Users.</summary>
		public static string GetWellKnowSid(WellKnownSids sid)
		{
			if (sid == WellKnownSids.PowerUsers)
				return "S-1-5-32-547";
			using (DirectoryEntry domain = new DirectoryEntry(Domain.GetCurrentComputersDomain().LDAPPath))
				return ConvertSidToString((byte[])domain.Properties["objectSid"][0]) + "-512";
		}

		public static string ConvertSidToString(byte[] sid)
		{
			return new SecurityIdentifier(sid, 0).Value;
		}

		/// <summary>FLATNAME\sAMAccountName of the object with that objectSid in any domain of the forest; throws when there is none.</summary>
		public static string GetAccountNameFromSid(byte[] sid)
		{
			string sidString = ConvertSidToString(sid);
			foreach (var partition in Domain.Partitions())
				using (DirectorySearcher searcher = new DirectorySearcher("(objectSid=" + sidString + ")") { SearchRoot = new DirectoryEntry("LDAP://" + partition.Dn) })
				{
					SearchResult result = searcher.FindOne();
					if (result != null)
						using (DirectoryEntry entry = result.GetDirectoryEntry())
							return partition.NetBios + "\\" + entry.Properties["sAMAccountName"][0];
				}
			throw new KeyNotFoundException(sidString);
		}
	}
}
