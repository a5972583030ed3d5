/*
 * Hosts the update-service remoting endpoints on a local named-pipe IPC channel when no override
 * config file is present. During start the base class calls RegisterUsingDefaults, which first
 * creates and registers the channel and then publishes three service types at the URIs their proxy
 * classes expose. The channel is kept in a field so that UnregisterRemoting can remove that same
 * instance on a retry or on stop.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Serialization.Formatters;

using Intuit.Spc.Esd.WinClient.Api.Internal.Ipc;
using Intuit.Spc.Esd.Client.BusinessLogic.Specific.Bits;
using Intuit.Spc.Esd.Client.BusinessLogic.Specific.SharedDownloads;
using Intuit.Spc.Esd.Client.Common.Logging;
using Intuit.Spc.Esd.Client.Common.Utilities;

namespace Intuit.Spc.Esd.WinClient.Ipc.Remoting
{
    public class IpcRemotingServer : RemotingServer
    {
        private static ClientLogger mLog = ClientLogger.GetInstance(MethodInfo.GetCurrentMethod().DeclaringType);

        IpcServerChannel mIpcChannel;

        public IpcRemotingServer() : base("IpcRemotingServer.config") { }

        protected override void RegisterUsingDefaults()
        {
            RegisterIpcChannel();

            mLog.Debug("Registering ElevatedBitsFileTransferor at " + ElevatedBitsFileTransferorProxy.Uri);
            // SingleCall makes the runtime create a fresh ElevatedBitsFileTransferor for every
            // incoming call, so no state survives between calls.
            RemotingConfiguration.RegisterWellKnownServiceType(typeof(ElevatedBitsFileTransferor), ElevatedBitsFileTransferorProxy.Uri, WellKnownObjectMode.SingleCall);
            mLog.Debug("Registered ElevatedBitsFileTransferor");


            mLog.Debug("Registering ElevatedUtilities at " + ElevatedUtilitiesProxy.Uri);
            RemotingConfiguration.RegisterWellKnownServiceType(typeof(ElevatedUtilities), ElevatedUtilitiesProxy.Uri, WellKnownObjectMode.SingleCall);
            mLog.Debug("Registered ElevatedUtilities");

            mLog.Debug("Registering CachedFileClientService at " + CachedFileClientServiceProxy.Uri);
            // Singleton, unlike the two registrations above, keeps one CachedFileClientService
            // instance that serves every client call.
            RemotingConfiguration.RegisterWellKnownServiceType(typeof(CachedFileClientService), CachedFileClientServiceProxy.Uri, WellKnownObjectMode.Singleton);
            mLog.Debug("Registered CachedFileClientService");
        }

        private void RegisterIpcChannel() // in interprocess communication (cross-process calling)
        {
            // Create a hash table for the properties.
            IDictionary lProperties = new Hashtable();
            // A new GUID gives each registration a distinct channel name, so a retry after
            // UnregisterRemoting does not clash with a name already registered in this process.
            // Clients reach the server through portName, not through this name.
            lProperties["name"] = "ipc_" + Guid.NewGuid().ToString();
            lProperties["portName"] = NetworkUtilities.IpcPipeName;
            // Lets members of the local Everyone group, looked up under its localized name,
            // connect to the pipe.
            lProperties["authorizedGroup"] = OSUtilities.GetLocalizedEveryoneAccountName();
            lProperties["typeFilterLevel"] = "Low";
            lProperties["exclusiveAddressUse"] = false;

            BinaryServerFormatterSinkProvider lServerFormatterSinkProvider = new BinaryServerFormatterSinkProvider();
            // Low filtering is set both in the properties and on the formatter, which limits the
            // types the binary formatter will deserialize from callers.
            lServerFormatterSinkProvider.TypeFilterLevel = TypeFilterLevel.Low;

            mIpcChannel = new IpcServerChannel(lProperties, lServerFormatterSinkProvider);
            mLog.Debug("PortName =  " + NetworkUtilities.IpcPipeName);
            mLog.Debug("Registering IPC Channel " + mIpcChannel.ChannelName);

            // Register Channels with the Runtime
            ChannelServices.RegisterChannel(mIpcChannel, false);
            mLog.Debug("Registered IPC Channel " + mIpcChannel.ChannelName);
        }

        protected override void UnregisterRemoting()
        {
            // The field is null before the first default registration or when the override config
            // file was used, and in either case nothing is unregistered.
            if (mIpcChannel != null)
            {
                ChannelServices.UnregisterChannel(mIpcChannel);
            }
        }
    }
}
