/*
 * JSON shapes the sync reads from the server: one class per table, a whole delivery-route
 * snapshot, and the ids returned after posting a movimiento. Most fields are nullable, so an
 * absent field stays null and is not confused with zero. Fields declared non-nullable take 0 or
 * false when absent. Several classes only extend a DTO from Dalbeto.Shared, some adding Baja, so
 * the sync keeps its own type while the columns follow the shared model.
 */
using Dalbeto.Shared.Models.DTOs;
namespace Dalbeto.Maui.Data;

// Filas que SyncManager lee de api/sync/{tabla} (y de los pocos endpoints que baja enteros).
// JsonOptions no distingue mayúsculas, así que los nombres camelCase del servidor caen en estas
// propiedades. Baja marca una fila dada de baja en el servidor.

public class LookupDtoSync
{
    /// <summary>
    /// Only Id is a plain value. LegacyId, Numero and TipoAfip are optional, so a row that sends
    /// just an id and a name still reads.
    /// </summary>
    public long Id { get; set; }
    public long? LegacyId { get; set; }
    public string? Nombre { get; set; }
    public long? Numero { get; set; }
    public long? TipoAfip { get; set; }
    public bool? Baja { get; set; }
}

public class ArticuloDtoSync
{
    /// <summary>
    /// Every field but Id is nullable. A missing Precio, Costo or Stock reads as null, distinct
    /// from 0, so whoever copies it must choose the fallback.
    /// </summary>
    public long Id { get; set; }
    public string? Codigo { get; set; }
    public string? Nombre { get; set; }
    public decimal? Precio { get; set; }
    public decimal? Costo { get; set; }
    public decimal? Stock { get; set; }
    public long? IdGrupo { get; set; }
    public long? IdRubro { get; set; }
    public long? IdIva { get; set; }
    public long? IdMoneda { get; set; }
    public string? Imagen { get; set; }
    public string? Observacion { get; set; }
    /// <summary>
    /// Oferta and PrecioOferta arrive independently; nothing here requires a PrecioOferta when
    /// Oferta is true.
    /// </summary>
    public bool? Oferta { get; set; }
    public decimal? PrecioOferta { get; set; }
    public bool? Destacado { get; set; }
    public bool? Variable { get; set; }
    public bool? NoDescontarStock { get; set; }
    public bool? Baja { get; set; }
}

public class StockDtoSync
{
    public long Id { get; set; }
    public long? IdArticulo { get; set; }
    public long? IdDeposito { get; set; }
    /// <summary>
    /// Unlike the other amounts, Stock is not nullable: a row without it reads as 0 instead of
    /// null. This class has no Baja.
    /// </summary>
    public decimal Stock { get; set; }
}

public class ClienteDtoSync
{
    public long Id { get; set; }
    public string? Codigo { get; set; }
    public string? Nombre { get; set; }
    public long? NroDocumento { get; set; }
    public long? IdTipoDoc { get; set; }
    public long? IdContribuyente { get; set; }
    public long? TipoCliente { get; set; }
    public string? Telefono { get; set; }
    public string? Email { get; set; }
    public string? Direccion { get; set; }
    public long? IdProvincia { get; set; }
    public string? Localidad { get; set; }
    public string? Cp { get; set; }
    public long? IdListaPrecios { get; set; }
    public bool? UtilizaArticulosARetirar { get; set; }
    public bool? Baja { get; set; }
}

/// <summary>
/// Declares nothing of its own, so the sync reads exactly the fields of the shared
/// GrupoArticuloDto; RubroArticuloDtoSync below does the same.
/// </summary>
public class GrupoArticuloDtoSync : GrupoArticuloDto
{
}

public class RubroArticuloDtoSync : RubroArticuloDto
{
}

public class ListaPrecioSimpleDto
{
    public long Id { get; set; }
    public long? Numero { get; set; }
    public string? Nombre { get; set; }
    /// <summary>
    /// Nullable here while LocalListaPrecio.Porcentaje is not, so copying a row needs a fallback
    /// for a missing value.
    /// </summary>
    public decimal? Porcentaje { get; set; }
    public bool? Baja { get; set; }
}

public class PrecioDtoSync
{
    public long Id { get; set; }
    public long? IdArticulo { get; set; }
    public long? IdListaPrecios { get; set; }
    public decimal? Precio { get; set; }
    public long? IdMoneda { get; set; }
    public bool? Baja { get; set; }
}

