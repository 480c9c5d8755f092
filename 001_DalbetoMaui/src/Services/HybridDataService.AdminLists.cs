/*
 * Serves admin lists and detail views from the local store. Each read method queries LocalDb and
 * copies the rows field by field into the shared DTOs. The two movement listings run a filtered
 * query first. They then load operator and client names for the distinct CliprovIds, plus one type
 * name per distinct TipoMovimientoId. Each row is labelled from those lookups, falling back to the
 * values stored on the row. The route-sheet detail loads the sheet, its truck, driver and stops.
 * It then fetches motives, debts and item lines for all stops at once and attaches them to each
 * stop in memory.
 */
using System.Diagnostics;
using Dalbeto.Shared;
using Dalbeto.Shared.Dtos;
using Dalbeto.Shared.Helpers;
using Dalbeto.UI.Services;
using Dalbeto.Maui.Data;

namespace Dalbeto.Maui.Services;

public partial class HybridDataService : IDataService
{
    // ── Proveedores ──

    public async Task<List<ClienteProveedorListItem>> GetProveedoresAsync()
    {
        // Every local provider row becomes one list item, so an empty store gives an empty list.
        var local = await LocalDb.GetProveedoresAsync();
        // The mapping matches the one in GetProveedorAsync; a field added to the list item has to
        // be copied in both places.
        return local.Select(p => new ClienteProveedorListItem
        {
            Id = p.Id,
            RazonSocial = p.RazonSocial,
            TipoDocumento = p.TipoDocumento,
            NroDocumento = p.NroDocumento,
            CondicionIvaId = p.CondicionIvaId,
            CondicionIvaNombre = p.CondicionIvaNombre,
            Telefono = p.Telefono,
            Email = p.Email,
        }).ToList();
    }

    public async Task<ClienteProveedorListItem?> GetProveedorAsync(long id)
    {
        // The id is narrowed to int; a value outside the int range wraps and would look up a
        // different row.
        var p = await LocalDb.GetProveedorAsync((int)id);
        // A missing row returns null instead of an empty item, so callers can tell "not found"
        // from a blank provider.
        if (p is null)
            return null;
        return new ClienteProveedorListItem
        {
            Id = p.Id,
            RazonSocial = p.RazonSocial,
            TipoDocumento = p.TipoDocumento,
            NroDocumento = p.NroDocumento,
            CondicionIvaId = p.CondicionIvaId,
            CondicionIvaNombre = p.CondicionIvaNombre,
            Telefono = p.Telefono,
            Email = p.Email,
        };
    }

    // ── Artículos ──

    public async Task<List<ArticuloListItem>> GetArticulosAsync(string? search = null, bool? servicio = null)
    {
        var articulos = await LocalDb.GetArticulosAsync(search, servicio);
        // The capacity is set from the row count because exactly one item is added per article.
        var list = new List<ArticuloListItem>(articulos.Count);
        // The articles are handled in order, and each price query is awaited before the next
        // article starts. An empty article list returns an empty list and runs no price query.
        foreach (var a in articulos)
        {
            decimal? precio = null;
            // One price query per article; only the first returned price is used, and an article
            // with no prices gets a null Precio rather than zero.
            var precios = await LocalDb.GetArticuloPreciosAsync(a.Id);
            if (precios.Count > 0) precio = precios[0].Precio;
            list.Add(new ArticuloListItem
            {
                Id = a.Id,
                Codigo = a.Codigo,
                Nombre = a.Nombre,
                EsServicio = a.EsServicio,
                Precio = precio,
                IdMarca = a.IdMarca,
                MarcaNombre = a.MarcaNombre,
                IdCategoria = a.IdCategoria,
                CategoriaNombre = a.CategoriaNombre,
                EsEditable = a.EsEditable,
                Inactivo = a.Inactivo,
            });
        }
        // Items keep the order that LocalDb returned the articles in.
        return list;
    }

