/*
 * Declares a contract for showing, updating and hiding a floating window of two named decimal
 * values, plus overlay permission and close notification.
 */
namespace MPGuinoBlue.Services;

public interface IFloatingWindowService
{
    void ShowFloatingWindow(string parameter1Name, string parameter2Name);
    void UpdateValues(decimal value1, decimal value2);
    void HideFloatingWindow();
    bool IsVisible { get; }
    event EventHandler FloatingWindowClosed;
    Task<bool> RequestOverlayPermission();
}
