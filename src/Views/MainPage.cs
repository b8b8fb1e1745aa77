using System.Reactive.Linq;
using Shiny.BluetoothLE;

namespace MPGuinoBlue.Views;

/// <summary>
/// Scans for BLE peripherals when created and shows a button for each one found; a tap opens its live data.
/// </summary>
public class MainPage : ContentPage
{
    public MainPage(IBleManager ble)
    {
        Title = "MPGuino Devices";
        var devices = new VerticalStackLayout { Padding = 10, Spacing = 10 };
        Content = devices;
        ble.Scan()
            .Distinct(result => result.Peripheral.Uuid)
            .Subscribe(result => Dispatcher.Dispatch(() => devices.Add(new Button
            {
                Text = result.Peripheral.Name,
                Command = new Command(() => Navigation.PushAsync(new InfoPage(result.Peripheral)))
            })));
    }
}