    public async Task<ArticuloDetalleDto?> GetArticuloDetalleAsync(long id)
    {
        // Debug.WriteLine is conditional on the DEBUG symbol, so these trace lines only appear in
        // debug builds.
        Debug.WriteLine("[DEBUG] HybridDataService.GetArticuloDetalleAsync: id=" + id);
        // Unlike the provider lookup, the id is passed as a long with no narrowing.
        var a = await LocalDb.GetArticuloAsync(id);
        // A missing article is logged and returns null before any price query runs.
        if (a is null)
        {
            Debug.WriteLine("[DEBUG] GetArticuloDetalleAsync: articulo NULL para id=" + id);
            return null;
        }
        decimal? precio = null;
        // Same rule as the list: first price if any, otherwise null.
        var precios = await LocalDb.GetArticuloPreciosAsync(id);
        if (precios.Count > 0) precio = precios[0].Precio;
        // The detail carries TipoArticulo, which the list item does not; the other fields are the
        // same as in GetArticulosAsync.
        var payload = new ArticuloDetalleDto
        {
            Id = a.Id,
            Codigo = a.Codigo,
            Nombre = a.Nombre,
            TipoArticulo = a.TipoArticulo,
            EsServicio = a.EsServicio,
            EsEditable = a.EsEditable,
            Precio = precio,
            IdMarca = a.IdMarca,
            MarcaNombre = a.MarcaNombre,
            IdCategoria = a.IdCategoria,
            CategoriaNombre = a.CategoriaNombre,
            Inactivo = a.Inactivo,
        };
        Debug.WriteLine("[DEBUG] GetArticuloDetalleAsync: retorna articulo id=" + id + " nombre=" + a.Nombre);
        return payload;
    }

    public async Task<ArticuloCreateResult?> CreateArticuloAsync(ArticuloCreateRequest request) => null;

    // ── Marcas ──

    public async Task<List<MarcaListItem>> GetMarcasAsync()
    {
        var marcas = await LocalDb.GetMarcasAsync();
        // Only Id and Nombre are copied for the list; Icono is filled only in the detail DTO from
        // GetMarcaAsync.
        return marcas.Select(m => new MarcaListItem { Id = m.Id, Nombre = m.Nombre }).ToList();
    }

    public async Task<MarcaDetalleDto?> GetMarcaAsync(long id)
    {
        var m = await LocalDb.GetMarcaAsync(id);
        // Returns null when no brand has that id.
        return m is null ? null : new MarcaDetalleDto { Id = m.Id, Nombre = m.Nombre, Icono = m.Icono };
    }

    public async Task<MarcaCreateResult?> CreateMarcaAsync(MarcaCreateRequest request) => null;

    public async Task<bool> UpdateMarcaAsync(long id, MarcaUpdateRequest request) => false;

    public async Task<Dictionary<string, string[]>?> UpdateMarcaValidationErrorsAsync(long id, MarcaUpdateRequest request) => null;

    public async Task<(bool Success, Dictionary<string, string[]>? ValidationErrors, string? ErrorMessage)> DeleteMarcaAsync(long id)
        => (false, null, null);

    // ── Categorías ──

    public async Task<List<CategoriaListItem>> GetCategoriasAsync()
    {
        var cats = await LocalDb.GetCategoriasAsync();
        // Only Id and Nombre go into the list; Descripcion and Icono are filled only by
        // GetCategoriaAsync.
        return cats.Select(c => new CategoriaListItem { Id = c.Id, Nombre = c.Nombre }).ToList();
    }

    public async Task<CategoriaDetalleDto?> GetCategoriaAsync(long id)
    {
        var c = await LocalDb.GetCategoriaAsync(id);
        // Returns null when no category has that id; otherwise it copies Descripcion and Icono as
        // well.
        return c is null ? null : new CategoriaDetalleDto { Id = c.Id, Nombre = c.Nombre, Descripcion = c.Descripcion, Icono = c.Icono };
    }

    public async Task<CategoriaCreateResult?> CreateCategoriaAsync(CategoriaCreateRequest request) => null;

    public async Task<bool> UpdateCategoriaAsync(long id, CategoriaUpdateRequest request) => false;

