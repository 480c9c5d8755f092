/*
 * Serves the app's reads and writes for route sheets, catalogs, articles, movements, sales and
 * withdrawals, trying the web API first and falling back to a local EF Core database. Most read
 * methods follow one pattern. They call the API through TryWebAsync and return its result whenever
 * it is not null, even if the list is empty. Otherwise they open a short-lived DbContext from
 * _factory, query with AsNoTracking and map entities to DTOs. Sales, withdrawals and annulments go
 * only to _api, with no local fallback. GetMovimientoPorIdAsync reverses the order: it reads
 * locally first, then asks the API and caches the result through SaveMovimientoLocalAsync.
 */
using System.Net.Http.Json;
using Microsoft.EntityFrameworkCore;
using Dalbeto.Maui.Data;
using Dalbeto.Shared.Models.DTOs;
using Dalbeto.UI.Services;

namespace Dalbeto.Maui.Services;

/// <summary>
/// IDataService that uses WiFi API as primary source, falls back to local DB when offline.
/// Downloads catalogs on first connection.
/// </summary>
public partial class HybridDataService : IDataService
{
    /// <summary>
    /// Runs a full catalog download through _sync only when the API is configured, the connection
    /// is not in offline test mode, and no SyncMeta row exists for the "categorias_usuarios"
    /// catalog. That single row acts as the marker of a completed first download. In this file only
    /// CrearPedidoCompletoAsync calls it, before posting an order.
    /// </summary>
    private async Task EnsureCatalogsAsync()
    {
        if (!_api.IsConfigured) return;
        if (_conn.IsOffline) return; // Skip during offline test mode

        // Check if at least core catalogs exist in local DB
        await using var db = await _factory.CreateDbContextAsync();
        // Only this one catalog name is counted. If its SyncMeta row is missing while other
        // catalogs' rows exist, the whole catalog sync still runs again.
        var metaCount = await db.SyncMeta.CountAsync(m => m.CatalogName == "categorias_usuarios");

        if (metaCount == 0)
        {
            // First launch - full download
            await _sync.SyncCatalogsAsync();
        }
    }

    /// <summary>
    /// Web-only, with no local fallback: a null response and any exception both produce an empty
    /// list. Callers therefore see the same result for a day without stops and for a failed call.
    /// </summary>
    public async Task<List<HojaRutaParadaDto>> GetHojaRutaParadasHoyAsync(long vendedorId)
    {
        try
        {
            // The endpoint path is built by HojaRutaEndpoints.HojaHoy from the vendor id.
            var fromWeb = await _api.GetAsync<List<HojaRutaParadaDto>>(HojaRutaEndpoints.HojaHoy(vendedorId));
            return fromWeb ?? [];
        }
        catch (Exception ex)
        {
            // The error is only written to the debug output and then swallowed.
            System.Diagnostics.Debug.WriteLine($"[HybridDataService] GetHojaRutaParadasHoyAsync web error: {ex.Message}");
            return [];
        }
    }

    // ==================== HOJA DE RUTA ====================

    public async Task<List<HojaRutaParadaDeudaDto>> GetHojaRutaParadaDeudasAsync(long idVendedor, long? idHojaRutaParada = null)
    {
        // The web attempt happens only when EnableWebHojaRuta returns true. When it is false, or
        // the web result is null, the debts are computed from the local tables below.
        var fromWeb = EnableWebHojaRuta()
            ? await TryWebAsync(() => _api.GetAsync<List<HojaRutaParadaDeudaDto>>(HojaRutaEndpoints.DeudasRuta(idVendedor, idHojaRutaParada))) : null;
        if (fromWeb is not null) return fromWeb;

        await using var db = await _factory.CreateDbContextAsync();
        // Picks the vendor's most recent route sheet in the EstadoPendiente state, ordered by
        // Fecha. Its Id drives the collection lookup below and is stamped into every returned
        // DTO's HojaRutaId.
        var hojaId = (await db.HojasRuta
                .AsNoTracking()
                .Where(h => h.VendedorId == idVendedor && h.Estado == HojaRutaEndpoints.EstadoPendiente)
                .OrderByDescending(h => h.Fecha)
                .FirstOrDefaultAsync())?.Id;

        // With no pending sheet, or a non-positive sheet id, there is nothing to attach debts to,
        // so an empty list is returned.
        if (hojaId is null || hojaId.Value <= 0) return [];

        // Collects the client ids of movements on this sheet that were made by this vendor and
        // have NotaPedido set. Any client in this set gets Cobrado = true on all of its debt rows.
        var cobrosDia = await db.Movimientos
            .AsNoTracking()
            .Where(m =>
                m.HojaRutaId == hojaId.Value &&
                m.OperadorId == idVendedor &&
                m.NotaPedido)
            .Select(m => m.CliProvId)
            .ToListAsync();

        // Null client ids are dropped, and duplicates collapse into the set. The set gives
        // constant-time lookups while each debt row is projected.
        var cobrosDiaSet = cobrosDia
            .Where(v => v.HasValue)
            .Select(v => v!.Value)
            .ToHashSet();

        // Keeps only current-account rows that have a client and a non-zero amount; negative
        // amounts pass. Without a stop filter this query is limited neither by vendor nor by
        // sheet.
        var query = db.CtaCte
            .AsNoTracking()
            .Where(c => c.CliProvId != null && c.Importe != null && c.Importe.Value != 0);

        // Si se filtra por parada específica, mostrar solo esos clientes
        if (idHojaRutaParada.HasValue && idHojaRutaParada.Value > 0)
        {
            // Resolves the stop id to its client id. Filtering on p.Id means at most one row is
            // returned.
            var clientesParada = await db.HojasRutaParadas
                .AsNoTracking()
                .Where(p => p.Id == idHojaRutaParada.Value && p.ClienteId != null)
                .Select(p => p.ClienteId!)
                .ToListAsync();

            // A stop that does not exist, or has no client, yields no debts rather than falling
            // back to the unfiltered list.
            if (clientesParada.Count == 0)
                return [];

            // Narrows the current-account query to the stop's client. EF translates Contains over
            // the local list into an IN clause.
            query = query.Where(c => c.CliProvId != null && clientesParada.Contains(c.CliProvId!.Value));
        }

        // The rows are materialized here, so the ordering and projection below run in memory.
        var raw = await query.ToListAsync();

        // Rows with a Fecha come first, because false sorts before true; then dates ascend; then
        // the movement id, falling back to the row id. Example: rows dated null, 2 Mar and 1 Mar
        // come out as 1 Mar, 2 Mar, null.
        return raw
            .OrderBy(c => c.Fecha == null)
            .ThenBy(c => c.Fecha)
            .ThenBy(c => c.MovimientoId ?? c.Id)
            .Select(c =>
            {
                // When the row has no linked movement, its own Id stands in as MovimientoId.
                long movimientoId = c.MovimientoId ?? c.Id;
                // The 0 fallback is never reached, because the query already excludes rows with a
                // null CliProvId.
                long clienteId = c.CliProvId ?? 0L;
                long? hojaRutaParadaId = c.HojaRutaParadaId;

                // Cobrado is decided per client, not per document. A single matching movement
                // marks every debt of that client.
                bool cobrado = cobrosDiaSet.Contains(clienteId);

                // FechaVto repeats Fecha, and Importe and Saldo both come from the row amount cast
                // to decimal. ClienteId changes meaning: whenever idHojaRutaParada has a value, it
                // holds the row's HojaRutaParadaId (0 if null); otherwise it holds the client id.
                // Passing 0 therefore skips the stop filter above but still switches ClienteId to
                // the stop id.
                return new HojaRutaParadaDeudaDto
                {
                    Id = c.Id,
                    HojaRutaId = hojaId.Value,
                    MovimientoId = movimientoId,
                    TipoDoc = c.Descripcion ?? "",
                    TipoLetra = c.Tipo ?? "",
                    Punto = (int)(c.Punto ?? 0),
                    Numero = (int)(c.Numero ?? 0),
                    Fecha = c.Fecha,
                    FechaVto = c.Fecha,
                    Importe = (decimal)c.Importe!.Value,
                    Saldo = (decimal)c.Importe!.Value,
                    ClienteId = idHojaRutaParada.HasValue
                        ? (hojaRutaParadaId ?? 0L)  // ID de la parada específica
                        : clienteId,                   // ID del cliente (comportamiento original)
                    Cobrado = cobrado
                };
            })
            .ToList();
    }

