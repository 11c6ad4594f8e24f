/*
 * Reads a computer account's Active Directory attributes along with live facts about the machine:
 * its DNS addresses, a ping result, whether msmq and SpecOpsC child objects exist, the MSMQ server
 * value from the remote registry, and last-logon data gathered from every active domain
 * controller. The ping, MSMQ and SpecOps checks are cached in the flag and field pairs below after
 * their first complete run. Distributed logon values are loaded together by LoadDistributedValues
 * on first access. The Ping getter also copies its outcome into the inherited Online flag, and
 * MSMQServers reads Ping before touching the registry.
 */
using System;
using System.Net;
using System.Text;
using System.DirectoryServices;
using System.Management;

using Microsoft.Win32;

using SpecopsSoft.Diagnostics;
using SpecopsSoft.Net.ActiveDirectory;


namespace EvleTra.ActiveDirectoryJanitor
{
    class ComputerPropertyScanner : PropertyScannerBase
    {
        /// <summary>
        /// Set when a domain controller could not be bound, and it blocks all three distributed
        /// getters. Only the message from the last failing controller is kept.
        /// </summary>
        private string distributedError = "";
        /// <summary>
        /// Set when reading lastLogon failed on some controller. It makes LastLogon and
        /// LastLogonServer throw but leaves LogonCount usable. It is not cleared when a load
        /// starts.
        /// </summary>
        private string distributedErrorLastLogon = "";
        /// <summary>
        /// Same rule for logonCount, and it affects only LogonCount.
        /// </summary>
        private string distributedErrorLogonCount = "";
        /// <summary>
        /// Becomes true in the finally block for the first controller tried, so with no active
        /// controllers the load reruns on every access.
        /// </summary>
        private bool distributedValuesLoaded;
        private bool hasMSMQ;
        private bool hasMSMQLoaded;
        private bool hasSpecOps;
        private bool hasSpecOpsLoaded;
        private DateTime lastLogon;
        private string lastLogonServer;
        private int logonCount;
        /// <summary>
        /// Cached result of the Ping getter, valid only while pingLoaded is true.
        /// </summary>
        private PingResult ping;
        private bool pingLoaded;

        public ComputerPropertyScanner (AdjObjectName scanObject)
            : base(scanObject)
        {
        }

        /// <summary>
        /// Returns the first dNSHostName value, or an empty string when the attribute is absent.
        /// Ping and MSMQServers treat the empty string as having no host name.
        /// </summary>
        public string DNSHostName
        {
            get
            {
                if (DirectoryEntry.Properties["dNSHostName"].Count != 0)
                    return DirectoryEntry.Properties["dNSHostName"][0].ToString();
                else
                    return "";
            }
        }

        /// <summary>
        /// Resolves DNSHostName and joins every returned address with semicolons, so two addresses
        /// give "A;B". An empty host name gives an empty string, and any resolution error gives
        /// "Not in DNS".
        /// </summary>
        public string DNSIPAdresses
        {
            get
            {
                var ret = new StringBuilder();
                var hostName = DNSHostName;
                if (!string.IsNullOrEmpty(hostName))
                {
                    try
                    {
                        var hostEntry = Dns.GetHostEntry(hostName);
                        foreach (var ipAddress in hostEntry.AddressList)
                            if (ret.Length == 0)
                                ret.Append(ipAddress.ToString());
                            else
                                ret.AppendFormat(";{0}", ipAddress);
                    }
                    catch
                    {
                        ret.Append("Not in DNS");
                    }
                }
                return ret.ToString();
            }
        }

        public string SAMAccountName
        {
            get
            {
                if (DirectoryEntry.Properties["sAMAccountName"].Count != 0)
                    return DirectoryEntry.Properties["sAMAccountName"][0].ToString();
                else
                    return "";
            }
        }

        public string OsVersion
        {
            get
            {
                if (DirectoryEntry.Properties["operatingSystem"].Count != 0)
                    return DirectoryEntry.Properties["operatingSystem"][0].ToString();
                else
                    return "";
            }
        }

        public string OsSP
        {
            get
            {
                if (DirectoryEntry.Properties["operatingSystemServicePack"].Count != 0)
                    return DirectoryEntry.Properties["operatingSystemServicePack"][0].ToString();
                else
                    return "";
            }
        }

