/*
 * Hosts a web console inside the Configuration Manager admin console, where PluginViewController
 * makes a TejasConsole user control its content. When that control loads, it takes the site server
 * name and finds the bin folder of that server's UI installation through the WMI registry
 * provider. It then reads the console address from ConsolePlugin.xml in that folder and opens it
 * in the wbTejas browser, sending context values as form data and cookies. Each navigation to that
 * address is force-refreshed, up to five times in all, and the final pass checks the page title or
 * markup for known error pages and shows a local HTML error page if one matches. The fields
 * lastUriSegment and counter carry state from the load path into the navigation handler.
 */
using System;
using System.Linq;
using Microsoft.ConfigurationManagement.AdminConsole.Views.Common;
using System.Windows;
using System.Windows.Controls;
using System.Reflection;
using System.IO;
using System.Xml;
using System.Management;
using System.Net;
using System.Text;
using System.Runtime.InteropServices;
using System.Windows.Navigation;
using System.Windows.Markup;

namespace ConsolePlugin
{
    /// <summary>
    /// This admin console view controller puts a new TejasConsole control in place once base
    /// initialization ends.
    /// </summary>
    public class PluginViewController : Microsoft.ConfigurationManagement.AdminConsole.Views.Common.OverviewControllerBase
    {

        public PluginViewController()
        {
        }

        /// <summary>
        /// EndInit
        /// </summary>
        public override void EndInit()
        {
            base.EndInit();
            base.Content = new TejasConsole();
        }


    }

    /// <summary>
    /// Interaction logic for TejasConsole.xaml
    /// </summary>
    public partial class TejasConsole : UserControl
    {
        /// <summary>
        /// This is the WinINet cookie API. FetchPostData uses it to store the context values as
        /// cookies for the console address before navigating.
        /// </summary>
        [DllImport(@"wininet.dll", SetLastError = true, CharSet = CharSet.Auto)]
        public static extern bool InternetSetCookie(string lpszUrlName, string lbszCookieName, string lpszCookieData);

        /// <summary>
        /// This is the file name of the fallback page. wbTejas_Navigated resolves it against the
        /// folder of the executing assembly.
        /// </summary>
        public const string ERRORPAGE = "TorritixPluginIn_ErrorPage.html";

        /// <summary>
        /// Set from ConsoleContext.SiteServer when the control loads. GetNodeConfigurationFile
        /// reads it to decide between a local and a remote setup.
        /// </summary>
        public string SiteServer;

        private string lastUriSegment = string.Empty;

        public TejasConsole()
        {
            InitializeComponent();
        }

        /// <summary>
        /// UserControl_Loaded_1
        /// </summary>
        /// <param name="sender">who sent the msg, sender object</param>
        /// <param name="e">event arguments</param>
        private void UserControl_Loaded_1(object sender, RoutedEventArgs e)
        {
            SiteServer = ConsoleContext.SiteServer;

            Logger.Instance.WriteServerInfo(string.Empty, "Starting the Console Plugin");

            string filepath = string.Empty;
            string consolePath = string.Empty;
            string siteServerName = string.Empty;
            
            try
            {
                Logger.Instance.WriteServerInfo(string.Empty, "Reading the Console Plugin Path");

                // Returns the bin folder, which may be a UNC path, and sets siteServerName to the
                // site server name. On failure it returns an empty or partial path, which
                // Path.Combine still joins with the file name.
                consolePath = GetNodeConfigurationFile(ref siteServerName);

                filepath = Path.Combine(consolePath, "ConsolePlugin.xml");

                string uri = string.Empty;
                Logger.Instance.WriteServerInfo(string.Empty, "Reading the Console uri");
                XmlDocument configfile = new XmlDocument();
                configfile.Load(filepath);

                // This is an absolute XPath: the root element must be Settings and must have a uri
                // child. If either is missing the node is null and no navigation happens.
                XmlNode nodeuri = configfile.DocumentElement.SelectSingleNode("/Settings/uri");
                if (nodeuri != null)
                {
                    uri = nodeuri.InnerText;
                    lastUriSegment = uri.Split('/').Last();

                    Logger.Instance.WriteServerInfo(string.Empty, "Console uri is : " + uri);

                    Logger.Instance.WriteServerInfo(string.Empty, "setting the context parameters & launching the console ");

                    //launch tejas console by setting values to http post parameters
                    FetchPostData(uri, siteServerName);
                }
                else
                {
                    Logger.Instance.WriteServerError(string.Empty, "Console uri is empty or null");

                }
            }
            catch (Exception ex)
            {
                Logger.Instance.WriteServerError(string.Empty, "Console Plugin error out : " + ex);

            }

            // This line runs after the try/catch, so it is logged on every load, including when an
            // exception was caught above.
            Logger.Instance.WriteServerInfo(string.Empty, "Successfully loaded Console Plugin");
        }


