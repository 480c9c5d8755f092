/*
 * Unit checks of two shared helpers: CUIT verifier-digit validation over formatted, malformed and
 * empty input, and late-payment interest with grace and penalty days.
 */
using Dalbeto.Shared.Helpers;
using Xunit;

namespace Dalbeto.Tests;

public class SharedHelpersTests
{
    [Theory]
    [InlineData("20-12345678-6", true)]
    [InlineData("20 12345678 6", true)]
    [InlineData("20123456780", false)]
    [InlineData("2012345678", false)]
    [InlineData("2012345678X", false)]
    [InlineData("", false)]
    public void CuitValidator_checks_the_verifier_digit(string cuit, bool valido)
    {
        Assert.Equal(valido, CuitValidator.IsValid(cuit));
    }

    [Fact]
    public void InteresesMora_charges_interest_and_punitorios_past_their_days()
    {
        var config = new InteresesMoraConfig
        {
            Activo = true, PorcentajeMensual = 3m, DiasGracia = 5,
            PunitoriosActivo = true, PunitoriosDias = 30, PunitoriosPorcentajeMensual = 6m
        };
        var vence = new DateTime(2026, 1, 1);

        var r = InteresesMora.Calcular(config, vence, 1000m, vence.AddDays(40).AddHours(15));
        Assert.Equal(40, r.DiasMora);
        // Fits 1000 × 3% × 40/30 = 40 over all 40 days and 1000 × 6% × (40 − 30)/30 = 20; the
        // extra 15 hours add no day.
        Assert.Equal(40.00m, r.Interes);
        Assert.Equal(20.00m, r.Punitorio);

        var enGracia = InteresesMora.Calcular(config, vence, 1000m, vence.AddDays(5));
        Assert.Equal((5, 0m), (enGracia.DiasMora, enGracia.Total));

        // Without a due date, nothing is charged.
        Assert.Equal(0m, InteresesMora.Calcular(config, null, 1000m, vence.AddDays(40)).Total);
    }
}