public class ArticuloRetDtoSync
{
    public long Id { get; set; }
    /// <summary>
    /// IdArticulo and IdRetencion are non-nullable. If either is absent it reads as 0, and nothing
    /// here tells that apart from a real 0.
    /// </summary>
    public long IdArticulo { get; set; }
    public long IdRetencion { get; set; }
    public decimal? Porcentaje { get; set; }
}

public class ArticuloComponenteDtoSync
{
    public long Id { get; set; }
    /// <summary>
    /// The parent and component article ids are plain longs and read as 0 when absent; only
    /// Cantidad may be null.
    /// </summary>
    public long IdArticuloPadre { get; set; }
    public long IdArticuloComponente { get; set; }
    public decimal? Cantidad { get; set; }
    public bool? Baja { get; set; }
}

public class ArticuloOfertaDtoSync
{
    public long Id { get; set; }
    public long IdArticulo { get; set; }
    public decimal? CantidadMinima { get; set; }
    public decimal? Descuento { get; set; }
    public bool? TodasListas { get; set; }
    public bool? Baja { get; set; }
}

public class ArticuloOfertaListaDtoSync
{
    public long Id { get; set; }
    /// <summary>
    /// IdOferta and IdListaPrecios are plain longs, so a row always carries a pair, with 0 on a
    /// missing side.
    /// </summary>
    public long IdOferta { get; set; }
    public long IdListaPrecios { get; set; }
    public bool? Baja { get; set; }
}

public class ArticuloRetirarDtoSync
{
    public long Id { get; set; }
    public long Empresa { get; set; }
    public long IdCliprov { get; set; }
    public long IdArticulo { get; set; }
    /// <summary>
    /// Cantidad is a plain decimal, so a missing quantity reads as 0. This row carries no Baja.
    /// </summary>
    public decimal Cantidad { get; set; }
}

public class CliprovRetDtoSync
{
    public long Id { get; set; }
    public long IdCliprov { get; set; }
    public long IdImpuesto { get; set; }
    /// <summary>
    /// SeCobra is text, not a flag; UpdateLocalEntitiesFromPutDataAsync also copies seCobra as a
    /// string.
    /// </summary>
    public string? SeCobra { get; set; }
    public decimal? Porcentaje { get; set; }
}

public class CliprovVenDtoSync
{
    public long Id { get; set; }
    public long IdCliprov { get; set; }
    public long IdVendedor { get; set; }
}

public class TipoContribuyenteDtoSync
{
    public long Id { get; set; }
    public long? LegacyId { get; set; }
    public string? Nombre { get; set; }
    public string? Tipo { get; set; }
    public bool? Baja { get; set; }
}

public class TipoCliprovDtoSync
{
    public long Id { get; set; }
    public long? LegacyId { get; set; }
    public string? Nombre { get; set; }
    public bool? Baja { get; set; }
}

/// <summary>
/// Adds only Baja to the shared TipoMovimientoDto. MediosPago, TiposPago, Moneda, Cotizacion,
/// Impuesto and CategoriaUsuario below follow the same pattern.
/// </summary>
public class TipoMovimientoDtoSync : TipoMovimientoDto
{
    public bool? Baja { get; set; }
}

public class TarjetaDtoSync
{
    public long Id { get; set; }
    public string? Nombre { get; set; }
    public bool? Baja { get; set; }
}

public class CuponTarjetaDtoSync
{
    public long Id { get; set; }
    public string? Nombre { get; set; }
    public string? NroCupon { get; set; }
    public string? NroLote { get; set; }
    public decimal? Importe { get; set; }
    public DateTime? Fecha { get; set; }
    public string? Tipo { get; set; }
    public string? Letra { get; set; }
    /// <summary>
    /// Pv and Numero are decimals here, whereas MovimientoDtoSync types the same pair as int?.
    /// </summary>
    public decimal? Pv { get; set; }
    public decimal? Numero { get; set; }
    public string? NombreCliprov { get; set; }
    /// <summary>
    /// Estado is a nullable bool here, while MovimientoDtoSync sends Estado as text.
    /// </summary>
    public bool? Estado { get; set; }
    public bool? Baja { get; set; }
}

public class MediosPagoDtoSync : MediosPagoDto
{
    public bool? Baja { get; set; }
}

public class TiposPagoDtoSync : TiposPagoDto
{
    public bool? Baja { get; set; }
}

public class AccionPagoDtoSync
{
    public long Id { get; set; }
    public string? Nombre { get; set; }
}

