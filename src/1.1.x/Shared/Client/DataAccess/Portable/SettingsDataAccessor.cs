/*
 * Reads the shared downloads TCP port from appSettings. int.Parse throws if the value is missing
 * or not a number.
 */
using System.Configuration;
using System.Globalization;

namespace Intuit.Spc.Esd.Client.DataAccess.Portable
{
    public class SettingsDataAccessor
    {
        public int GetSharedDownloadsServerTcpPort()
        {
            return int.Parse(ConfigurationManager.AppSettings["SharedDownloadsServerTcpPort"], CultureInfo.InvariantCulture);
        }
    }
}