    /// <summary>
    /// Lists one row per note-of-order movement made by the vendor on its latest pending route
    /// sheet. It tries the web first under the same EnableWebHojaRuta gate as the debts method.
    /// </summary>
    public async Task<List<HojaRutaParadaRenglonDto>> GetHojaRutaParadaRenglonesAsync(long idVendedor)
    {
        var fromWeb = EnableWebHojaRuta()
            ? await TryWebAsync(() => _api.GetAsync<List<HojaRutaParadaRenglonDto>>(HojaRutaEndpoints.RenglonesRuta(idVendedor))) : null;
        if (fromWeb is not null) return fromWeb;

        await using var db = await _factory.CreateDbContextAsync();
        // Uses the same sheet selection as GetHojaRutaParadaDeudasAsync: the newest pending sheet
        // of this vendor.
        var hojaId = (await db.HojasRuta
                .AsNoTracking()
                .Where(h => h.VendedorId == idVendedor && h.Estado == HojaRutaEndpoints.EstadoPendiente)
                .OrderByDescending(h => h.Fecha)
                .FirstOrDefaultAsync())?.Id;

        // With no usable sheet, an empty list is returned before the join query runs.
        if (hojaId is null || hojaId.Value <= 0) return [];

        var raw = await (
            from r in db.Renglones.AsNoTracking()
            join m in db.Movimientos.AsNoTracking() on r.MovimientoId equals m.Id
            join cp in db.CliProvs.AsNoTracking() on m.CliProvId equals cp.Id into cpj
            from cp in cpj.DefaultIfEmpty()
            join op in db.Operadores.AsNoTracking() on m.OperadorId equals op.Id into opj
            from op in opj.DefaultIfEmpty()
            join lp in db.ListaPrecios.AsNoTracking() on m.ListaPrecioId equals lp.Id into lpj
            from lp in lpj.DefaultIfEmpty()
            where m.HojaRutaId == hojaId.Value
                  && m.OperadorId == idVendedor
                  && m.NotaPedido
                  && r.Id == (
                      from sr in db.Renglones.AsNoTracking()
                      where sr.MovimientoId == m.Id
                      group sr by sr.ArticuloId into grp
                      select grp.Max(x => x.Id)
                  ).Min()
            select new
            {
                // Every projected field comes from the movement or its joined tables. The
                // surviving line only limits the output to one row per movement. The final order
                // is Fecha, then movement id.
                HojaRutaParadaId = m.HojaRutaParadaId,
                ClienteId = m.CliProvId,
                ClienteNombre = cp == null ? null : cp.Nombre,
                TipoDoc = m.TipoMovimiento != null ? m.TipoMovimiento.Descripcion : null,
                TipoLetra = m.TipoMovimiento != null ? m.TipoMovimiento.Letra : null,
                Punto = m.Punto,
                Numero = m.Numero,
                Fecha = m.Fecha,
                MovimientoId = m.Id,
                VendedorId = m.OperadorId ?? 0L,
                VendedorNombre = op == null ? null : op.Nombre,
                ListaPrecioId = m.ListaPrecioId,
                ListaPrecioNombre = lp == null ? null : lp.Descripcion
            })
            .OrderBy(x => x.Fecha)
            .ThenBy(x => x.MovimientoId)
            .ToListAsync();

        // Nulls from the query become 0 or an empty string, and Punto and Numero are narrowed to
        // int.
        return raw.Select(x => new HojaRutaParadaRenglonDto
        {
            HojaRutaParadaId = x.HojaRutaParadaId,
            ClienteId = x.ClienteId ?? 0,
            ClienteNombre = x.ClienteNombre,
            TipoDoc = x.TipoDoc ?? "",
            TipoLetra = x.TipoLetra ?? "",
            Punto = (int)(x.Punto ?? 0),
            Numero = (int)(x.Numero ?? 0),
            Fecha = x.Fecha,
            MovimientoId = x.MovimientoId,
            VendedorId = x.VendedorId,
            VendedorNombre = x.VendedorNombre,
            ListaPrecioId = x.ListaPrecioId ?? 0,
            ListaPrecioNombre = x.ListaPrecioNombre
        }).ToList();
    }

    // ==================== CATALOGS ====================

    public async Task<List<ProvinciaDto>> GetProvinciasAsync()
    {
        // When the web call gives null, the local fallback sorts by Descripcion. Its Id prefers
        // Numero, then LegacyId, then the local key. Example: Numero null and LegacyId 7 give Id
        // 7, whatever the row's own key is.
        var fromWeb = await TryWebAsync(() => _api.GetAsync<List<ProvinciaDto>>("api/v1/provincias?pageSize=0"));
        if (fromWeb != null) return fromWeb;

        await using var db = await _factory.CreateDbContextAsync();
        var locals = await db.Provincias.AsNoTracking().OrderBy(p => p.Descripcion).ToListAsync();
        return locals.Select(p => {
            var id = p.Numero ?? p.LegacyId ?? p.Id;
            return new ProvinciaDto { Id = id, Descripcion = p.Descripcion };
        }).ToList();
    }

    /// <summary>
    /// Same web-then-local pattern. The local fallback maps only Id and Descripcion, sorted by
    /// Descripcion.
    /// </summary>
    public async Task<List<TipoDocumentoCbDto>> GetTiposDocumentosAsync()
    {
        var fromWeb = await TryWebAsync(() => _api.GetAsync<List<TipoDocumentoCbDto>>("api/v1/tiposdocumentos?pageSize=0"));
        if (fromWeb != null) return fromWeb;

        await using var db = await _factory.CreateDbContextAsync();
        var locals = await db.TiposDocumentos.AsNoTracking().OrderBy(t => t.Descripcion).ToListAsync();
        return locals.Select(t => new TipoDocumentoCbDto { Id = t.Id, Descripcion = t.Descripcion }).ToList();
    }

