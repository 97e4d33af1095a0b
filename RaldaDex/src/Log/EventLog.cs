/*
 * Provides an EventLog class whose constructor and static WriteInfo both do nothing, so writing
 * information through it records nothing and raises no error.
 */
namespace RaldaDex.Log
{
    //http://msdn.microsoft.com/en-us/library/system.diagnostics.eventlog(VS.80).aspx
    /// <summary>
    /// Allows logging to EventLog file on the system. The object itself will be created by using static method WriteEntry. The object isn't usable.
    /// </summary>
    public class EventLog
    {

        public EventLog()
        {
            //************************
            //* Do nothing
            //************************
        }

        /// <summary>
        /// Ignores both arguments and returns immediately.
        /// </summary>
        public static void WriteInfo(string methodName, string message)
        {
            //************************
            //* Do nothing
            //************************
        }
    }
}
