// Stands in for the maker's SpecopsSoft.Settings library: registry values read from the user's
// hive, then the machine's.
using Microsoft.Win32;

namespace SpecopsSoft.Settings
{
	public static class RegistryWrapper
	{
		/// <summary>The value under CurrentUser\path, else under LocalMachine\path, else defaultValue.</summary>
		public static object GetRegistryValueFromUserOrMachine(string path, string name, object defaultValue)
		{
			foreach (RegistryKey root in new[] { Registry.CurrentUser, Registry.LocalMachine })
			{
				using (RegistryKey key = root.OpenSubKey(path))
				{
					object value = key?.GetValue(name);
					if (value != null)
						return value;
				}
			}
			return defaultValue;
		}

		public static void SetUserRegistryValue(string path, string name, object value)
		{
			using (RegistryKey key = Registry.CurrentUser.CreateSubKey(path))
				key.SetValue(name, value);
		}
	}
}
