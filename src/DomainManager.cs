using System;
using System.Collections.Generic;
using System.Threading;
using SpecopsSoft.Diagnostics;
using SpecopsSoft.Net.ActiveDirectory;

namespace EvleTra.ActiveDirectoryJanitor {
    /// <summary>Class used for managing the available domains</summary>
    internal static class DomainManager {
        private static readonly List<AdjDomain> domains;
        private static Thread loadDomainsThread;
        private static readonly AdjDomain localDomain;

        /// <summary>Adds the domain of the local computer to the list of domains.</summary>
        static DomainManager() {
            // The local domain is always added first, which is what LocalDomain depends on.
            // Failing to resolve it here makes the type initializer throw, so no member of
            // DomainManager is usable.
            domains = new List<AdjDomain>();
            Domain dom = Domain.GetCurrentComputersDomain();
            localDomain = new AdjDomain(dom.LDAPPath, dom.Name);
            domains.Add(localDomain);
        }

        /// <summary>Gets the local domain.</summary>
        /// <value>The local domain.</value>
        public static AdjDomain LocalDomain {
            get {
                // domains is never emptied and the static constructor always adds one entry, so
                // this returns the local domain once initialization succeeds.
                if (domains.Count > 0) {
                    return domains[0];
                }
                return null;
            }
        }

        /// <summary>Gets the loaded domains.</summary>
        /// <value>The loaded domains.</value>
        public static List<AdjDomain> LoadedDomains {
            // This returns the list without waiting for LoadDomains, so it may still be filling or
            // being changed by that thread.
            get { return domains; }
        }

        /// <summary>Gets the domains.</summary>
        /// <value>The domains.</value>
        public static List<AdjDomain> Domains {
            get {

                Tracer.LogEntrance();

                try {
                    // Join makes Domains wait until the background load has finished. Before
                    // Initialize is called, it returns only the local domain.
                    if (loadDomainsThread != null && loadDomainsThread.IsAlive) {
                        Tracer.Log("LoadDomainsThread is still working. Waiting for thread to finish...");
                        loadDomainsThread.Join();
                        Tracer.Log("LoadDomainsThread done!");
                    }
                } catch (Exception ex) {
                    Logger.LogExceptionToEventLog(ex);
                    Tracer.LogExit("Rethrowing exception");
                    throw;
                }

                Tracer.LogExit();

                return domains;
            }
        }

        /// <summary>Initializes the load domains thread.</summary>
        public static void Initialize() {
            Tracer.LogEntrance();

            try {
                Tracer.Log("loadDomainsThread started.");
                // Calling Initialize again starts another loader. Its additions are not
                // deduplicated, and only the last thread is joined.
                loadDomainsThread = new Thread(LoadDomains);
                loadDomainsThread.Start();
            } catch (Exception ex) {
                Logger.LogExceptionToEventLog(ex);
                Tracer.LogExit("Rethrowing exception");
                throw;
            }

            Tracer.LogExit();
        }

        /// <summary>Thread called to load all domains.</summary>
        private static void LoadDomains() {
            Tracer.LogEntrance();

            try {
                //just use this to get access to a DC, will load all the domains available.
                List<Domain> doms = Domain.GetAllTrustedDomains();

                foreach (Domain d in doms) {
                    //Since the first domain is the local one, we need to here check that we only add "not local" domains.
                    if (d.LDAPPath.ToLower() != localDomain.LDAPPath.ToLower()) {
                        domains.Add(new AdjDomain(d.LDAPPath, d.Name));
                    }
                }
            } catch (Exception ex) {
                // Errors are logged and dropped, so a failed lookup leaves only the domains added
                // so far.
                Logger.LogExceptionToEventLog(ex);
            }

            Tracer.LogExit();
        }
    }
}
