// Stand-in for the Shiny.BluetoothLE package, which the package registry here does not serve:
// its public names and signatures, with only the members that MPGuinoBlue calls. AddBluetoothLE
// registers the stand-in IBleManager, which finds the MPGuino stand-in (MPGuino.cs).
using Microsoft.Extensions.DependencyInjection;
using Shiny.BluetoothLE;
using Stubs;

namespace Shiny
{
    public static class ServiceCollectionExtensions
    {
        public static IServiceCollection AddBluetoothLE(this IServiceCollection services) =>
            services.AddSingleton<IBleManager, MPGuinoBleManager>();
    }
}

namespace Shiny.BluetoothLE
{
    public interface IBleManager
    {
        IObservable<ScanResult> Scan();
    }

    public record ScanResult(IPeripheral Peripheral);

    public class ConnectionConfig
    {
    }

    public record BleCharacteristicResult(byte[]? Data);

    public interface IPeripheral
    {
        string Uuid { get; }
        string? Name { get; }
        void Connect(ConnectionConfig? config);
        void CancelConnection();
        IObservable<BleCharacteristicResult> NotifyCharacteristic(string serviceUuid, string characteristicUuid, bool useIndicationsIfAvailable = true);
        IObservable<BleCharacteristicResult> WriteCharacteristic(string serviceUuid, string characteristicUuid, byte[] data, bool withResponse = true);
    }
}