    /// <summary>
    /// Same pattern. Offline, only Id and Descripcion are filled, so any other DTO fields stay at
    /// their defaults.
    /// </summary>
    public async Task<List<TipoContribuyenteDto>> GetTiposContribuyentesAsync()
    {
        var fromWeb = await TryWebAsync(() => _api.GetAsync<List<TipoContribuyenteDto>>("api/v1/tiposcontribuyentes?pageSize=0"));
        if (fromWeb != null) return fromWeb;

        await using var db = await _factory.CreateDbContextAsync();
        var locals = await db.TiposContribuyentes.AsNoTracking().OrderBy(t => t.Descripcion).ToListAsync();
        return locals.Select(t => new TipoContribuyenteDto { Id = t.Id, Descripcion = t.Descripcion }).ToList();
    }

    /// <summary>
    /// Same pattern, ordered by Descripcion when read locally.
    /// </summary>
    public async Task<List<TipoCliprovDto>> GetTiposCliprovAsync()
    {
        var fromWeb = await TryWebAsync(() => _api.GetAsync<List<TipoCliprovDto>>("api/v1/tiposcliprov?pageSize=0"));
        if (fromWeb != null) return fromWeb;

        await using var db = await _factory.CreateDbContextAsync();
        var locals = await db.TiposCliprov.AsNoTracking().OrderBy(t => t.Descripcion).ToListAsync();
        return locals.Select(t => new TipoCliprovDto { Id = t.Id, Descripcion = t.Descripcion }).ToList();
    }

    /// <summary>
    /// This request has no pageSize parameter. Both paths sort by Numero descending, with null
    /// treated as 0, then by Descripcion. Example: lists numbered 2, null and 1 come out as 2, 1,
    /// null. The local DTO does not carry Numero.
    /// </summary>
    public async Task<List<ListaPrecioDto>> GetListasPreciosAsync()
    {
        var fromWeb = await TryWebAsync(() => _api.GetAsync<List<ListaPrecioDto>>("api/v1/listasprecios"));
        if (fromWeb != null) return fromWeb.OrderByDescending(l => l.Numero ?? 0).ThenBy(l => l.Descripcion).ToList();

        await using var db = await _factory.CreateDbContextAsync();
        var locals = await db.ListaPrecios.AsNoTracking().ToListAsync();
        return locals.OrderByDescending(l => l.Numero ?? 0).ThenBy(l => l.Descripcion)
            .Select(l => new ListaPrecioDto { Id = l.Id, Descripcion = l.Descripcion }).ToList();
    }

    /// <summary>
    /// Same pattern; offline currencies carry only Id and Descripcion.
    /// </summary>
    public async Task<List<MonedaDto>> GetMonedasAsync()
    {
        var fromWeb = await TryWebAsync(() => _api.GetAsync<List<MonedaDto>>("api/v1/monedas?pageSize=0"));
        if (fromWeb != null) return fromWeb;

        await using var db = await _factory.CreateDbContextAsync();
        var locals = await db.Monedas.AsNoTracking().OrderBy(m => m.Descripcion).ToListAsync();
        return locals.Select(m => new MonedaDto { Id = m.Id, Descripcion = m.Descripcion }).ToList();
    }

    /// <summary>
    /// Same pattern for warehouses, ordered by Descripcion offline.
    /// </summary>
    public async Task<List<DepositoCbDto>> GetDepositosAsync()
    {
        var fromWeb = await TryWebAsync(() => _api.GetAsync<List<DepositoCbDto>>("api/v1/depositos?pageSize=0"));
        if (fromWeb != null) return fromWeb;

        await using var db = await _factory.CreateDbContextAsync();
        var locals = await db.Depositos.AsNoTracking().OrderBy(d => d.Descripcion).ToListAsync();
        return locals.Select(d => new DepositoCbDto { Id = d.Id, Descripcion = d.Descripcion }).ToList();
    }

    /// <summary>
    /// Groups also carry Imagen when read locally.
    /// </summary>
    public async Task<List<GruposArticuloDto>> GetGruposArticulosAsync()
    {
        var fromWeb = await TryWebAsync(() => _api.GetAsync<List<GruposArticuloDto>>("api/v1/grupos?pageSize=0"));
        if (fromWeb != null) return fromWeb;

        await using var db = await _factory.CreateDbContextAsync();
        var locals = await db.GruposArticulos.AsNoTracking().OrderBy(g => g.Descripcion).ToListAsync();
        return locals.Select(g => new GruposArticuloDto { Id = g.Id, Descripcion = g.Descripcion, Imagen = g.Imagen }).ToList();
    }

    /// <summary>
    /// Offline, rubros keep their group link in IdGrupo along with Imagen.
    /// </summary>
    public async Task<List<RubrosArticuloDto>> GetRubrosArticulosAsync()
    {
        var fromWeb = await TryWebAsync(() => _api.GetAsync<List<RubrosArticuloDto>>("api/v1/rubros?pageSize=0"));
        if (fromWeb != null) return fromWeb;

        await using var db = await _factory.CreateDbContextAsync();
        var locals = await db.RubrosArticulos.AsNoTracking().OrderBy(r => r.Descripcion).ToListAsync();
        return locals.Select(r => new RubrosArticuloDto { Id = r.Id, IdGrupo = r.GrupoId, Descripcion = r.Descripcion, Imagen = r.Imagen }).ToList();
    }

    /// <summary>
    /// Offline, taxes are ordered by Nombre and carry Tipo and Porcentaje. GetVistaArticulosAsync
    /// reads the same Tipo column directly to detect exempt taxes.
    /// </summary>
    public async Task<List<ImpuestoDto>> GetImpuestosAsync()
    {
        var fromWeb = await TryWebAsync(() => _api.GetAsync<List<ImpuestoDto>>("api/v1/impuestos?pageSize=0"));
        if (fromWeb != null) return fromWeb;

        await using var db = await _factory.CreateDbContextAsync();
        var locals = await db.Impuestos.AsNoTracking().OrderBy(i => i.Nombre).ToListAsync();
        return locals.Select(i => new ImpuestoDto { Id = i.Id, Nombre = i.Nombre, Tipo = i.Tipo, Porcentaje = i.Porcentaje }).ToList();
    }

    /// <summary>
    /// Same pattern, ordered by Nombre offline.
    /// </summary>
    public async Task<List<VendedorDto>> GetVendedoresAsync()
    {
        var fromWeb = await TryWebAsync(() => _api.GetAsync<List<VendedorDto>>("api/v1/vendedores?pageSize=0"));
        if (fromWeb != null) return fromWeb;

        await using var db = await _factory.CreateDbContextAsync();
        var locals = await db.Vendedores.AsNoTracking().OrderBy(v => v.Nombre).ToListAsync();
        return locals.Select(v => new VendedorDto { Id = v.Id, Nombre = v.Nombre }).ToList();
    }

