/*
 * Builds the MAUI app with App as its application and Bluetooth LE services registered in its
 * container.
 */
using Shiny;

namespace MPGuinoBlue;

public static class MauiProgram
{
    public static MauiApp CreateMauiApp()
    {
        var builder = MauiApp.CreateBuilder();
        builder.UseMauiApp<App>();
        builder.Services.AddBluetoothLE();
        return builder.Build();
    }
}