    public async Task<Dictionary<string, string[]>?> UpdateCategoriaValidationErrorsAsync(long id, CategoriaUpdateRequest request) => null;

    public async Task<(bool Success, Dictionary<string, string[]>? ValidationErrors, string? ErrorMessage)> DeleteCategoriaAsync(long id)
        => (false, null, null);

    // ── Tipos Artículo ──

    public async Task<List<TipoArticuloListItem>> GetTiposArticuloAsync()
    {
        var tipos = await LocalDb.GetTiposArticuloAsync();
        // Types are keyed by Tipo, not by a numeric Id; they are copied in the order LocalDb
        // returns them.
        return tipos.Select(t => new TipoArticuloListItem { Tipo = t.Tipo, Descripcion = t.Descripcion }).ToList();
    }

    // ── Movimientos ──

    public async Task<List<MovimientoListItem>> GetMovimientosAsync(
        DateTime? desde = null, DateTime? hasta = null,
        string? tipoMov = null, long? clienteId = null, string? search = null, DateTime? fechaEspecifica = null, string? tipoEspecifico = null, string? modeloFilter = null,
        long? tipoMovimientoId = null, DateTime? fechaExacta = null,
        string? serial = null)
    {
        // Si se busca por serial, filtrar por tipo de movimiento específico
        long? tipoMovIdFiltro = tipoMovimientoId;
        // All three conditions must hold. A serial search that already carries a tipoMovimientoId
        // or a modeloFilter keeps the caller's values unchanged.
        if (!string.IsNullOrEmpty(serial) && tipoMovimientoId is null && modeloFilter is null)
        {
            // The operator comes from the current session. Without one, the type filter is left as
            // the caller passed it, which is null at this point.
            var operador = await LocalDb.GetOperadorBySessionAsync();
            if (operador is not null)
            {
                var tipoMovsOp = await LocalDb.GetTiposMovimientoDeOperadorAsync(operador.Id);
                // With a serial search and no explicit type or model filter, the query is narrowed
                // to the operator's first movement type whose TipoBase is Serial; if there is no
                // session operator or no such type, the filter stays null and the search runs
                // across all types.
                tipoMovIdFiltro = tipoMovsOp.FirstOrDefault(t => t.TipoBase == Constants.TipoBase.Serial)?.IdTipoMovimiento;
            }
        }

        // No take or skip is passed, so paging is left to the defaults of the local query; the
        // total count is discarded.
        var (local, total) = await LocalDb.GetMovimientosPaginadoAsync(
            desde, hasta, tipoMov, tipoMovIdFiltro, clienteId, search, fechaEspecifica, tipoEspecifico, modeloFilter, fechaExacta: fechaExacta, serial: serial);

        // Distinct ids keep the name lookup small. Ten movements for the same customer send one
        // id.
        var clienteIds = local.Select(m => m.CliprovId).Distinct().ToList();

        // Two dictionaries come back, one for operator names and one for client and provider
        // names, both keyed by CliprovId.
        var (operadoresDict, clientesDict) = await LocalDb.GetClientesYOperadoresDictAsync(clienteIds);

        var tipoMovIds = local.Select(m => m.TipoMovimientoId).Distinct().ToList();
        // Only type ids that LocalDb resolves get an entry. Rows with an unknown type fall back to
        // their stored TipoMov text below.
        var tiposMovimientoDict = new Dictionary<long, string>();

        // One lookup per distinct type id rather than per row; ten movements sharing two types
        // cost two queries.
        foreach (var tmId in tipoMovIds)
        {
            var tipoMovimiento = await LocalDb.GetTipoMovimientoByTmIdAsync(tmId);
            if (tipoMovimiento is not null)
                tiposMovimientoDict[tmId] = tipoMovimiento.Nombre;
        }

        // Operator names win over client names, and client names win over the name stored on the
        // movement. A CliprovId found in both dictionaries therefore shows the operator name.
        var items = local.Select(m => new MovimientoListItem
        {
            Id = m.Id,
            Fecha = m.Fecha,
            TipoMovimientoId = m.TipoMovimientoId,
            TipoMovimientoNombre = tiposMovimientoDict.TryGetValue(m.TipoMovimientoId, out var tmNombre) ? tmNombre : m.TipoMov,
            TipoMovCategoria = m.TipoMov,
            TipoComprobante = m.TipoComprobante,
            LetraComprobante = m.LetraComprobante,
            PuntoVenta = m.PuntoVenta,
            Numero = m.Numero,
            CliprovId = m.CliprovId,
            ClienteNombre = operadoresDict.TryGetValue(m.CliprovId, out var opNombre)
                ? opNombre
                : clientesDict.TryGetValue(m.CliprovId, out var cpNombre)
                    ? cpNombre
                    : m.ClienteNombre,
            Total = m.Total,
            Baja = m.Baja,
        }).ToList();

        return items;
    }

