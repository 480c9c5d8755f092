/*
 * Entity classes for the device's local copy of reference catalogs. Each is keyed by a long Id and
 * stamped with LastSyncAt. Required text columns start as empty strings, so a new row never
 * carries null there; optional ones stay nullable. Every class except LocalDatosComercio has an
 * Activo flag.
 */
namespace Dalbeto.Maui.Data;

// Catálogos que LocalDbContext mapea y SyncManager llena desde api/sync.

public class LocalAgrupadorCaja
{
    public long Id { get; set; }
    public string Nombre { get; set; } = "";
    public string? Transporte { get; set; }
    /// <summary>
    /// Starts true, so a row built without setting it counts as active.
    /// </summary>
    public bool Activo { get; set; } = true;
    /// <summary>
    /// Stays at DateTime.MinValue, the default, until something assigns it.
    /// </summary>
    public DateTime LastSyncAt { get; set; }
}

public class LocalAtributo
{
    public long Id { get; set; }
    public string Descripcion { get; set; } = "";
    public bool Activo { get; set; } = true;
    public DateTime LastSyncAt { get; set; }
}

public class LocalBanco
{
    public long Id { get; set; }
    public string Descripcion { get; set; } = "";
    public bool Activo { get; set; } = true;
    public DateTime LastSyncAt { get; set; }
}

public class LocalCategoriaUsuario
{
    /// <summary>
    /// The server's id, stored as given: category 0 (vendedor) is a real row, so the database
    /// must not take 0 as "generate one".
    /// </summary>
    [System.ComponentModel.DataAnnotations.Schema.DatabaseGenerated(System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedOption.None)]
    public long Id { get; set; }
    public string Nombre { get; set; } = "";
    public bool Activo { get; set; } = true;
    public DateTime LastSyncAt { get; set; }
}

/// <summary>
/// Keeps the whole business record as one JSON string rather than as columns, and has no Activo
/// flag. Json may be null, and readers must parse it themselves.
/// </summary>
public class LocalDatosComercio
{
    public long Id { get; set; }
    public string? Json { get; set; }
    public DateTime LastSyncAt { get; set; }
}

public class LocalDeposito
{
    public long Id { get; set; }
    public string Descripcion { get; set; } = "";
    public bool Activo { get; set; } = true;
    public DateTime LastSyncAt { get; set; }
}

public class LocalListaPrecio
{
    public long Id { get; set; }
    public string Descripcion { get; set; } = "";
    public long? Numero { get; set; }
    /// <summary>
    /// A plain decimal with no range checked here; it is 0 until set.
    /// </summary>
    public decimal Porcentaje { get; set; }
    public bool Activo { get; set; } = true;
    public DateTime LastSyncAt { get; set; }
}

public class LocalMedioPago
{
    public long Id { get; set; }
    public string Descripcion { get; set; } = "";
    public long? IdCategoria { get; set; }
    public string? Imagen { get; set; }
    public bool Activo { get; set; } = true;
    public DateTime LastSyncAt { get; set; }
}

public class LocalMoneda
{
    public long Id { get; set; }
    public string Descripcion { get; set; } = "";
    public string? Simbolo { get; set; }
    public string? Imagen { get; set; }
    public bool Activo { get; set; } = true;
    public DateTime LastSyncAt { get; set; }
}

public class LocalRubroArticulo
{
    public long Id { get; set; }
    /// <summary>
    /// GrupoNombre is stored beside GrupoId, so a rubro's group name can be read without a join.
    /// Nothing in this class keeps the two in step.
    /// </summary>
    public long? GrupoId { get; set; }
    public string Descripcion { get; set; } = "";
    public string? Imagen { get; set; }
    public string? GrupoNombre { get; set; }
    public bool Activo { get; set; } = true;
    public DateTime LastSyncAt { get; set; }
}

public class LocalTarjeta
{
    public long Id { get; set; }
    public string Descripcion { get; set; } = "";
    public bool Activo { get; set; } = true;
    public DateTime LastSyncAt { get; set; }
}

public class LocalVendedor
{
    public long Id { get; set; }
    /// <summary>
    /// Codigo is optional, while Nombre always holds a value, at least the empty string.
    /// </summary>
    public string? Codigo { get; set; }
    public string Nombre { get; set; } = "";
    public bool Activo { get; set; } = true;
    public DateTime LastSyncAt { get; set; }
}
