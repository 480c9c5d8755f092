using Microsoft.EntityFrameworkCore;

namespace Dalbeto.Maui.Data;

/// <summary>
/// One cached payload per key, stored as serialized JSON text; both strings default to empty rather
/// than null.
/// </summary>
public class CachedData
{
    /// <summary>Key de cache, ex: "articulos", "clientes", "cotizaciones"</summary>
    public string Key { get; set; } = "";

    /// <summary>Datos serializados en JSON</summary>
    public string Data { get; set; } = "";

    /// <summary>Fecha en que se cachearon</summary>
    public DateTime CachedAt { get; set; }

    /// <summary>Fecha en que expira</summary>
    public DateTime ExpiresAt { get; set; }
}

/// <summary>
/// Pending upload waiting to be sent to the server; stays in the table after sending, flagged by
/// IsSynced and SyncedAt.
/// </summary>
public class SyncQueueItem
{
    public long Id { get; set; }

    /// <summary>"movimiento", "pago", "entidad"</summary>
    public string Method { get; set; } = "";

    /// <summary>Endpoint de la API, ej: "movimientos/nuv"</summary>
    public string Endpoint { get; set; } = "";

    /// <summary>JSON del DTO a enviar</summary>
    public string? DataJson { get; set; }

    public DateTime CreatedAt { get; set; }
    /// <summary>
    /// Set once the upload succeeds; SyncedAt is only meaningful when this is true.
    /// </summary>
    public bool IsSynced { get; set; }
    public DateTime? SyncedAt { get; set; }
    public string? ErrorMessage { get; set; }
    /// <summary>
    /// Counts failed send attempts; ErrorMessage keeps the text of the latest failure.
    /// </summary>
    public int RetryCount { get; set; }
}