    /// <summary>
    /// The paged variant returns TotalCount straight from the query, so a caller can work out the
    /// page count from it.
    /// </summary>
    public async Task<(List<MovimientoListItem> Items, int TotalCount)> GetMovimientosPaginadoAsync(
        int skip, int take,
        DateTime? desde = null, DateTime? hasta = null,
        string? tipoMov = null, long? clienteId = null, string? search = null, DateTime? fechaEspecifica = null, string? tipoEspecifico = null, string? modeloFilter = null,
        long? tipoMovimientoId = null, DateTime? fechaExacta = null,
        string? serial = null)
    {
        // Unlike GetMovimientosAsync, this overload passes take and skip and does not apply the
        // serial-to-type narrowing, so the same filters can return different rows here.
        var (local, total) = await LocalDb.GetMovimientosPaginadoAsync(
            desde, hasta, tipoMov, tipoMovimientoId, clienteId, search, fechaEspecifica, tipoEspecifico, modeloFilter, take, skip, fechaExacta, serial);

        // Names and type labels are resolved only for the rows on the current page, not for every
        // matching row.
        var clienteIds = local.Select(m => m.CliprovId).Distinct().ToList();

        var (operadoresDict, clientesDict) = await LocalDb.GetClientesYOperadoresDictAsync(clienteIds);

        var tipoMovIds = local.Select(m => m.TipoMovimientoId).Distinct().ToList();

        var tiposMovimientoDict = new Dictionary<long, string>();
        // Type names are looked up one query per distinct type, with the same fallback as in
        // GetMovimientosAsync.
        foreach (var tmId in tipoMovIds)
        {
            var tipoMovimiento = await LocalDb.GetTipoMovimientoByTmIdAsync(tmId);
            if (tipoMovimiento is not null)
                tiposMovimientoDict[tmId] = tipoMovimiento.Nombre;
        }

        // The row mapping is the same as in GetMovimientosAsync, with operator name first, then
        // client name, then the stored name. A change to one should be made in both.
        var items = local.Select(m => new MovimientoListItem
        {
            Id = m.Id,
            Fecha = m.Fecha,
            TipoMovimientoId = m.TipoMovimientoId,
            TipoMovimientoNombre = tiposMovimientoDict.TryGetValue(m.TipoMovimientoId, out var tmNombre) ? tmNombre : m.TipoMov,
            TipoMovCategoria = m.TipoMov,
            TipoComprobante = m.TipoComprobante,
            LetraComprobante = m.LetraComprobante,
            PuntoVenta = m.PuntoVenta,
            Numero = m.Numero,
            CliprovId = m.CliprovId,
            ClienteNombre = operadoresDict.TryGetValue(m.CliprovId, out var opNombre)
                ? opNombre
                : clientesDict.TryGetValue(m.CliprovId, out var cpNombre)
                    ? cpNombre
                    : m.ClienteNombre,
            Total = m.Total,
            Baja = m.Baja,
        }).ToList();

        return (items, total);
    }

    public async Task<List<Dalbeto.Shared.Dtos.CtaCteListItem>> GetCtaCteAsync(DateTime? desde = null, DateTime? hasta = null, long? clienteId = null, bool soloSaldo = true)
    {
        await Task.CompletedTask;
        return new List<CtaCteListItem>();
    }

