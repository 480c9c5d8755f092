/*
 * Connectivity contract: a state flag, a bool change event, and monitoring start/stop.
 */
namespace Dalbeto.UI.Services
{
    public interface IConnectivityService
    {
        bool IsConnected { get; }
        event Action<bool>? OnConnectivityChanged;
        Task StartMonitoring();
        void StopMonitoring();
    }
}
