/*
 * Keeps per-user settings in static fields backed by the HKEY_CURRENT_USER subkey named by
 * Program.ADJRegistryRoot, with the logging flag held in Tracer.Enabled. The static constructor
 * sets defaults and then loads stored values, so first use of any member triggers the registry
 * read. Each property setter updates its value and then calls SaveSettings, which rewrites the
 * whole set.
 */
using System;
using SpecopsSoft.Diagnostics;
using Microsoft.Win32;

namespace EvleTra.ActiveDirectoryJanitor
{
	/// <summary>
	/// Encapsulates the ADJ per user settings that
	/// are stored in the Windows registry.
	/// </summary>
	static class SettingsManager
	{
		/// <summary>
		/// Both booleans start false and change only if LoadSettings finds the key.
		/// </summary>
		private static bool _checkForUpdates;
		private static bool _connectToOfflineComputers;
		private static int _dcRetryCount;
		private static string _specopsInventoryDatabaseServerName;
		private static int _threadCount;

		private const int DefaultRetryCount = 10;
		private const int DefaultThreadCount = 50;

		static SettingsManager()
		{
			// Defaults come first so that a missing key or an unreadable value still leaves usable
			// settings.
			_dcRetryCount = DefaultRetryCount;
			_specopsInventoryDatabaseServerName = "";
			_threadCount = DefaultThreadCount;

			LoadSettings();
		}

		public static bool Logging
		{
			get
			{ 
				return Tracer.Enabled;
			}
			set
			{
				Tracer.Enabled = value;
				SaveSettings();
			}
		}

		public static string SpecopsInventoryConnectionString
		{
			get
			{
				// A null or empty server name yields null; a server named db1 gives Data
				// Source=db1 with integrated security on the Specops3 catalog.
				if (!String.IsNullOrEmpty(SpecopsInventoryDatabaseServerName))
				{
					return String.Format(@"Data Source={0};Initial Catalog=Specops3;Integrated Security=True", SpecopsInventoryDatabaseServerName);
				}
				return null;
			}
		}

		public static string SpecopsInventoryDatabaseServerName
		{
			get
			{
				return _specopsInventoryDatabaseServerName;
			}
			set
			{
				_specopsInventoryDatabaseServerName = value;
				SaveSettings();
			}
		}

		public static int ThreadCount
		{
			get
			{ 
				return _threadCount; 
			}
			set
			{
				_threadCount = value;
				SaveSettings();
			}
		}

		public static int DcRetryCount
		{
			get
			{
				return _dcRetryCount;
			}
		}

		public static bool ConnectToOfflineComputers
		{
			get
			{
				return _connectToOfflineComputers;
			}
			set
			{
				_connectToOfflineComputers = value;
				SaveSettings();
			}
		}

		public static bool CheckForUpdates
		{
			get
			{
				return _checkForUpdates;
			}
			set
			{
				_checkForUpdates = value;
				SaveSettings();
			}
		}

		private static void LoadSettings()
		{
			// Retrieves settings from the registry.
			RegistryKey hkcu = Microsoft.Win32.Registry.CurrentUser;
			RegistryKey regKey = hkcu.OpenSubKey(Program.ADJRegistryRoot);

			// If the key does not exist, nothing is read and the defaults stay.
			if (regKey != null)
			{
				try
				{
					// Each value has its own try block, so one stored with the wrong registry type
					// makes the cast throw and falls back alone.
					_threadCount = (int)regKey.GetValue("ThreadCount", DefaultThreadCount);
				}
				catch
				{
					_threadCount = DefaultThreadCount;
				}

				try
				{
					_specopsInventoryDatabaseServerName = (string)regKey.GetValue("SpecopsInventoryDatabaseServerName", "");
				}
				catch
				{
					_specopsInventoryDatabaseServerName = "";
				}

				try
				{
					_dcRetryCount = (int)regKey.GetValue("DcRetryCount", DefaultRetryCount);
				}
				catch
				{
					_dcRetryCount = DefaultRetryCount;
				}
				try
				{
					// Booleans are stored as "1" or "0" text; ToString also lets a numeric 1 count
					// as true, and anything else is false.
					_connectToOfflineComputers = (regKey.GetValue("ConnectToOfflineComputers", "0").ToString() == "1");
				}
				catch
				{
					_connectToOfflineComputers = false;
				}

				try
				{
					// A missing value means enabled, but a read failure means disabled.
					_checkForUpdates = (regKey.GetValue("CheckForUpdates", "1").ToString() == "1");
				}
				catch
				{
					_checkForUpdates = false;
				}
				regKey.Close();
			}
		}
		/// <summary>
		/// Saves settings to the Windows Registry.
		/// </summary>
		public static void SaveSettings()
		{
			RegistryKey hkcu = Microsoft.Win32.Registry.CurrentUser;
			// Opened writable and created when absent; a null from CreateSubKey means nothing is
			// written.
			RegistryKey regKey = hkcu.OpenSubKey(Program.ADJRegistryRoot, true);
            
			if (regKey == null)
			{
				regKey = hkcu.CreateSubKey(Program.ADJRegistryRoot);
			}

			if (regKey != null)
			{
				// Every call writes all these values from the current property state, not just the
				// one that changed.
				regKey.SetValue("ThreadCount", ThreadCount);
				regKey.SetValue("ConnectToOfflineComputers", ConnectToOfflineComputers ? "1" : "0");
				regKey.SetValue("Logging", Logging ? "1" : "0");
				regKey.SetValue("CheckForUpdates", CheckForUpdates ? "1" : "0");
				regKey.SetValue("SpecopsInventoryDatabaseServerName", SpecopsInventoryDatabaseServerName);
				regKey.Close();
			}
		}
	}
}