    /// <summary>
    /// Same pattern for operators, ordered by Nombre offline.
    /// </summary>
    public async Task<List<OperadorDto>> GetOperadoresAsync()
    {
        var fromWeb = await TryWebAsync(() => _api.GetAsync<List<OperadorDto>>("api/v1/operadores?pageSize=0"));
        if (fromWeb != null) return fromWeb;

        await using var db = await _factory.CreateDbContextAsync();
        var locals = await db.Operadores.AsNoTracking().OrderBy(o => o.Nombre).ToListAsync();
        return locals.Select(o => new OperadorDto { Id = o.Id, Nombre = o.Nombre }).ToList();
    }

    /// <summary>
    /// Offline, the description is built from Pv padded to four digits; Pv 3 becomes "PV 0003". The
    /// rows are sorted by Pv, not by that text.
    /// </summary>
    public async Task<List<PuestoCbDto>> GetPuestosAsync()
    {
        var fromWeb = await TryWebAsync(() => _api.GetAsync<List<PuestoCbDto>>("api/v1/puestos?pageSize=0"));
        if (fromWeb != null) return fromWeb;

        await using var db = await _factory.CreateDbContextAsync();
        var locals = await db.Puestos.AsNoTracking().OrderBy(p => p.Pv).ToListAsync();
        return locals.Select(p => new PuestoCbDto { Id = p.Id, Descripcion = $"PV {p.Pv:0000}" }).ToList();
    }

    /// <summary>
    /// Uses the default endpoint. Offline, it returns every local movement type with only Id and
    /// Descripcion.
    /// </summary>
    public async Task<List<TipoMovimientoDto>> GetTiposMovimientosAsync()
    {
        var fromWeb = await TryWebAsync(() => _api.GetAsync<List<TipoMovimientoDto>>("api/v1/tiposmovimiento?pageSize=0"));
        if (fromWeb != null) return fromWeb;

        await using var db = await _factory.CreateDbContextAsync();
        var locals = await db.TiposMovimientos.AsNoTracking().OrderBy(t => t.Descripcion).ToListAsync();
        return locals.Select(t => new TipoMovimientoDto { Id = t.Id, Descripcion = t.Descripcion }).ToList();
    }

    public async Task<List<TipoMovimientoDto>> GetTiposMovimientosAdministracionAsync()
    {
        // GET explicito: el endpoint por defecto (sin tipoAccion) solo devuelve
        // los tipos con accion PEDIDO/PRESUPUESTO para la pantalla del vendedor.
        // Administracion > Movimientos lista todos, provengan del POS o no.
        var fromWeb = await TryWebAsync(() => _api.GetAsync<List<TipoMovimientoDto>>("api/v1/tiposmovimiento?soloPos=false&pageSize=0"));
        // Web result wins when not null. Offline there is no POS filter to apply, so all local
        // types are listed, here enriched with Accion and a payment type.
        if (fromWeb != null) return fromWeb;

        await using var db = await _factory.CreateDbContextAsync();
        // The list is loaded once so that the projection below can search it for payment types.
        var locals = await db.TiposMovimientos.AsNoTracking().OrderBy(t => t.Descripcion).ToListAsync();
        return locals.Select(t =>
        {
            // Accion is copied first because the payment-type match below compares against
            // dto.Accion.
            var dto = new TipoMovimientoDto { Id = t.Id, Descripcion = t.Descripcion, Accion = t.Accion };
            // Scans every loaded movement type for one whose TipoPago points back to t and has the
            // same Accion, and takes the first match or null. The cost grows with the square of
            // the catalog size.
            dto.TiposPagoExclusivo = locals
                .Where(p => p.TipoPago != null && p.TipoPago.IdTMovimiento == t.Id && p.TipoPago.Accion == dto.Accion)
                .Select(p => new TiposPagoDto
                {
                    Id = p.TipoPago!.Id,
                    Descripcion = p.TipoPago.Descripcion,
                    Nombre = p.TipoPago.Nombre,
                    Imagen = p.TipoPago.Imagen,
                    Letra = p.TipoPago.Letra,
                    Accion = p.TipoPago.Accion,
                    IdTMovimiento = p.TipoPago.IdTMovimiento,
                    IdAccion = p.TipoPago.IdAccion,
                    IdMoneda = p.TipoPago.IdMoneda,
                    Tipo = p.TipoPago.Tipo,
                    Baja = p.TipoPago.Baja,
                    MaximoGrupoContraPago = p.TipoPago.MaximoGrupoContraPago
                }).FirstOrDefault();
            // A type with no matching payment type keeps TiposPagoExclusivo null.
            return dto;
        }).ToList();
    }

    /// <summary>
    /// Not wrapped in TryWebAsync and has no local fallback. When the API is not configured, it
    /// returns an already completed empty list without any call.
    /// </summary>
    public Task<List<TiposPagoDto>> GetTiposPagosForMovimientoAsync(long tipoMovimientoId, string accion)
        => _api.IsConfigured ? _api.GetTiposPagosPorMovimientoAsync(tipoMovimientoId, accion) : Task.FromResult(new List<TiposPagoDto>());

    /// <summary>
    /// Offline, payment types carry only Id and Descripcion, so fields such as Accion or
    /// IdTMovimiento stay unset.
    /// </summary>
    public async Task<List<TiposPagoDto>> GetTiposPagoAsync()
    {
        var fromWeb = await TryWebAsync(() => _api.GetAsync<List<TiposPagoDto>>("api/v1/tipospago?pageSize=0"));
        if (fromWeb != null) return fromWeb;

        await using var db = await _factory.CreateDbContextAsync();
        var locals = await db.TiposPago.AsNoTracking().OrderBy(t => t.Descripcion).ToListAsync();
        return locals.Select(t => new TiposPagoDto { Id = t.Id, Descripcion = t.Descripcion }).ToList();
    }

    /// <summary>
    /// Same pattern for controller brands, ordered by Nombre offline.
    /// </summary>
    public async Task<List<MarcaControladorDto>> GetMarcasControladoresAsync()
    {
        var fromWeb = await TryWebAsync(() => _api.GetAsync<List<MarcaControladorDto>>("api/v1/marcascontroladores?pageSize=0"));
        if (fromWeb != null) return fromWeb;

        await using var db = await _factory.CreateDbContextAsync();
        var locals = await db.MarcasControladores.AsNoTracking().OrderBy(m => m.Nombre).ToListAsync();
        return locals.Select(m => new MarcaControladorDto { Id = m.Id, Nombre = m.Nombre }).ToList();
    }

