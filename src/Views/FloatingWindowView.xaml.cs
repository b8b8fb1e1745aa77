/*
 * Shows two pinned readings inside the app and acts as the floating window service by registering
 * itself as the DependencyService singleton when constructed. Its close button hides it and raises
 * FloatingWindowClosed, which lets the view model drop its pinned pair.
 */
using MPGuinoBlue.Services;

namespace MPGuinoBlue.Views;

/// <summary>
/// The floating window inside the app: two pinned readings over the page, each name beside its value.
/// </summary>
public partial class FloatingWindowView : ContentView, IFloatingWindowService
{
    public FloatingWindowView()
    {
        InitializeComponent();
        CloseButton.Command = new Command(() =>
        {
            HideFloatingWindow();
            FloatingWindowClosed?.Invoke(this, EventArgs.Empty);
        });
        DependencyService.RegisterSingleton<IFloatingWindowService>(this);
    }

    public event EventHandler? FloatingWindowClosed;

    public void ShowFloatingWindow(string parameter1Name, string parameter2Name)
    {
        Name1Label.Text = parameter1Name;
        Name2Label.Text = parameter2Name;
        IsVisible = true;
    }

    public void UpdateValues(decimal value1, decimal value2)
    {
        // Gives at least one integer digit and exactly two decimals, with no grouping: 2500
        // becomes "2500.00" and 0.5 becomes "0.50".
        Value1Label.Text = value1.ToString("#0.00");
        Value2Label.Text = value2.ToString("#0.00");
    }

    public void HideFloatingWindow() => IsVisible = false;

    public Task<bool> RequestOverlayPermission() => Task.FromResult(true);
}