    // ── Dashboard ──

    public async Task<Dalbeto.UI.Services.DashboardStats> GetDashboardStatsAsync()
    {
        // The three values are passed through unchanged, with no filtering or reshaping here.
        var (ventas, presupuestos, movimientosRecientes) = await LocalDb.GetDashboardStatsAsync();
        return new Dalbeto.UI.Services.DashboardStats
        {
            Ventas = ventas,
            Presupuestos = presupuestos,
            MovimientosRecientes = movimientosRecientes
        };
    }

    // ── Constructor helpers ──

    public async Task<List<RepartoMotivoListItem>> GetRepartoMotivosAsync(bool soloActivos = true)
    {
        var local = await LocalDb.GetRepartoMotivosAsync();
        // When soloActivos is true, rows marked Inactivo are dropped. When it is false, every
        // motive is returned.
        return local
            .Where(m => !soloActivos || !m.Inactivo)
            .Select(m => new RepartoMotivoListItem
            {
                Id = m.Id,
                Nombre = m.Nombre,
                Orden = m.Orden,
                EsEntrega = m.EsEntrega,
                TipoRecibo = m.TipoRecibo,
                Inactivo = m.Inactivo,
            }).ToList();
    }

    public async Task<List<EmpleadoListItem>> GetEmpleadosAsync()
    {
        var all = await LocalDb.GetAllResponsablesAsync();
        // Inactive employees are always excluded. Of the active ones, Empresa 0 is kept, and a
        // nonzero Empresa is kept only if it shares at least one bit with Choferes or Ayudantes.
        // So a value with only the Choferes bit set passes, while a nonzero value with neither bit
        // is dropped.
        return all
            .Where(e => !e.Inactivo && (e.Empresa == 0 || (e.Empresa & (int)(Constants.ResponsableEmpresa.Choferes | Constants.ResponsableEmpresa.Ayudantes)) != 0))
            .Select(e => new EmpleadoListItem
            {
                Id = e.Id,
                Nombre = e.Nombre,
                Apellido = e.Apellido,
                Empresa = e.Empresa,
                Puesto = e.Puesto,
                Inactivo = e.Inactivo,
            }).ToList();
    }

    public async Task<List<CamionListItem>> GetCamionesAsync(bool soloActivos = true)
    {
        await Task.CompletedTask;
        return new List<CamionListItem>();
    }

    public async Task<List<HojaRutaListItem>> GetHojasRutaAsync(
        long? estado = null, long? camionId = null, DateTime? desde = null, DateTime? hasta = null, int limit = 200)
    {
        // The row limit is passed to the query, and the second value in the returned tuple is
        // ignored.
        var (sqliteList, _) = await LocalDb.GetRepartosHojasRutaListadoAsync(estado, camionId, desde, hasta, limit);

        // KmRecorridos is set only when both readings exist and the end is greater than the start.
        // For example, 1200 and 1350 give 150. Equal readings, a lower end reading or a missing
        // reading give null.
        var items = sqliteList.Select(h => new HojaRutaListItem
            {
                Id = h.Id,
                IdPuesto = h.IdPuesto,
                Fecha = h.Fecha,
                CamionId = h.CamionId,
                CamionNombre = h.CamionNombre,
                ChoferId = h.ChoferId,
                ChoferNombre = h.ChoferNombre,
                Estado = h.Estado,
                KmInicio = h.KmInicio,
                KmFin = h.KmFin,
                FechaInicio = h.FechaHoraInicio,
                FechaFin = h.FechaHoraFin,
                CashReceived = h.RemitoCliente,
                KmRecorridos = (h.KmFin.HasValue && h.KmInicio.HasValue && h.KmFin.Value > h.KmInicio.Value)
                    ? h.KmFin.Value - h.KmInicio.Value
                    : null,
                Observacion = h.Observacion,
                IdMovimiento = h.IdMovimiento,
                IdMovimientoEstacionamiento = h.IdMovimientoEstacionamiento,
            }).ToList();
        return items;
    }

