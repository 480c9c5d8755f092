/*
 * Checks that every translation key the screens use exists. ScreenKeys scans the repository's
 * .razor and .cs sources for literal L.T("...") calls. One test asserts that each key found
 * translates to non-blank text that differs from the key, and that two keys format their
 * placeholders. The other test renders the sign-in and dashboard screens and checks that no dotted
 * key shows up raw in their markup.
 */
using System.Text.RegularExpressions;
using Bunit;
using Dalbeto.UI.Pages;
using Dalbeto.UI.Services;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Dalbeto.Tests;

[Collection("App")]
public class LocalizationTests
{
    /// <summary>
    /// Captures the first string literal passed to L.T; L.T("clientes.paginaDe", ...) yields
    /// clientes.paginaDe. Keys passed through a variable or an interpolated string don't match and
    /// are not checked.
    /// </summary>
    private static readonly Regex LiteralKey = new(@"\bL\.T\(\s*""([^""]+)""");

    /// <summary>Every key the screens pass to L.T as a literal, read from the repository's sources.</summary>
    private static SortedSet<string> ScreenKeys()
    {
        var root = new DirectoryInfo(AppContext.BaseDirectory);
        while (!Directory.Exists(Path.Combine(root.FullName, "003_DalbetoUIPages"))) root = root.Parent!;
        // Ordinal comparison keeps keys that differ only in case apart, and the set counts a key
        // used in many files once.
        var keys = new SortedSet<string>(StringComparer.Ordinal);
        foreach (var dir in new[] { "003_DalbetoUIPages/src", "001_DalbetoMaui/src" })
            foreach (var file in Directory.EnumerateFiles(Path.Combine(root.FullName, dir), "*.*", SearchOption.AllDirectories)
                         .Where(f => f.EndsWith(".razor") || f.EndsWith(".cs")))
                foreach (Match m in LiteralKey.Matches(File.ReadAllText(file)))
                    keys.Add(m.Groups[1].Value);
        return keys;
    }

    private static async Task<ILocalizationService> LocalizationAsync(IServiceScope scope)
    {
        var l = scope.ServiceProvider.GetRequiredService<ILocalizationService>();
        await l.InitializeAsync();
        return l;
    }

    [Fact]
    public async Task Every_literal_key_of_the_screens_resolves_to_text_and_formats_its_placeholders()
    {
        using var scope = AppHost.Scope();
        var l = await LocalizationAsync(scope);

        var keys = ScreenKeys();
        // The floor of 1000 keys catches a scan that found too few files, for example after a
        // source folder moved. Without it, the next check could pass on almost nothing.
        Assert.True(keys.Count > 1000, $"only {keys.Count} keys found in the sources");
        // A key counts as untranslated when T returns it unchanged or returns blank text.
        Assert.Empty(keys.Where(k => l.T(k) == k || string.IsNullOrWhiteSpace(l.T(k))));

        // clientes.totalClientes with 127 must read "127 clientes", so its text has to hold
        // exactly one {0} placeholder in that place.
        Assert.Equal("127 clientes", string.Format(l.T("clientes.totalClientes"), 127));
        Assert.Equal("Página 2 de 5", string.Format(l.T("clientes.paginaDe"), 2, 5));
    }

    [Fact]
    public async Task The_operator_sign_in_and_the_dashboard_show_texts_and_no_raw_key()
    {
        await using var api = await AppHost.StartApiAsync();
        using var scope = AppHost.Scope();
        await using var screens = AppHost.Screens(scope);
        // Only keys with a dot are searched for in the markup, since a key without one could match
        // ordinary words on the screen.
        var keys = ScreenKeys().Where(k => k.Contains('.')).ToList();

        // A fresh scope, as after a restart with the company already chosen: the sign-in is the first screen.
        var ingresar = screens.Render<Ingresar>();
        ingresar.Until(() => Assert.Contains("Clave de operador", ingresar.Markup), TimeSpan.FromSeconds(10));
        Assert.DoesNotContain(keys, k => ingresar.Markup.Contains(k));

        // The dashboard is rendered in the same scope only after signing in there, so it shows the
        // signed-in state.
        await AppHost.SignInAsync(scope.ServiceProvider);
        var index = screens.Render<Dalbeto.UI.Pages.Index>();
        index.Until(() => Assert.Contains("Ventas de hoy", index.Markup), TimeSpan.FromSeconds(10));
        Assert.DoesNotContain(keys, k => index.Markup.Contains(k));
    }
}
