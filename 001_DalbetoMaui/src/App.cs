/*
 * Opens the app's single window, titled Dalbeto, showing MainPage.
 */
namespace Dalbeto.Maui;

public class App : Application
{
    protected override Window CreateWindow(IActivationState? activationState)
    {
        return new Window(new MainPage()) { Title = "Dalbeto" };
    }
}