        /// <summary>
        /// Casts the first value to int, so a value of another type throws. An absent attribute
        /// gives 0.
        /// </summary>
        public int UserAccountControl
        {
            get
            {
                if (DirectoryEntry.Properties["userAccountControl"].Count != 0)
                    return (int)DirectoryEntry.Properties["userAccountControl"][0];
                else
                    return 0;
            }
        }

        /// <summary>
        /// Triggers the per-controller load on first use. The general distributed error is checked
        /// before the lastLogon-specific one, and either one surfaces as an exception rather than a
        /// fallback value.
        /// </summary>
        public DateTime LastLogon
        {
            get
            {
                if (!distributedValuesLoaded)
                    LoadDistributedValues();

                if (!string.IsNullOrEmpty(distributedError))
                    throw new Exception(distributedError);
                else if (!string.IsNullOrEmpty(distributedErrorLastLogon))
                    throw new Exception(distributedErrorLastLogon);
                else
                    return lastLogon;
            }
        }

        /// <summary>
        /// Sum of logonCount over all active controllers. For example, 3 on one controller and 5 on
        /// another gives 8.
        /// </summary>
        public int LogonCount
        {
            get
            {
                if (!distributedValuesLoaded)
                    LoadDistributedValues();

                if (!string.IsNullOrEmpty(distributedError))
                    throw new Exception(distributedError);
                else if (!string.IsNullOrEmpty(distributedErrorLogonCount))
                    throw new Exception(distributedErrorLogonCount);
                else
                    return logonCount;
            }
        }

        /// <summary>
        /// Name of the controller that held the largest lastLogon. It shares LastLogon's error
        /// rules because both values come from the same comparison.
        /// </summary>
        public string LastLogonServer
        {
            get
            {
                if (!distributedValuesLoaded)
                    LoadDistributedValues();

                if (!string.IsNullOrEmpty(distributedError))
                    throw new Exception(distributedError);
                else if (!string.IsNullOrEmpty(distributedErrorLastLogon))
                    throw new Exception(distributedErrorLastLogon);
                else
                    return lastLogonServer;
            }
        }

        /// <summary>
        /// Resolution falls back from DNSHostName to CN. Each resolved address is pinged in turn,
        /// and each reply overwrites online and errorMessage, so the result reflects the last
        /// address tried.
        /// </summary>
        public PingResult Ping
        {
            get
            {
                if (pingLoaded)
                    return ping;

                // A new result is built whenever the cache is empty. If neither name is set, it is
                // returned just as constructed.
                ping = new PingResult();
                var dnsHostName = DNSHostName;
                if (string.IsNullOrEmpty(dnsHostName))
                    dnsHostName = CN;
                if (!string.IsNullOrEmpty(dnsHostName))
                {
                    IPHostEntry hostEntry = null;
                    try
                    {
                        hostEntry = Dns.GetHostEntry(dnsHostName);
                    }
                    catch
                    {
                        ping.online = false;
                        ping.errorMessage = "Not in DNS";
                    }
                    if (hostEntry != null)
                    {
                        foreach (IPAddress ipAddress in hostEntry.AddressList)
                            try
                            {
                                System.Net.NetworkInformation.PingReply reply;
                                // A new Ping is created for each address and disposed right after
                                // Send, which blocks until a reply arrives or the default timeout
                                // passes.
                                using (var pingSender = new System.Net.NetworkInformation.Ping())
                                    reply = pingSender.Send(ipAddress);
                                if (reply != null)
                                {
                                    if (reply.Status != System.Net.NetworkInformation.IPStatus.Success)
                                    {
                                        ping.online = false;
                                        // TimedOut gets a short message, and any other non-success
                                        // status uses its enum name.
                                        ping.errorMessage = (reply.Status == System.Net.NetworkInformation.IPStatus.TimedOut)
                                                               ? "Timeout"
                                                               : reply.Status.ToString();
                                    }
                                    else
                                    {
                                        ping.pingTime = (int)reply.RoundtripTime;
                                        ping.online = true;
                                    }
                                }
                            }
                            catch (System.Net.NetworkInformation.PingException ex)
                            {
                                ping.online = false;
                                if (ex.InnerException is System.Net.Sockets.SocketException)
                                {
                                    var socketException = (System.Net.Sockets.SocketException)ex.InnerException;
                                    // Socket error codes 10013 and 10060 are mapped to the
                                    // messages below. Any other code keeps the exception's own
                                    // message.
                                    switch (socketException.NativeErrorCode)
                                    {
                                        case 10013:
                                            ping.errorMessage = "Permission denied";
                                            break;
                                        case 10060:
                                            ping.errorMessage = "Timeout";
                                            break;
                                        default:
                                            ping.errorMessage = ex.Message;
                                            break;
                                    }
                                }
                                else
                                    ping.errorMessage = ex.Message;
                            }
                            catch (Exception ex)
                            {
                                ping.online = false;
                                ping.errorMessage = ex.Message;
                            }
                    }
                }

                // Marks the cache and copies online into the inherited Online flag, so later
                // readers of Online see this result.
                pingLoaded = true;
                Online = ping.online;
                return ping;
            }
        }

