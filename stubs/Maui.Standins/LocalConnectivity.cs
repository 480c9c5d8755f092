// Stand-in for the MAUI platform's Connectivity (see Essentials.cs): this machine is taken as on the
// internet over ethernet; ConnectivityChanged is never raised.
using Microsoft.Maui.Networking;

namespace Dalbeto.Standins;

sealed class LocalConnectivity : IConnectivity
{
    public NetworkAccess NetworkAccess => NetworkAccess.Internet;

    public IEnumerable<ConnectionProfile> ConnectionProfiles => [ConnectionProfile.Ethernet];

    public event EventHandler<ConnectivityChangedEventArgs>? ConnectivityChanged { add { } remove { } }
}
