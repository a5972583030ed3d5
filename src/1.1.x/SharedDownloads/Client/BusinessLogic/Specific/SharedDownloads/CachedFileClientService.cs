/*
 * An empty class served by reference through remoting, since it derives from MarshalByRefObject.
 */
using System;

namespace Intuit.Spc.Esd.Client.BusinessLogic.Specific.SharedDownloads
{
    public class CachedFileClientService : MarshalByRefObject
    {
    }
}