    public async Task<Dictionary<long, decimal>> GetRegistradoEnHojaPorMovimientoAsync(IEnumerable<long> idsMovimiento)
    {
        await Task.CompletedTask;
        return new Dictionary<long, decimal>();
    }

    public async Task<List<CuentaBancariaListItem>> GetCuentasBancariasPuntoVentaAsync()
    {
        // The accounts and the bank list are loaded separately and joined in memory through the
        // dictionary.
        var list = await LocalDb.GetCuentasBancariasPuntoVentaAsync();
        var bancos = await LocalDb.GetBancosAsync();
        // ToDictionary throws if two banks share an Id, so bank ids are expected to be unique in
        // the local store.
        var bancosDict = bancos.ToDictionary(b => b.Id, b => b.Nombre);

        // BancoNombre is null when the account has no BancoId or its id is not in the bank list.
        return list.Select(c => new CuentaBancariaListItem
        {
            Id = c.Id,
            BancoId = c.BancoId,
            BancoNombre = c.BancoId.HasValue && bancosDict.TryGetValue(c.BancoId.Value, out var banco) ? banco : null,
            Descripcion = c.Descripcion,
            NroCuenta = c.NroCuenta,
            Cbu = c.Cbu,
            Alias = c.Alias,
        }).ToList();
    }

    public async Task<List<ChequeListItem>> GetChequesPuntoVentaAsync()
    {
        // The cheques are joined to bank names the same way as the bank accounts above.
        var list = await LocalDb.GetChequesDeOperadorAsync();
        var bancos = await LocalDb.GetBancosAsync();
        // Same uniqueness requirement on bank ids as for bank accounts.
        var bancosDict = bancos.ToDictionary(b => b.Id, b => b.Nombre);

        // BancoNombre is null when the cheque has no BancoId or the id is not in the bank list.
        return list.Select(c => new ChequeListItem
        {
            Id = c.Id,
            FechaEmision = c.FechaEmision,
            FechaVencimiento = c.FechaVencimiento,
            NroCheque = c.NroCheque,
            BancoId = c.BancoId,
            BancoNombre = c.BancoId.HasValue && bancosDict.TryGetValue(c.BancoId.Value, out var banco) ? banco : null,
            Importe = c.Importe,
        }).ToList();
    }

    // ── Repartos (Hojas de Ruta) ──

