/*
 * Defines a callback signature taking an array of strings together with a Coordinate.
 */
using Balloons.Model;

public delegate void BluetoothMessageReceivedOld(string[] datas, Coordinate coordinate);
