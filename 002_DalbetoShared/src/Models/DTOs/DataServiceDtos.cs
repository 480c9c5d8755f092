using System.Collections.Generic;

namespace Dalbeto.Shared.Models.DTOs
{
    /// <summary>
    /// Envelope of the server's answers: Success, and Error when it failed.
    /// </summary>
    public class ApiResponse
    {
        public bool Success { get; set; }
        public string? Error { get; set; }

        public static ApiResponse Ok() => new() { Success = true };
    }

    /// <summary>
    /// Envelope of the server's answers that carry a payload in Data.
    /// </summary>
    public class ApiResponse<T>
    {
        public bool Success { get; set; }
        public T Data { get; set; }
        public string? Error { get; set; }

        public static ApiResponse<T> Ok(T data) => new() { Success = true, Data = data };
    }

    /// <summary>
    /// One page of a list endpoint: the rows of the page and the count of all matching rows.
    /// </summary>
    public class PaginatedResult<T>
    {
        public List<T> Data { get; set; } = new();
        public int TotalCount { get; set; }
    }

    /// <summary>
    /// A payment loaded against the movement being built, before the movement is saved.
    /// </summary>
    public class VistaPagosMovimientoDto
    {
        public long Id { get; set; }
        public long? IdTipoPago { get; set; }
        public string? Nombre { get; set; }
        public decimal? Importe { get; set; }
        public decimal? ImporteOriginal { get; set; }
        public decimal? Cotizacion { get; set; }
        /// <summary>"S" once the payment has been marked as done.</summary>
        public string? Realizado { get; set; }
    }

    /// <summary>
    /// Outcome of uploading a stop's photo: Url when the server took it, Pendiente when it was kept
    /// on the device for a later upload, Error when neither worked.
    /// </summary>
    public class FotoParadaResultado
    {
        public bool Ok { get; set; }
        public string? Url { get; set; }
        public bool Pendiente { get; set; }
        public string? Error { get; set; }
    }
}
