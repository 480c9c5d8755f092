/*
 * Holds two static URL settings that any code may read or reassign at runtime.
 */
namespace Dalbeto.Maui;

public static class AppSettings
{
    public static string ApiBaseUrl { get; set; } = "https://online.example/";
    public static string ElectricUrl { get; set; } = "";
}
