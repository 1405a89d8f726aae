/*
 * Holds the connected site server name in shared static state; view initialization sets it from
 * the console's root connection node.
 */
namespace ConsolePlugin
{
    public static class ConsoleContext
    {
        public static string SiteServer;
    }

}