        /// <summary>
        /// Returns the bin folder under the server's UI installation directory, or a UNC path to it
        /// when the site server is another machine. siteServerName is set to the connected server,
        /// which later becomes the HOST post value.
        /// </summary>
        private string GetNodeConfigurationFile(ref string siteServerName)
        {
            Logger.Instance.WriteServerInfo(string.Empty, "GetNodeConfigurationFile():: Starting");
            string configFilePath = string.Empty;
            bool remote = false;

            string sSiteServer = string.Empty;
            string installPath = string.Empty;

            try
            {
                siteServerName = SiteServer;

                // With no site server name, remote stays false and the registry is read on this
                // machine.
                if (!string.IsNullOrEmpty(siteServerName))
                {
                    // check if the console is being run directly on the appliance or on a remote host
                    if (!Dns.GetHostEntry("localhost").HostName.Equals(siteServerName, StringComparison.InvariantCultureIgnoreCase))
                    {
                        // The local host's DNS name differs from the site server name, compared
                        // without regard to case. The registry and the files are therefore reached
                        // on the server over the network.
                        remote = true;
                        Logger.Instance.WriteServerInfo(string.Empty, "GetNodeConfigurationFile():: Admine Console System");
                    }
                    else
                    {
                        Logger.Instance.WriteServerInfo(string.Empty, "GetNodeConfigurationFile():: Site Server System");
                    }
                }

                if (remote)
                {
                    // sSiteServer stays empty in the local case, so RegistryConnect builds a \\.\
                    // path.
                    sSiteServer = siteServerName;
                }

                Logger.Instance.WriteServerInfo(string.Empty, "GetNodeConfigurationFile():: Site Server : " + sSiteServer);

                ConsoleWQLConnector conn = new ConsoleWQLConnector();

                // connect to WMI to read the registry differently (with the proper namespace). This was the only solution.
                ManagementClass mcConn = conn.RegistryConnect(sSiteServer);

                // The native key is tried first. An empty result, from a missing value or any read
                // failure, falls back to the 32-bit view under Wow6432Node.
                installPath = conn.GetRegistryStringValue(mcConn, @"SOFTWARE\Microsoft\ConfigMgr10\Setup", "UI Installation Directory");
                if(string.IsNullOrEmpty(installPath))
                {
                    installPath = conn.GetRegistryStringValue(mcConn, @"SOFTWARE\Wow6432Node\Microsoft\ConfigMgr10\Setup", "UI Installation Directory");

                }

                Logger.Instance.WriteServerInfo(string.Empty, "GetNodeConfigurationFile():: installDir : " + installPath);

                // If both reads came back empty, installPath is empty here, and the steps below
                // still append bin to it.
                configFilePath = installPath;

                if (remote)
                {
                    // Turns the drive into an administrative share. Example: server "srv01" and
                    // "D:\Program Files\UI\" give "\\srv01\D$\Program Files\UI\", which becomes
                    // "\\srv01\D$\Program Files\UI\bin" below.
                    configFilePath = @"\\" + siteServerName + @"\" + installPath.Replace(":", "$");
                }

                // This check avoids a doubled separator: both "C:\UI\" and "C:\UI" end up as
                // "C:\UI\bin".
                if (configFilePath.EndsWith("\\"))
                {
                    configFilePath += @"bin";
                }
                else
                {
                    configFilePath += @"\bin";
                }

                Logger.Instance.WriteServerInfo(string.Empty, "GetNodeConfigurationFile():: Path :" + configFilePath);
            }
            catch (Exception ex)
            {
                Logger.Instance.WriteServerError(string.Empty, "GetNodeConfigurationFile():: " + ex);

            }

            Logger.Instance.WriteServerInfo(string.Empty, "GetNodeConfigurationFile():: Ending");

            // Returns the path built so far, which may be empty after an exception.
            return configFilePath;
        }

