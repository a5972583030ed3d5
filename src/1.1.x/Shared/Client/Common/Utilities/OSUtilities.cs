/*
 * Translates the well-known world SID into the machine's localized name for the Everyone account.
 */
using System.Security.Principal;

namespace Intuit.Spc.Esd.Client.Common.Utilities
{
    public static class OSUtilities
    {
        public static string GetLocalizedEveryoneAccountName()
        {
            return new SecurityIdentifier(WellKnownSidType.WorldSid, null).Translate(typeof(NTAccount)).Value;
        }
    }
}
