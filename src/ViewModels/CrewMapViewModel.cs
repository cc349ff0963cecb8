/*
 * Shows the crew's own position on a map with 500 m and 1000 m rings, stores each position fix as
 * a message, and shows pins for other devices reported by Network. Initialize wires up the map,
 * starts the pin-checking loop and the location timer, then subscribes to OnExternalPositions. The
 * timer supplies ownLat, ownLon and ownAlt. CheckDistance uses these to rate each external
 * position into a proximity level from 0 to 3, and the checking loop turns the closest level
 * present into the background colour. Both loops end once _ct is cancelled, which Stop arranges
 * when the page is no longer on the modal stack.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms.GoogleMaps;
using Xamarin.Forms;
using Balloons.Model;
using Xamarin.Essentials;
using System.Threading;
using System.Threading.Tasks;
using Balloons.Utilities;
using Balloons.Database;
using ControllerApp.Localization;

namespace Balloons.ViewModels
{
    /// <summary>
    /// This class contains properties that a View can data bind to.
    /// </summary>
    public class CrewMapViewModel : LocalizedBase
    {
        /// <summary>
        /// Shared by the checking loop and the location timer. Both re-read the field each cycle,
        /// so replacing it in Stop affects both.
        /// </summary>
        private CancellationTokenSource _ct { get; set; }
        private ICommon _common = DependencyService.Get<ICommon>();
        private Map _map;
        /// <summary>
        /// The center marker and the two rings are removed and recreated together whenever the own
        /// position is redrawn.
        /// </summary>
        private Pin _centerMarker;
        private Circle _500Circle;
        private Circle _1000Circle;
        /// <summary>
        /// Forces one redraw and map move on the first fix even when follow mode is off.
        /// </summary>
        private bool _firstRun = true;
        private bool _needCenterMarker = true;
        /// <summary>
        /// Toggled by OnCenter. While true, every fix redraws the marker and re-centres the map.
        /// </summary>
        private bool _needFollow = false;
        private List<PinHolder> _pinList = new List<PinHolder>();
        /// <summary>
        /// Holds the pins built from OnExternalPositions and is what CheckMarkerPins rates;
        /// _pinList above is read by CheckMarkerDistance.
        /// </summary>
        private List<PinHolder> _sPinList = new List<PinHolder>();
        /// <summary>
        /// Own position stays 0 until the first fix, and CheckDistance treats a zero latitude or
        /// longitude as unknown.
        /// </summary>
        private double ownLat = 0;
        private double ownLon = 0;
        private double ownAlt = 0;
        private double ownCourse = 0;
        private double ownSpeed = 0;
        private int _currentUser;
        private string _followBtnText;
        private Color _bgColor;

        public void Initialize(Map map)
        {
            PinHolder.Map = map;
            _map = map;
            this.FollowBtnText = "Follow";
            this.BGColor = Color.FromHex("#2D2D2D");

            // Start must run before Timer, because Timer reads _ct on its first call.
            Start();
            Timer();

            _currentUser = Network.UserId;
            // Unsubscribed in OnDisappearing, so handlers do not pile up across page instances.
            Network.OnExternalPositions += OnExternalPositions;
        }

        private void OnExternalPositions(List<ExternalPos> positions)
        {
            // Pin collections are changed on the main thread. Each batch replaces all previous
            // external pins instead of merging with them.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                for (int i = 0; i < _sPinList.Count; i++)
                {
                    _map.Pins.Remove(_sPinList[i].Pin);
                }
                _sPinList.Clear();

                if (positions.Count > 0)
                {
                    for (int i = 0; i < positions.Count; i++)
                    {
                        Position currentPosition = new Position(positions[i].Latitude, positions[i].Longitude);

                        // The level is computed against the own position known at the moment the
                        // batch arrives.
                        int dist = CheckDistance(positions[i].Latitude, positions[i].Longitude, positions[i].Altitude);
                        _sPinList.Add(new PinHolder(positions[i].deviceId, new Pin
                        {
                            Label = positions[i].deviceId.ToString(),
                            Anchor = new Point(0.5, 0.5),
                            Icon = BitmapDescriptorFactory.FromBundle("c_r_48.png"),
                            Position = currentPosition,
                            ZIndex = 10
                        }, dist));
                    }
                }
            });
        }

        /// <summary>
        /// Handles one fix per call and then calls itself again at the end. This gives a fix about
        /// every 5 s plus the time the location request takes. The only exit is the cancellation
        /// check at the start of a call.
        /// </summary>
        private async void Timer(bool wait = false)
        {            
            if (wait)
            {
                await Task.Delay(5000);
            }
            if (_ct.IsCancellationRequested)
            {
                return;
            }
            try
            {
                var location = await Geolocation.GetLocationAsync(new GeolocationRequest(GeolocationAccuracy.Best));

                // Fixes are ignored while _currentUser is 0 or negative, so nothing is drawn or
                // stored then.
                if (location != null && _currentUser > 0)
                {
                    Position currentPosition = new Position(location.Latitude, location.Longitude);
                    
                    ownLat = location.Latitude;
                    ownLon = location.Longitude;
                    // A missing altitude, course or speed keeps the previous value rather than
                    // resetting it.
                    if (location.Altitude.HasValue) { ownAlt = location.Altitude.Value; }
                    if (location.Course.HasValue) { ownCourse = location.Course.Value; }
                    if (location.Speed.HasValue) { ownSpeed = location.Speed.Value; }

                    if (_needFollow || _firstRun)
                    {
                        // Removing the old items first keeps exactly one marker and one pair of
                        // rings on the map.
                        _map.Pins.Remove(_centerMarker);
                        _map.Circles.Remove(_500Circle);
                        _map.Circles.Remove(_1000Circle);

                        _centerMarker = new Pin
                        {
                            Address = "My position",
                            Label = "Alt: " + Math.Truncate(this.ownAlt).ToString() + " m",
                            Anchor = new Point(0.5, 0.5),
                            Icon = BitmapDescriptorFactory.FromBundle("x_48.png"),
                            Position = currentPosition,
                            ZIndex = 10
                        };

                        _map.Pins.Add(_centerMarker);

                        _500Circle = new Circle
                        {
                            StrokeWidth = 2,
                            StrokeColor = Color.Red,
                            FillColor = Color.Transparent,
                            Center = currentPosition,
                            Radius = Distance.FromMeters(500)
                        };
                        _map.Circles.Add(_500Circle);

                        _1000Circle = new Circle
                        {
                            StrokeWidth = 2,
                            StrokeColor = Color.Orange,
                            FillColor = Color.Transparent,
                            Center = currentPosition,
                            Radius = Distance.FromMeters(1000)
                        };
                        _map.Circles.Add(_1000Circle);

                        // The 1010 m radius frames the 1000 m ring with a small margin.
                        _map.MoveToRegion(MapSpan.FromCenterAndRadius(currentPosition, Distance.FromMeters(1010)), false);
                    }
                    _firstRun = false;

                    Message msg = null;
                    // Whole Unix seconds, truncated toward zero.
                    long timestamp = (long)(DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1))).TotalSeconds; // Unix timestamp should be used 
                    // The ID is the decimal text of the user ID followed by the seconds, parsed
                    // back to a long. For example, user 42 at second 1000 gives 421000. Two fixes
                    // in the same second produce the same ID. A value too large for a long throws
                    // here, outside the inner try, and the outer catch logs it.
                    long id = Convert.ToInt64(_currentUser.ToString() + timestamp.ToString());
                    try
                    {
                        // Each double is converted through its default string form. A parse
                        // failure is logged by the inner catch and leaves msg null, so nothing is
                        // stored.
                        msg = new Message
                        {
                            ID = id,
                            created = DateTime.Now,
                            deviceId = _currentUser,
                            timestamp = DateTime.UtcNow.ToString("HHmmss"),
                            lat = float.Parse(this.ownLat.ToString()),
                            lon = float.Parse(this.ownLon.ToString()),
                            alt = float.Parse(this.ownAlt.ToString()),
                            track = (int)this.ownCourse,
                            speed = float.Parse(this.ownSpeed.ToString()),                            
                            temperature = 0f,
                            pressure = 0f,
                            humidity = 0f,
                            battery = 0f,
                            rssi = 0f,
                            raw = "",
                            receiver = this._currentUser,
                            foreign = 0,
                            source = 2,
                            sent = (int)MessageUploadStatus.NotUploaded
                        };
                    }
                    catch (Exception e)
                        {
                        this._common.Log(e.Message);
                    }
                    // A fix at exactly 0 latitude or longitude is not stored.
                    if (msg != null && msg.lat != 0 && msg.lon != 0)
                        await DatabaseInstance.DB.Insert(msg);
                }
            }
            catch (FeatureNotSupportedException)
            {
            }
            catch (FeatureNotEnabledException)
            {
            }
            catch (PermissionException)
            {
            }
            catch (Exception e)
            {
                this._common.Log(e.Message);
            }
            // Reached after every outcome, including the silently caught location exceptions. A
            // missing permission or disabled feature therefore only skips one tick.
            Timer(true);
        }

        public void OnDisappearing()
        {
            // Under the Menu the crew map goes on; once closed it stops.
            if (App.Navigation.ModalStack.Any(p => p.BindingContext == this))
                return;

            // Detaching here stops OnExternalPositions from changing the map after the page has
            // closed.
            Network.OnExternalPositions -= OnExternalPositions;
            Stop();
        }

        private void Stop()
        {
            // The replacement source cancels itself after 1000 ms, and both loops stop at their
            // next check. A Task.Delay already running finishes first because it is not given the
            // token.
            _ct = new CancellationTokenSource(1000);
        }

        private void Start(int sleepTime = 5000, bool readAsCharArray = false)
        {
            _ct = new CancellationTokenSource();
            // Not awaited: the loop returns control to Start at its first Task.Delay and continues
            // from there.
            CheckMarkerPins(sleepTime);
        }

        private async void CheckMarkerPins(int sleepTime)
        {
            while (!_ct.IsCancellationRequested)
            {
                try
                {
                    bool isIn75 = false;
                    bool isIn50 = false;
                    bool isIn25 = false;

                    await Task.Delay(sleepTime);
                    // The colour is reset every cycle, so it falls back to the dark default once
                    // no close pins remain.
                    this.BGColor = Color.FromHex("#2D2D2D");

                    if (_sPinList.Count > 0)
                    {       
                        // Iterating backwards lets RemoveAt drop a holder without skipping the
                        // element after it.
                        for (int i = _sPinList.Count - 1; i >= 0; i--)
                        {                            
                            // Holders whose CheckLastUpdate returns false are dropped and take no
                            // part in the colour choice.
                            if (!_sPinList[i].CheckLastUpdate())
                            {
                                _sPinList.RemoveAt(i);
                            }
                            else
                            {
                                if (_sPinList[i].Distance == 3)
                                {
                                    isIn25 = true;
                                }
                                if (_sPinList[i].Distance == 2)
                                {
                                    isIn50 = true;
                                }
                                if (_sPinList[i].Distance == 1)
                                {
                                    isIn75 = true;
                                }
                            }                            
                        }

                        // The checks run from farthest to closest, so the closest level present
                        // wins. With pins at levels 1 and 3, the colour ends as the level-3 one.
                        if (isIn75)
                        {
                            this.BGColor = Color.FromHex("#FFC300");
                        }
                        if (isIn50)
                        {
                            this.BGColor = Color.FromHex("#FF5733");
                        }
                        if (isIn25)
                        {
                            this.BGColor = Color.FromHex("#C70039");
                        }
                    }
                    else
                    {
                        _common.Log("No marker for checking last update.");
                    }
                }
                catch (Exception e)
                {
                    _common.Log("CheckMarkerPins failed: " + e.Message);
                }
            }
        }
        /// <summary>
        /// Same rating and colour rule as CheckMarkerPins, but over _pinList and without dropping
        /// stale holders.
        /// </summary>
        private async void CheckMarkerDistance(int sleepTime)
        {
            while (!_ct.IsCancellationRequested)
            {
                try
                {
                    bool isIn75 = false;
                    bool isIn50 = false;
                    bool isIn25 = false;

                    await Task.Delay(sleepTime);
                    this.BGColor = Color.FromHex("#2D2D2D");

                    if (_pinList.Count > 0)
                    {
                        for (int i = _pinList.Count - 1; i >= 0; i--)
                        {
                            if (_pinList[i].Distance == 3)
                            {
                                isIn25 = true;
                            }
                            if (_pinList[i].Distance == 2)
                            {
                                isIn50 = true;
                            }
                            if (_pinList[i].Distance == 1)
                            {
                                isIn75 = true;
                            }
                        }

                        if (isIn75)
                        {
                            this.BGColor = Color.FromHex("#FFC300");
                        }
                        if (isIn50)
                        {
                            this.BGColor = Color.FromHex("#FF5733");
                        }
                        if (isIn25)
                        {
                            this.BGColor = Color.FromHex("#C70039");
                        }
                    }
                    else
                    {
                        _common.Log("No marker for checking distance.");
                    }
                }
                catch (Exception e)
                {
                    _common.Log("CheckMarkerPins failed: " + e.Message);
                }
            }
        }

        /// <summary>
        /// Takes the own position from a message whose foreign value marks it as the balloon and
        /// redraws the marker the same way Timer does. A balloon message with zero coordinates
        /// removes the center marker instead. Messages of any other type change nothing.
        /// </summary>
        private void OnMessageParsed(Message msg)
        {
            if (msg == null)
            {
                return;
            }
            if (msg.lat != 0 && msg.lon != 0)
            {
                Position currentPosition = new Position(msg.lat, msg.lon);
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    if (msg.foreign == (int)LabelType.BALLOON)
                    {
                        this.ownLat = msg.lat;
                        this.ownLon = msg.lon;
                        this.ownAlt = msg.alt;

                        if (_needFollow || _firstRun)
                        {
                            _map.Pins.Remove(_centerMarker);
                            _map.Circles.Remove(_500Circle);
                            _map.Circles.Remove(_1000Circle);

                            _centerMarker = new Pin
                            {
                                Address = "My balloon",
                                Label = "Alt: " + msg.alt.ToString() + " m",
                                Anchor = new Point(0.5, 0.5),
                                Icon = BitmapDescriptorFactory.FromBundle("x_48.png"),
                                Position = currentPosition,
                                ZIndex = 10
                            };
                            _map.Pins.Add(_centerMarker);

                            _500Circle = new Circle
                            {
                                StrokeWidth = 2,
                                StrokeColor = Color.Red,
                                FillColor = Color.Transparent,
                                Center = currentPosition,
                                Radius = Distance.FromMeters(500)
                            };
                            _map.Circles.Add(_500Circle);

                            _1000Circle = new Circle
                            {
                                StrokeWidth = 2,
                                StrokeColor = Color.Orange,
                                FillColor = Color.Transparent,
                                Center = currentPosition,
                                Radius = Distance.FromMeters(1000)
                            };
                            _map.Circles.Add(_1000Circle);

                            _map.MoveToRegion(MapSpan.FromCenterAndRadius(currentPosition, Distance.FromMeters(1010)), false);
                            _needCenterMarker = false;
                        }
                        _firstRun = false;
                    }
                });
            }

            else
            {
                
                if (msg.foreign == (int)LabelType.BALLOON)
                {
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        _map.Pins.Remove(_centerMarker);
                        _needCenterMarker = true;
                    });
                }
            }

        }

        #region bindings

        public async void OnBack()
        {
            await App.Navigation.PopModalAsync();
        }

        /// <summary>
        /// Turning follow on does not redraw at once; the next timer fix does.
        /// </summary>
        public void OnCenter()
        {
            this._needFollow = !this._needFollow;
            this.FollowBtnText = this._needFollow ? "Not follow" : "Follow";
        }

        public async void OnMenu()
        {
            await App.Navigation.PushModalAsync(new UI.MenuPage());
        }

        public string FollowBtnText
        {
            get { return _followBtnText; }
            set { this.Set(this, ref _followBtnText, value, "FollowBtnText"); }
        }
        public Color BGColor
        {
            get { return _bgColor; }
            set { this.Set(this, ref _bgColor, value, "BGColor"); }
        }

        #endregion 

        /// <summary>
        /// Returns a proximity level from the straight-line distance between the own position and
        /// the given point: 3 under 25 m, 2 under 50 m, 1 under 75 m, otherwise 0. A zero latitude
        /// or longitude, own or given, is treated as unknown and gives 0.
        /// </summary>
        private int CheckDistance(double lat, double lon, double alt)
        {
            if (this.ownLat == 0 || this.ownLon == 0 || lat == 0 || lon == 0)
            {
                return 0;
            }
            else
            {
                //Point My position
                var lat1 = this.ownLat * 3.14159 / 180;
                var lon1 = this.ownLon * 3.14159 / 180;
                var rP1 = this.ownAlt + 6370000;

                var p1X = rP1 * Math.Cos(lat1) * Math.Sin(lon1);
                var p1Y = rP1 * Math.Sin(lat1);
                var p1Z = rP1 * Math.Cos(lat1) * Math.Cos(lon1);

                //Point 2
                var lat2 = lat * 3.14159 / 180;
                var lon2 = lon * 3.14159 / 180;
                var rP2 = alt + 6370000;

                var p2X = rP2 * Math.Cos(lat2) * Math.Sin(lon2);
                var p2Y = rP2 * Math.Sin(lat2);
                var p2Z = rP2 * Math.Cos(lat2) * Math.Cos(lon2);

                // Distance
                double distance = Math.Sqrt(Math.Pow(p1X - p2X, 2) + Math.Pow(p1Y - p2Y, 2) + Math.Pow(p1Z - p2Z, 2));
                _common.Log("Distance: " + distance.ToString());
                if (distance < 25)
                {
                    return 3;
                }
                else if (distance < 50)
                {
                    return 2;
                }
                else if (distance < 75)
                {
                    return 1;
                }
                else
                {
                    return 0;
                }
            }
        }
    }
}
