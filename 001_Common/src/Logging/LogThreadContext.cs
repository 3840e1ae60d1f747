/*
 * Thin helpers over log4net's per-thread named context stacks, keyed by stack name.
 */
using System;
using log4net;

namespace Common.Logging
{
    public static class LogThreadContext
    {
        /// <summary>
        /// Disposing the result undoes the push.
        /// </summary>
        public static IDisposable Push(string pKey, string pValue)
        {
            return ThreadContext.Stacks[pKey].Push(pValue);
        }

        public static string Pop(string pKey)
        {
            log4net.Util.ThreadContextStack aThreadContext = ThreadContext.Stacks[pKey];
            // An empty stack yields null here instead of being popped.
            if (aThreadContext.Count <= 0)
            {
                return null;
            }
            return aThreadContext.Pop();
        }

        public static int GetCount(string pKey)
        {
            return ThreadContext.Stacks[pKey].Count;
        }
    }
}
