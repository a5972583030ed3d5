/*
 * A logger that writes each entry as one trace line, tagged with its level and the simple name of
 * the type it was made for.
 */
using System;
using System.Diagnostics;

using Intuit.Spc.Esd.Core.Portable.Logging;

namespace Intuit.Spc.Esd.Client.Common.Logging
{
    public class ClientLogger : Logger
    {
        string mName;

        private ClientLogger(string name)
        {
            mName = name;
        }

        public static ClientLogger GetInstance(Type type)
        {
            return new ClientLogger(type.Name);
        }

        protected override void Write(string level, string message, Exception exception)
        {
            // For example, Warning("x") from a logger made for NetworkUtilities writes "WARN
            // NetworkUtilities: x", and any exception follows after one space.
            Trace.WriteLine(level + " " + mName + ": " + message + (exception == null ? "" : " " + exception));
        }
    }
}
