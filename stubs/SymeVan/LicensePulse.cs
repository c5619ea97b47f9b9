// Stand-in for the licence check (compiled into SymeVan.Core). There is no licence here, so every
// connection is refused and scale-out is off; nothing turns it on.
using SymeVan.Core.Common.Protocol;
using SymeVan.Core.Common.Utility.Logging;
using SymeVan.Plugin.Framework;

namespace SymeVan.Core.LansaRen.License
{
    public static class LicensePulse
    {
        public static bool Connect(ILansaRenProtocol protocol)
        {
            Composable.GetExport<IXLogger>().Error("Licence - no licence: connection {protocol} refused", protocol.ProtocolIdentifier);
            return false;
        }

        public static void Disconnect(ILansaRenProtocol protocol)
        {
        }

        public static bool ScaleOutEnabled()
        {
            return false;
        }
    }
}
