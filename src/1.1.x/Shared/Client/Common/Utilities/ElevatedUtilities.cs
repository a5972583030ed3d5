/*
 * An empty class served by reference through remoting, since it derives from MarshalByRefObject.
 */
using System;

namespace Intuit.Spc.Esd.Client.Common.Utilities
{
    public class ElevatedUtilities : MarshalByRefObject
    {
    }
}
