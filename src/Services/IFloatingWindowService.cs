#nullable disable
using System;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Hosting;
using Microsoft.Maui.Layouts;
using Microsoft.Maui.Media;
using Microsoft.Maui.Storage;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Microsoft.Maui.Controls.PlatformConfiguration;
using Microsoft.Maui.Graphics.Platform;
using Microsoft.Maui.Platform;
using System.Text.Json;
using Microsoft.Maui.Controls.Shapes;
using System.Threading.Tasks;

namespace MPGuinoBlue.Services;

/// <summary>
/// Contract for the floating overlay that shows two named live readings; RequestOverlayPermission
/// should succeed before ShowFloatingWindow is called.
/// </summary>
public interface IFloatingWindowService
{
    void ShowFloatingWindow(string parameter1Name, string parameter2Name);
    /// <summary>
    /// Values map by position to the two names passed to ShowFloatingWindow.
    /// </summary>
    void UpdateValues(decimal value1, decimal value2);
    void HideFloatingWindow();
    bool IsVisible { get; }
    /// <summary>
    /// Raised when the user closes the overlay.
    /// </summary>
    event EventHandler FloatingWindowClosed;
    Task<bool> RequestOverlayPermission();
}