    public async Task<HojaRutaDetalleDto?> GetHojaRutaAsync(long id)
    {
        // A missing sheet returns null before the truck, driver or stop queries run.
        var h = await LocalDb.GetRepartoHojaRutaAsync(id);
        if (h is null) return null;
        // Truck name comes from the camion scope; when it is not found the detail shows a null
        // name.
        var camionScope = await LocalDb.GetCamionScopeAsync(h.CamionId);
        // Driver is loaded only when the sheet has one; otherwise ChoferNombre stays null.
        var chofer = h.ChoferId.HasValue ? await LocalDb.GetResponsableAsync(h.ChoferId.Value) : null;

        var paradasLocales = await LocalDb.GetRepartoHojaRutaParadasAsync(id);
        // Logs the stop count, which helps tell a sheet that has no stops from one that failed to
        // load.
        Debug.WriteLine("[DEBUG] GetHojaRutaAsync hoja=" + id + " paradas=" + paradasLocales.Count);

        // All stop ids are gathered first so debts and lines are fetched in two batched queries
        // instead of one per stop.
        var ids = paradasLocales.Select(p => p.Id).ToList();
        // All motives are loaded with no active filter, so a stop that refers to an inactive
        // motive still shows its name.
        var motivosLocal = await LocalDb.GetRepartoMotivosAsync();
        var deudaLocal = await LocalDb.GetRepartoHojaRutaParadaDeudasAsync(ids);
        var rengs = await LocalDb.GetRepartoHojaRutaParadaRenglonesAsync(ids);

        // Stops keep the order LocalDb returns them in. For each stop, the motive name is found by
        // a linear search, and a stop whose IdMotivo matches no motive gets null. Debts are
        // filtered by IdParada and sorted by due date, with undated debts last through
        // DateTime.MaxValue. Item lines are filtered by IdParada and keep their query order.
        var paradasLora = paradasLocales.Select(p => new HojaRutaParadaLite
        {
            Id = p.Id,
            IdHojaRuta = p.IdHojaRuta,
            IdMovimiento = p.IdMovimiento,
            Orden = p.Orden,
            Estado = p.Estado,
            IdMotivo = p.IdMotivo,
            MotivoNombre = motivosLocal.FirstOrDefault(m => m.Id == p.IdMotivo)?.Nombre,
            FechaHora = p.FechaHora,
            ReceptorNombre = p.ReceptorNombre,
            ReceptorDocumento = p.ReceptorDocumento,
            Latitud = p.Latitud,
            Longitud = p.Longitud,
            FotoUrl = p.FotoUrl,
            Observacion = p.Observacion,
            IdCliprov = p.IdCliprov,
            ClienteNombre = p.ClienteNombre,
            Direccion = p.Direccion,
            Localidad = p.Localidad,
            Telefono = p.Telefono,
            ClienteLatitud = p.ClienteLatitud,
            ClienteLongitud = p.ClienteLongitud,
            Comprobante = p.Comprobante,
            Total = p.Total,
            IdMovimientoCobro = p.IdMovimientoCobro,
            ImporteCobrado = p.ImporteCobrado,
            SaldoPendiente = p.SaldoPendiente,
            SaldoCuentaCorriente = p.SaldoCuentaCorriente,
            DeudasEnMomentoRegistro = deudaLocal.Where(d => d.IdParada == p.Id)
                .OrderBy(d => d.FechaVencimiento ?? DateTime.MaxValue)
                .Select(d => new HojaRutaParadaDeudaLite
                {
                    IdMovimiento = d.IdMovimiento,
                    IdCliprov = d.IdCliprov,
                    Comprobante = d.Comprobante,
                    Fecha = d.Fecha,
                    FechaVencimiento = d.FechaVencimiento,
                    Saldo = d.Saldo,
                })
                .ToList(),
            Renglones = rengs
                .Where(r => r.IdParada == p.Id)
                .Select(r => new HojaRutaParadaRenglonLite
                {
                    Id = r.Id,
                    IdParada = r.IdParada,
                    IdRenglon = r.IdRenglon,
                    IdArticulo = r.IdArticulo,
                    Descripcion = r.Descripcion,
                    CantidadPedida = r.CantidadPedida,
                    CantidadEntregada = r.CantidadEntregada,
                    IdMotivo = r.IdMotivo,
                    Observacion = r.Observacion,
                })
                .ToList(),
        }).ToList();

        // The driver name joins Nombre and Apellido with a space and trims the result, so an empty
        // Apellido leaves no trailing space. CamionNombre is null when no truck scope was found.
        return new HojaRutaDetalleDto
        {
            Id = h.Id,
            Fecha = h.Fecha,
            CamionId = h.CamionId,
            CamionNombre = camionScope?.Nombre,
            ChoferId = h.ChoferId,
            ChoferNombre = chofer == null ? null : string.Format("{0} {1}", chofer.Nombre, chofer.Apellido).Trim(),
            Estado = h.Estado,
            KmInicio = h.KmInicio,
            KmFin = h.KmFin,
            FechaInicio = h.FechaHoraInicio,
            FechaFin = h.FechaHoraFin,
            CashReceived = h.RemitoCliente,
            Observacion = h.Observacion,
            IdMovimiento = h.IdMovimiento,
            IdMovimientoEstacionamiento = h.IdMovimientoEstacionamiento,
            Paradas = paradasLora,
        };
    }

    public async Task SaveHojaRutaParadaRenglonesAsync(long idParada, IEnumerable<ParadaRenglonDto> renglones)
    {
        await Task.CompletedTask;
    }
}
