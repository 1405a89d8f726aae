// Stand-in for the console's connection to a site's SMS provider: only the types and members that
// the plug-in uses. The site servers it can reach are the ones its caller puts in SiteCodes.
using System;
using System.Collections.Generic;

namespace Microsoft.ConfigurationManagement.ManagementProvider
{
    public class SmsNamedValuesDictionary : Dictionary<string, object>
    {
    }

    public abstract class ConnectionManagerBase
    {
        protected ConnectionManagerBase(SmsNamedValuesDictionary namedValues)
        {
            NamedValueDictionary = namedValues;
        }

        public SmsNamedValuesDictionary NamedValueDictionary { get; }
    }
}

namespace Microsoft.ConfigurationManagement.ManagementProvider.WqlQueryEngine
{
    public class WqlConnectionManager : ConnectionManagerBase
    {
        /// <summary>
        /// Known site servers, by name, with their site codes.
        /// </summary>
        public static readonly Dictionary<string, string> SiteCodes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public WqlConnectionManager(SmsNamedValuesDictionary namedValues) : base(namedValues)
        {
        }

        public bool Connect(string server)
        {
            string siteCode;
            if (!SiteCodes.TryGetValue(server, out siteCode))
                throw new InvalidOperationException("The SMS provider on " + server + " could not be reached.");

            NamedValueDictionary["ConnectedSiteCode"] = siteCode;
            return true;
        }
    }
}
