/*
 * Tracks whether the device has network access and raises an event only when that state flips. The
 * constructor reads the current access once and then subscribes to platform connectivity changes;
 * Internet, Local and ConstrainedInternet all count as connected, and Dispose unsubscribes.
 */
using Microsoft.Maui.Networking;
using Dalbeto.UI.Services;

namespace Dalbeto.Maui.Services
{
    public class MauiConnectivityService : IConnectivityService, IDisposable
    {
        private bool _isConnected;
        /// <summary>
        /// Keeps repeated StartMonitoring calls from attaching the handler twice, which would raise
        /// each change twice.
        /// </summary>
        private bool _isMonitoring;

        public MauiConnectivityService()
        {
            // Verificar conectividad inicial
            var access = Connectivity.Current.NetworkAccess;
            _isConnected = access == NetworkAccess.Internet || access == NetworkAccess.Local || access == NetworkAccess.ConstrainedInternet;

            // Suscribirse a cambios
            StartMonitoring();
        }

        public bool IsConnected => _isConnected;

        public event Action<bool>? OnConnectivityChanged;

        public Task StartMonitoring()
        {
            if (!_isMonitoring)
            {
                Connectivity.Current.ConnectivityChanged += OnConnectivityChangedHandler;
                _isMonitoring = true;
            }
            return Task.CompletedTask;
        }

        public void StopMonitoring()
        {
            if (_isMonitoring)
            {
                Connectivity.Current.ConnectivityChanged -= OnConnectivityChangedHandler;
                _isMonitoring = false;
            }
        }

        private void OnConnectivityChangedHandler(object? sender, ConnectivityChangedEventArgs e)
        {
            var wasConnected = _isConnected;
            _isConnected = e.NetworkAccess == NetworkAccess.Internet || e.NetworkAccess == NetworkAccess.Local || e.NetworkAccess == NetworkAccess.ConstrainedInternet;
            // Only real transitions are reported: a switch from Internet to ConstrainedInternet
            // leaves the value true, so no event is raised.
            if (wasConnected != _isConnected)
            {
                OnConnectivityChanged?.Invoke(_isConnected);
            }
        }

        public void Dispose()
        {
            StopMonitoring();
        }
    }
}
