using System;
using System.Net.Http;
using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using Microsoft.Maui.Storage;
using Dalbeto.Maui.Data;
using Dalbeto.Shared.Models.DTOs;
using Dalbeto.UI.Services;

namespace Dalbeto.Maui.Services
{
    /// <summary>
    /// Servicio híbrido que decide si consultar datos del servidor remoto o de la base local
    /// según la conectividad disponible
    /// </summary>
    public partial class HybridDataService : IDataService
    {
        /// <summary>
        /// Maneja /api/estacionamiento en modo local (POST crear vehículo, ej. desde mobile kiosko).
        /// </summary>
        private async Task<object?> HandleLocalEstacionamientoCreateAsync(object? data)
        {
            try
            {
                // The payload can arrive as any object shape (anonymous type, dictionary,
                // JsonElement), so it is round-tripped through JSON to bind it to the typed DTO.
                // JsonOptions is case-insensitive, so "patente" and "Patente" both bind.
                string jsonSerialized = JsonSerializer.Serialize(data, JsonOptions);
                var dto = JsonSerializer.Deserialize<EstacionamientoCreateLocalDto>(jsonSerialized, JsonOptions);
                if (dto == null)
                {
                    return null;
                }

                string? tipoVehiculo = null;
                // The vehicle type name is looked up by the variation's ServerId and copied onto
                // the row, so it stays readable offline. No match leaves it null without failing
                // the creation.
                if (dto.IdArticuloVariacion is long artVarId)
                {
                    tipoVehiculo = await _localDb.EstacionamientoTiposVehiculo
                        .Where(t => t.ServerId == artVarId)
                        .Select(t => t.Nombre)
                        .FirstOrDefaultAsync();
                }

                // Normalizar patente (server convierte a UPPER); detectar duplicado contra
                // estacionamiento abierto en local. El server tiene su propia validación; esto
                // es para protección anti doble-registro offline.
                string? patenteNorm = dto.Patente?.ToUpper()?.Trim();

                // The duplicate check and the insert share one lock, so two concurrent
                // registrations of the same plate cannot both pass the check before either is
                // saved.
                using (await DbLock.AcquireAsync())
                {
                    // An empty or missing plate skips the duplicate check, so any number of
                    // plate-less entries can be open at once.
                    if (!string.IsNullOrEmpty(patenteNorm))
                    {
                        // An entry counts as open when Baja is anything but true. That includes
                        // null, which is what reactivation writes, so a reactivated entry blocks
                        // its plate again.
                        bool duplicado = await _localDb.Estacionamientos
                            .AnyAsync(e => e.Patente == patenteNorm && e.Baja != true);
                        if (duplicado)
                        {
                            return new { success = false, data = (object?)null, error = "Ya existe un vehículo con esa patente en el estacionamiento" };
                        }
                    }

                    // ServerId 0 marks a row created locally. The delete and reactivate handlers
                    // fall back to the local Id when no ServerId matches.
                    var entity = new LocalEstacionamiento
                    {
                        ServerId = 0, // ID temporal local
                        Fecha = DateTime.Now,
                        Patente = patenteNorm,
                        IdArticuloVariacion = dto.IdArticuloVariacion,
                        TipoVehiculo = tipoVehiculo,
                        LastSyncAt = DateTime.UtcNow
                    };
                    _localDb.Estacionamientos.Add(entity);
                    await _localDb.SaveChangesAsync();

                    // The returned id is the local autoincrement Id, not a server id. Callers that
                    // later cancel with it reach the row through the Id fallback in the delete
                    // handler.
                    var resultado = new { id = entity.Id, fecha = entity.Fecha, patente = entity.Patente, idArticuloVariacion = entity.IdArticuloVariacion, tipoVehiculo = entity.TipoVehiculo };
                    return new { success = true, data = resultado, error = (string?)null };
                }
            }
            catch (Exception)
            {
                // Any failure, including a bad payload or a database error, yields null rather
                // than an error object, so callers cannot tell it apart from a null DTO.
                return null;
            }
        }

