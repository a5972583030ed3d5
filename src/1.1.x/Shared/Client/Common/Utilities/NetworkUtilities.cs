/*
 * Helpers that find this host's IPv4 address and probe or pick TCP ports. They also hold the pipe
 * name of the worker's IPC channel.
 */
using System;
using System.Net;
using System.Net.Sockets;

namespace Intuit.Spc.Esd.Client.Common.Utilities
{
    public static class NetworkUtilities
    {
        public const string IpcPipeName = "IntuitEsdUpdateServiceWorker";

        public static IPAddress GetHostIPAddress()
        {
            // Takes the first IPv4 address of the host, or null when the host has only other
            // address families.
            return Array.Find(Dns.GetHostAddresses(Dns.GetHostName()), a => a.AddressFamily == AddressFamily.InterNetwork);
        }

        public static bool TryPort(IPAddress address, int port)
        {
            TcpListener lListener = new TcpListener(address, port);
            try
            {
                // Start throws SocketException when the port is already bound, and that case
                // returns false.
                lListener.Start();
                return true;
            }
            catch (SocketException)
            {
                return false;
            }
            finally
            {
                // The listener is stopped on both paths, so a probe never keeps the port.
                lListener.Stop();
            }
        }

        public static int FindUnusedPort(IPAddress address)
        {
            // Port 0 asks the system for a free port, which is read back from the bound endpoint
            // before the listener is released.
            TcpListener lListener = new TcpListener(address, 0);
            lListener.Start();
            int lPort = ((IPEndPoint)lListener.LocalEndpoint).Port;
            lListener.Stop();
            return lPort;
        }
    }
}
