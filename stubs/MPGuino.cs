// Stand-in for the MPGuino fuel-economy computer behind its BLE serial module (no radio or device here):
// the one peripheral that the stand-in IBleManager finds. On subscription to notifications it sends the
// bytes of the file named by MPGUINO_FEED, at most 20 bytes a notification, one every 50 ms, once.
// Each write it gets is printed and kept in Received.
using System.Reactive.Linq;
using System.Text;
using Shiny.BluetoothLE;

namespace Stubs;

public class MPGuinoBleManager : IBleManager
{
    public MPGuinoPeripheral Peripheral { get; } = new();

    public IObservable<ScanResult> Scan() => Observable.Return(new ScanResult(Peripheral));
}

public class MPGuinoPeripheral : IPeripheral
{
    public string Uuid { get; } = Guid.NewGuid().ToString();
    public string? Name => "MPGuino";
    public List<string> Received { get; } = new();

    public void Connect(ConnectionConfig? config) => Console.WriteLine("MPGuino connected");

    public void CancelConnection() => Console.WriteLine("MPGuino disconnected");

    public IObservable<BleCharacteristicResult> NotifyCharacteristic(string serviceUuid, string characteristicUuid, bool useIndicationsIfAvailable = true) =>
        Observable.Create<BleCharacteristicResult>(async (observer, cancel) =>
        {
            var path = Environment.GetEnvironmentVariable("MPGUINO_FEED");
            var feed = path == null ? [] : File.ReadAllBytes(path);
            for (var i = 0; i < feed.Length; i += 20)
            {
                await Task.Delay(50, cancel);
                observer.OnNext(new BleCharacteristicResult(feed.Skip(i).Take(20).ToArray()));
            }
        });

    public IObservable<BleCharacteristicResult> WriteCharacteristic(string serviceUuid, string characteristicUuid, byte[] data, bool withResponse = true) =>
        Observable.Defer(() =>
        {
            var text = Encoding.UTF8.GetString(data).TrimEnd('\n');
            Received.Add(text);
            Console.WriteLine($"MPGuino received: {text}");
            return Observable.Return(new BleCharacteristicResult(data));
        });
}