    /// <summary>
    /// Same pattern for controller models, ordered by Nombre offline.
    /// </summary>
    public async Task<List<ModeloControladorDto>> GetModelosControladoresAsync()
    {
        var fromWeb = await TryWebAsync(() => _api.GetAsync<List<ModeloControladorDto>>("api/v1/modeloscontroladores?pageSize=0"));
        if (fromWeb != null) return fromWeb;

        await using var db = await _factory.CreateDbContextAsync();
        var locals = await db.ModelosControladores.AsNoTracking().OrderBy(m => m.Nombre).ToListAsync();
        return locals.Select(m => new ModeloControladorDto { Id = m.Id, Nombre = m.Nombre }).ToList();
    }

    // ==================== ARTICULOS ====================

    public async Task<VistaArticuloDto?> GetArticuloByCodigoAsync(string codigo)
    {
        // A null or blank code returns null without touching the API or the database.
        if (string.IsNullOrWhiteSpace(codigo)) return null;

        // Online, the code is trimmed and URL-escaped as a path segment. The local lookup below
        // compares the untrimmed code, so " A1" can match online but not offline.
        var fromWeb = await TryWebAsync(() =>
            _api.GetAsync<VistaArticuloDto>(
                $"api/v1/articulos/{Uri.EscapeDataString(codigo.Trim())}"));
        if (fromWeb != null) return fromWeb;

        await using var db = await _factory.CreateDbContextAsync();
        var art = await db.Articulos.AsNoTracking()
            .FirstOrDefaultAsync(a => a.Codigo == codigo);
        // An unknown code gives null. Articles marked Baja are still returned here.
        if (art is null) return null;

        // Offline, the image is turned into a full URL through BuildCdnImageUrl. The local path of
        // GetVistaArticulosAsync returns the stored Imagen as is.
        return new VistaArticuloDto
        {
            Id = art.Id,
            Codigo = art.Codigo,
            Nombre = art.Nombre,
            PrecioBase = art.PrecioBase,
            StockActual = art.StockActual,
            UnidadMedida = art.UnidadMedida,
            Imagen = BuildCdnImageUrl(art.Imagen),
            Baja = art.Baja
        };
    }

    /// <summary>
    /// Unlike the catalogs, an empty web answer does not win. Only a list with at least one active
    /// article is returned; otherwise the local database is used.
    /// </summary>
    public async Task<List<VistaArticuloDto>> GetVistaArticulosAsync()
    {
        var fromWeb = await TryWebAsync(() =>
            _api.GetAsync<List<VistaArticuloDto>>("api/v1/articulos?pageSize=0"));
        if (fromWeb != null)
        {
            // Baja != true keeps articles whose Baja is null as well as false.
            var activos = fromWeb.Where(a => a.Baja != true).ToList();
            if (activos.Count > 0) return activos;
            System.Diagnostics.Debug.WriteLine("[HybridDataService] Web API returned 0 active articles, falling back to local DB");
        }

        await using var db = await _factory.CreateDbContextAsync();
        // The filter, ordering and projection run in the database; Imagen is copied without URL
        // building.
        var query = db.Articulos.AsNoTracking()
            .Where(a => !a.Baja)
            .OrderBy(a => a.Nombre)
            .Select(a => new VistaArticuloDto
            {
                Id = a.Id,
                Codigo = a.Codigo,
                Nombre = a.Nombre,
                PrecioBase = a.PrecioBase,
                StockActual = a.StockActual,
                UnidadMedida = a.UnidadMedida,
                Imagen = a.Imagen,
                Baja = a.Baja
            });

        // The articles are materialized now so that components and tax totals can be attached in
        // memory.
        var articulos = await query.ToListAsync();

        // These ids bound the component query to the articles just loaded.
        var idsArticulos = articulos.Select(a => a.Id).ToList();

        // With no active articles, the tax and component queries are skipped and the empty list is
        // returned.
        if (idsArticulos.Count > 0)
        {
            // Maps each tax id to its Tipo so that exempt taxes can be recognized per component.
            var impuestos = await db.Impuestos.AsNoTracking()
                .Select(i => new { i.Id, i.Tipo })
                .ToDictionaryAsync(i => i.Id, i => i.Tipo);

            // Loads the components of all articles in one query, ordered so each article's
            // components follow ComponenteId.
            var renglonesConImp = await db.ArticulosComponentes.AsNoTracking()
                .Where(c => idsArticulos.Contains(c.ArticuloId))
                .OrderBy(c => c.ArticuloId).ThenBy(c => c.ComponenteId)
                .ToListAsync();

            foreach (var art in articulos)
            {
                // Filters the shared list once per article, so the work grows with articles times
                // components.
                var comps = renglonesConImp.Where(c => c.ArticuloId == art.Id).ToList();
                // Joins the quantities with " + ", for example "2 + 1.5". The "0.##" format keeps
                // at most two decimals, so 0.333 becomes "0.33". An article without components
                // gets an empty string.
                art.ComponentesResumen = string.Join(" + ", comps.Select(c => c.Cantidad.ToString("0.##")));

                if (comps.Count > 0)
                {
                    var renglones = new List<VistaArticuloRenglonDto>();

                    foreach (var comp in comps)
                    {
                        // The component's Cantidad is applied as a percentage of its Precio:
                        // Precio 100 and Cantidad 21 give iva 21 and Total 121. A tax of type
                        // "Excento" or "No Gravado" forces iva to 0. A non-positive ImpuestoId
                        // leaves imp null, so the computed iva stays.
                        var neto = comp.Precio;
                        var iva = neto * (comp.Cantidad / 100);
                        var imp = comp.ImpuestoId > 0 ? impuestos.GetValueOrDefault(comp.ImpuestoId) : null;
                        if (imp == "Excento" || imp == "No Gravado") iva = 0;

                        renglones.Add(new VistaArticuloRenglonDto
                        {
                            Nombre = $"{art.Nombre} x{comp.Cantidad}",
                            Precio = neto,
                            ImporteIva = iva,
                            Total = neto + iva
                        });
                    }

                    // The article's Componentes is set only when it has at least one component.
                    art.Componentes = new VistaArticuloComponenteDto { Renglones = renglones };
                    // Only the iva amounts are added to the base price; component prices are not.
                    // Example: PrecioBase 100 with component iva of 21 and 10.5 gives 131.5.
                    art.PrecioBaseConIva = art.PrecioBase + renglones.Sum(r => r.ImporteIva ?? 0);
                }
                else
                {
                    // Without components, the price with tax equals PrecioBase.
                    art.PrecioBaseConIva = art.PrecioBase;
                }
            }
        }

        // The web path returns before this point, so ComponentesResumen and PrecioBaseConIva are
        // computed here only for locally read articles.
        return articulos;
    }

