/*
 * Console host for the worker. It starts the IPC server and the shared downloads TCP server, then
 * prints the TCP server's address. Both servers keep serving until a line is entered, and then
 * they are stopped in the same order. Trace output is echoed to the console.
 */
using System;
using System.Diagnostics;

using Intuit.Spc.Esd.WinClient.Ipc.Remoting;

namespace Intuit.Spc.Esd.WinClient.UpdateServiceWorker
{
    public static class Program
    {
        public static void Main()
        {
            Trace.Listeners.Add(new ConsoleTraceListener());

            RemotingServer[] lServers = { new IpcRemotingServer(), new SharedDownloadsTcpRemotingServer() };
            foreach (RemotingServer lServer in lServers)
            {
                lServer.Start();
            }

            Console.WriteLine(SharedDownloadsTcpRemotingServer.GetRemoteServerAddress());
            Console.ReadLine();

            foreach (RemotingServer lServer in lServers)
            {
                lServer.Stop();
            }
        }
    }
}
