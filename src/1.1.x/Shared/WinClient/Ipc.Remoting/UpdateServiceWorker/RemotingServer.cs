/*
 * Shared start and stop skeleton for the remoting servers. Start looks for a per-server config
 * file under the config subdirectory and registers from it if it exists; otherwise it defers to
 * the subclass's RegisterUsingDefaults. After a RemotingException, registration is retried, and
 * UnregisterRemoting is called between attempts so that a partly registered channel is released
 * first. ConfigurationOverriden reports which of the two routes the last attempt took.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Serialization.Formatters;
using System.Threading;

using Intuit.Spc.Esd.Client.Common.Logging;
using Intuit.Spc.Esd.Core.Portable.Logging;
using Intuit.Spc.Esd.Core.Specific.Utilities;

namespace Intuit.Spc.Esd.WinClient.Ipc.Remoting
{
    public abstract class RemotingServer
    {
        /// <summary>
        /// Seconds to sleep between registration attempts, settable within the assembly through
        /// RetryWaitInSeconds; the default is 30.
        /// </summary>
        int mRetryWaitInSeconds = 30;
        internal int RetryWaitInSeconds 
        { 
            get { return mRetryWaitInSeconds; } 
            set { mRetryWaitInSeconds = value; } 
        }

        private static ClientLogger mLog = ClientLogger.GetInstance(MethodInfo.GetCurrentMethod().DeclaringType);

        bool mConfigurationOverriden;
        string mConfigFullName;

        public bool ConfigurationOverriden
        {
            get { return mConfigurationOverriden; }
        }

        protected RemotingServer(string configFileName)
        {
            string rootDir = DirectoryUtilities.GetConfigFileSubDirectory();
            mConfigFullName = Path.Combine(rootDir, configFileName);
        }

        public void Start()
        {
            try
            {
                // Failures are logged and swallowed here, so a caller of Start never sees an
                // exception, even after the retries run out.
                PerformStart();
            }
            catch (Exception ex)
            {
                mLog.Error(ex);
            }
        }

        private void PerformStart()
        {
            FileInfo configFile = new FileInfo(this.mConfigFullName);
            int currentIteration = 0;

            mLog.Debug("Starting RemotingServicePlugin");

            while (true)
            {
                try
                {
                    RegisterRemoting(configFile);
                    mLog.Debug("Started RemotingServicePlugin");

                    // success -- get out of this loop
                    break;
                }
                catch (RemotingException rEx)
                {
                    // Iterations 0, 1 and 2 each lead to a retry, so registration is attempted at
                    // most four times; the fourth RemotingException is logged and rethrown to
                    // Start.
                    if (currentIteration < 3)
                    {
                        // Unregister and wait before trying again
                        UnregisterRemoting();

                        GC.Collect();

                        // try it again
                        currentIteration++;
                        mLog.Warning("RemotingException - Unable to register channel.. retrying in 10 seconds.", rEx);
                        // With the default value of 30 this sleeps for 30000 ms and blocks the
                        // calling thread.
                        Thread.Sleep(RetryWaitInSeconds * 1000);
                        continue;
                    }
                    else
                    {
                        mLog.Error("Unable to register channel..  giving up.", rEx);
                        throw;
                    }
                }
                catch (Exception ex)
                {
                    // Any exception other than RemotingException ends the loop at once, without a
                    // retry.
                    mLog.Error("Unable to register channel.", ex);
                    throw;
                }
            }
        }

        private void RegisterRemoting(FileInfo configFile)
        {
            if (configFile.Exists)
            {
                mConfigurationOverriden = true;
                mLog.Warning("Starting remote server host using " + configFile.FullName + "(" + configFile.CreationTime.ToString("F", System.Globalization.CultureInfo.InvariantCulture) + ")");

                // The file's channel and service entries take the place of RegisterUsingDefaults
                // entirely, and false is passed for ensureSecurity. Subclass channel fields stay
                // null on this path, so their UnregisterRemoting does not remove channels created
                // from the file.
                RemotingConfiguration.Configure(configFile.FullName, false);
                mLog.Debug("Started remote server host using " + configFile.FullName);
            }
            else
            {
                mConfigurationOverriden = false;
                mLog.Debug("Registering using default config info");
                RegisterUsingDefaults();
            }
        }

        /// <summary>
        /// Perform any work required to prepare object for destruction 
        /// </summary>
        public void Stop()
        {
            try
            {
                mLog.Debug("Stopping RemotingServicePlugin");

                // Exceptions are logged here and not rethrown, just as in Start.
                UnregisterRemoting();

                mLog.Debug("Stopped RemotingServicePlugin");
            }
            catch (Exception ex)
            {
                mLog.Error(ex);
            }
        }

        /// <summary>
        /// Override such that remoting objects are unregistered from the current process.
        /// </summary>
        protected abstract void UnregisterRemoting();

        /// <summary>
        /// Override such that remoting objects are registered within the current process.
        /// </summary>
        protected abstract void RegisterUsingDefaults();

    }
}
