using MPGuinoBlue.ViewModels;
using Shiny.BluetoothLE;

namespace MPGuinoBlue.Views;

public partial class InfoPage : ContentPage
{
    public InfoPage(IPeripheral peripheral)
    {
        InitializeComponent();
        BindingContext = new InfoPageViewModel(peripheral);
    }

    /// <summary>
    /// Hardware back does not run the Back button's command, so DisconnectDevice is called here instead.
    /// </summary>
    protected override bool OnBackButtonPressed()
    {
        // If BindingContext is no longer an InfoPageViewModel, nothing is called and navigation
        // still proceeds.
        if (BindingContext is InfoPageViewModel viewModel)
        {
            viewModel.DisconnectDevice(); // Ensure DisconnectDevice is called before navigating back
        }
        return false; // Allow the default back navigation behavior
    }
}