public class VendedorDtoSync
{
    public long Id { get; set; }
    public string? Codigo { get; set; }
    public string? Nombre { get; set; }
    public bool? Baja { get; set; }
}

public class ReportePvDtoSync
{
    /// <summary>
    /// This class has no Id. IdPuesto and IdTipoMovimiento are its only identifying fields, and
    /// both read as 0 when absent.
    /// </summary>
    public long IdPuesto { get; set; }
    public long IdTipoMovimiento { get; set; }
    public string? NombreReporte { get; set; }
    public bool? Baja { get; set; }
}

public class ModeloControladorDtoSync
{
    public long Id { get; set; }
    public long? IdMarca { get; set; }
    public string? Nombre { get; set; }
    public bool? Baja { get; set; }
}

public class MonedaDtoSync : MonedaDto
{
    public bool? Baja { get; set; }
}

public class CotizacionDtoSync : CotizacionDto
{
    public bool? Baja { get; set; }
}

public class AgrupadorCajaDtoSync : AgrupadorCajaDto
{
}

public class BancoDtoSync
{
    public long Id { get; set; }
    public string? Nombre { get; set; }
}

public class CuentaBancariaDtoSync : CuentaBancariaDto
{
}

public class CajaDtoSync : CajaDto
{
}

public class ImpuestoDtoSync : ImpuestoDto
{
    public bool? Baja { get; set; }
}

public class OperadorDtoSync
{
    public long Id { get; set; }
    public string? Nombre { get; set; }
    public string? Clave { get; set; }
    /// <summary>
    /// Categoria is nullable, so a missing category (null) stays distinct from category 0, which
    /// LocalCategoriaUsuario keeps as a real row.
    /// </summary>
    public long? Categoria { get; set; }
    public string? CategoriaNombre { get; set; }
    public long? IdCliente { get; set; }
    public long? IdListaPrecios { get; set; }
    public long? IdPv { get; set; }
    public long? IdDeposito { get; set; }
    public long? IdMoneda { get; set; }
    public long? IdMovimientoAsociado { get; set; }
    public string? Tema { get; set; }
    public bool? Baja { get; set; }
}

public class CategoriaUsuarioDtoSync : CategoriaUsuarioDto
{
    public bool? Baja { get; set; }
}

public class GpermisoDtoSync
{
    public long Id { get; set; }
    public long Numero { get; set; }
    public string? Nombre { get; set; }
}

public class ListaPermisoDtoSync
{
    public long Id { get; set; }
    public long Grupo { get; set; }
    public long Numero { get; set; }
    public string? Nombre { get; set; }
}

public class PermisoDtoSync
{
    public long Id { get; set; }
    public long Usuario { get; set; }
    /// <summary>
    /// Only Empresa is nullable. Usuario, Categoria, Grupo and Numero read as 0 when absent, and
    /// Permiso is free text.
    /// </summary>
    public long? Empresa { get; set; }
    public long Categoria { get; set; }
    public long Grupo { get; set; }
    public long Numero { get; set; }
    public string? Permiso { get; set; }
}

public class MesaPisoDtoSync
{
    public long Id { get; set; }
    public string? Nombre { get; set; }
    public int? Ancho { get; set; }
    public int? Alto { get; set; }
    public string? Color { get; set; }
    public bool? Baja { get; set; }
}

public class MesaDtoSync
{
    public long Id { get; set; }
    /// <summary>
    /// Numero is a string here, unlike the numeric Numero fields elsewhere. The layout values
    /// (position, size, rotation) are nullable ints.
    /// </summary>
    public string? Numero { get; set; }
    public long? IdPiso { get; set; }
    public int? PosicionX { get; set; }
    public int? PosicionY { get; set; }
    public int? Ancho { get; set; }
    public int? Alto { get; set; }
    public string? Forma { get; set; }
    public int? Capacidad { get; set; }
    public int? Rotacion { get; set; }
    public string? Color { get; set; }
    public long? IdArticuloReserva { get; set; }
    public bool? AdmiteReservas { get; set; }
    public bool? Baja { get; set; }
}