        /// <summary>
        /// Looks for a child named CN=msmq under the computer object. COM error 80072030 is
        /// tolerated and treated as absence. Any other COM error propagates before the cache flag
        /// is set, so the next call retries.
        /// </summary>
        public bool MSMQInstalled
        {
            get
            {
                if (hasMSMQLoaded)
                    return hasMSMQ;

                hasMSMQ = false;
                DirectoryEntry msmqEntry = null;
                try
                {
                    msmqEntry = DirectoryEntry.Children.Find("CN=msmq");
                }
                catch (System.Runtime.InteropServices.COMException ex)
                {
                    if (ex.ErrorCode.ToString("X") != "80072030")
                        throw;
                }
                if (msmqEntry != null)
                    hasMSMQ = true;

                hasMSMQLoaded = true;
                return hasMSMQ;
            }
        }

        /// <summary>
        /// Repeats the msmq lookup instead of reusing a cached entry. Returns whenCreated as text,
        /// or an empty string when MSMQ is absent or the attribute is missing.
        /// </summary>
        public string MSMQInstalldate
        {
            get
            {
                if (MSMQInstalled)
                {
                    var ret = "";
                    DirectoryEntry msmqEntry = null;
                    try
                    {
                        msmqEntry = DirectoryEntry.Children.Find("CN=msmq");
                    }
                    catch (System.Runtime.InteropServices.COMException ex)
                    {
                        if (ex.ErrorCode.ToString("X") != "80072030")
                            throw;
                    }
                    if (msmqEntry != null)
                        if (msmqEntry.Properties.Contains("whenCreated"))
                            if (msmqEntry.Properties["whenCreated"].Count != 0)
                                ret = msmqEntry.Properties["whenCreated"][0].ToString();
                    return ret;
                }
                else
                    return "";
            }
        }

        /// <summary>
        /// Looks for CN=SpecOpsC beneath CN=msmq. Both lookups tolerate the same single COM error
        /// code as MSMQInstalled, and the answer is cached after the first complete check.
        /// </summary>
        public bool SpecOpsInstalled
        {
            get
            {
                if (hasSpecOpsLoaded)
                    return hasSpecOps;

                hasSpecOps = false;
                DirectoryEntry msmqEntry = null;
                try
                {
                    msmqEntry = DirectoryEntry.Children.Find("CN=msmq");
                }
                catch (System.Runtime.InteropServices.COMException ex)
                {
                    if (ex.ErrorCode.ToString("X") != "80072030")
                        throw;
                }

                if (msmqEntry != null)
                {
                    DirectoryEntry specopsEntry = null;
                    try
                    {
                        specopsEntry = msmqEntry.Children.Find("CN=SpecOpsC");
                    }
                    catch (System.Runtime.InteropServices.COMException ex)
                    {
                        if (ex.ErrorCode.ToString("X") != "80072030")
                            throw;
                    }
                    if (specopsEntry != null)
                        hasSpecOps = true;
                }

                hasSpecOpsLoaded = true;
                return hasSpecOps;
            }
        }

