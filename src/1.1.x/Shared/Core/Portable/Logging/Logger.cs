/*
 * Base for loggers. Each public method fixes the level at DEBUG, WARN or ERROR and passes the
 * entry to the single abstract Write that a subclass supplies.
 */
using System;

namespace Intuit.Spc.Esd.Core.Portable.Logging
{
    public abstract class Logger
    {
        public void Debug(string message)
        {
            Write("DEBUG", message, null);
        }

        public void Warning(string message)
        {
            Write("WARN", message, null);
        }

        public void Warning(string message, Exception exception)
        {
            Write("WARN", message, exception);
        }

        public void Error(Exception exception)
        {
            // No message is passed, so the entry carries only the level and the exception.
            Write("ERROR", null, exception);
        }

        public void Error(string message, Exception exception)
        {
            Write("ERROR", message, exception);
        }

        /// <summary>
        /// Override such that one log entry is written with its level, message and exception.
        /// </summary>
        protected abstract void Write(string level, string message, Exception exception);
    }
}
