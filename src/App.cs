/*
 * Opens one window whose navigation stack starts at the device list, handing that page the
 * injected BLE manager.
 */
using MPGuinoBlue.Views;
using Shiny.BluetoothLE;

namespace MPGuinoBlue;

public class App : Application
{
    readonly IBleManager ble;

    public App(IBleManager ble)
    {
        this.ble = ble;
    }

    protected override Window CreateWindow(IActivationState? activationState) =>
        new(new NavigationPage(new MainPage(ble)));
}
