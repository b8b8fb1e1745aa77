/*
 * Connects to a peripheral on creation and listens on one serial characteristic. Receive rebuilds
 * newline-ended lines from the byte chunks, and Apply, run on the main thread, files each
 * NAME=VALUE line under readings, units or settings and raises PropertyChanged. Readings and units
 * are exposed as properties named exactly like their wire names, which look themselves up through
 * CallerMemberName. Commands write lines back, open the settings page, or step a two-stage choice
 * of readings that are then mirrored into the floating window on each new reading until it is
 * closed or the device disconnected.
 */
using System.ComponentModel;
using System.Globalization;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows.Input;
using Microsoft.Maui.ApplicationModel;
using MPGuinoBlue.Services;
using MPGuinoBlue.Views;
using Shiny.BluetoothLE;

namespace MPGuinoBlue.ViewModels;

/// <summary>
/// Live data of an MPGuino over its BLE serial module: NAME=VALUE lines in, commands and settings out.
/// </summary>
public class InfoPageViewModel : INotifyPropertyChanged
{
    const string SerialService = "0000ffe0-0000-1000-8000-00805f9b34fb";
    const string SerialCharacteristic = "0000ffe1-0000-1000-8000-00805f9b34fb";
    /// <summary>
    /// The properties below must be spelled exactly like these strings, since Apply raises
    /// PropertyChanged with the wire name and Reading looks up the caller's name.
    /// </summary>
    static readonly string[] ReadingNames =
        ["Tdte", "Tspeed", "Tvolts", "Tremfuel", "Ttripfuel", "Ttripodo", "Ttankodo", "Trpm", "Tinstant", "Ttrip100", "Ttank100"];
    static readonly string[] UnitNames = ["distunit", "speedunit", "fuelunit", "econunit", "speed"];

    readonly IPeripheral peripheral;
    readonly IFloatingWindowService floatingWindow;
    /// <summary>
    /// Holds the bytes of a line not yet ended by '\n'; it outlives each notification, so a line
    /// split across several chunks is rebuilt whole.
    /// </summary>
    readonly List<byte> pendingLine = new();
    readonly Dictionary<string, decimal> readings = new();
    readonly Dictionary<string, string> units = new();
    IDisposable? notifications;
    bool isReadyToPrint, isSelectingFirstParameter, isSelectingSecondParameter;
    string firstParameterName = "";
    (string First, string Second)? pinned;

