/*
 * Keeps a local copy of the article catalog plus rows tied to an article: attributes,
 * attribute-detail variants, images and retentions. The child classes point back through a plain
 * ArticuloId value and have no navigation properties, so related rows are matched by ID. Every
 * class carries a non-nullable LastSyncAt, which is DateTime.MinValue on a new instance until it
 * is set.
 */
namespace Dalbeto.Maui.Data;

public class LocalArticulo
{
    public long Id { get; set; } // ID del servidor = PK local
    public string Codigo { get; set; } = "";
    public string Descripcion { get; set; } = "";
    public decimal Precio { get; set; }
    public long? GrupoId { get; set; }
    public long? RubroId { get; set; }
    public decimal Stock { get; set; }
    public string? CodigoBarras { get; set; }
    public long? IdIva { get; set; }
    public decimal? IvaPorc { get; set; }
    public decimal? Costo { get; set; }
    public string? UnidadMedida { get; set; }
    public string? Imagen { get; set; }
    public bool Oferta { get; set; }
    /// <summary>
    /// PrecioOferta is nullable and separate from the Oferta flag, so this type does not force an
    /// offer price when Oferta is true.
    /// </summary>
    public decimal? PrecioOferta { get; set; }
    public bool Destacado { get; set; }
    public bool Variable { get; set; }
    /// <summary>
    /// A newly constructed article has Activo set to true unless the caller sets it otherwise.
    /// </summary>
    public bool Activo { get; set; } = true;
    public long? IdMoneda { get; set; }
    public string? Observacion { get; set; }
    public bool NoDescontarStock { get; set; }
    public DateTime LastSyncAt { get; set; }
}

public class LocalArticuloAtributo
{
    public long Id { get; set; }
    public long ArticuloId { get; set; }
    public long AtributoId { get; set; }
    public DateTime LastSyncAt { get; set; }
}

public class LocalArticuloDetalleAtributo
{
    public long Id { get; set; }
    public long ArticuloId { get; set; }
    public long AtributoDetalleId { get; set; }
    /// <summary>
    /// Precio, Stock and CodigoBarras are nullable here, so a variant row may leave them unset,
    /// unlike the required Precio and Stock on LocalArticulo.
    /// </summary>
    public decimal? Precio { get; set; }
    public decimal? Stock { get; set; }
    public string? CodigoBarras { get; set; }
    public DateTime LastSyncAt { get; set; }
}

public class LocalArticuloImagen
{
    public long Id { get; set; }
    public long ArticuloId { get; set; }
    public string? Url { get; set; }
    /// <summary>
    /// Orden is a plain int, so images whose order is never set all share 0.
    /// </summary>
    public int Orden { get; set; }
    public DateTime LastSyncAt { get; set; }
}

public class LocalArticuloRet
{
    public long Id { get; set; }
    public long ArticuloId { get; set; }
    public long RetencionId { get; set; }
    public decimal? Porcentaje { get; set; }
    public DateTime LastSyncAt { get; set; }
}
