using System;
using System.Text;
using System.Diagnostics;
using System.Reflection;
using log4net;
using log4net.Config;
using System.Threading;

namespace ConsolePlugin
{
    /// <summary>
    /// Log4Net wrapper to log 
    /// </summary>
    public class Logger
    {
        #region fields

        /// <summary>
        /// One shared log4net logger named "ConsolePlugin", used by every Logger call.
        /// </summary>
        private static readonly ILog lDLCLogger = LogManager.GetLogger("ConsolePlugin");
        /// <summary>
        /// Never set to true, so the constructor always runs XmlConfigurator.Configure. That is
        /// still only once, because the constructor runs only for the singleton.
        /// </summary>
        private static bool IsConfigured = false;

        #endregion

        #region constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="Logger" /> class.
        /// </summary>
        private Logger()
        {
            if (!IsConfigured)
                XmlConfigurator.Configure();
        }
        #endregion

        #region public functions

        /// <summary>
        /// Eagerly created singleton. Static initialization guarantees one instance and a single
        /// log4net configuration.
        /// </summary>
        private static readonly Logger _instance = new Logger();

        /// <summary>
        /// Logger instance for the DLC Log4Net wrapper
        /// </summary>
        public static Logger Instance
        {
            get
            {
                return _instance;
            }
        }

        /// <summary>
        /// To log error
        /// </summary>
        /// <param name="serverName">server name</param>
        /// <param name="message">message to log</param>
        /// <param name="args">arguments as formatting parameters</param>
        public void WriteServerError(string serverName, object message, params object[] args)
        {
            // Line layout: thread id : server : caller - message args. The {n} placeholders are
            // filled by ErrorFormat, not by the message itself, so braces in the message are not
            // parsed as format items.
            lDLCLogger.ErrorFormat("{0} : {1} : {2} {3} {4}", Thread.CurrentThread.ManagedThreadId.ToString(), serverName, GetParentMethodCallDetail(), message, ParseArguments(args));
        }

        /// <summary>
        /// To log information
        /// </summary>
        /// <param name="serverName">server name</param>
        /// <param name="message">message to log</param>
        /// <param name="args">arguments as formatting parameters</param>
        public void WriteServerInfo(string serverName, object message, params object[] args)
        {
            lDLCLogger.InfoFormat("{0} : {1} : {2} {3} {4}", Thread.CurrentThread.ManagedThreadId.ToString(), serverName, GetParentMethodCallDetail(), message, ParseArguments(args));
        }

        /// <summary>
        /// To log warning
        /// </summary>
        /// <param name="serverName">server name</param>
        /// <param name="message">message to log</param>
        /// <param name="args">arguments as formatting parameters</param>
        public void WriteServerWarn(string serverName, object message, params object[] args)
        {
            lDLCLogger.WarnFormat("{0} : {1} : {2} {3} {4}",Thread.CurrentThread.ManagedThreadId.ToString(), serverName, GetParentMethodCallDetail(), message, ParseArguments(args));
        }

        /// <summary>
        /// To log debug
        /// </summary>
        /// <param name="serverName">server name</param>
        /// <param name="message">message to log</param>
        /// <param name="args">arguments as formatting parameters</param>
        public void WriteServerDebug(string serverName, object message, params object[] args)
        {
            lDLCLogger.DebugFormat("{0} : {1} : {2} {3} {4}", Thread.CurrentThread.ManagedThreadId.ToString(), serverName, GetParentMethodCallDetail(), message, ParseArguments(args));
        }

        /// <summary>
        /// Gets the details of the caller method that called the logging method
        /// </summary>
        /// <returns>calling method details as string</returns>
        private string GetParentMethodCallDetail()
        {
            StackTrace stackTrace = null;
            string methodDetail = string.Empty;

            try
            {
                // Skipping 2 frames passes over this method and the Write* method, so frame 0 is
                // the code that called Write*. Adding another wrapper layer would shift this
                // count.
                stackTrace = new StackTrace(2);
                MethodBase methodBase = stackTrace.GetFrame(0).GetMethod();
                // ReflectedType can be null, for example for dynamic methods. The resulting
                // exception is swallowed below.
                methodDetail = string.Format("{0} - {1}() : ", methodBase.ReflectedType.ToString(), methodBase.Name);
            }
            catch (Exception)
            {
                // gobble the exception, the underlying methods for constructing method detail text come from reading assembly metadata.
                // det details are not nearly as important as the logged message.
            }

            return methodDetail;
        }

        /// <summary>
        /// Parses the given collection of arguments object to string format to log
        /// </summary>
        /// <param name="args">params array of optional arguments of the logger method</param>
        /// <returns>the parsed string of arguments</returns>
        private string ParseArguments(object[] args)
        {
            // Null arguments are skipped. The rest are concatenated with no separator, so ("a", 1)
            // logs as "a1".
            if (args != null)
            {
                StringBuilder optionalArgs = new StringBuilder();

                foreach (object arg in args)
                {
                    if (arg != null)
                    {
                        optionalArgs.Append(arg.ToString());
                    }
                }
                return optionalArgs.ToString();
            }
            else
            {
                return string.Empty;
            }
        }
        #endregion
    }
}
