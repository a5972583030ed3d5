namespace Intuit.Spc.Esd.WinClient.Api.Internal.Ipc
{
    public static class ElevatedUtilitiesProxy
    {
        /// <summary>
        /// The object URI of ElevatedUtilities on the IPC channel.
        /// </summary>
        public const string Uri = "ElevatedUtilities";
    }
}
