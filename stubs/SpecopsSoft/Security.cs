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

		/// <summary>DOMAIN\sAMAccountName of the object in the computer's domain with that objectSid; throws when there is none.</summary>
		public static string GetAccountNameFromSid(byte[] sid)
		{
			string sidString = ConvertSidToString(sid);
			using (DirectorySearcher searcher = new DirectorySearcher("(objectSid=" + sidString + ")"))
			{
				SearchResult result = searcher.FindOne();
				if (result == null)
					throw new KeyNotFoundException(sidString);
				using (DirectoryEntry entry = result.GetDirectoryEntry())
				{
					// The domain's flat name is the first label of its DNS name: DC=corp,DC=example gives CORP.
					string path = entry.Path;
					int dc = path.ToUpperInvariant().IndexOf("DC=");
					int end = path.IndexOf(',', dc);
					string domain = path.Substring(dc + 3, (end < 0 ? path.Length : end) - dc - 3).ToUpperInvariant();
					return domain + "\\" + entry.Properties["sAMAccountName"][0];
				}
			}
		}
	}
}
