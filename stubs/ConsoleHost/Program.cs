// Stand-in for the admin console, the start: it does the console's part in loading the plug-in
// and no more. Usage: mono ConsoleHost.exe SITESERVER [SITECODE]; a site code given makes the site
// server known to the SMS provider stand-in.
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Xml;
using ConsolePlugin;
using Microsoft.ConfigurationManagement.AdminConsole;
using Microsoft.ConfigurationManagement.AdminConsole.Schema;
using Microsoft.ConfigurationManagement.AdminConsole.Views.Common;
using Microsoft.ConfigurationManagement.ManagementProvider.WqlQueryEngine;

namespace ConsoleHost
{
    public static class Program
    {
        [STAThread]
        public static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.Error.WriteLine("usage: ConsoleHost.exe SITESERVER [SITECODE]");
                return 2;
            }
            string siteServer = args[0];
            string baseDirectory = AppDomain.CurrentDomain.BaseDirectory;

            var registration = new XmlDocument();
            registration.Load(Path.Combine(baseDirectory, "ConsolePluginNode.xml"));
            var node = (XmlElement)registration.SelectSingleNode("/ConsoleExtension/Node");
            var view = (XmlElement)node.SelectSingleNode("View");
            Assembly plugin = Assembly.LoadFrom(Path.Combine(baseDirectory, view.GetAttribute("Assembly")));
            object description = Activator.CreateInstance(plugin.GetType(view.GetAttribute("Type"), true));

            var scopeNode = new ConsoleParentNode { RootConnectionNode = new ConnectionNode { ConnectedServerName = siteServer } };
            ((IConsoleView2)description).TryInitialize(scopeNode, new AssemblyDescription(), new ViewAssemblyDescription());
            var consoleView = (IConsoleView)description;
            XmlElement configuration = null;
            consoleView.TryConfigure(ref configuration);
            Console.WriteLine("Site server recorded: " + ConsoleContext.SiteServer);
            Console.WriteLine("View: " + consoleView.TypeOfView + ", controller: " + consoleView.TypeOfViewController);

            string image = node.GetAttribute("Image");
            var icon = (Icon)new ResourceManager(node.GetAttribute("ImageResources"), plugin).GetObject(image);
            Console.WriteLine("Node image " + image + ": " + icon.Width + "x" + icon.Height + " icon");

            if (args.Length > 1)
                WqlConnectionManager.SiteCodes[siteServer] = args[1];
            var connector = new ConsoleWQLConnector();
            Console.WriteLine("Site code: " + connector.getSmsSiteCode(connector.Connect(ConsoleContext.SiteServer)));

            var controller = (OverviewControllerBase)Activator.CreateInstance(consoleView.TypeOfViewController);
            try
            {
                controller.EndInit();
                Console.WriteLine("View content: " + controller.Content);
            }
            catch (Exception ex)
            {
                Console.WriteLine("EndInit reached: TejasConsole is a WPF control, and WPF is not on this machine (" + ex.GetType().Name + ")");
            }
            return 0;
        }
    }
}
