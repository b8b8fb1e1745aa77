/*
 * Copies the view model's settings into editable rows; Save sends name=value for each row that
 * differs from the stored value and is not empty, stores it back into Settings, then pops the
 * page.
 */
using System.Windows.Input;
using MPGuinoBlue.ViewModels;

namespace MPGuinoBlue.Views;

/// <summary>
/// The device's settings, a row each; Save sends each changed, non-empty value to the device.
/// </summary>
public partial class SettingsPage : ContentPage
{
    public SettingsPage(InfoPageViewModel viewModel)
    {
        InitializeComponent();
        // The rows are copies, so edits reach the view model only through Save, and leaving the
        // page without it discards them.
        Rows = viewModel.Settings.Select(setting => new SettingRow(setting.Key, setting.Value)).ToList();
        SaveCommand = new Command(async () =>
        {
            foreach (var row in Rows.Where(row => row.Value != viewModel.Settings[row.Name] && !string.IsNullOrEmpty(row.Value)))
            {
                viewModel.Send($"{row.Name}={row.Value}");
                viewModel.Settings[row.Name] = row.Value;
            }
            await Navigation.PopAsync();
        });
        BindingContext = this;
    }

    public List<SettingRow> Rows { get; }
    public ICommand SaveCommand { get; }
}

public class SettingRow(string name, string value)
{
    public string Name => name;
    public string Value { get; set; } = value;
}
