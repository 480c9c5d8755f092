/*
 * Keeps customers and suppliers locally, along with rows linked to them by CliprovId: retentions,
 * agreed pickup items and assigned sellers. EsCliente and EsProveedor are independent booleans, so
 * one record can be flagged as both, either or neither.
 */
namespace Dalbeto.Maui.Data;

public class LocalCliProv
{
    public long Id { get; set; }
    public string Codigo { get; set; } = "";
    public string Nombre { get; set; } = "";
    public string? NroDocumento { get; set; }
    public long? TipoDocumentoId { get; set; }
    public long? TipoContribuyenteId { get; set; }
    public long? TipoCliprovId { get; set; }
    public string? Telefono { get; set; }
    public string? Email { get; set; }
    public string? Direccion { get; set; }
    public long? ProvinciaId { get; set; }
    public string? Localidad { get; set; }
    public string? CodigoPostal { get; set; }
    public long? ListaPrecioId { get; set; }
    public long? VendedorId { get; set; }
    public decimal? LimiteCredito { get; set; }
    /// <summary>
    /// Activo starts true on construction, while EsCliente and EsProveedor start false and must be
    /// set explicitly.
    /// </summary>
    public bool Activo { get; set; } = true;
    public bool EsCliente { get; set; }
    public bool EsProveedor { get; set; }
    public bool UtilizaArticulosARetirar { get; set; }
    public DateTime LastSyncAt { get; set; }
}

public class LocalCliprovRet
{
    public long Id { get; set; }
    public long CliprovId { get; set; }
    public long ImpuestoId { get; set; }
    /// <summary>
    /// SeCobra is a free string, not a bool, so this type does not limit its values.
    /// </summary>
    public string? SeCobra { get; set; }
    public decimal? Porcentaje { get; set; }
    public DateTime LastSyncAt { get; set; }
}

/// <summary>
/// Articulos acordados con el cliente (lista de retiros).
/// El movimiento se crea al retirar (renglones que cumplen la cantidad acordada).
/// </summary>
public class LocalArticuloRetirar
{
    public long Id { get; set; }
    public long? ServerId { get; set; }          // ID en servidor, null si solo local
    /// <summary>
    /// Empresa is a required long, unlike the nullable Empresa on LocalPermiso, so every pickup row
    /// carries a value, which is 0 if never set.
    /// </summary>
    public long Empresa { get; set; }
    public long CliprovId { get; set; }
    public long ArticuloId { get; set; }
    /// <summary>
    /// Cantidad is a decimal, so fractional agreed quantities can be stored.
    /// </summary>
    public decimal Cantidad { get; set; }
    public DateTime LastSyncAt { get; set; }
}

public class LocalCliprovVen
{
    public long Id { get; set; }
    public long CliprovId { get; set; }
    public long VendedorId { get; set; }
    public DateTime LastSyncAt { get; set; }
}
