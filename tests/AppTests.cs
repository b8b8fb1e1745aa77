/*
 * Runs the app headless through Phone against the MPGuino peripheral registered by AddBluetoothLE,
 * whose notifications replay the file named by MPGUINO_FEED, and checks both the screen text and
 * the lines written to the device. Tests run one at a time because each sets that process-wide
 * variable, and one redirects Console output.
 */
using Example;
using Microsoft.Extensions.DependencyInjection;
using MPGuinoBlue.ViewModels;
using MPGuinoBlue.Views;
using Shiny.BluetoothLE;
using Stubs;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class AppTests
{
    const string Feed = "distunit=km\nspeedunit=km/h\nTspeed=88.5\nTrpm=2500\ntanksize=45\ninjdelay=550\nvss=8\n";

    /// <summary>
    /// Writes the feed to a temp file, or clears the variable for null so no data arrives, then
    /// opens the device page by tapping the scanned device's button.
    /// </summary>
    static Phone Start(string? feed)
    {
        var path = feed == null ? null : Path.GetTempFileName();
        if (path != null)
            File.WriteAllText(path, feed);
        Environment.SetEnvironmentVariable("MPGUINO_FEED", path);
        var phone = new Phone();
        Assert.True(phone.Tap("MPGuino"));
        return phone;
    }

    static InfoPageViewModel ViewModel(Phone phone) => (InfoPageViewModel)phone.Page.BindingContext;

    /// <summary>
    /// Reaches the peripheral through the registered IBleManager to read back every line it was
    /// sent.
    /// </summary>
    static List<string> Received(Phone phone) =>
        ((MPGuinoBleManager)phone.App.Services.GetRequiredService<IBleManager>()).Peripheral.Received;

    /// <summary>
    /// Polls every 50 ms for up to 200 tries, about ten seconds, then asserts once more so a
    /// timeout fails the test.
    /// </summary>
    static void WaitFor(Func<bool> done)
    {
        for (var i = 0; i < 200 && !done(); i++)
            Thread.Sleep(50);
        Assert.True(done());
    }

    /// <summary>
    /// The texts must appear as consecutive screen lines, so "Speed", "88.50", "km/h" match only in
    /// that order with nothing between them.
    /// </summary>
    static void WaitForText(Phone phone, params string[] texts) =>
        WaitFor(() => string.Join('\n', phone.Screen()).Contains(string.Join('\n', texts)));

    [Fact]
    public void TappingMPGuinoConnectsAndShowsItsReadingsBesideTheirUnits()
    {
        var phone = Start(Feed);
        Assert.IsType<InfoPage>(phone.Page);
        WaitForText(phone, "Speed", "88.50", "km/h");
        WaitForText(phone, "RPM", "2,500", "RPM");
    }

    [Fact]
    public void ResetTripAndRefillTankWriteOnlyOnceDataArrives()
    {
        // With no feed no data ever arrives, and the reset tap writes nothing.
        var phone = Start(null);
        phone.Tap("Reset Trip");
        Assert.Empty(Received(phone));

        phone = Start(Feed);
        WaitFor(() => ViewModel(phone).IsReadyToPrint);
        phone.Tap("Reset Trip");
        phone.Tap("Refill Tank");
        Assert.Equal(["reset=trip", "reset=tank"], Received(phone));
    }

    [Fact]
    public void SettingsSaveSendsOnlyChangedValuesThatAreNotEmpty()
    {
        var phone = Start(Feed);
        WaitFor(() => ViewModel(phone).Settings.Count == 3);
        phone.Tap("Settings");
        Assert.Equal(["== Settings", "tanksize", "45", "injdelay", "550", "vss", "8", "Save"], phone.Screen());
        phone.Type(1, "50");
        // Emptying the second entry leaves injdelay unsent and vss is untouched, so only
        // tanksize=50 goes out.
        phone.Type(2, "");
        phone.Tap("Save");
        Assert.IsType<InfoPage>(phone.Page);
        Assert.Equal(["tanksize=50"], Received(phone));
        phone.Tap("Settings");
        Assert.Equal(["== Settings", "tanksize", "50", "injdelay", "550", "vss", "8", "Save"], phone.Screen());
    }

    [Fact]
    public void BackAndPhoneBackDisconnectOnceAndReturnToTheDevices()
    {
        var output = new StringWriter();
        Console.SetOut(output);
        var phone = Start(Feed);
        phone.Tap("Back");
        Assert.IsType<MainPage>(phone.Page);
        Assert.True(phone.Tap("MPGuino"));
        phone.Back();
        Assert.IsType<MainPage>(phone.Page);
        // Counting occurrences in the captured output shows one connect and one disconnect for
        // each of the two visits.
        Assert.Equal(2, output.ToString().Split("MPGuino disconnected").Length - 1);
        Assert.Equal(2, output.ToString().Split("MPGuino connected").Length - 1);
    }

    [Fact]
    public void LinesAreGatheredAcrossNotificationsAndBadLinesIgnored()
    {
        // The feed holds a long decimal split across 20-byte notifications, a non-numeric reading,
        // a line without '=', and a repeated setting; Trpm=1 comes last, so waiting for it means
        // every earlier line was applied.
        var phone = Start("tanksize=45\nTspeed=88.5\nTtankodo=1234567.8912345\nTspeed=fast\nno equals sign\nvss=8\ntanksize=50\nTrpm=1\n");
        var viewModel = ViewModel(phone);
        WaitFor(() => viewModel.Trpm == 1);
        Assert.Equal(1234567.8912345m, viewModel.Ttankodo);
        Assert.Equal(88.5m, viewModel.Tspeed);
        Assert.Equal(["tanksize", "vss"], viewModel.Settings.Keys);
        Assert.Equal(["50", "8"], viewModel.Settings.Values);
    }

    [Fact]
    public void PinnedReadingsFollowInTheFloatingWindowUntilClosed()
    {
        // Sixty speed lines, 100 to 159, keep readings arriving after the pair is chosen and after
        // Close.
        var phone = Start("Trpm=2500\n" + string.Concat(Enumerable.Range(100, 60).Select(speed => $"Tspeed={speed}\n")));
        var viewModel = ViewModel(phone);
        phone.Tap("📌 Pin Parameters");
        phone.Tap("Speed");
        phone.Tap("RPM");
        WaitFor(() => viewModel.Tspeed >= 130);
        var pinned = phone.Screen().SkipWhile(text => text != "Tspeed").ToList();
        // Index 1 is the moving speed value, checked separately below; Trpm is shown with two
        // decimals.
        Assert.Equal(["Tspeed", "Trpm", "2500.00", "Close"], pinned.Where((_, i) => i != 1));
        Assert.True(decimal.Parse(pinned[1]) >= 120);
        phone.Tap("Close");
        WaitFor(() => viewModel.Tspeed == 159);
        // Once closed, the window's labels leave the visible screen even though readings keep
        // arriving.
        Assert.DoesNotContain("Tspeed", phone.Screen());
    }

    [Fact]
    public void CancelReselectAndTapsWhenNotChoosing()
    {
        var phone = Start(Feed);
        // A reading tapped before any choice has started is ignored.
        phone.Tap("Speed");
        phone.Tap("📌 Pin Parameters");
        Assert.Contains("Tap a parameter to select it", phone.Screen());
        phone.Tap("Cancel");
        phone.Tap("Speed");
        Assert.DoesNotContain("Tspeed selected - Tap second parameter", phone.Screen());
        Assert.DoesNotContain("Close", phone.Screen());
        phone.Tap("📌 Pin Parameters");
        phone.Tap("Speed");
        Assert.Contains("Tspeed selected - Tap second parameter", phone.Screen());
        phone.Tap("Reselect");
        phone.Tap("Voltage");
        phone.Tap("RPM");
        // Reselect returns to the first choice, so the pair becomes Tvolts and Trpm; Tvolts shows
        // 0.00 because the feed has no voltage line.
        Assert.Equal(["Tvolts", "0.00", "Trpm"], phone.Screen().SkipWhile(text => text != "Tvolts").Take(3));
    }
}