        /// <summary>
        /// Runs both lookups again without the COM error filter used elsewhere, so any Find error
        /// here propagates. The result is whenCreated as text, or an empty string.
        /// </summary>
        public string SpecOpsInstalledDate
        {
            get
            {
                if (SpecOpsInstalled)
                {
                    var ret = "";
                    var msmqEntry = DirectoryEntry.Children.Find("CN=msmq");
                    if (msmqEntry != null)
                    {
                        var specopsEntry = msmqEntry.Children.Find("CN=SpecOpsC");
                        if (specopsEntry != null)
                            if (specopsEntry.Properties["whenCreated"].Count != 0)
                                ret = specopsEntry.Properties["whenCreated"][0].ToString();
                    }
                    return ret;
                }
                else
                    return "";
            }
        }

        /// <summary>
        /// Reads MQISServer from the computer's remote registry. A Ping exception is swallowed, and
        /// the machine is then treated as online. The result is empty when MSMQ is absent, when
        /// there is no host name or when the key is missing. It is "(Offline)" when the ping
        /// failed, and "No values found" when the key exists without that value.
        /// </summary>
        public string MSMQServers
        {
            get
            {
                var ret = "";
                var online = true;
                try
                {
                    online = Ping.online;
                }
                catch
                {
                }

                if (MSMQInstalled)
                {
                    if (online)
                    {
                        if (!string.IsNullOrEmpty(DNSHostName))
                        {
                            RegistryKey localMachine = null, parameters = null;
                            try
                            {
                                // A SecurityException from either open is rethrown as "Access
                                // denied". Other errors propagate after both keys are closed.
                                localMachine = RegistryKey.OpenRemoteBaseKey(RegistryHive.LocalMachine, DNSHostName);
                                if (localMachine != null)
                                {
                                    // The subkey and the base key are both closed in finally.
                                    parameters = localMachine.OpenSubKey("Software\\Microsoft\\MSMQ\\Parameters\\MachineCache");
                                    if (parameters != null)
                                        ret = parameters.GetValue("MQISServer", "No values found").ToString();
                                }
                            }
                            catch (System.Security.SecurityException)
                            {
                                throw new Exception("Access denied");
                            }
                            finally
                            {
                                if (parameters != null)
                                    parameters.Close();
                                if (localMachine != null)
                                    localMachine.Close();
                            }
                        }
                    }
                    else
                        ret = "(Offline)";
                }
                else
                    ret = "";
                return ret;
            }
        }

