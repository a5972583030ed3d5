using System;

namespace Intuit.Spc.Esd.Core.Specific.Utilities
{
    public static class DirectoryUtilities
    {
        /// <summary>
        /// The folder where the servers' override config files are looked for: the application's base directory.
        /// </summary>
        public static string GetConfigFileSubDirectory()
        {
            // The tests write IpcRemotingServer.config and SharedDownloadsTcpRemotingServer.config
            // here.
            return AppDomain.CurrentDomain.BaseDirectory;
        }
    }
}
