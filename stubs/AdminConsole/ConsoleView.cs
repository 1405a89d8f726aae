// Stand-in for the admin console's view SDK: only the types and members that the plug-in uses,
// as plain classes with no WPF base types.
using System;
using System.Xml;

namespace Microsoft.ConfigurationManagement.AdminConsole
{
    public interface IConsoleView
    {
        Type TypeOfView { get; }

        Type TypeOfViewController { get; }

        bool TryConfigure(ref XmlElement persistedConfigurationData);
    }

    public interface IConsoleView2
    {
        bool TryInitialize(ScopeNode scopeNode, Schema.AssemblyDescription resourceAssembly, Schema.ViewAssemblyDescription viewDetail);
    }

    public class ScopeNode
    {
    }

    /// <summary>
    /// The console's connection to a site server.
    /// </summary>
    public class ConnectionNode
    {
        public string ConnectedServerName { get; set; }
    }

    public class ConsoleParentNode : ScopeNode
    {
        public ConnectionNode RootConnectionNode { get; set; }
    }
}

namespace Microsoft.ConfigurationManagement.AdminConsole.Schema
{
    public class AssemblyDescription
    {
    }

    public class ViewAssemblyDescription
    {
    }
}

namespace Microsoft.ConfigurationManagement.AdminConsole.Views.Common
{
    public class OverviewControllerBase
    {
        /// <summary>
        /// What the console shows in the view's body.
        /// </summary>
        public object Content { get; set; }

        public virtual void EndInit()
        {
        }
    }
}

namespace Microsoft.EnterpriseManagement.UI.WpfViews
{
    public class Overview
    {
    }
}
