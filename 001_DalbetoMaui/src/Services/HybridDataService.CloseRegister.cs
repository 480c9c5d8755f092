/*
 * Closes a register in the local database while offline and opens the next one in the same
 * grouping. It reads an optional transport flag and post id from the request body and takes the
 * register id from the endpoint path. Under the shared database lock, it marks the register closed
 * and adds a new open register numbered one higher. It then creates a local transport record when
 * the grouping or the request asks for one. It returns an anonymous success object, or null when
 * the id is unreadable, no register matches, or anything throws.
 */
namespace Dalbeto.Maui.Services;

using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.RegularExpressions;
using Microsoft.EntityFrameworkCore;
using Dalbeto.Maui.Data;
using Dalbeto.Shared.Models;
using Dalbeto.Shared.Models.DTOs;
using Dalbeto.UI.Services;

/// <summary>
/// Hybrid data service that combines online API access with local SQLite storage.
/// </summary>
public partial class HybridDataService : IDataService
{
    /// <summary>Cierra una caja en el caché local y abre la siguiente del mismo agrupador.</summary>
    private async Task<object?> CerrarCajaLocalAsync(object? data, string endpoint)
    {
        try
        {
            bool paramTransporte = false;
            long? paramPuestoId = null;
            if (data != null)
            {
                try
                {
                    // Serializing and reparsing lets any payload shape be read by JSON property
                    // name; a failure here is swallowed, leaving the flag false and the post id
                    // null.
                    using var doc = JsonDocument.Parse(JsonSerializer.Serialize(data, JsonOptions));
                    var root = doc.RootElement;
                    if (root.TryGetProperty("transporte", out var transporteProp))
                    {
                        // Only a JSON true sets the flag; a string "true" or the number 1 leaves
                        // it false.
                        paramTransporte = transporteProp.ValueKind == JsonValueKind.True;
                    }
                    if (root.TryGetProperty("idPuesto", out var puestoProp) && puestoProp.ValueKind == JsonValueKind.Number)
                    {
                        paramPuestoId = puestoProp.GetInt64();
                    }
                }
                catch
                {
                }
            }
            // For "api/cajas/42/cierre" cajaId becomes 42; an endpoint without this pattern
            // returns null.
            var match = Regex.Match(endpoint, @"api/cajas/(\d+)/cierre");
            if (!match.Success || !long.TryParse(match.Groups[1].Value, out var cajaId))
            {
                return null;
            }
            using (await DbLock.AcquireAsync())
            {
                // Matching either the server id or the local id lets a register created offline be
                // closed before it syncs.
                var localCaja = await _localDb.Cajas.FirstOrDefaultAsync(c => c.ServerId == cajaId || c.Id == cajaId);
                if (localCaja == null)
                {
                    return null;
                }
                // An already closed register with another open one in its grouping counts as done,
                // so no second register is opened. Without that open register, it is closed again
                // and a new one is created.
                if (localCaja.FechaCierre.HasValue)
                {
                    var cajaAbierta = await _localDb.Cajas
                        .Where(c => c.AgrupadorCaja == localCaja.AgrupadorCaja && c.FechaCierre == null && c.Id != localCaja.Id)
                        .OrderByDescending(c => c.Id)
                        .FirstOrDefaultAsync();
                    if (cajaAbierta != null)
                    {
                        return new { success = true, message = (string?)null };
                    }
                }
                localCaja.FechaCierre = DateTime.Now;
                localCaja.Estado = "Cerrada";
                // If the highest number in the grouping is 7, the new register gets 8; a null
                // maximum becomes 0, giving 1.
                var maxNumero = (await _localDb.Cajas
                    .Where(c => c.AgrupadorCaja == localCaja.AgrupadorCaja)
                    .MaxAsync(c => c.Numero)).GetValueOrDefault();
                var nuevaCaja = new LocalCaja
                {
                    AgrupadorCaja = localCaja.AgrupadorCaja,
                    AgrupadorCajaNombre = localCaja.AgrupadorCajaNombre,
                    Numero = maxNumero + 1m,
                    FechaApertura = DateTime.Now,
                    FechaCierre = null,
                    Estado = "Abierta",
                    PuestoId = localCaja.PuestoId,
                    OperadorId = localCaja.OperadorId,
                    MontoInicial = 0m,
                    PendienteSync = false,
                    LastSyncAt = DateTime.MinValue
                };
                await _localDb.Cajas.AddAsync(nuevaCaja);
                // The closure and the new register are saved before transport handling, so a later
                // transport failure does not undo them.
                await _localDb.SaveChangesAsync();
                string? transporteAgrupador = localCaja.AgrupadorCaja.HasValue
                    ? await _localDb.AgrupadoresCajas.AsNoTracking().Where((LocalAgrupadorCaja a) => a.Id == localCaja.AgrupadorCaja!.Value).Select((LocalAgrupadorCaja a) => a.Transporte).FirstOrDefaultAsync()
                    : null;
                var transporte = Dalbeto.Shared.Models.DTOs.TransporteCaja.Normalizar(transporteAgrupador);
                bool crearTransporte;
                // The grouping's setting wins: "S" forces a transport, "N" suppresses it, and any
                // other value falls back to the request flag.
                switch (transporte)
                {
                    case "S":
                        crearTransporte = true;
                        break;
                    case "N":
                        crearTransporte = false;
                        break;
                    default:
                        crearTransporte = paramTransporte;
                        break;
                }
                if (crearTransporte)
                {
                    await CrearTransporteLocalAsync(localCaja, nuevaCaja, paramPuestoId);
                }
                return new { success = true, message = (string?)null };
            }
        }
        catch (Exception)
        {
            // Any failure gives the same null result as a register that was not found.
            return null;
        }
    }
}