public class MovimientoDtoSync
{
    public long Id { get; set; }
    public DateTime? Fecha { get; set; }
    public long? IdTipoMov { get; set; }
    public string? TipoMov { get; set; }
    public string? Tipo { get; set; }
    public string? Letra { get; set; }
    /// <summary>
    /// Pv and Numero are int? here; the comprobante's type and letter come separately as Tipo and
    /// Letra.
    /// </summary>
    public int? Pv { get; set; }
    public int? Numero { get; set; }
    public string? NombreComprobante { get; set; }
    public long? IdCliProv { get; set; }
    public string? Nombre { get; set; }
    public decimal? Total { get; set; }
    public decimal? Neto { get; set; }
    public decimal? Impuestos { get; set; }
    public decimal? Exento { get; set; }
    public decimal? Costo { get; set; }
    public string? Estado { get; set; }
    public string? Cae { get; set; }
    /// <summary>Como la manda el servidor (yyyyMMdd); ver ParseFechaVtoCae.</summary>
    public string? FechaVtoCae { get; set; }
    public long? Caja { get; set; }
    public string? Observacion { get; set; }
    public string? OpeNombre { get; set; }
    public bool? Baja { get; set; }
}

/// <summary>
/// All amounts are nullable, including Precio, Descuento, PrecioDescuento and Neto; none is
/// computed from the others here.
/// </summary>
public class RenglonSyncDto
{
    public long Id { get; set; }
    public long? IdMovimiento { get; set; }
    public long? IdArticulo { get; set; }
    public string? Descripcion { get; set; }
    public decimal? Cantidad { get; set; }
    public decimal? Precio { get; set; }
    public decimal? Costo { get; set; }
    public decimal? Descuento { get; set; }
    public decimal? PrecioDescuento { get; set; }
    public decimal? Neto { get; set; }
    public long? IdIva { get; set; }
    public long? IdDeposito { get; set; }
    public bool? Baja { get; set; }
}

public class PagoMovimientoSyncDto
{
    public long Id { get; set; }
    public long? IdMovimiento { get; set; }
    public long? IdTipoPago { get; set; }
    public string? TipoPagoNombre { get; set; }
    public decimal? Importe { get; set; }
    /// <summary>
    /// ImporteOriginal and Cotizacion arrive beside Importe as sent; this class derives none of
    /// them from the others.
    /// </summary>
    public decimal? ImporteOriginal { get; set; }
    public decimal? Cotizacion { get; set; }
    public bool? Baja { get; set; }
}

public class MovimientoImpuestoSyncDto
{
    public long Id { get; set; }
    public long? IdMovimiento { get; set; }
    public long? IdImpuesto { get; set; }
    public decimal? Neto { get; set; }
    public decimal? Importe { get; set; }
    public bool? Baja { get; set; }
}

public class CtaCteSyncDtoSync : CtaCteSyncDto
{
}

public class EstacionamientoDtoSync
{
    public long Id { get; set; }
    public DateTime? Fecha { get; set; }
    /// <summary>
    /// Fecha and Patente are optional. TipoVehiculo arrives as text rather than as an id.
    /// </summary>
    public string? Patente { get; set; }
    public long? IdArticuloVariacion { get; set; }
    public string? TipoVehiculo { get; set; }
    public bool? Baja { get; set; }
}

public class EstacionamientoTipoVehiculoDtoSync
{
    public long Id { get; set; }
    public string? Nombre { get; set; }
    public bool? Baja { get; set; }
}

public class EstacionamientoTarifaDtoSync
{
    public long Id { get; set; }
    public long IdArticulo { get; set; }
    /// <summary>
    /// PrecioBajadaBandera and MinutosMinimo are both optional, so a tariff row may carry neither.
    /// </summary>
    public decimal? PrecioBajadaBandera { get; set; }
    public int? MinutosMinimo { get; set; }
    public bool? Baja { get; set; }
}

/// <summary>Respuesta de api/sync/reparto: la hoja de ruta completa de una vez.</summary>
public class RepartoSnapshotDto
{
    /// <summary>
    /// Each list is nullable and has no initializer. A section left out of the reply reads as null,
    /// not as an empty list, so callers must check before iterating.
    /// </summary>
    public List<RepartoHojaDtoSync>? Hojas { get; set; }
    public List<RepartoParadaDtoSync>? Paradas { get; set; }
    public List<RepartoParadaRenglonDtoSync>? Renglones { get; set; }
    public List<RepartoParadaDeudaDtoSync>? Deuda { get; set; }
    public List<RepartoMotivoDtoSync>? Motivos { get; set; }
}

public class RepartoHojaDtoSync
{
    public long Id { get; set; }
    public DateTime? Fecha { get; set; }
    public long? Pv { get; set; }
    public long? Numero { get; set; }
    public string? Observacion { get; set; }
    public long? IdOperador { get; set; }
    /// <summary>
    /// Estado is text. FechaSalida and FechaRegreso stay null when the server leaves them out.
    /// </summary>
    public string? Estado { get; set; }
    public DateTime? FechaSalida { get; set; }
    public DateTime? FechaRegreso { get; set; }
    public string? ObservacionCierre { get; set; }
}

