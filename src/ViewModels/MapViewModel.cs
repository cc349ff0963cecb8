/*
 * Drives the map screen. Own-balloon fixes from MessageHandler place a center pin with 500 m and
 * 1000 m rings. Fixes from other devices become pins in _pinList tagged with a distance band, and
 * Bluetooth positions from Network.OnExternalPositions become pins in _sPinList. A polling loop
 * started by Initialize drops pins whose CheckLastUpdate fails and colors the background by the
 * nearest band. All map changes run on the main thread.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using Balloons.Model;
using Balloons.Utilities;
using Balloons.Database;
using Balloons.UI;

namespace Balloons.ViewModels
{
	public class MapViewModel : LocalizedBase
	{
		private ICommon _common = DependencyService.Get<ICommon>();

		private MessageHandler _msgHandler = null;

		private Map _map = null;
		private Pin _centerMarker = null;
		private Circle _500Circle = null;
		private Circle _1000Circle = null;

		/// <summary>
		/// _firstRun and _needCenterMarker make the next own fix redraw the center pin and rings;
		/// _needFollow makes every own fix do so.
		/// </summary>
		private bool _firstRun = true;
		private bool _needCenterMarker = true;
		private bool _needFollow = false;

		/// <summary>
		/// _pinList holds devices reported in parsed messages; _sPinList holds pins built from
		/// external positions and is rebuilt for each batch.
		/// </summary>
		private List<PinHolder> _pinList = new List<PinHolder>();
		private List<PinHolder> _sPinList = new List<PinHolder>();

		/// <summary>
		/// Position from the last own fix. Zero means not yet known, and CheckDistance then returns
		/// band 0.
		/// </summary>
		private double ownLat = 0.0;
		private double ownLon = 0.0;
		private double ownAlt = 0.0;

		private string _followBtnText;
		public string FollowBtnText
		{
			get { return _followBtnText; }
			set { Set(this, ref _followBtnText, value); }
		}

		private Color _bgColor;
		public Color BGColor
		{
			get { return _bgColor; }
			set { Set(this, ref _bgColor, value); }
		}

		private string _currentAltitudeText;
		public string CurrentAltitudeText
		{
			get { return _currentAltitudeText; }
			set { Set(this, ref _currentAltitudeText, value); }
		}

		/// <summary>
		/// The polling loop reads this on each pass; Start and Stop replace the source instead of
		/// cancelling it.
		/// </summary>
		private CancellationTokenSource _ct { get; set; }

		public void Initialize(Map map)
		{
			PinHolder.Map = map;
			_map = map;

			_msgHandler = new MessageHandler();
			_msgHandler.OnMessageParsed += OnMessageParsed;

			this.FollowBtnText = "Follow";

			BGColor = Color.FromHex("#2D2D2D");

			this.CurrentAltitudeText = "0";

			this.Start();

			Network.OnExternalPositions += OnExternalPositions;
		}

		public void OnDisappearing()
		{
			// Under the Menu the map goes on; once closed it lets go of the handlers.
			if (App.Navigation.ModalStack.Any(p => p.BindingContext == this))
				return;

			_msgHandler.OnMessageParsed -= OnMessageParsed;
			Network.OnExternalPositions -= OnExternalPositions;

			this.Stop();
		}

		private void Stop()
		{
			// The loop reads _ct on each pass, so this new source, which cancels itself after 1000
			// ms, ends the loop at its first check after that time.
			_ct = new CancellationTokenSource(1000);
		}

		/// <summary>
		/// sleepTime is the delay in milliseconds between passes of the polling loop.
		/// </summary>
		private void Start(int sleepTime = 5000, bool readAsCharArray = false)
		{
			_ct = new CancellationTokenSource();

			this.CheckMarkerPins(sleepTime);
		}

		/// <summary>
		/// On each pass the background is reset to neutral and _pinList is walked backwards, so
		/// RemoveAt does not skip entries. Pins whose CheckLastUpdate fails are dropped, and the
		/// bands of the remaining pins are noted. Exceptions are logged and the loop carries on.
		/// </summary>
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

					BGColor = Color.FromHex("#2D2D2D");

					if (_pinList.Count > 0)
					{
						for (int i = _pinList.Count - 1; i >= 0; i--)
						{
							if (!_pinList[i].CheckLastUpdate())
								_pinList.RemoveAt(i);
							else
							{
								if (_pinList[i].Distance == 3)
									isIn25 = true;
								if (_pinList[i].Distance == 2)
									isIn50 = true;
								if (_pinList[i].Distance == 1)
									isIn75 = true;
							}
						}

						// Colors are applied from far to near, so the nearest band wins: pins in
						// bands 1 and 3 leave the band-3 color.
						if (isIn75)
							BGColor = Color.FromHex("#FFC300");
						if (isIn50)
							BGColor = Color.FromHex("#FF5733");
						if (isIn25)
							BGColor = Color.FromHex("#C70039");
					}
					else
						this._common.Log($"No marker for checking last update.");
				}
				catch (Exception err)
				{
					_common.Log($"CheckMarkerPins failed: {err.Message}");
				}
			}
		}

		/// <summary>
		/// Same coloring pass as CheckMarkerPins, but every pin is kept regardless of
		/// CheckLastUpdate.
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

					BGColor = Color.FromHex("#2D2D2D");

					if (_pinList.Count > 0)
					{
						for (int i = _pinList.Count - 1; i >= 0; i--)
						{
							if (_pinList[i].Distance == 3)
								isIn25 = true;
							if (_pinList[i].Distance == 2)
								isIn50 = true;
							if (_pinList[i].Distance == 1)
								isIn75 = true;
						}

						if (isIn75)
							BGColor = Color.FromHex("#FFC300");
						if (isIn50)
							BGColor = Color.FromHex("#FF5733");
						if (isIn25)
							BGColor = Color.FromHex("#C70039");
					}
					else
						this._common.Log($"No marker for checking distance.");
				}
				catch (Exception err)
				{
					_common.Log($"CheckMarkerPins failed: {err.Message}");
				}
			}
		}

		/// <summary>
		/// Old pins are taken off the map first. A pin is then built for each Bluetooth-sourced
		/// position whose device is not already in _pinList; other sources are skipped.
		/// </summary>
		private void OnExternalPositions(List<ExternalPos> positions)
		{
			Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(() =>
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
						if (positions[i].Source == (int)MessageSource.Bluetooth)
						{
							var knownBall = _pinList.FirstOrDefault(p => p.DeviceId == positions[i].deviceId);
							if (knownBall == null)
							{
								var position = new Position(positions[i].Latitude, positions[i].Longitude);
								int distance = CheckDistance(positions[i].Latitude, positions[i].Longitude, positions[i].Altitude);

								this._sPinList.Add(new PinHolder(positions[i].deviceId, new Pin()
								{
									Label = positions[i].deviceId.ToString(),
									Anchor = new Point(0.5, 0.5),
									Icon = BitmapDescriptorFactory.FromBundle("c_r_48.png"),
									Position = position,
									ZIndex = 10,
								}, distance));
							}
							else
								continue;
						}
					}
				}
			});
		}

		private void OnMessageParsed(Message msg)
		{
			if (msg == null)
				return;

			// A zero latitude or longitude counts as no fix. For the own balloon, the center pin
			// is removed and flagged to be redrawn at the next valid fix.
			if (msg.lat == 0 || msg.lon == 0)
			{
				if (msg.foreign == (int)LabelType.BALLOON)
				{
					Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(() =>
					{
						_map.Pins.Remove(_centerMarker);
						_needCenterMarker = true;
					});
				}

				return;
			}

			var currentPosition = new Position(msg.lat, msg.lon);

			// let xamarin forms runs on the main thread (the code is not async because I don't want to wait here) 
			Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(() =>
			{
				// Own fixes update ownLat, ownLon and ownAlt, which CheckDistance uses for every
				// other device.
				if (msg.foreign == (int)LabelType.BALLOON)
				{
					this.ownLat = msg.lat;
					this.ownLon = msg.lon;
					this.ownAlt = msg.alt;
					this.CurrentAltitudeText = $"QNH: {Network.CurrentQNH}";

					// only if not yet position is set or gps should follow, set the new position.
					// this is what the map does for us.
					if (this._needFollow || _firstRun || _needCenterMarker)
					{
						this._map.Pins.Remove(this._centerMarker);
						this._map.Circles.Remove(this._500Circle);
						this._map.Circles.Remove(this._1000Circle);

						this._centerMarker = new Pin()
						{
							Address = "My balloon",
							Label = $"Alt: {msg.alt} m",
							Anchor = new Point(0.5, 0.5),
							Icon = BitmapDescriptorFactory.FromBundle("balloon.png"),
							Position = currentPosition,
							ZIndex = 10,
						};

						this._map.Pins.Add(this._centerMarker);

						this._500Circle = new Circle
						{
							StrokeWidth = 2,
							StrokeColor = Color.Red,
							FillColor = Color.Transparent,
							Center = currentPosition,
							Radius = Distance.FromMeters(500)
						};
						this._map.Circles.Add(this._500Circle);

						this._1000Circle = new Circle
						{
							StrokeWidth = 2,
							StrokeColor = Color.Orange,
							FillColor = Color.Transparent,
							Center = currentPosition,
							Radius = Distance.FromMeters(1000)
						};
						this._map.Circles.Add(this._1000Circle);

						// A 1010 m radius keeps the whole 1000 m ring in view.
						this._map.MoveToRegion(
							MapSpan.FromCenterAndRadius(
								currentPosition, Distance.FromMeters(1010)),
							false);
						
						this._needCenterMarker = false;
					}

					this._firstRun = false;
				}
				else
				{
					// The band is measured against the last own fix, then the device's pin is
					// created or moved.
					int distance = CheckDistance(msg.lat, msg.lon, msg.alt);
					// receiver 
					// move the receiver location since this has it's own position in the stream
					var knownBall = _pinList.FirstOrDefault(p => p.DeviceId == msg.deviceId);
					if (knownBall == null)
					{
						this._pinList.Add(new PinHolder(msg.deviceId, new Pin()
						{
							Label = $"{msg.alt} m",
							Anchor = new Point(0.5, 0.5),
							Icon = BitmapDescriptorFactory.FromBundle("c_r_48.png"),
							Position = currentPosition,
							ZIndex = 10,
						}, distance));
					}
					else
					{
						knownBall.UpdatePin(currentPosition, msg.alt.ToString(), distance);
					}
				}
			});
		}

		public async void OnBack()
		{
            await App.Navigation.PopModalAsync();
        }

		/// <summary>
		/// While following is on, every own fix redraws the center pin and rings and recenters the
		/// map.
		/// </summary>
		public void OnCenter()
        {
			this._needFollow = !this._needFollow;
			this.FollowBtnText = this._needFollow ? "Not follow" : "Follow";
		}

		/// <summary>
		/// Places both points on a sphere of radius 6,370,000 m plus altitude and takes the
		/// straight-line distance between them in meters. Under 25 m gives band 3, under 50 m gives
		/// 2, under 75 m gives 1, otherwise 0. Example: the same latitude and longitude at
		/// altitudes 100 and 130 m gives 30 m, so band 2.
		/// </summary>
		private int CheckDistance(double lat, double lon, double alt)
		{
			if (ownLat == 0 || ownLon == 0 || lat == 0 || lon == 0)
				return 0;

			double lat1 = ownLat * 3.14159 / 180.0;
			double lon1 = ownLon * 3.14159 / 180.0;
			double radius1 = (ownAlt + 6370000);

			double x1 = radius1 * Math.Cos(lat1) * Math.Sin(lon1);
			double y1 = radius1 * Math.Sin(lat1);
			double z1 = radius1 * Math.Cos(lat1) * Math.Cos(lon1);

			double lat2 = lat * 3.14159 / 180.0;
			double lon2 = lon * 3.14159 / 180.0;
			double radius2 = (alt + 6370000);

			double x2 = radius2 * Math.Cos(lat2) * Math.Sin(lon2);
			double y2 = radius2 * Math.Sin(lat2);
			double z2 = radius2 * Math.Cos(lat2) * Math.Cos(lon2);

			double distance = Math.Sqrt(Math.Pow((x1 - x2), 2) + Math.Pow((y1 - y2), 2) + Math.Pow((z1 - z2), 2));

			this._common.Log($"Distance: {distance.ToString()}");

			if (distance < 25)
				return 3;
			else if (distance < 50)
				return 2;
			else if (distance < 75)
				return 1;
			else
				return 0;
		}

		public async void OnMenu()
        {
			await App.Navigation.PushModalAsync(new MenuPage());
		}
	}
}
