/*
 * Declares the callback signatures that pass location, tilt, parsed message and external position
 * list updates.
 */
using System.Collections.Generic;
using Balloons.Database;
using Balloons.Model;
using Plugin.BLE.Abstractions.Contracts;
using SimpleJSON;
using Xamarin.Essentials;

namespace Balloons.Utilities
{
    public delegate void OnLocationUpdate(Location location);
    public delegate void OnTiltUpdate(int tilt);
    public delegate void OnMessageParsed(Message msg);
    public delegate void ExternalPositions(List<ExternalPos> positions);
}
