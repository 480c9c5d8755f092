using Dalbeto.Shared.Models.DTOs;

namespace Dalbeto.UI.Services
{
    /// <summary>
    /// Data access of the screens: the REST back end with the local database behind it when the
    /// server cannot be reached.
    /// </summary>
    public interface IDataService
    {
        /// <summary>
        /// True only while the device is connected and the server was last found reachable.
        /// </summary>
        bool IsOnline { get; }
        bool IsForceOffline { get; }
        /// <summary>
        /// Handlers get IsOnline, not the bare network state.
        /// </summary>
        event Action<bool>? OnConnectivityChanged;
        event Action<string>? OnAuthorizationError;

        Task<T?> GetAsync<T>(string endpoint) where T : class;
        Task<PaginatedResult<T>?> GetPaginatedAsync<T>(string endpoint);
        Task<T?> PostAsync<T>(string endpoint, object? data = null) where T : class;
        Task<T?> PutAsync<T>(string endpoint, object? data = null) where T : class;
        Task<T?> PatchAsync<T>(string endpoint, object data) where T : class;
        Task<bool> DeleteAsync(string endpoint);

        Task<bool> PrintInvoiceAsync(long movimientoLocalId);
        Task<bool> PrintEstacionamientoAsync(long estacionamientoId);
        Task<bool> PrintCajaAsync(long cajaId);
        Task<bool> PrintIngEgrAsync(long movimientoId);
        Task<bool> PrintReciboAsync(long movimientoLocalId);
        Task<string[]> GetInstalledPrintersAsync();
        Task<string?> GetDefaultPrinterAsync();
        Task SetDefaultPrinterAsync(string? printerName);
        Task<string?> GetLabelPrinterAsync();
        Task SetLabelPrinterAsync(string? printerName);
        Task<EtiquetaConfigDto> GetEtiquetaConfigAsync();
        Task SetEtiquetaConfigAsync(EtiquetaConfigDto config);
        Task<EtiquetaPrintResultDto> PrintEtiquetasArticuloAsync(long articuloId, int copias, long? idListaPrecios);
        Task<bool> FiscalCierreAsync(long puestoId, string closeType);

        Task ResetLocalDatabaseAsync();
        Task<FotoParadaResultado> SubirFotoParadaAsync(long idParada, byte[] contenido, string nombreArchivo);

        Task<object> AddMovimientoAsync(string tipoMov, string tipo, object data);
        Task<object?> AbrirEsperaAsync(object data);
        Task<object?> AgregarRenglon(object data);
        Task<object?> PrepararFacturaLocalAsync(object data);
        Task<object?> GuardarFacturaLocalAsync(object data);
        Task<object?> UpdateOperadorOptimisticAsync(string endpoint, object data);
    }
}
