/*
 * Describes a Bluetooth link: connect by device name, start reading with a sleep interval, and
 * receive incoming text through the OnMessageReceived event.
 */
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace Balloons
{
    public interface IBth
    {
        void Start(int sleepTime, bool readAsCharArray = false);
        void Cancel();
        Task<bool> Connect(string name);
        void Disconnect();
        event OnMessageReceived OnMessageReceived;
        ObservableCollection<string> PairedDevices();
    }
}
