/*
 * Keeps a bank account record locally; BancoId and the account identifiers are optional,
 * Descripcion starts empty and Activo starts true.
 */
namespace Dalbeto.Maui.Data;

public class LocalCuentaBancaria
{
    public long Id { get; set; }
    public string Descripcion { get; set; } = "";
    public long? BancoId { get; set; }
    public string? NroCuenta { get; set; }
    public string? Cbu { get; set; }
    public string? Alias { get; set; }
    public bool Activo { get; set; } = true;
    public DateTime LastSyncAt { get; set; }
}
