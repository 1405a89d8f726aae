/*
 * Opens connections to a Configuration Manager site: a WqlConnectionManager for WQL queries, and a
 * WMI class bound to the StdRegProv registry provider in root\default for reading registry values
 * on a local or remote machine. GetRegistryStringValue takes the ManagementClass that
 * RegistryConnect returns, and reads only from HKEY_LOCAL_MACHINE. Connect and RegistryConnect
 * return null instead of throwing. getSmsSiteCode and GetRegistryStringValue return an empty
 * string on failure. Errors are reported only through the Logger singleton.
 */
using System;
using System.Management;
using Microsoft.ConfigurationManagement.ManagementProvider.WqlQueryEngine;
using Microsoft.ConfigurationManagement.ManagementProvider;

namespace ConsolePlugin
{
    public class ConsoleWQLConnector
    {
        /// <summary>
        /// Establish WQL connection to WMI
        /// </summary>
        /// <param name="hostName"></param>
        /// <returns></returns>
        public WqlConnectionManager Connect(string hostName)
        {
            // Null is returned if construction or the connect call throws.
            WqlConnectionManager wqlconn = null;

            try
            {
                // The manager is built on an empty named-values dictionary. getSmsSiteCode later
                // looks up ConnectedSiteCode in the manager's NamedValueDictionary once a
                // connection exists.
                SmsNamedValuesDictionary namedValues = new SmsNamedValuesDictionary();
                wqlconn = new WqlConnectionManager(namedValues);

                // A null or empty host means the local machine, so Connect gets
                // Environment.MachineName rather than an empty name. Any other value, such as a
                // remote server name, is passed to Connect unchanged.
                if (string.IsNullOrEmpty(hostName))
                {
                    wqlconn.Connect(Environment.MachineName);
                    Logger.Instance.WriteServerInfo(string.Empty, "WQL - Connect() - Connected to local sccm host.");
                }
                else
                {
                    Logger.Instance.WriteServerInfo(string.Empty, string.Format("WQL - Connect() - Connecting to remote sccm host:{0}", hostName));
                    wqlconn.Connect(hostName);
                }

            }
            catch (Exception ex)
            {
                // An unconnected manager is not handed back, so callers see the failure as null.
                wqlconn = null;
                Logger.Instance.WriteServerError(string.Empty, string.Format("WQL - Connect() -error out {0}", ex));
            }

            return wqlconn;
        }

        /// <summary>
        /// Connect to the WMI registry provider
        /// </summary>
        /// <param name="hostName"></param>
        /// <returns></returns>
        public ManagementClass RegistryConnect(string hostName)
        {
            ManagementScope scope = null;
            ManagementClass mc = null;
            // This is a namespace path with no machine part. One of the branches below always
            // prefixes a machine, local or remote.
            string wmiPath = "root\\default";
            
            try
            {

                if (!string.IsNullOrEmpty(hostName))
                {
                    // Example: host "srv01" gives \\srv01\root\default.
                    wmiPath = "\\\\" + hostName + "\\" + wmiPath;
                    Logger.Instance.WriteServerInfo(string.Empty, "WQL - Connect() - Connectingto remote sccm host.");
                }
                else
                {
                    // In a WMI path "." names the local machine, so this gives \\.\root\default.
                    wmiPath = "\\\\.\\" + wmiPath;
                    Logger.Instance.WriteServerInfo(string.Empty, "WQL - Connect() - Connecting to local sccm host:" + hostName);
                }

                scope = new ManagementScope(wmiPath);
                // StdRegProv is the WMI standard registry provider class. GetRegistryStringValue
                // invokes its GetStringValue method through the class built here.
                ManagementPath path = new ManagementPath("StdRegProv");
                mc = new ManagementClass(scope, path, null);                
            }
            catch (Exception ex)
            {
                // If anything above throws, mc stays null. GetRegistryStringValue then fails
                // inside its own try block and returns an empty string.
                Logger.Instance.WriteServerInfo(string.Empty, string.Format("WQL - Connect() -error out {0}", ex));
            }
           

            return mc;
        }