        /// <summary>
        /// Determina si el comercio es de tipo de contribuyente monotributo/RM
        /// (`tipos_contribuyentes.tipo = 'RM'`). Lee el tipoCont del JSON cacheado en
        /// datos-comercio y lo cruza con la tabla local de tipos_contribuyentes.
        /// Si alguno de los pasos falla devuelve false.
        /// </summary>
        private async Task<bool> EsMonotributoLocalAsync()
        {
            try
            {
                string? cachedComercio = await _localDb.GetCachedDataAsync("api/datos-comercio");
                if (cachedComercio == null) return false;

                using var doc = JsonDocument.Parse(cachedComercio);
                // The cached payload may be wrapped in a "data" envelope or be the bare object;
                // both shapes are accepted.
                var root = doc.RootElement.TryGetProperty("data", out var dataEl) ? dataEl : doc.RootElement;
                // A missing or non-numeric tipoCont (for example a string "5") is treated as not
                // monotributo.
                if (!root.TryGetProperty("tipoCont", out var tipoContEl) || tipoContEl.ValueKind != JsonValueKind.Number)
                    return false;

                long tipoContId = tipoContEl.GetInt64();

                var tipoCont = await _localDb.TiposContribuyentes.FirstOrDefaultAsync(t => t.Id == tipoContId);
                // tipos_contribuyentes.tipo almacena "RM" para Responsable Monotributo
                return tipoCont?.Tipo == "RM";
            }
            catch
            {
                // Parse errors in the cached JSON fall through to false as well, so a corrupt
                // cache never throws here.
                return false;
            }
        }

