using Microsoft.ConfigurationManagement.AdminConsole;
using Microsoft.ConfigurationManagement.AdminConsole.Schema;
using Microsoft.EnterpriseManagement.UI.WpfViews;
using System;
using System.Xml;

namespace ConsolePlugin
{
    /// <summary>
    /// IConsoleView implementation class (IConsoleView2) that provides the Console requirements
    /// for the plugin view definition
    /// </summary>
    public class PluginViewDescription : IConsoleView2, IConsoleView
    {
        /// <summary>
        /// IConsoleView implementation class type
        /// </summary>
        public Type TypeOfView
        {
            get
            {
                // The console builds this type as the view body, paired with the controller type
                // below.
                return typeof(Overview);
            }
        }

        /// <summary>
        /// IConsoleView implementation class controller type
        /// </summary>
        public Type TypeOfViewController
        {
            get
            {
                return typeof(PluginViewController);
            }
        }

        /// <summary>
        /// Configure Setup not implemented
        /// </summary>
        /// <param name="persistedConfigurationData"></param>
        /// <returns></returns>
        public bool TryConfigure(ref XmlElement persistedConfigurationData)
        {
            // Returning true with no changes leaves the persisted configuration as it was and lets
            // the view load.
            return true;
        }

        /// <summary>
        /// Extended version of IConsoleView called IConsoleView2
        /// You can look at the documentation here:
        /// https://technet.microsoft.com/en-us/library/dd203186.aspx
        /// It includes all the parameters needed to launch a view
        /// The XAML assembly name that describes the UI required to be displayed
        /// The ViewAssemblyDescription XML that's located in the Add-ins Folder
        /// </summary>
        /// <param name="scopeNode"></param>
        /// <param name="resourceAssembly"></param>
        /// <param name="viewDetail"></param>
        /// <returns></returns>
        public bool TryInitialize(ScopeNode scopeNode, AssemblyDescription resourceAssembly, ViewAssemblyDescription viewDetail)
        {
            // Recording the connected server must happen before returning true, since the rest of
            // the extension reads ConsoleContext.SiteServer once the view is open.
            var nodeContext = (ConsoleParentNode)scopeNode;
            // The cast assumes the console always passes a ConsoleParentNode here; any other scope
            // node type throws InvalidCastException before the site server is recorded.
            ConsoleContext.SiteServer = nodeContext.RootConnectionNode.ConnectedServerName;
            return true;
        }
    }
}