public class RepartoParadaDtoSync
{
    public long Id { get; set; }
    /// <summary>
    /// IdHojaRuta is a plain long, so a stop always carries one, 0 if absent; IdMovimiento and
    /// IdCliprov may be null.
    /// </summary>
    public long IdHojaRuta { get; set; }
    public long? IdMovimiento { get; set; }
    public int Orden { get; set; }
    public string? Estado { get; set; }
    public long? IdMotivo { get; set; }
    public DateTime? FechaHora { get; set; }
    public string? ReceptorNombre { get; set; }
    public string? ReceptorDocumento { get; set; }
    /// <summary>
    /// Latitud/Longitud sit on the stop, and ClienteLatitud/ClienteLongitud on its customer; all
    /// four are nullable.
    /// </summary>
    public decimal? Latitud { get; set; }
    public decimal? Longitud { get; set; }
    public string? FotoUrl { get; set; }
    public string? Observacion { get; set; }
    public long? IdCliprov { get; set; }
    public string? ClienteNombre { get; set; }
    public string? Direccion { get; set; }
    public string? Localidad { get; set; }
    public string? Telefono { get; set; }
    public decimal? ClienteLatitud { get; set; }
    public decimal? ClienteLongitud { get; set; }
    public string? Comprobante { get; set; }
    public decimal? Total { get; set; }
    public long? IdMovimientoCobro { get; set; }
    public decimal? ImporteCobrado { get; set; }
    /// <summary>
    /// SaldoPendiente and SaldoCuentaCorriente are plain decimals and read as 0 when absent, unlike
    /// the nullable Total and ImporteCobrado.
    /// </summary>
    public decimal SaldoPendiente { get; set; }
    public decimal SaldoCuentaCorriente { get; set; }
}

public class RepartoParadaRenglonDtoSync
{
    public long Id { get; set; }
    public long IdParada { get; set; }
    public long IdRenglon { get; set; }
    public long? IdArticulo { get; set; }
    public string? Descripcion { get; set; }
    /// <summary>
    /// CantidadPedida and CantidadEntregada arrive separately and both may be null; no difference
    /// between them is computed here.
    /// </summary>
    public decimal? CantidadPedida { get; set; }
    public decimal? CantidadEntregada { get; set; }
    public long? IdMotivo { get; set; }
    public string? Observacion { get; set; }
}

public class RepartoParadaDeudaDtoSync
{
    /// <summary>
    /// A debt row has no Id: IdParada and IdMovimiento are its identifying fields. Saldo reads as 0
    /// when absent.
    /// </summary>
    public long IdParada { get; set; }
    public long IdMovimiento { get; set; }
    public long IdCliprov { get; set; }
    public string? Comprobante { get; set; }
    public DateTime? Fecha { get; set; }
    public DateTime? FechaVencimiento { get; set; }
    public decimal Saldo { get; set; }
}

public class RepartoMotivoDtoSync
{
    public long Id { get; set; }
    public string? Nombre { get; set; }
    /// <summary>
    /// AplicaA is free text and Orden may be null; nothing here restricts either.
    /// </summary>
    public string? AplicaA { get; set; }
    public int? Orden { get; set; }
}

/// <summary>
/// Respuesta del POST api/Movimientos: el id del movimiento y los ids que el servidor dio a sus
/// renglones y pagos (en el orden enviado) y a sus impuestos (uno por impuesto).
/// </summary>
public class IdResponse
{
    /// <summary>
    /// Every member is nullable, so a reply that lacks a list reads as null. Example: if three
    /// renglones are sent and RenglonIds is [71, 72, 73], the first gets 71, the second 72 and the
    /// third 73.
    /// </summary>
    public long? Id { get; set; }
    public List<long>? RenglonIds { get; set; }
    public List<long>? PagoIds { get; set; }
    public List<IdResponseImpuesto>? ImpuestosMov { get; set; }
}

public class IdResponseImpuesto
{
    /// <summary>
    /// Id is the server's id for the movimiento's tax row, and IdImpuesto says which tax it is. A
    /// reply can therefore be matched by tax rather than by position.
    /// </summary>
    public long Id { get; set; }
    public long? IdImpuesto { get; set; }
}
