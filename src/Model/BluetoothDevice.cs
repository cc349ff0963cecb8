/*
 * Wraps a BLE device for data binding, copying its name once at construction into a property that
 * raises change notifications when reassigned.
 */
using Balloons.ViewModels;
using Plugin.BLE.Abstractions.Contracts;

namespace Balloons.Model
{
    public class BluetoothDevice : ViewModelBase
    {
        private string _name;

        public IDevice Device { get; private set; }

        public BluetoothDevice(IDevice device)
        {
            Device = device;
            Name = device.Name;
        }

        public string Name
        {
            get => _name;
            set => this.Set(ref _name, value);
        }
    }
}
