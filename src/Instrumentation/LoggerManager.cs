using System.Diagnostics;
using System.Runtime.CompilerServices;
using log4net;

namespace talnerex.SPS.Instrumentation
{
    public static class LoggerManager
    {
        /// <summary>
        /// The logger named after the class that calls this method.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ILog GetLogger()
        {
            return LogManager.GetLogger(new StackFrame(1, false).GetMethod().DeclaringType);
        }
    }
}
