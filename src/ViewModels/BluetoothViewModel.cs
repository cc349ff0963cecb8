/*
 * Lets the user pick a paired Bluetooth device, connects to it and opens the map, while a
 * background loop uploads locally stored messages to the server. The constructor starts the upload
 * loop first, then fills ListOfDevices from the handler and shows an alert when the list is empty
 * or the lookup throws. DeviceSelected sets IsSearching around the connect attempt so a bound view
 * can show progress, and it resets the flag to false on every outcome. The upload loop shares only
 * _ct and _syncMessages with the rest of the class.
 */
using System.Threading.Tasks;
using Xamarin.Forms;
using Balloons;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System;
using System.Threading;
using SimpleJSON;
using Balloons.Database;
using Balloons.Utilities;

namespace Balloons.ViewModels
{
    public class BluetoothViewModel : ViewModelBase
    {
        private ICommon _common;
        private IBth _bthandler;
        private CancellationTokenSource _ct { get; set; }
        /// <summary>
        /// Passed as the first argument to _bthandler.Start once a connection succeeds.
        /// </summary>
        private int _sleepTime = 250;
        private bool _syncIsRunning = false;
        private List<Message> _syncMessages;

        public ObservableCollection<string> ListOfBarcodes { get; set; } = new ObservableCollection<string>();
        private ObservableCollection<string> _listOfDevices;
        private bool _isSearching;
        public string SelectedBthDevice { get; set; } = "";

        public BluetoothViewModel()
        {
            _bthandler = DependencyService.Get<IBth>();
            _common = DependencyService.Get<ICommon>();

            if (!_syncIsRunning)
            {
                StartSync();
            }
            
            try
            {
                // If this throws, ListOfDevices is never assigned and stays null; only the
                // exception message is shown.
                ListOfDevices = _bthandler.PairedDevices();
                
                if (ListOfDevices.Count == 0)
                {
                    Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Attention", "There's no paired device!\n\rPossible Bluetooth is disabled?", "Ok");
                }
            }
            catch (System.Exception ex)
            {
                Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Attention", ex.Message, "Ok");
            }
        }

        public async void OnMenu()
        {
            await App.Navigation.PushModalAsync(new UI.MenuPage());
        }
        public void OnExit()
        {
            _common.CloseApplication();
        }
        public async void OnCrewMap()
        {
            await App.Navigation.PushModalAsync(new UI.CrewMapPage());
        }
        
        /// <summary>
        /// index is a position in ListOfDevices. An index outside the list throws inside the try
        /// and ends in the generic failure alert.
        /// </summary>
        public async void DeviceSelected(int index)
        {           
            try
            {
                IsSearching = false;
                // A device chosen earlier is disconnected before the new attempt. IsSearching is
                // set to true only for the duration of the connect call.
                _bthandler.Disconnect();
                IsSearching = true;
                
                if (await _bthandler.Connect(ListOfDevices[index]))
                {
                    IsSearching = false;
                    _bthandler.Start(_sleepTime, false);

                    // MapPage is pushed only after a successful connect; on failure the user stays
                    // on this page.
                    await App.Navigation.PushModalAsync(new UI.MapPage());
                }
                else
                {
                    IsSearching = false;
                    await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Attention", "Connection failed...", "Ok");
                }
            }
            catch (System.Exception e)
            {
                IsSearching = false;
                // The alert is awaited before logging, so the log entry is written after the user
                // dismisses it.
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Attention", "Connection failed!\nPossible an other device connected to selected tube.", "Ok");
                _common.Log(e.Message);
            }
        }

        private void StartSync()
        {
            this._syncIsRunning = true;
            // The loop runs on a thread-pool thread, so its blocking Thread.Sleep calls do not
            // hold up the UI thread.
            Task.Run(async () =>
            {
                this.SyncMessages(5000);
                return;
            });
        }

        /// <summary>
        /// Synchronizes the messages by getting them from the local DB and syncronizing them to the server.
        /// </summary>
        private async void SyncMessages(int sleepTime)
        {
            // The token source is created here, so the loop ends only if this instance is
            // cancelled.
            _ct = new CancellationTokenSource();

            while (!_ct.IsCancellationRequested)
            {
                try
                {
                    // Each pass waits first, so the first upload attempt happens sleepTime ms
                    // (5000 ms from StartSync) after construction.
                    Thread.Sleep(sleepTime);

                    DataSyncR dataSyncer = new DataSyncR();

                    List<string> errors = new List<string>();

                    //messages
                    this._syncMessages = await DatabaseInstance.DB.GetMessageForSync();
                    if (this._syncMessages.Count > 0)
                    {
                        // All pending messages go in one batch addressed to the receiver of the
                        // first one. The callback gets a JSON array of message IDs and sets sent
                        // to 1 on each matching row.
                        dataSyncer.Add<Message>(this._syncMessages[0].receiver, "Data upload failed", this._syncMessages, async (JSONArray node) =>
                        {
                            for (int i = 0; i < node.Count; i++)
                            {
                                Message item = await DatabaseInstance.DB.GetMessageByIdAsync((long)node[i].AsDouble);
                                item.sent = 1;
                                await DatabaseInstance.DB.UpdateItem(item);
                            }
                        });

                        // A non-null result is a list of error texts. It is logged, and the loop
                        // moves on to its next pass.
                        List<string> syncError = await dataSyncer.StartSync();
                        if (syncError != null)
                        {
                            errors.AddRange(syncError);
                            this._common.Log(string.Join("\n", errors));
                            continue;
                        }
                        else
                        {
                            // The count logged is the number of messages fetched for this batch,
                            // not a count returned by the server.
                            this._common.Log(this._syncMessages.Count.ToString() + " record has successfully synced");
                        }
                    }
                }
                catch (Exception e)
                {
                    // Any failure, including one from the database, is logged and the loop keeps
                    // running.
                    this._common.Log("Error while syncing: " + e.Message);
                }
            }
        }

        public ObservableCollection<string> ListOfDevices
        {
            get { return _listOfDevices; }
            set { this.Set(this, ref _listOfDevices, value, "ListOfDevices"); }
        }

        public bool IsSearching
        {
            get { return _isSearching; }
            set { this.Set(this, ref _isSearching, value, "IsSearching"); }
        }
    }
}
