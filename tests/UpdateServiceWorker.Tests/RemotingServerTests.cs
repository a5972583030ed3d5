using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Remoting.Channels.Tcp;
using Xunit;

using Intuit.Spc.Esd.Client.BusinessLogic.Specific.Bits;
using Intuit.Spc.Esd.Client.BusinessLogic.Specific.SharedDownloads;
using Intuit.Spc.Esd.Client.Common.Utilities;
using Intuit.Spc.Esd.WinClient.Api.Internal.Ipc;

namespace Intuit.Spc.Esd.WinClient.Ipc.Remoting
{
    public class RemotingServerTests
    {
        const int ConfiguredPort = 8737; // SharedDownloadsServerTcpPort in App.config

        [Fact]
        public void StartServesEachServiceThenStopReleasesThem()
        {
            TcpListener lTaken = new TcpListener(IPAddress.Any, ConfiguredPort);
            lTaken.Start();
            RemotingServer lIpcServer = new IpcRemotingServer();
            RemotingServer lTcpServer = new SharedDownloadsTcpRemotingServer();
            lIpcServer.Start();
            lTcpServer.Start();
            lTaken.Stop();
            Assert.False(lIpcServer.ConfigurationOverriden);

            AppDomain lClientDomain = AppDomain.CreateDomain("ipc client", null, AppDomain.CurrentDomain.SetupInformation);
            lClientDomain.DoCallBack(ReachIpcServices);
            AppDomain.Unload(lClientDomain);

            // the configured port was taken, so the server listens on a free one
            int lPort = new Uri(ChannelServices.RegisteredChannels.OfType<TcpServerChannel>().Single().GetChannelUri()).Port;
            Assert.NotEqual(ConfiguredPort, lPort);
            Reach(typeof(RemoteServer), "tcp://127.0.0.1:" + lPort + "/" + SharedDownloadsTcpRemotingServer.RemoteServerName);

            lIpcServer.Stop();
            lTcpServer.Stop();
            Assert.Empty(ChannelServices.RegisteredChannels.OfType<IpcServerChannel>());
            Assert.True(NetworkUtilities.TryPort(IPAddress.Any, lPort));
        }

        static void ReachIpcServices()
        {
            string lBase = "ipc://" + NetworkUtilities.IpcPipeName + "/";
            Reach(typeof(ElevatedBitsFileTransferor), lBase + ElevatedBitsFileTransferorProxy.Uri);
            Reach(typeof(ElevatedUtilities), lBase + ElevatedUtilitiesProxy.Uri);
            Reach(typeof(CachedFileClientService), lBase + CachedFileClientServiceProxy.Uri);
        }

        static void Reach(Type type, string url)
        {
            // ToString runs on the server, so it fails when nothing serves the url
            Assert.Equal(type.FullName, Activator.GetObject(type, url).ToString());
        }
    }
}