    public async Task<List<VistaArticuloDto>> GetVistaArticulosRetirarAsync(List<ArticuloRetirarDto> consignaciones, DateTime fecha)
    {
        // A null or empty consignment list returns an empty list without any call.
        if (consignaciones == null || consignaciones.Count == 0) return [];

        // Posts the consignment list to ApiEndpoints.ArticulosVenta. Only a non-empty answer is
        // used, and it is filtered to active articles.
        var remoto = await TryWebAsync(() =>
            _api.PostAsync<List<VistaArticuloDto>>(ApiEndpoints.ArticulosVenta, consignaciones));
        // A null or empty remote answer both fall through to the local path.
        if (remoto != null && remoto.Count > 0)
            return remoto.Where(a => a.Baja != true).ToList();

        // Fallback: filtrar articulos activos locales que esten en la consignacion
        var articulos = await GetVistaArticulosAsync();
        // The fallback goes through GetVistaArticulosAsync, which tries the web again before
        // reading locally. It keeps only articles whose id appears in the consignments; the
        // quantities are not applied.
        var ids = consignaciones.Select(c => c.ArticuloId).ToHashSet();
        return articulos.Where(a => ids.Contains(a.Id)).ToList();
    }

    /// <summary>
    /// Returns the prices of an article in one price list: the web list when not null, else the
    /// local prices ascending with null prices read as 0.
    /// </summary>
    public async Task<List<decimal>> GetPreciosParaArticuloAsync(long idArticulo, long idListaPrecios)
    {
        var remoto = await TryWebAsync(() =>
            _api.GetAsync<List<decimal>>($"api/v1/precios/rango?idArticulo={idArticulo}&idListaPrecios={idListaPrecios}"));
        if (remoto != null) return remoto;

        await using var db = await _factory.CreateDbContextAsync();

        var precios = await db.PreciosArticulos
            .AsNoTracking()
            .Where(p => p.ArticuloId == idArticulo && p.ListaPrecioId == idListaPrecios)
            .OrderBy(p => p.Precio)
            .Select(p => p.Precio ?? 0m)
            .ToListAsync();

        // When at least one local price exists for the article and list, those prices are returned
        // as they are.
        if (precios.Count > 0)
            return precios;

        // With no price rows, the article's own PrecioBase is used.
        var articulo = await db.Articulos
            .AsNoTracking()
            .FirstOrDefaultAsync(a => a.Id == idArticulo);

        // The result is a single-element list, or an empty one when the article id is unknown.
        return articulo is null ? [] : [articulo.PrecioBase];
    }

    /// <summary>
    /// Web first. Offline, it reads the client's consignment rows, with Cantidad cast to double?
    /// inside the query.
    /// </summary>
    public async Task<List<ArticulosConsignacionDto>> GetConsignacionPorClienteAsync(long idCliente)
    {
        var remoto = await TryWebAsync(() =>
            _api.GetAsync<List<ArticulosConsignacionDto>>($"api/v1/articulos/consignacion/cliente/{idCliente}"));
        if (remoto != null) return remoto;

        await using var db = await _factory.CreateDbContextAsync();
        return await db.ArticulosConsignaciones
            .AsNoTracking()
            .Where(c => c.ClienteId == idCliente)
            .Select(c => new ArticulosConsignacionDto
            {
                ClienteId = c.ClienteId,
                DepositoId = c.DepositoId,
                ArticuloId = c.ArticuloId,
                Cantidad = (double?)c.Cantidad
            })
            .ToListAsync();
    }

    // ==================== MOVIMIENTOS ====================

    public async Task<List<VistaMovimientoDto>> GetMovimientosAsync()
    {
        // Con billing.ArticulosRetirosMovimientos.GetAll en el claim (vendedor)
        // devuelve solo sus movimientos; con .Administrador devuelve todos
        // (Administracion > Movimientos filtra aparte por cliente/tipo/fecha).
        var migrados = await _api.GetArticulosRetirosMigradosAsync();
        // The migrated-withdrawals API call is made directly rather than through TryWebAsync. Only
        // a null result leads to the local query.
        if (migrados != null) return migrados;

        // The local fallback below is limited to REMITO and PRESUPUESTO movements.
        await using var db = await _factory.CreateDbContextAsync();

        // Takes the 500 newest REMITO or PRESUPUESTO movements. Id prefers ServerId so it lines up
        // with server ids. Total sums the lines' Importe, and Neto sums their unit Precio without
        // multiplying by quantity.
        return await db.Movimientos
            .AsNoTracking()
            .Where(m => m.TipoMovimiento != null && (m.TipoMovimiento.Movimiento == "REMITO" || m.TipoMovimiento.Movimiento == "PRESUPUESTO"))
            .OrderByDescending(m => m.Fecha)
            .Take(500)
            .Select(m => new VistaMovimientoDto
            {
                Id = m.ServerId ?? m.Id,
                Letra = m.TipoMovimiento!.Letra,
                Punto = m.Punto ?? 0,
                Numero = m.Numero ?? 0,
                Fecha = m.Fecha,
                Cliente = m.CliProv != null ? m.CliProv.Nombre : null,
                TipoMovimiento = m.TipoMovimiento.Descripcion,
                Total = m.Renglones.Sum(r => r.Importe),
                FechaUpdate = m.FechaUpdate,
                FechaVenc = m.FechaVenc,
                NroMovimiento = m.Prefijo,
                Id_Operador = m.OperadorId,
                Neto = m.Renglones.Sum(r => r.Precio),
            })
            .ToListAsync();
    }

    // ==================== VENTAS ====================

    public async Task<VentaRespuestaDto?> CrearVentaAsync(VentaDto venta)
    {
        // Mutates the caller's object: it creates Movimiento if missing and sets Forzar before
        // posting. There is no local fallback.
        venta.Movimiento ??= new MovimientoDto();
        venta.Movimiento.Forzar = true;
        return await _api.PostVentaAsync(venta);
    }

    public async Task<VentaRespuestaDto?> CrearPedidoCompletoAsync(VentaDto venta)
    {
        // Makes sure the local catalogs have been downloaded once before the order is sent.
        await EnsureCatalogsAsync();

        // 1. Movimiento + renglon a WiFi inmediatamente
        var movRequest = new MovimientoDto
        {
            Movimiento = venta.Movimiento ?? new MovimientoDto(),
            Renglones = venta.Renglones ?? []
        };
        // A null response means the movement was not created. The method then returns null and
        // posts no payments.
        var res = await _api.PostMovimientoAsync(movRequest);
        if (res == null) return null;

        // IdMovimiento becomes 0 when the response carries none. Total is taken from the request,
        // not from the server.
        var respuesta = new VentaRespuestaDto { IdMovimiento = res.IdMovimiento ?? 0, Total = venta.Movimiento?.Total };

        // 2. Pagos best-effort: si fallan, el movimiento igual queda
        if (venta.Pagos != null)
        {
            // Each payment is posted as a tuple with the new movement id. A failed payment is
            // swallowed and the loop continues, and the returned object does not record which ones
            // failed.
            foreach (var p in venta.Pagos)
            {
                try { await _api.PostPagoAsync((p, res.IdMovimiento ?? 0)); }
                catch { }
            }
        }

        return respuesta;
    }

