/*
 * Holds local copies of operators, permission groups and lists, per-user permissions, sales
 * points, controller brands and models, tasks, and customer/supplier types. Each class is a flat
 * row linked to others by plain long values, such as LocalModeloControlador.MarcaId or the Grupo
 * and Numero pair on LocalPermiso. All of them carry a LastSyncAt stamp.
 */
namespace Dalbeto.Maui.Data;

// ------------- Operadores -------------

public class LocalOperador
{
    public long Id { get; set; }
    public string Nombre { get; set; } = "";
    /// <summary>
    /// Clave is nullable, so an operator may be stored with no value for it.
    /// </summary>
    public string? Clave { get; set; }
    public long? Categoria { get; set; }
    public string? CategoriaNombre { get; set; }
    public long? IdCliente { get; set; }
    public long? IdListaPrecios { get; set; }
    public long? IdPv { get; set; }
    public long? IdDeposito { get; set; }
    public long? IdMoneda { get; set; }
    public long? IdMovimientoAsociado { get; set; }
    public string? Tema { get; set; }
    public long? VendedorId { get; set; }
    /// <summary>
    /// Activo starts true on new instances, matching the other active flags in this file.
    /// </summary>
    public bool Activo { get; set; } = true;
    public DateTime LastSyncAt { get; set; }
}

// ------------- Operacion (Permisos) -------------

public class LocalGpermiso
{
    public long Id { get; set; }
    public string Nombre { get; set; } = "";
    public long Numero { get; set; }
    public DateTime LastSyncAt { get; set; }
}

public class LocalListaPermiso
{
    public long Id { get; set; }
    public long Grupo { get; set; }
    public long Numero { get; set; }
    public string Nombre { get; set; } = "";
    public DateTime LastSyncAt { get; set; }
}

public class LocalPermiso
{
    public long Id { get; set; }
    public long Usuario { get; set; }
    /// <summary>
    /// Empresa is nullable, while Usuario, Categoria, Grupo and Numero are required longs that
    /// start at 0.
    /// </summary>
    public long? Empresa { get; set; }
    public long Categoria { get; set; }
    public long Grupo { get; set; }
    public long Numero { get; set; }
    /// <summary>
    /// Permiso is a string set to "S" on construction, so a row built without setting it holds that
    /// value rather than an empty string.
    /// </summary>
    public string Permiso { get; set; } = "S";
    public DateTime LastSyncAt { get; set; }
}

// ------------- Puestos -------------

public class LocalPuesto
{
    public long Id { get; set; }
    /// <summary>
    /// LegacyId is nullable and separate from Id, so a sales point may have no legacy identifier.
    /// </summary>
    public long? LegacyId { get; set; }
    public long? Pv { get; set; }
    public long? AgrupadoCaja { get; set; }
    public string? AgrupadoCajaNombre { get; set; }
    public long? IdMoneda { get; set; }
    public long? IdCuentaBancaria { get; set; }
    public long? LimiteFacturaMipyme { get; set; }
    /// <summary>
    /// TipoPv is a required int that starts at 0, while most other numeric settings on the sales
    /// point are nullable.
    /// </summary>
    public int TipoPv { get; set; }
    public long? IdMarcaControlador { get; set; }
    public long? IdModeloControlador { get; set; }
    public string? CfPuerto { get; set; }
    public int? CfVelocidad { get; set; }
    public string? MercadoPagoUserId { get; set; }
    public string? MercadoPagoExternalId { get; set; }
    public string? MercadoPagoAccessToken { get; set; }
    public string? MercadoPagoQr { get; set; }
    public string? PaywayApiKey { get; set; }
    public string? PaywayIdTerminal { get; set; }
    public bool Activo { get; set; } = true;
    public DateTime LastSyncAt { get; set; }
}

// ------------- Marca / Modelo Controlador -------------

public class LocalMarcaControlador
{
    public long Id { get; set; }
    public string Nombre { get; set; } = "";
    public DateTime LastSyncAt { get; set; }
}

public class LocalModeloControlador
{
    public long Id { get; set; }
    /// <summary>
    /// MarcaId is required, unlike the nullable brand and model IDs on LocalPuesto, so every model
    /// row holds a brand value, 0 if unset.
    /// </summary>
    public long MarcaId { get; set; }
    public string Nombre { get; set; } = "";
    public DateTime LastSyncAt { get; set; }
}

// ------------- Tarea -------------

public class LocalTarea
{
    public long Id { get; set; }
    public string Descripcion { get; set; } = "";
    public long? OperadorId { get; set; }
    /// <summary>
    /// FechaVencimiento may be null, so a task can have no due date, and Completada starts false.
    /// </summary>
    public DateTime? FechaVencimiento { get; set; }
    public bool Completada { get; set; }
    public DateTime LastSyncAt { get; set; }
}

// ------------- ABM CliProv -------------

public class LocalTipoCliprov
{
    public long Id { get; set; }
    public long? LegacyId { get; set; }
    public string Descripcion { get; set; } = "";
    /// <summary>
    /// EsCliente and EsProveedor are independent flags, mirroring the pair on LocalCliProv.
    /// </summary>
    public bool EsCliente { get; set; }
    public bool EsProveedor { get; set; }
    public DateTime LastSyncAt { get; set; }
}
