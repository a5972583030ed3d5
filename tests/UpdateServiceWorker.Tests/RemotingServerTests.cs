/*
 * Tests for the IPC and TCP remoting servers that the worker runs. The first test starts both
 * servers and calls every published service through proxies: IPC from a second application domain,
 * TCP from the test domain. It then checks that Stop unregisters the IPC channel and frees the TCP
 * port. The other tests check the TCP server's published address, that an override config file in
 * the base directory replaces the built-in registration, and that a broken config is retried three
 * times before Start gives up, as shown by the trace log.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Remoting.Channels.Tcp;
using System.Security;
using Xunit;

using Intuit.Spc.Esd.Client.BusinessLogic.Specific.Bits;
using Intuit.Spc.Esd.Client.BusinessLogic.Specific.SharedDownloads;
using Intuit.Spc.Esd.Client.Common.Utilities;
using Intuit.Spc.Esd.Core.Specific.Utilities;
using Intuit.Spc.Esd.WinClient.Api.Internal.Ipc;

namespace Intuit.Spc.Esd.WinClient.Ipc.Remoting
{
    public class RemotingServerTests
    {
        /// <summary>
        /// The fallback test and the address test both depend on this value.
        /// </summary>
        const int ConfiguredPort = 8737; // SharedDownloadsServerTcpPort in App.config

        [Fact]
        public void StartServesEachServiceThenStopReleasesThem()
        {
            // Holding the configured port before Start forces the TCP server to listen elsewhere.
            TcpListener lTaken = new TcpListener(IPAddress.Any, ConfiguredPort);
            lTaken.Start();
            RemotingServer lIpcServer = new IpcRemotingServer();
            RemotingServer lTcpServer = new SharedDownloadsTcpRemotingServer();
            lIpcServer.Start();
            lTcpServer.Start();
            // The hold is released once both servers are up, so the port is free for later tests.
            lTaken.Stop();
            // No IpcRemotingServer.config exists during this test, so the IPC server keeps its
            // built-in setup.
            Assert.False(lIpcServer.ConfigurationOverriden);

            // The IPC calls run in a separate domain that copies this domain's setup, so they load
            // the same assemblies and configuration. Unloading the domain afterwards discards
            // everything that ran in it.
            AppDomain lClientDomain = AppDomain.CreateDomain("ipc client", null, AppDomain.CurrentDomain.SetupInformation);
            lClientDomain.DoCallBack(ReachIpcServices);
            AppDomain.Unload(lClientDomain);

            // the configured port was taken, so the server listens on a free one
            int lPort = new Uri(ChannelServices.RegisteredChannels.OfType<TcpServerChannel>().Single().GetChannelUri()).Port;
            Assert.NotEqual(ConfiguredPort, lPort);
            // The TCP service is reached from this domain through loopback on the fallback port.
            Reach(typeof(RemoteServer), "tcp://127.0.0.1:" + lPort + "/" + SharedDownloadsTcpRemotingServer.RemoteServerName);

            lIpcServer.Stop();
            lTcpServer.Stop();
            // After Stop, no IPC server channel may remain registered.
            Assert.Empty(ChannelServices.RegisteredChannels.OfType<IpcServerChannel>());
            // TryPort succeeds only when nothing is bound to the port, which shows that Stop
            // released the TCP listener.
            Assert.True(NetworkUtilities.TryPort(IPAddress.Any, lPort));
        }

        [Fact]
        public void RemoteServerAddressNamesThisHostTheConfiguredPortAndTheVersion()
        {
            string lVersion = typeof(RemoteServer).Assembly.GetName().Version.ToString();
            // The address uses the host's IPv4 address and the configured port, not a fallback
            // port, and ends with the RemoteServer assembly version.
            string lExpected = "tcp://" + NetworkUtilities.GetHostIPAddress() + ":" + ConfiguredPort + "/ESD_RemoteServer_" + lVersion;
            Assert.Equal(lExpected, SharedDownloadsTcpRemotingServer.GetRemoteServerAddress());
        }

        [Fact]
        public void StartConfiguresRemotingFromTheOverrideFile()
        {
            string lType = typeof(RemoteServer).FullName + ", " + typeof(RemoteServer).Assembly.GetName().Name;
            string lConfig = Path.Combine(DirectoryUtilities.GetConfigFileSubDirectory(), "SharedDownloadsTcpRemotingServer.config");
            // The override registers RemoteServer as a SingleCall service under a URI that the
            // built-in setup does not use, so finding that URI shows the file was read.
            File.WriteAllText(lConfig, "<configuration><system.runtime.remoting><application><service>"
                + "<wellknown mode='SingleCall' type='" + lType + "' objectUri='OverriddenRemoteServer' />"
                + "</service></application></system.runtime.remoting></configuration>");
            try
            {
                RemotingServer lServer = new SharedDownloadsTcpRemotingServer();
                lServer.Start();
                Assert.True(lServer.ConfigurationOverriden);
                Assert.Contains(RemotingConfiguration.GetRegisteredWellKnownServiceTypes(), e => e.ObjectUri == "OverriddenRemoteServer");
            }
            finally
            {
                // Deleting the file in finally keeps it from overriding servers started by other
                // tests.
                File.Delete(lConfig);
            }
        }

        [Fact]
        public void StartRetriesARemotingExceptionThreeTimesThenGivesUp()
        {
            StringWriter lLog = new StringWriter();
            TextWriterTraceListener lListener = new TextWriterTraceListener(lLog);
            string lConfig = Path.Combine(DirectoryUtilities.GetConfigFileSubDirectory(), "IpcRemotingServer.config");
            // Malformed XML makes every configuration attempt fail.
            File.WriteAllText(lConfig, "<configuration><broken");
            Trace.Listeners.Add(lListener);
            try
            {
                RemotingServer lServer = new IpcRemotingServer();
                // A zero wait keeps the three retries from slowing the test.
                lServer.RetryWaitInSeconds = 0;
                lServer.Start();
            }
            finally
            {
                Trace.Listeners.Remove(lListener);
                File.Delete(lConfig);
            }
            // Trace lines end in "\r\n", so each piece keeps a trailing "\r", which StartsWith
            // ignores.
            string[] lLines = lLog.ToString().Split('\n');
            // Each retry is logged as a WARN from the logger named RemotingServer, and its message
            // begins with the exception type.
            Assert.Equal(3, lLines.Count(l => l.StartsWith("WARN RemotingServer: RemotingException")));
            Assert.Contains(lLines, l => l.StartsWith("ERROR RemotingServer: Unable to register channel..  giving up."));
        }

        /// <summary>
        /// Runs inside the client domain through DoCallBack. It is static so the delegate carries
        /// no test instance across domains.
        /// </summary>
        static void ReachIpcServices()
        {
            string lBase = "ipc://" + NetworkUtilities.IpcPipeName + "/";
            Reach(typeof(ElevatedBitsFileTransferor), lBase + ElevatedBitsFileTransferorProxy.Uri);
            Reach(typeof(ElevatedUtilities), lBase + ElevatedUtilitiesProxy.Uri);
            Reach(typeof(CachedFileClientService), lBase + CachedFileClientServiceProxy.Uri);
        }

        /// <summary>
        /// Activator.GetObject only builds a proxy without contacting the server, so the two calls
        /// below make the round trips.
        /// </summary>
        static void Reach(Type type, string url)
        {
            // ToString runs on the server, so it fails when nothing serves the url
            object lService = Activator.GetObject(type, url);
            Assert.Equal(type.FullName, lService.ToString());
            // the server takes no object reference (type filter level Low)
            Assert.Throws<SecurityException>(() => lService.Equals(new MemoryStream()));
        }
    }
}