        /// <summary>
        /// Get the site code of the Sccm host 
        /// </summary>
        /// <param name="wqlconn"></param>
        /// <returns>SiteCode</returns>
        public string getSmsSiteCode(ConnectionManagerBase wqlconn)
        {
            string SiteCode = string.Empty;
            try
            {
                if (wqlconn != null)
                {
                    object value = null;
                    // A missing ConnectedSiteCode entry logs an error and returns the empty string
                    // at once. An entry that is present but null also leaves SiteCode empty,
                    // without an error log.
                    if (!wqlconn.NamedValueDictionary.TryGetValue("ConnectedSiteCode", out value))
                    {
                        Logger.Instance.WriteServerError(string.Empty, "WQL - Connect()::getSmsSiteCode(WqlConnectionManager) - Unable to retrieve the SiteCode");
                        return SiteCode;
                    }

                    if (value != null)
                    {
                        SiteCode = value.ToString();
                        Logger.Instance.WriteServerInfo(string.Empty, "WQL - Connect()::getSmsSiteCode(WqlConnectionManager) - SiteCode : " + SiteCode);

                    }
                }
                else
                {
                    Logger.Instance.WriteServerError(string.Empty, "WQL - Connect()::getSmsSiteCode(WqlConnectionManager) - Unable to retrieve the SiteCode as the connection is null!");

                }
            }
            catch (Exception ex)
            {
                Logger.Instance.WriteServerError(string.Empty, "WQL - Connect()::getSmsSiteCode() - Exception : Unable to get SiteCode : " + ex.Message, ex);
            }
            return SiteCode;
        }

        /// <summary>
        /// These are the predefined registry hive handle values. One of them is passed as the
        /// hDefKey argument of the StdRegProv call below.
        /// </summary>
        public enum RegHive : uint
        {
            HKEY_CLASSES_ROOT = 0x80000000,
            HKEY_CURRENT_USER = 0x80000001,
            HKEY_LOCAL_MACHINE = 0x80000002,
            HKEY_USERS = 0x80000003,
            HKEY_CURRENT_CONFIG = 0x80000005
        }

        internal string GetRegistryStringValue(ManagementClass mc, string sSubKeyName, string sValueName)
        {
            Logger.Instance.WriteServerInfo(string.Empty, "WQL - RegConnect()::starting remote registry reading");
            string result = string.Empty;
            try
            {

                // GetMethodParameters returns the input-parameter object for GetStringValue. The
                // three properties set below are that method's inputs.
                ManagementBaseObject inParams = mc.GetMethodParameters("GetStringValue");

                // The hive is fixed to HKEY_LOCAL_MACHINE, so callers choose only the subkey path
                // and the value name.
                inParams["hDefKey"] = RegHive.HKEY_LOCAL_MACHINE;
                inParams["sSubKeyName"] = sSubKeyName;
                inParams["sValueName"] = sValueName;

                ManagementBaseObject outParams = mc.InvokeMethod("GetStringValue", inParams, null);

                object sValue = null;

                // A ReturnValue of 0 means the value was read. Any other code only logs an error
                // and leaves the result empty.
                if (System.Convert.ToUInt32(outParams["ReturnValue"]) == 0)
                {
                    sValue = outParams["sValue"];
                    // If a successful call returns no sValue, ToString throws here, and the catch
                    // block turns that into an empty result.
                    result = sValue.ToString();
                }
                else
                {
                    Logger.Instance.WriteServerError(string.Empty, "WQL - RegConnect():: - Exception : Unable to read registry : ");

                }

                Logger.Instance.WriteServerInfo(string.Empty, "WQL - RegConnect()::exiting remote registry reading");
            }
            catch (Exception ex)
            {
                Logger.Instance.WriteServerError(string.Empty, "WQL - RegConnect():: - Exception : Unable to read registry : " + ex.Message, ex);
            }
            return result;
        }
    }
}
