/*
 * Publishes RemoteServer over a TCP channel so that other machines can fetch shared downloads,
 * unless an override config file supplies the setup. The listening port comes from settings, and
 * any free port is used instead when that one is busy. The object URI includes the executing
 * assembly's version. GetRemoteServerAddress joins the host IP, the configured port and that URI
 * into an address string.
 */
using System;
using System.Collections;
using System.Net;
using System.Reflection;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.Serialization.Formatters;

using Intuit.Spc.Esd.Client.BusinessLogic.Specific.SharedDownloads;
using Intuit.Spc.Esd.Client.Common.Logging;
using Intuit.Spc.Esd.Client.Common.Utilities;
using Intuit.Spc.Esd.Client.DataAccess.Portable;

namespace Intuit.Spc.Esd.WinClient.Ipc.Remoting
{
    public class SharedDownloadsTcpRemotingServer : RemotingServer
    {
        private static ClientLogger mLog = ClientLogger.GetInstance(MethodInfo.GetCurrentMethod().DeclaringType);

        TcpServerChannel mTcpChannel;

        static string mRemoteServerName; 
        /// <summary>
        /// The name is built on first access and cached in the static field, taking the form
        /// ESD_RemoteServer_ followed by the assembly version string.
        /// </summary>
        static internal string RemoteServerName
        {
            get
            {
                if (mRemoteServerName == null)
                {
                    string lVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
                    mRemoteServerName = "ESD_" + typeof(RemoteServer).Name + "_" + lVersion;
                }

                return mRemoteServerName;
            }
        }

        public static string GetRemoteServerAddress()
        {
            string tcpChannelAddress = NetworkUtilities.GetHostIPAddress() + ":" + TcpChannelPort;
            return "tcp://" + tcpChannelAddress + "/" + RemoteServerName;
        }

        static int TcpChannelPort
        {
            get
            {
                // A new accessor reads the port from settings on every access; the value is not
                // cached.
                SettingsDataAccessor settingsDa = new SettingsDataAccessor();
                return settingsDa.GetSharedDownloadsServerTcpPort();
            }
        }

        public SharedDownloadsTcpRemotingServer() : base("SharedDownloadsTcpRemotingServer.config") { }


        protected override void RegisterUsingDefaults()
        {
            #region TCP

            // Register Server for serving files across the network (through firewalls)
            RegisterTcpChannel();
            mLog.Debug("Registering RemoteServer at " + GetRemoteServerAddress());
            // SingleCall gives each client call its own RemoteServer instance at the versioned
            // URI, so a client expecting another assembly version asks for a different URI.
            RemotingConfiguration.RegisterWellKnownServiceType(typeof(RemoteServer), RemoteServerName, WellKnownObjectMode.SingleCall);
            mLog.Debug("Registered RemoteServer");

            #endregion //TCP
        }

        private void RegisterTcpChannel()
        {
            // Create a hash table for the properties.
            IDictionary lProperties = new Hashtable();

            int lTcpChannelPort = TcpChannelPort;
            // TryPort checks the configured port on all interfaces. If that fails, FindUnusedPort
            // picks another port, and that port goes into the channel properties below.
            if (!NetworkUtilities.TryPort(IPAddress.Any, lTcpChannelPort))
            {
                lTcpChannelPort = NetworkUtilities.FindUnusedPort(IPAddress.Any);
            }
            mLog.Debug("Port = " + lTcpChannelPort);

            lProperties["port"] = lTcpChannelPort;
            // The localized Everyone group is the authorized group and type filtering is Low, the
            // same as in the IPC server.
            lProperties["authorizedGroup"] = OSUtilities.GetLocalizedEveryoneAccountName();
            lProperties["typeFilterLevel"] = "Low";
            lProperties["includeVersions"] = false; // don't send version info to prevent false version mismatched exceptions
            lProperties["exclusiveAddressUse"] = true; // set Exclusive use so that we get an exception if our port gets taken
            // The GUID suffix keeps the channel name unique when registration is repeated after a
            // retry.
            lProperties["name"] = "tcp_" + Guid.NewGuid().ToString();

            BinaryServerFormatterSinkProvider lServerFormatterSinkProvider = new BinaryServerFormatterSinkProvider();
            lServerFormatterSinkProvider.TypeFilterLevel = TypeFilterLevel.Low;

            // Create a TCP Server Channel specifying the port where it will listen.
            mTcpChannel = new TcpServerChannel(lProperties, lServerFormatterSinkProvider);

            mLog.Debug("Registering TCP Channel " + mTcpChannel.ChannelName);

            // Register Channel with the Runtime
            ChannelServices.RegisterChannel(mTcpChannel, false);
            mLog.Debug("Registered TCP Channel " + mTcpChannel.ChannelName);
        }

        protected override void UnregisterRemoting()
        {
            // The field stays null when the override config file was used, so channels created
            // from that file are not unregistered here.
            if (mTcpChannel != null)
            {
                ChannelServices.UnregisterChannel(mTcpChannel);
            }
        }

    }
}
