/*
 * Models a domain whose controllers can each be marked active or inactive, with those flags stored
 * per user in the registry. The controller list is built lazily under a lock from GetDCPaths, and
 * each flag is read from a registry value named after that controller. Save writes the current
 * flags back to the same key. The lockout duration is read from the directory entry once and then
 * cached.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using Microsoft.Win32;
using SpecopsSoft.Diagnostics;
using SpecopsSoft.Net.ActiveDirectory;

namespace EvleTra.ActiveDirectoryJanitor
{

    public class AdjDomain : Domain
    {
        #region Fields

        List<AdjDomainController> domainControllers;

        /// <summary>
        /// Cached lockout duration. It stays TimeSpan.Zero when the attribute is missing or has
        /// more than one value.
        /// </summary>
        TimeSpan lockOutDuration;
        bool lockOutDurationLoaded;

        #endregion

        #region Constructors

        public AdjDomain(string ldapPath, string name)
            : base(ldapPath, name)
        {
        }

        #endregion

        #region Properties

        public bool DcsLoaded { get; private set; }

        public bool ResetNewDcValues { get; set; }

        public TimeSpan LockOutDuration
        {
            get
            {
                if (!lockOutDurationLoaded)
                {
                    var entry = new DirectoryEntry(LDAPPath);
                    if (entry.Properties.Contains("lockoutDuration") && entry.Properties["lockoutDuration"].Count == 1)
                    {
                        // The converted large integer is used directly as TimeSpan ticks. A null
                        // result gives TimeSpan.Zero.
                        long? lockoutDurationTime =
                            ActiveDirectoryManager.ConvertAdLargeIntPropertyToLong(entry.Properties["lockoutDuration"]);
                        lockOutDuration = lockoutDurationTime == null ? TimeSpan.Zero : new TimeSpan((long)lockoutDurationTime);
                    }
                    entry.Dispose();
                    // Set even when the attribute was not found, so the directory is queried at
                    // most once per instance.
                    lockOutDurationLoaded = true;
                }
                return lockOutDuration;
            }
        }

        /// <summary>
        /// Builds a new list on every read, keeping only controllers flagged Active in
        /// DomainControllers order. Adding to or removing from it leaves the stored list unchanged.
        /// </summary>
        public List<AdjDomainController> ActiveDomainControllers
        {
            get
            {
                var activeDomainControllers = new List<AdjDomainController>();
                foreach (var domainController in DomainControllers)
                {
                    if (domainController.Active)
                    {
                        activeDomainControllers.Add(domainController);
                    }
                }
                return activeDomainControllers;
            }
        }

        public List<AdjDomainController> DomainControllers
        {
            get
            {
                // The lock keeps two threads from loading the list at once. Every later read also
                // passes through it.
                lock (this)
                {
                    if (!DcsLoaded)
                    {
                        Tracer.Log("DCs will be loaded and active flags read from the registry");
                        RegistryKey currentUser = Registry.CurrentUser;
                        // OpenSubKey returns null when the key does not exist, and then every
                        // controller is treated as active.
                        RegistryKey dcKey = currentUser.OpenSubKey(Program.ADJRegistryRoot + "\\Domains\\" + Name);
                        try
                        {
                            string[] dcs = GetDCPaths();
                            domainControllers = new List<AdjDomainController>();
                            for (int i = 0; i < dcs.Length; i++)
                            {
                                int status = 1;
                                if (dcKey != null)
                                {
                                    // A missing value defaults to 1. Only a stored 1 means active,
                                    // so 0 or any other number gives inactive. The cast throws if
                                    // the value is not an integer.
                                    status = (int)dcKey.GetValue(dcs[i], 1);
                                }
                                domainControllers.Add(new AdjDomainController(dcs[i], status == 1));
                            }
                            // Reached only after every controller was read. If anything throws,
                            // DcsLoaded stays false and the next read retries the whole load.
                            DcsLoaded = true;
                            Tracer.Log("DCs succesfully loaded and registry settings applied.");
                        }
                        catch (Exception shittyDeal)
                        {
                            Logger.LogExceptionToEventLog(shittyDeal);
                            Tracer.LogExit("Rethrowing exception");
                            throw;
                        }
                        finally
                        {
                            if (dcKey != null)
                                dcKey.Close();
                        }
                    }
                    return domainControllers;
                }
            }
        }

        #endregion

        #region Methods

        public override string ToString()
        {
            return Name;
        }

        public void Save()
        {
            Tracer.LogEntrance();
            RegistryKey currentUser = Registry.CurrentUser;
            // CreateSubKey opens or creates the key, so the first Save builds the key that
            // DomainControllers reads.
            RegistryKey domain = currentUser.CreateSubKey(Program.ADJRegistryRoot + "\\Domains\\" + Name);
            try
            {
                // Reading DomainControllers loads the list first if needed. Each flag is written
                // as 1 or 0, which matches the reading rule.
                foreach (var domainController in DomainControllers)
                {
                    if (domain != null)
                        domain.SetValue(domainController.Name, domainController.Active ? 1 : 0);
                }
            }
            catch (Exception shittyDeal)
            {
                Logger.LogExceptionToEventLog(shittyDeal);
                Tracer.LogExit("Rethrowing exception");
                throw;
            }
            finally
            {
                if (domain != null)
                    domain.Close();
            }
            Tracer.LogExit();
        }

        #endregion
    }
}