    public InfoPageViewModel(IPeripheral peripheral)
    {
        this.peripheral = peripheral;
        // FloatingWindowView registers itself with DependencyService in its constructor, and that
        // instance is what is found here.
        floatingWindow = DependencyService.Get<IFloatingWindowService>();
        // Closing the window from its own button drops the pinned pair, so later readings stop
        // updating it.
        floatingWindow.FloatingWindowClosed += (_, _) => pinned = null;
        TripCommand = new Command(() => Send("reset=trip"));
        TankCommand = new Command(() => Send("reset=tank"));
        // DisconnectDevice does not navigate, so this command pops the page itself after
        // disconnecting.
        Disconnect = new Command(async () =>
        {
            DisconnectDevice();
            await Navigation.PopAsync();
        });
        SettingCommand = new Command(() => Navigation.PushAsync(new SettingsPage(this)));
        StartSelectionCommand = new Command(() => SetSelecting(true, false));
        CancelSelectionCommand = new Command(() => SetSelecting(false, false));
        ReselectFirstCommand = new Command(() => SetSelecting(true, false));
        SelectParameterCommand = new Command<string>(SelectParameter);
        // The subscription is kept so DisconnectDevice can end it; a notification with null Data
        // is handled as an empty chunk.
        peripheral.Connect(null);
        notifications = peripheral.NotifyCharacteristic(SerialService, SerialCharacteristic)
            .Subscribe(result => Receive(result.Data ?? []));
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// Each reading property passes its own name to Reading, so Tspeed returns readings["Tspeed"],
    /// or 0 until a valid Tspeed line arrives.
    /// </summary>
    public decimal Tdte => Reading();
    public decimal Tspeed => Reading();
    public decimal Tvolts => Reading();
    public decimal Tremfuel => Reading();
    public decimal Ttripfuel => Reading();
    public decimal Ttripodo => Reading();
    public decimal Ttankodo => Reading();
    public decimal Trpm => Reading();
    public decimal Tinstant => Reading();
    public decimal Ttrip100 => Reading();
    public decimal Ttank100 => Reading();
    /// <summary>
    /// Unit properties work the same way and return an empty string until their line arrives.
    /// </summary>
    public string distunit => Unit();
    public string speedunit => Unit();
    public string fuelunit => Unit();
    public string econunit => Unit();
    public string speed => Unit();

    /// <summary>
    /// The device's settings, in the order first seen.
    /// </summary>
    public OrderedDictionary<string, string> Settings { get; } = new();

    public bool IsReadyToPrint
    {
        get => isReadyToPrint;
        private set => Set(ref isReadyToPrint, value);
    }

    public bool IsSelectingFirstParameter
    {
        get => isSelectingFirstParameter;
        private set => Set(ref isSelectingFirstParameter, value);
    }

    public bool IsSelectingSecondParameter
    {
        get => isSelectingSecondParameter;
        private set => Set(ref isSelectingSecondParameter, value);
    }

    public string FirstParameterName
    {
        get => firstParameterName;
        private set => Set(ref firstParameterName, value);
    }

    public ICommand TripCommand { get; }
    public ICommand TankCommand { get; }
    public ICommand Disconnect { get; }
    public ICommand SettingCommand { get; }
    public ICommand StartSelectionCommand { get; }
    public ICommand SelectParameterCommand { get; }
    public ICommand CancelSelectionCommand { get; }
    public ICommand ReselectFirstCommand { get; }

    /// <summary>
    /// Goes through the first window's page, which App sets to a NavigationPage, so pushes and pops
    /// act on that stack.
    /// </summary>
    static INavigation Navigation => Application.Current!.Windows[0].Page!.Navigation;

    /// <summary>
    /// Ends the notifications, hides the floating window and disconnects; the caller navigates.
    /// </summary>
    public void DisconnectDevice()
    {
        // Nulling after disposal means a repeated call has nothing to dispose, while the hide,
        // CancelConnection and property change still run each time.
        notifications?.Dispose();
        notifications = null;
        floatingWindow.HideFloatingWindow();
        pinned = null;
        peripheral.CancelConnection();
        IsReadyToPrint = false;
    }

    /// <summary>
    /// Writes one line to the device.
    /// </summary>
    public void Send(string line) =>
        peripheral.WriteCharacteristic(SerialService, SerialCharacteristic, Encoding.UTF8.GetBytes(line + "\n")).Subscribe();

    void Receive(byte[] data)
    {
        // The first chunk of data sets IsReadyToPrint on the main thread; checking the field stops
        // a dispatch per chunk once it is set, though several may be queued before the first one
        // runs.
        if (!isReadyToPrint)
            MainThread.BeginInvokeOnMainThread(() => IsReadyToPrint = true);
        foreach (var b in data)
        {
            // Example: chunks "Tspe" and "ed=88.5\r\nTr" yield the line "Tspeed=88.5" once '\r' is
            // trimmed, while "Tr" waits in pendingLine for its newline.
            if (b != '\n')
            {
                pendingLine.Add(b);
                continue;
            }
            // Decoding the whole line at once keeps a multi-byte UTF-8 character that was split
            // between chunks intact.
            var line = Encoding.UTF8.GetString(pendingLine.ToArray()).TrimEnd('\r');
            pendingLine.Clear();
            // Apply raises PropertyChanged and edits Settings, which SettingsPage reads, so it is
            // queued to the main thread.
            MainThread.BeginInvokeOnMainThread(() => Apply(line));
        }
    }

    void Apply(string line)
    {
        // Splits at the first '=' only, so a value may itself hold '='; a line with no '=' is
        // ignored.
        var parts = line.Split('=', 2);
        if (parts.Length < 2)
            return;
        var (name, value) = (parts[0], parts[1]);
        if (ReadingNames.Contains(name))
        {
            // Invariant culture with NumberStyles.Number turns "88.5" and "2,500" into 88.5 and
            // 2500; "fast" fails and the previous value stays.
            if (!decimal.TryParse(value, NumberStyles.Number, CultureInfo.InvariantCulture, out var number))
                return;
            readings[name] = number;
            OnPropertyChanged(name);
            // Any valid reading refreshes the floating window, not only the two pinned ones.
            UpdatePinned();
        }
        else if (UnitNames.Contains(name))
        {
            units[name] = value;
            OnPropertyChanged(name);
        }
        else
        {
            // Any other name is a setting; a repeated name replaces its value in place, so
            // tanksize=45 then tanksize=50 leaves one first-position tanksize of 50.
            Settings[name] = value;
        }
    }

    /// <summary>
    /// The first tap stores the name and moves on to the second choice; the second tap ends the
    /// choice and pins the pair only if overlay permission is granted; taps outside a choice do
    /// nothing.
    /// </summary>
    async void SelectParameter(string name)
    {
        if (IsSelectingFirstParameter)
        {
            FirstParameterName = name;
            SetSelecting(false, true);
        }
        else if (IsSelectingSecondParameter)
        {
            // The choice ends before permission is awaited, so a refusal leaves nothing selected
            // and nothing pinned.
            SetSelecting(false, false);
            if (!await floatingWindow.RequestOverlayPermission())
                return;
            pinned = (FirstParameterName, name);
            floatingWindow.ShowFloatingWindow(FirstParameterName, name);
            UpdatePinned();
        }
    }

    void UpdatePinned()
    {
        // A pinned name with no reading yet is shown as 0.
        if (pinned is var (first, second))
            floatingWindow.UpdateValues(Reading(first), Reading(second));
    }

    void SetSelecting(bool first, bool second)
    {
        IsSelectingFirstParameter = first;
        IsSelectingSecondParameter = second;
    }

    decimal Reading([CallerMemberName] string name = "") => readings.GetValueOrDefault(name);

    string Unit([CallerMemberName] string name = "") => units.GetValueOrDefault(name, "");

    /// <summary>
    /// PropertyChanged is raised on every set, even when the value is unchanged.
    /// </summary>
    void Set<T>(ref T field, T value, [CallerMemberName] string name = "")
    {
        field = value;
        OnPropertyChanged(name);
    }

    void OnPropertyChanged(string name) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
}