    public async Task<List<VentaSugeridaDto>> GetVentasSugeridasAsync(long idCliente, long idArticulo)
    {
        // Web first. Offline, it builds suggestions from the local route-sheet tables.
        var fromWeb = await TryWebAsync(() => _api.GetVentasSugeridasAsync(idCliente, idArticulo));
        if (fromWeb != null) return fromWeb;

        // Wifi OFF: armarla desde la cache local de hoja-ruta (bajada al ir a la
        // parada). Sin esta hoja descargada, devuelve vacio -> la pantalla muestra
        // el aviso de "no disponible".
        await using var db = await _factory.CreateDbContextAsync();
        // Takes the newest route sheet of any vendor and any state, unlike the debt and line
        // methods, which need the vendor's pending sheet.
        var hojaId = (await db.HojasRuta
                .AsNoTracking()
                .OrderByDescending(h => h.Fecha)
                .FirstOrDefaultAsync())?.Id;
        // Without a downloaded sheet, an empty list is returned.
        if (hojaId is null || hojaId.Value <= 0) return [];

        // Only checks that the client is a stop on that sheet; the list's contents are used just
        // for its count.
        var clienteIds = await db.HojasRutaParadas
            .AsNoTracking()
            .Where(p => p.HojaRutaId == hojaId.Value && p.ClienteId == idCliente)
            .Select(p => (long?)p.ClienteId)
            .ToListAsync();

        // A client who is not on the sheet gets no suggestions.
        if (clienteIds.Count == 0) return [];

        // Selects this article's lines in this client's movements on the sheet that are not orders
        // and not annulled, newest first. Importe falls back to Precio, then 0. MedioPago is the
        // first payment type id on the line as text, or null.
        var renglones = await db.Renglones
            .AsNoTracking()
            .Where(r => r.ArticuloId == idArticulo)
            .Join(db.Movimientos.Where(m =>
                    m.HojaRutaId == hojaId.Value &&
                    m.CliProvId == idCliente &&
                    m.NotaPedido != true &&
                    (m.Anulada == null || m.Anulada == false)),
                r => r.MovimientoId,
                m => m.Id,
                (r, m) => new
                {
                    r.ArticuloId,
                    r.Id,
                    MovimientoId = m.Id,
                    ArticuloNombre = (string?)null,
                    Cantidad = (double)(r.Cantidad ?? 0),
                    Importe = (double)(r.Importe ?? r.Precio ?? 0),
                    ClienteId = m.CliProvId ?? 0L,
                    Fecha = m.Fecha,
                    MedioPago = db.RenglonesPagos
                        .Where(rp => rp.RenglonId == r.Id)
                        .Select(rp => rp.TipoPagoId.ToString())
                        .FirstOrDefault()
                })
            .OrderByDescending(x => x.Fecha)
            .ToListAsync();

        // The unit price is derived as Importe divided by Cantidad: 300 over 4 gives 75. A zero or
        // negative quantity gives 0 instead of a division.
        return renglones.Select(r => new VentaSugeridaDto
        {
            IdArticulo = r.ArticuloId,
            IdRenglon = r.Id,
            IdMovimiento = r.MovimientoId,
            ArticuloNombre = r.ArticuloNombre,
            Cantidad = r.Cantidad,
            Precio = r.Cantidad > 0 ? r.Importe / r.Cantidad : 0,
            IdCliente = r.ClienteId,
            FechaMovimiento = r.Fecha,
            MedioPago = r.MedioPago
        }).ToList();
    }

    // ==================== RETIROS ====================

    public async Task<AnularResponseDto?> AnularMovimientoAsync(long idMovimiento, bool cancelarCtaCte = false, string razon = "Anulado desde MAUI")
    {
        // Passes straight to the API with no local change or fallback.
        return await _api.AnularMovimientoAsync(idMovimiento, cancelarCtaCte, razon);
    }

    public async Task<RetiroRespuestaDto?> CrearRetiroAsync(RetiroDto retiro)
    {
        // Like CrearVentaAsync: it creates Movimiento if missing, forces it and posts the
        // withdrawal only to the API.
        retiro.Movimiento ??= new MovimientoDto();
        retiro.Movimiento.Forzar = true;
        return await _api.PostRetiroAsync(retiro);
    }