        /// <summary>
        /// Visits each active domain controller and rebinds the same object on it, keeping the
        /// largest lastLogon and the total logonCount. Each controller's success or failure is
        /// counted on the controller object. Results are copied into the fields only if no
        /// controller failed to bind, and each value only if its own read error is unset.
        /// </summary>
        private void LoadDistributedValues()
        {
            Tracer.LogEntrance("Computer: " + LdapPath);

            var maxLastLogonTime = 0L;
            var totalLogonCount = 0;
            var maxLastLogonServer = "";

            distributedError = "";
            foreach (var domainController in Domain.ActiveDomainControllers)
            {
                var domainControllerName = domainController.Name;
                var success = true;
                try
                {
                    DirectoryEntry remoteEntry = null;
                    try
                    {
                        remoteEntry = OpenObjectInAd("LDAP://" + domainControllerName + "/" + DirectoryEntry.Path.Replace("LDAP://", ""));
                    }
                    catch (System.Runtime.InteropServices.COMException ex)
                    {
                        success = false;
                        // This one COM error code is reported as an unresponsive controller. Any
                        // other COM error includes its message.
                        if (ex.ErrorCode == -2147016646)
                            distributedError = string.Format("DC {0} not responding, distributed values not displayed", domainControllerName);
                        else
                            distributedError = string.Format("DC {0} Error, distributed values not displayed. \"{1}\"", domainControllerName, ex.Message);
                    }
                    catch (Exception ex)
                    {
                        success = false;
                        distributedError = string.Format("DC {0} Error, distributed values not displayed. \"{1}\"", domainControllerName, ex.Message);
                    }

                    if (success)
                    {
                        try
                        {
                            if (remoteEntry.Properties.Contains("lastLogon"))
                            {
                                // The conversion returns a nullable, and a null compares false, so
                                // that controller is skipped. For example, values of 100 on dc1
                                // and 250 on dc2 leave maxLastLogonTime at 250 and the server as
                                // dc2.
                                if (maxLastLogonTime < ActiveDirectoryManager.ConvertAdLargeIntPropertyToLong(remoteEntry.Properties["lastLogon"]))
                                {
                                    maxLastLogonServer = domainControllerName;
                                    maxLastLogonTime = ActiveDirectoryManager.ConvertAdLargeIntPropertyToLong(remoteEntry.Properties["lastLogon"]).Value;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            distributedErrorLastLogon = string.Format("DC Error {0} \"{1}\")", domainControllerName, ex.Message);
                        }
                        try
                        {
                            if (remoteEntry.Properties.Contains("logonCount"))
                                totalLogonCount += (int)remoteEntry.Properties["logonCount"].Value;
                        }
                        catch (Exception ex)
                        {
                            distributedErrorLogonCount = string.Format("DC Error {0} \"{1}\")", domainControllerName, ex.Message);
                        }
                        // The entry is disposed only on success, because on the failure path
                        // remoteEntry was never assigned.
                        remoteEntry.Dispose();
                    }
                }
                catch (System.Runtime.InteropServices.COMException ex)
                {
                    success = false;
                    if (ex.ErrorCode == -2147016646)
                        distributedError = string.Format("UNKNOWN (DC {0} not responding)", domainControllerName);
                    else
                        distributedError = string.Format("DC Error {0} \"{1}\")", domainControllerName, ex.Message);
                }
                catch (Exception ex)
                {
                    success = false;
                    distributedError = string.Format("DC Error {0} \"{1}\")", domainControllerName, ex.Message);
                }
                finally
                {
                    // Set for each controller, so the load counts as done after the first attempt
                    // even if it failed. The getters then report the stored error instead of
                    // retrying.
                    distributedValuesLoaded = true;
                    if (success)
                        domainController.IncrementSuccess();
                    else
                        domainController.IncrementFailure();
                }
            }
            // With no readable lastLogon, maxLastLogonTime stays 0, which ConvertLongToDateTime
            // turns into DateTime.MinValue.
            if (string.IsNullOrEmpty(distributedError))
            {
                if (string.IsNullOrEmpty(distributedErrorLogonCount))
                    logonCount = totalLogonCount;
                if (string.IsNullOrEmpty(distributedErrorLastLogon))
                {
                    lastLogonServer = maxLastLogonServer;
                    lastLogon = ConvertLongToDateTime(maxLastLogonTime);
                }
            }
            Tracer.LogExit();
        }

        /// <summary>
        /// Searches the searcher's default root for a computer whose dNSHostName equals the escaped
        /// name. Returns its ADsPath, or an empty string when nothing matches.
        /// </summary>
        public static string FQDNToLDAP(string fqdn)
        {
            var searcher = new DirectorySearcher
                               {
                                   Filter = "(&(objectCategory=computer)(dNSHostName=" + EscapeLdapFilterValue(fqdn) + "))"
                               };
            var result = searcher.FindOne();
            searcher.Dispose();

            if (result == null)
                return "";

            return result.Path;
        }

        /// <summary>
        /// Escapes LDAP filter special characters as backslash-hex codes. The backslash is replaced
        /// first so the escapes added afterwards are not escaped again; for example, a*b becomes
        /// a\2ab. Null or empty input is returned unchanged.
        /// </summary>
        private static string EscapeLdapFilterValue(string value)
        {
            if (string.IsNullOrEmpty(value))
                return value;
            return value.Replace("\\", "\\5c").Replace("*", "\\2a").Replace("(", "\\28").Replace(")", "\\29").Replace("\0", "\\00");
        }

        /// <summary>
        /// Queries WMI Win32_ComputerSystem and returns the Domain of the first instance, or an
        /// empty string if the query yields none.
        /// </summary>
        public static string GetLocalComputerDomain()
        {
            var classSystem = new ManagementClass("Win32_ComputerSystem");
            var moColl = classSystem.GetInstances();
            foreach (ManagementObject mObj in moColl)
                return mObj["Domain"].ToString();
            return "";
        }
    }
}
