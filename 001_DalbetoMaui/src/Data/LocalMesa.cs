/*
 * Models the table layout: floors (LocalMesaPiso), tables linked to a floor through PisoId, and
 * availability rows keyed by MesaId. Floors and tables hold their size and colour as optional
 * values, and tables also hold optional position and rotation.
 */
namespace Dalbeto.Maui.Data;

public class LocalMesa
{
    public long Id { get; set; } // ID del servidor = PK local
    public string? Numero { get; set; }
    public string Descripcion { get; set; } = "";
    public long? PisoId { get; set; }
    /// <summary>
    /// PosicionX, PosicionY, Ancho and Alto are all optional, so code drawing a table must handle
    /// any of them being null.
    /// </summary>
    public int? PosicionX { get; set; }
    public int? PosicionY { get; set; }
    public int? Ancho { get; set; }
    public int? Alto { get; set; }
    public string? Forma { get; set; }
    /// <summary>
    /// Capacidad is non-nullable and is 0 unless set.
    /// </summary>
    public int Capacidad { get; set; }
    public bool Activo { get; set; } = true;
    public int? Rotacion { get; set; }
    public string? Color { get; set; }
    public long? IdArticuloReserva { get; set; }
    public bool? AdmiteReservas { get; set; }
    public DateTime LastSyncAt { get; set; }
}

public class LocalMesaDisponibilidad
{
    public long Id { get; set; }
    public long MesaId { get; set; }
    public DateTime Fecha { get; set; }
    /// <summary>
    /// Estado is a free string, so this type does not constrain which availability states are
    /// stored.
    /// </summary>
    public string? Estado { get; set; }
    public DateTime LastSyncAt { get; set; }
}

public class LocalMesaPiso
{
    public long Id { get; set; } // ID del servidor = PK local
    public string Descripcion { get; set; } = "";
    public int Orden { get; set; }
    public bool Activo { get; set; } = true;
    public int? Ancho { get; set; }
    public int? Alto { get; set; }
    public string? Color { get; set; }
    public DateTime LastSyncAt { get; set; }
}
