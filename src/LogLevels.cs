/*
 * Defines three logging levels, numbered zero through two, within the plugin namespace.
 */
using log4net;

namespace ConsolePlugin
{
    public enum LogLevels
    {
        INFO = 0, DEBUG = 1, ERROR = 2
    }
}