        /// <summary>
        /// Sets the console context as cookies and form post data and navigates the browser to the console
        /// </summary>
        /// <param name="uri">the console address</param>
        /// <param name="siteserver">the site server name</param>
        private void FetchPostData(string uri, string siteserver)
        {
            Logger.Instance.WriteServerInfo(string.Empty, "Inside setting  Console Context");

            try
            {
                // The same literal is sent as the context name, the context GUID and the console
                // type, both in the form body and as cookies.
                string contextName = "sccm";
                StringBuilder postdata = new StringBuilder();

                postdata = postdata.Append("contextName=" + contextName + "&");
                postdata = postdata.Append("contextGuid=" + contextName + "&");
                postdata = postdata.Append("consoleType=" + contextName + "&");
                // Example body for server "srv01":
                // contextName=sccm&contextGuid=sccm&consoleType=sccm&HOST=srv01&. Values are
                // appended as given, and the trailing "&" stays.
                postdata = postdata.Append("HOST=" +   siteserver+ "&");

                Logger.Instance.WriteServerInfo(string.Empty, "querystring :" + postdata.ToString());



                byte[] postDataBytes = Encoding.UTF8.GetBytes(postdata.ToString());
                // This is the header block for the POST. The form content type tells the server to
                // parse the body as name=value pairs.
                string additionalheaders = "Content-Type:application/x-www-form-urlencoded\n";

                // set the cookies
                InternetSetCookie(uri, "contextName", contextName);
                InternetSetCookie(uri, "contextGuid", contextName);
                InternetSetCookie(uri, "consoleType", contextName);
                // The HOST cookie carries the same raw server name as the HOST field in the body.
                InternetSetCookie(uri, "HOST", siteserver);

                // Passing post bytes makes this a POST request, and "_self" keeps the page in this
                // browser control. The Navigated events that follow drive the refresh logic below.
                wbTejas.Navigate(new Uri(uri), "_self", postDataBytes, additionalheaders);
            }
            catch (Exception ex)
            {
                Logger.Instance.WriteServerError(string.Empty, "Setting Console Context error out : " + ex);
            }
        }

        /// <summary>
        /// Counts forced refreshes of the console page. It is never reset, so the refreshes and the
        /// error check happen only within the first navigations of each control instance.
        /// </summary>
        int counter = 0;
        private void wbTejas_Navigated(object sender, NavigationEventArgs e)
        {
            Logger.Instance.WriteServerInfo(string.Empty, "wbTejas_Navigated():: Calling ..." + counter.ToString());

            // Only navigations that land on the configured page while the control is loaded
            // trigger a refresh. Refresh(true) forces a reload that bypasses the cache.
            if (counter < 5 
                && wbTejas.Source.AbsolutePath.ToLower().EndsWith(lastUriSegment.ToLower())
                && wbTejas.IsLoaded)
            {
                try
                {
                    wbTejas.Refresh(true);

                }

                catch (Exception ex)
                {
                    Logger.Instance.WriteServerError(string.Empty, "wbTejas_Navigated():: " + ex);

                }

                 // This runs even when Refresh threw, so a failed refresh still counts toward the
                 // limit of five.
                 counter++;

            }

            // Trace: each matching event that starts with counter 0 to 4 refreshes once. The event
            // that starts at 4 leaves counter at 5, so this check runs in that same call. It then
            // sets counter to 6, and neither block runs again.
            if (counter == 5
                && wbTejas.Source.AbsolutePath.ToLower().EndsWith(lastUriSegment.ToLower()))
            {
                // Document is accessed through dynamic, so title and documentElement are resolved
                // at run time on the browser's HTML document object.
                dynamic document = wbTejas.Document;
                string title = document.title;
                Logger.Instance.WriteServerInfo(string.Empty,"Web Page title :" + title);

                bool errorpage = false;

                //HTTP Connection Error
                if (!string.IsNullOrEmpty(title))
                {
                    // Titles are lowercased and compared to three fixed strings. The first string
                    // contains a typographic apostrophe (’), so a title with a plain apostrophe
                    // does not match.
                    if (title.ToLower().Equals("this page can’t be displayed") ||  title.ToLower().Equals("error") || title.ToLower().Equals("navigation canceled"))
                    {
                        errorpage = true;
                    }
                    //Internal Server Error
                    else if (title.ToLower().Contains("error report") && title.ToLower().Contains("apache tomcat"))
                    {
                        // A title that contains both "error report" and "apache tomcat" also
                        // counts as an error page.
                        errorpage = true;
                    }


                }
                else
                {

                    //tomcat error on proper server 
                    string head = document.documentElement.innerHTML;
                    Logger.Instance.WriteServerInfo(string.Empty, "Web Page head :" + head);
                    // With no title, the whole document markup is searched for this stylesheet
                    // name, and a match is treated as an error page.
                    if (head.ToLower().Contains("newerrorpagetemplate.css"))
                    {
                        errorpage = true;
                    }

                }

                if (errorpage)
                {
                    Logger.Instance.WriteServerInfo(string.Empty, "Displaying error page :" + title);


                    // The error page is looked up next to the plugin assembly, not in the install
                    // bin folder that holds ConsolePlugin.xml.
                    string assemblyPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                    string errorPage = Path.Combine(assemblyPath, ERRORPAGE);
                    // Loads the HTML file deployed next to the add-in assembly. Its AbsolutePath
                    // does not end with lastUriSegment, so it does not restart the refresh loop.
                    var uri = new Uri("file:///" + errorPage);
                    wbTejas.Navigate(uri);

                }

                // Moves counter past 5, so neither block runs for later navigations, including the
                // one to the error page.
                counter++;
            }
            Logger.Instance.WriteServerInfo(string.Empty, "wbTejas_Navigated():: Exiting ..." + counter.ToString());


        }


    }
}
