namespace Intuit.Spc.Esd.WinClient.Api.Internal.Ipc
{
    public static class ElevatedBitsFileTransferorProxy
    {
        /// <summary>
        /// The object URI of ElevatedBitsFileTransferor on the IPC channel.
        /// </summary>
        public const string Uri = "ElevatedBitsFileTransferor";
    }
}