        /// <summary>
        /// Marca estacionamiento como baja en modo local (anulación offline).
        /// </summary>
        private async Task<bool> HandleLocalEstacionamientoDeleteAsync(long id)
        {
            try
            {
                using (await DbLock.AcquireAsync())
                {
                    // The id is tried first as the local Id of a locally created row (ServerId 0),
                    // then as a ServerId and then as any local Id.
                    var entity = await _localDb.Estacionamientos.FirstOrDefaultAsync(e => e.ServerId == 0 && e.Id == id);
                    if (entity == null)
                    {
                        entity = await _localDb.Estacionamientos.FirstOrDefaultAsync(e => e.ServerId == id);
                    }
                    if (entity == null)
                    {
                        entity = await _localDb.Estacionamientos.FirstOrDefaultAsync(e => e.Id == id);
                    }
                    if (entity == null) return false;
                    // This is a soft delete: the row stays and only stops counting as open in the
                    // duplicate check.
                    entity.Baja = true;
                    await _localDb.SaveChangesAsync();
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        private async Task<object?> HandleLocalEstacionamientoReactivarAsync(long id)
        {
            try
            {
                using (await DbLock.AcquireAsync())
                {
                    // Uses the same lookup as the delete handler, so both resolve
                    // an id to the same row.
                    var entity = await _localDb.Estacionamientos.FirstOrDefaultAsync(e => e.ServerId == 0 && e.Id == id);
                    if (entity == null)
                    {
                        entity = await _localDb.Estacionamientos.FirstOrDefaultAsync(e => e.ServerId == id);
                    }
                    if (entity == null)
                    {
                        entity = await _localDb.Estacionamientos.FirstOrDefaultAsync(e => e.Id == id);
                    }
                    // An unknown id returns null, the same result as an exception.
                    if (entity == null) return null;
                    // Baja goes back to null rather than false; the duplicate check treats both as
                    // open.
                    entity.Baja = null;
                    await _localDb.SaveChangesAsync();
                    return new { success = true, error = (string?)null };
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Toggle permiso granular local.
        /// </summary>
        private async Task<object?> HandleLocalPermisoToggleAsync(object? data)
        {
            try
            {
                string jsonSerialized = JsonSerializer.Serialize(data, JsonOptions);
                var dto = JsonSerializer.Deserialize<TogglePermisoLocalDto>(jsonSerialized, JsonOptions);
                if (dto == null) return null;

                using (await DbLock.AcquireAsync())
                {
                // Without global state, user and company fall back to 0, so permissions are then
                // toggled under user 0 / company 0.
                var userId = _globalState?.UserId ?? 0;
                var empresaId = _globalState?.EmpresaId ?? 0;

                var existing = await _localDb.Permisos
                    .FirstOrDefaultAsync(p => p.Usuario == userId &&
                        p.Empresa == empresaId &&
                        p.Categoria == dto.CategoriaId &&
                        p.Grupo == dto.Grupo &&
                        p.Numero == dto.Numero);

                string nuevoEstado;
                // An existing row flips between "S" and "N". Any other stored value (for example
                // null) becomes "S".
                if (existing != null)
                {
                    nuevoEstado = existing.Permiso == "S" ? "N" : "S";
                    existing.Permiso = nuevoEstado;
                    existing.LastSyncAt = DateTime.UtcNow;
                }
                else
                {
                    // No local row is taken to mean the permission was granted, so the first
                    // toggle stores "N" (revoked).
                    nuevoEstado = "N";
                    await _localDb.Permisos.AddAsync(new LocalPermiso
                    {
                        Id = DateTime.UtcNow.Ticks,
                        Usuario = userId,
                        Empresa = empresaId,
                        Categoria = dto.CategoriaId,
                        Grupo = dto.Grupo,
                        Numero = dto.Numero,
                        Permiso = nuevoEstado,
                        LastSyncAt = DateTime.UtcNow
                    });
                }

                await _localDb.SaveChangesAsync();
                return new { success = true, data = nuevoEstado, error = (string?)null };
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Si el puesto está en modo electrónico (TipoPv=2) con un comprobante fiscal
        /// (TipoMovimiento.TipoComprobanteAfip != null) y el puesto NO tiene cuenta bancaria
        /// asignada (IdCuentaBancaria == null), el comprobante saldría con numeración propia y
        /// SIN CAE. Devuelve falso y deja error=null si la config está OK; error con un mensaje
        /// accionable si NO está OK.
        /// </summary>
        private static bool ConfiguracionElectronicaIncompleta(LocalPuesto? puesto, LocalTipoMovimiento tipoMov, out string? error)
        {
            error = null;
            // Only a puesto with TipoPv 2, a fiscal movement type and no bank account counts as
            // incomplete. A null puesto counts as complete.
            if (puesto == null || puesto.TipoPv != 2 || tipoMov.TipoComprobanteAfip == null || puesto.IdCuentaBancaria != null)
            {
                return false;
            }
            // The message embeds the movement description so the user knows which document type
            // was blocked.
            error = $"El punto de venta está configurado como \"Electronica\" y \"{tipoMov.Descripcion}\" es un comprobante fiscal, pero el puesto no tiene una cuenta bancaria asignada. Sin ella el comprobante se emitiría con numeración propia y SIN CAE de AFIP. Asigná la cuenta bancaria en Puestos → solapa \"Electronica\" antes de facturar.";
            return true;
        }

        /// <summary>
        /// On this platform every print path reports failure (false) without doing anything.
        /// </summary>
        public async Task<bool> PrintInvoiceAsync(long movimientoLocalId) => await Task.FromResult(false);
        public async Task<bool> PrintEstacionamientoAsync(long estacionamientoId) => await Task.FromResult(false);
        public async Task<bool> PrintCajaAsync(long cajaId) => await Task.FromResult(false);
        public async Task<bool> PrintIngEgrAsync(long movimientoId) => await Task.FromResult(false);
        public async Task<bool> PrintReciboAsync(long movimientoLocalId) => await Task.FromResult(false);

        public async Task<string[]> GetInstalledPrintersAsync() => await Task.FromResult(Array.Empty<string>());
        public async Task<string?> GetDefaultPrinterAsync() => await _storage.GetItemAsStringAsync("default_printer");
        public async Task SetDefaultPrinterAsync(string? printerName)
        {
            // An empty or null name removes the key instead of storing "", so the getter then
            // returns whatever the storage yields for a missing key.
            if (string.IsNullOrEmpty(printerName)) await _storage.RemoveItemAsync("default_printer");
            else await _storage.SetItemAsStringAsync("default_printer", printerName);
        }

        public async Task<string?> GetLabelPrinterAsync() => await _storage.GetItemAsStringAsync("label_printer");
        public async Task SetLabelPrinterAsync(string? printerName)
        {
            if (string.IsNullOrEmpty(printerName)) await _storage.RemoveItemAsync("label_printer");
            else await _storage.SetItemAsStringAsync("label_printer", printerName);
        }

        public async Task<EtiquetaConfigDto> GetEtiquetaConfigAsync()
        {
            try
            {
                var json = await _storage.GetItemAsStringAsync("label_config");
                // Deserialized without JsonOptions, so property names must match the casing
                // SetEtiquetaConfigAsync writes with default options.
                if (!string.IsNullOrEmpty(json)) return System.Text.Json.JsonSerializer.Deserialize<EtiquetaConfigDto>(json) ?? new EtiquetaConfigDto();
            }
            catch (Exception) { }
            // Missing, empty or unreadable config always yields a fresh default instead of
            // throwing.
            return new EtiquetaConfigDto();
        }

        public async Task SetEtiquetaConfigAsync(EtiquetaConfigDto config)
        {
            await _storage.SetItemAsStringAsync("label_config", System.Text.Json.JsonSerializer.Serialize(config));
        }

        // Impresión de etiquetas: sólo se implementa el camino Windows (.NET Framework + System.Drawing).
        // En MAUI no hay API nativa equivalente → devolver error informativo.
        public async Task<EtiquetaPrintResultDto> PrintEtiquetasArticuloAsync(long articuloId, int copias, long? idListaPrecios)
            => await Task.FromResult(EtiquetaPrintResultDto.Error("La impresion de etiquetas solo esta disponible en la aplicacion de Windows."));
        
        public async Task<bool> FiscalCierreAsync(long puestoId, string closeType) => await Task.FromResult(false);

        // -------------------------------------------------------------
        // Reset borra SOLO los datos locales y conserva la sesión: NO llama a la API ⇒ no consume token.
        // Detiene el auto-sync, vacía todas las tablas e invalida el marcador de identidad de sync.
        // -------------------------------------------------------------
        public async Task ResetLocalDatabaseAsync()
        {
            try
            {
                // 1) Detener el auto-sync para que no escriba durante el reset.
                _syncManager.StopAutoSync();

                // 2) Vaciar TODAS las tablas con el mismo flujo que la sincronización
                //    (ClearAllDataAsync → DetachAllEntities → ExecuteDeleteAsync masivo), en lugar de
                //    borrar y recrear el archivo. Sigue sin consumir API: la sesión queda intacta.
                using (await DbLock.AcquireAsync())
                {
                    // The clear runs under the same lock as the handlers, so no handler write can
                    // interleave with it.
                    await _localDb.ClearAllDataAsync();
                }

                // 3) Invalidar el checkpoint incremental: si las tablas quedan vacías y la identidad
                //    (device+empresa+usuario) no cambió, updated_since quedaría ATRÁS de los datos
                //    borrados → se re-bajarían solo los registros modificados después del checkpoint
                //    viejo, dejando las tablas incompletas (faltantes). Se elimina el marcador para
                //    que esta identidad se envíe sin updated_since y se baje el dataset completo.
                await _storage.RemoveItemAsync("last_sync_identity");
            }
            catch (Exception)
            {
                // Exceptions are rethrown unchanged. If the clear fails, auto-sync stays stopped
                // and the identity marker is kept.
                throw;
            }
        }
        private class TempTransferencia
        {
            public long Id { get; set; }
            public long IdCuenta { get; set; }
            public string? NroTransferencia { get; set; }
            public decimal Importe { get; set; }
            public string? Descripcion { get; set; }
            public string? NroCuenta { get; set; }
        }

        private class TempRecPag
        {
            public long Id { get; set; }
            public long IdCtacte { get; set; }
            public decimal Importe { get; set; }
            public DateTime? Fecha { get; set; }
            public string? Tipo { get; set; }
            public string? Letra { get; set; }
            public long? Pv { get; set; }
            public long? Numero { get; set; }
            public decimal Interes { get; set; }
            public int DiasMora { get; set; }
        }

        private class TempVencimiento
        {
            public long Id { get; set; }
            public DateTime? Fecha { get; set; }
            public DateTime? FechaVencimiento { get; set; }
            public long? Cuota { get; set; }
            public decimal? Importe { get; set; }
            public long? IdCliProv { get; set; }
            public long? IdPago { get; set; }
        }

        private class ValidarStockLocalReq
        {
            public long IdTipoMovimiento { get; set; }
            public long? IdMesa { get; set; }
            public long? IdMovimientoAsociado { get; set; }
        }

        private class EstacionamientoCreateLocalDto
        {
            public string? Patente { get; set; }
            public long? IdArticuloVariacion { get; set; }
        }

        private class TogglePermisoLocalDto
        {
            public long CategoriaId { get; set; }
            public long Grupo { get; set; }
            public long Numero { get; set; }
        }

        private class PrepararFacturaLocalRequestDto
        {
            [System.Text.Json.Serialization.JsonPropertyName("tipoMovimientoId")]
            public long IdTipoMovimiento { get; set; }
            public string? Observacion { get; set; }
            public long? IdMovimientoAsociado { get; set; }
            public long? IdMesa { get; set; }
            public long? IdPuesto { get; set; }
        }

        private class GuardarFacturaLocalRequestDto
        {
            [System.Text.Json.Serialization.JsonPropertyName("tipoMovimientoId")]
            public long IdTipoMovimiento { get; set; }
            public string? Observacion { get; set; }
            public long? IdMovimientoAsociado { get; set; }
            public long NumeroComprobante { get; set; }
            public long? IdMesa { get; set; }
            public long? IdPuesto { get; set; }
            [System.Text.Json.Serialization.JsonPropertyName("totalPagosCuenta")]
            public decimal PagosCuenta { get; set; }
            public decimal? PorcentajeDescuento { get; set; }
            public decimal? ImporteDescuento { get; set; }
            public bool EnviarArticulosARetirar { get; set; }
        }

        /// <summary>
        /// Both recheck intervals are 30 s. QuickTimeout caps a reachability probe at 5 s.
        /// </summary>
        private static readonly TimeSpan ServerCheckInterval = TimeSpan.FromSeconds(30);
        private static readonly TimeSpan QuickTimeout = TimeSpan.FromSeconds(5);

        /// <summary>
        /// Intervalo de re-chequeo del server para dependencias opcionales.
        /// </summary>
        private static readonly TimeSpan OptionalServerRecheck = TimeSpan.FromSeconds(30);

        /// <summary>
        /// Matches digit groups split by a comma, e.g. "12,50", with groups 1 and 2 capturing "12"
        /// and "50".
        /// </summary>
        private static readonly System.Text.RegularExpressions.Regex DecimalCommaRegex = new(@"(\d+),(\d+)", System.Text.RegularExpressions.RegexOptions.Compiled);

        /// <summary>
        /// Camel-case output with case-insensitive input is what allows the serialize/deserialize
        /// round trip used to bind untyped payloads.
        /// </summary>
        private static readonly JsonSerializerOptions JsonOptions = new()
        {
            PropertyNameCaseInsensitive = true,
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase
        };

        // Vamos a declarar un lock para evitar llamadas concurrentes al refresh token
        private static readonly SemaphoreSlim _refreshLock = new(1, 1);

        /// <summary>
        /// Endpoints que dependen SOLO del server.
        /// </summary>
        private static readonly string[] ServerOnlyEndpoints = new[]
        {
            "api/ventas", "api/compras", "api/recibos", "api/cajas",
            "api/caja-movimientos", "api/ingresos-cajas", "api/egresos-cajas",
            "api/ctasctes", "api/pagosmovimientos", "api/movimientos",
            "api/dashboard", "api/tiposmovimientos/for-selection",
            "api/tarjetas/pago", "api/transferencias"
        };

        /// <summary>
        /// Endpoints que requieren INTERNET directo (cloud-only, no LAN).
        /// </summary>
        private static readonly string[] InternetOnlyEndpoints = new[]
        {
            "api/cuit", "api/config", "api/auth/licencia-info",
            "api/mercadopago", "api/payway", "api/afip",
            "api/sueldos", "api/taller"
        };
    }
}
