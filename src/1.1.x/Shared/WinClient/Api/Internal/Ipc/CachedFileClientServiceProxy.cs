namespace Intuit.Spc.Esd.WinClient.Api.Internal.Ipc
{
    public static class CachedFileClientServiceProxy
    {
        /// <summary>
        /// The object URI of CachedFileClientService on the IPC channel.
        /// </summary>
        public const string Uri = "CachedFileClientService";
    }
}