    public async Task<VistaMovimientoDto?> GetMovimientoPorIdAsync(long idMovimiento)
    {
        // Primero intenta offline (local)
        await using var db = await _factory.CreateDbContextAsync();

        // Matches on ServerId when set, otherwise on the local key. The local DTO fills fewer
        // fields than the remote one, for example no FechaVenc.
        var localMov = await db.Movimientos
            .AsNoTracking()
            .Where(m => (m.ServerId ?? m.Id) == idMovimiento)
            .Select(m => new VistaMovimientoDto
            {
                Id = m.ServerId ?? m.Id,
                Letra = m.TipoMovimiento!.Letra,
                Punto = m.Punto ?? 0,
                Numero = m.Numero ?? 0,
                Fecha = m.Fecha,
                Cliente = m.CliProv != null ? m.CliProv.Nombre : null,
                TipoMovimiento = m.TipoMovimiento.Descripcion,
                Total = m.Renglones.Sum(r => r.Importe),
                FechaUpdate = m.FechaUpdate
            })
            .FirstOrDefaultAsync();

        // A local hit is returned without contacting the API.
        if (localMov != null)
        {
            return localMov;
        }

        // Si no existe solo offline, busca con Web API y luego guarda localmente
        var remoteMov = await _api.GetMovimientoPorIdAsync(idMovimiento);

        // When the server has it, a VentaResumenDto is built, but only its Movimiento is stored.
        // The empty Renglones and Pagos lists are not saved.
        if (remoteMov != null)
        {
            // Guarda en BD local para uso offline futuro
            try
            {
                // Crea el movimiento completo con renglones usando VentaResumen
                var ventaResumen = new VentaResumenDto
                {
                    Movimiento = new MovimientoDto
                    {
                        Id = remoteMov.Id,
                        Letra = remoteMov.Letra,
                        Punto = remoteMov.Punto,
                        Numero = remoteMov.Numero,
                        Fecha = remoteMov.Fecha,
                        Cliente = remoteMov.Cliente,
                        TipoMovimiento = remoteMov.TipoMovimiento,
                        TipoMovimientoId = remoteMov.TipoMovimientoId,
                        ListaPrecio = remoteMov.ListaPrecio,
                        FechaUpdate = remoteMov.FechaUpdate,
                        FechaVenc = remoteMov.FechaVenc,
                        NroMovimiento = remoteMov.NroMovimiento,
                        VtoCuota = remoteMov.VtoCuota,
                        Notas = remoteMov.Notas,
                        ImporteEntregado = remoteMov.ImporteEntregado,
                        Neto = remoteMov.Neto,
                        ImporteNeto = remoteMov.ImporteNeto,
                        LoginProceso = remoteMov.LoginProceso,
                        Id_Operador = remoteMov.Id_Operador,
                        IdPtoVenta = remoteMov.IdPtoVenta,
                        IdClienteReal = remoteMov.IdClienteReal,
                        EnviarReintegro = remoteMov.EnviarReintegro,
                        Enviado = remoteMov.Enviado,
                        FechaEnvio = remoteMov.FechaEnvio,
                        HojaRutaId = remoteMov.HojaRutaId,
                        TipoMovimientoAccion = remoteMov.TipoMovimientoAccion,
                        TipoMovimientoDescripcion = remoteMov.Descripcion,
                        TipoDocumentoAfip = remoteMov.TipoDocumentoAfip,
                        NumeroDocumentoAfip = remoteMov.NumeroDocumentoAfip,
                        IdTbpcSeriesComprobantes = remoteMov.IdTbpcSeriesComprobantes,
                        NumeroControl = remoteMov.NumeroControl,
                        NroDocumento = remoteMov.NroDocumento,
                        Anulada = remoteMov.Anulada,
                        MotivoAnulacion = remoteMov.MotivoAnulacion,
                        IdCategoria = remoteMov.IdCategoria,
                        IdVendedor = remoteMov.IdVendedor,
                        CondicionIva = remoteMov.CondicionIva,
                        CotizacionMoneda = remoteMov.CotizacionMoneda,
                        EnviarMailRemito = remoteMov.EnviarMailRemito,
                        MailEnviado = remoteMov.MailEnviado,
                        AgrupadorPlaca = remoteMov.AgrupadorPlaca,
                        SenaCuit = remoteMov.SenaCuit,
                        Placa = remoteMov.Placa,
                        MovimientoPlacaId = remoteMov.MovimientoPlaca?.Id,
                        Imagen = remoteMov.Imagen,
                        NotasPrivadas = remoteMov.NotasPrivadas,
                        SPNumeroAutorizacion = remoteMov.SPNumeroAutorizacion,
                        SPNombreDueno = remoteMov.SPNombreDueno,
                        SPBalanza = remoteMov.SPBalanza,
                        SPNombreMarca = remoteMov.SPNombreMarca,
                        SPNombreModelo = remoteMov.SPNombreModelo,
                        SPUnidadCarga = remoteMov.SPUnidadCarga,
                        SPMojado = remoteMov.SPMojado,
                        SPHumedad = remoteMov.SPHumedad,
                        SPGrillaZarandeo = remoteMov.SPGrillaZarandeo,
                        SPGrillaDescarte = remoteMov.SPGrillaDescarte,
                        SPIdGarita = remoteMov.SPIdGarita,
                        SPNroDestino = remoteMov.SPNroDestino,
                        ClavosNegros = remoteMov.ClavosNegros,
                        ClavosGalvanizados = remoteMov.ClavosGalvanizados,
                        Estibas100 = remoteMov.Estibas100,
                        Estibas120 = remoteMov.Estibas120,
                        Estibas140 = remoteMov.Estibas140,
                        Descuentos = remoteMov.Descuentos,
                        Ctacte = remoteMov.Ctacte,
                        Stock = remoteMov.Stock,
                        FechaEntregaCliente = remoteMov.FechaEntregaCliente,
                        HoraEntregaCliente = remoteMov.HoraEntregaCliente,
                        Caja = remoteMov.Caja,
                        NombreTipoPago = remoteMov.NombreTipoPago
                    },
                    Renglones = new List<RenglonDto>(),
                    Pagos = new List<PagosMovimientoDto>()
                };

                // Guarda el movimiento sin renglones (mínimo los datos principales)
                await SaveMovimientoLocalAsync(ventaResumen.Movimiento);

                // This return and the one after the catch hand back the same remote object. A
                // failure while saving locally changes nothing for the caller.
                return remoteMov;
            }
            catch
            {
                // Si falla guardado local, retorna lo que devolvió remoto
            }
        }

        // Null here means the movement was found neither locally nor remotely.
        return remoteMov;
    }

    /// <summary>
    /// Guarda o actualiza un movimiento en la BD local.
    /// </summary>
    private async Task SaveMovimientoLocalAsync(MovimientoDto movDto)
    {
        // Uses its own context, separate from the caller's, so the save commits on its own.
        await using var db = await _factory.CreateDbContextAsync();

        // Looks up by primary key using the server id, because inserted rows use the server id as
        // their local key.
        var local = await db.Movimientos.FindAsync(movDto.Id);

        // A row with this key that belongs to a different server movement is left untouched.
        if (local != null && local.ServerId != null && local.ServerId != movDto.Id) return;

        // Reached for a row whose ServerId is null or already equals the server id. A local-only
        // row that shares the key is therefore overwritten and adopted as this server movement.
        if (local != null)
        {
            // Actualiza campo por campo
            local.Letra = movDto.Letra;
            local.Punto = movDto.Punto;
            local.Numero = movDto.Numero;
            local.ClienteId = movDto.Cliente?.Id;
            local.Fecha = movDto.Fecha;
            // Importe takes ImporteEntregado when it is positive, otherwise Total. For example,
            // ImporteEntregado 0 and Total 500 give 500.
            local.Importe = movDto.ImporteEntregado > 0 ? movDto.ImporteEntregado : movDto.Total;
            local.ImporteEntregado = movDto.ImporteEntregado;
            local.Neto = movDto.Neto;
            local.TipoMovimientoId = movDto.TipoMovimientoId;
            local.OperadorId = movDto.Id_Operador;
            local.Prefijo = movDto.NroMovimiento;
            local.ListaPrecioId = movDto.ListaPrecio?.Id;
            local.FechaUpdate = movDto.FechaUpdate;
            local.HojaRutaId = movDto.HojaRutaId;
            local.PuestoId = movDto.IdPtoVenta;
            local.FechaVenc = movDto.FechaVenc;
            // Links the row to the server id. NotaPedido is left unchanged on update and is set
            // only when a row is inserted.
            local.ServerId = movDto.Id;
            await db.SaveChangesAsync();
        }
        else
        {
            // Crea nuevo
            local = new LocalMovimiento
            {
                Id = movDto.Id,
                Letra = movDto.Letra,
                Punto = movDto.Punto,
                Numero = movDto.Numero,
                ClienteId = movDto.Cliente?.Id,
                Fecha = movDto.Fecha,
                Importe = movDto.ImporteEntregado > 0 ? movDto.ImporteEntregado : movDto.Total,
                ImporteEntregado = movDto.ImporteEntregado,
                Neto = movDto.Neto,
                TipoMovimientoId = movDto.TipoMovimientoId,
                OperadorId = movDto.Id_Operador,
                Prefijo = movDto.NroMovimiento,
                ListaPrecioId = movDto.ListaPrecio?.Id,
                FechaUpdate = movDto.FechaUpdate,
                HojaRutaId = movDto.HojaRutaId,
                PuestoId = movDto.IdPtoVenta,
                FechaVenc = movDto.FechaVenc,
                ServerId = movDto.Id,
                NotaPedido = movDto.TipoMovimientoAccion == ApiEndpoints.AccionRemito,
            };
            // Inserts with the server id as the local key. NotaPedido is true only when
            // TipoMovimientoAccion equals ApiEndpoints.AccionRemito.
            db.Movimientos.Add(local);
            await db.SaveChangesAsync();
        }
    }

}
